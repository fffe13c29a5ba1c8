/*
 * Exercises the shared platform through its static entry points: expression checking, translation
 * and evaluation against card datasets, the function catalogue, window and menu registries loaded
 * from XML, event and text logging, file helpers, keyword matching, message and waiting windows,
 * signature checks, report helper functions, encrypted package unpacking, hashing and task
 * scheduling. The static constructor runs once, before any test, and fixes the expression function
 * directory to the shipped Web folder before the app starts. Several tests call TestApp.Start
 * again before touching metadata. Tests that write files or change process state use unique temp
 * paths or save the old value, and restore or delete them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using AlveLix;
using AlveLix.LogHelper;
using PanSchemaReportRefrenceFunction;
using PanSchemaSimpleExpression;
using SelvaNo;
using SelvaNo.Base;
using SelvaNo.Common;
using SelvaNo.Common.LogHelper;
using VelnoNor.CA;
using VelnoNor.FileManipuLation;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// 共用平台：表达式翻译与数据集、函数目录、元数据注册表、日志与文件、关键字、窗口、CA、报表函数、AlveLix 工具
    /// </summary>
    public class PlatformTests
    {
        /// <summary>
        /// Walks up from the test binaries' directory one parent at a time until it reaches a
        /// folder that holds Web/PanExpressionOperatorXML.xml, then returns that Web folder; the
        /// shipped XML files several tests load are read from there.
        /// </summary>
        private static string WebDir()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "Web", "PanExpressionOperatorXML.xml")))
            {
                // Trailing separators are trimmed first because GetDirectoryName of "/a/b/"
                // returns "/a/b", the same folder, so the loop would never climb; after trimming,
                // "/a/b" gives "/a".
                dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            }
            return Path.Combine(dir, "Web");
        }

        static PlatformTests()
        {
            // Assigned before TestApp.Start so that the catalogue, loaded once startup has run, is
            // read from the shipped Web folder and not from the test output directory.
            ValidateExpression.ExpressionFunctionXmlDirectory = WebDir();
            // 函数目录在程序启动(登记 008 的表达式函数)之后载入
            TestApp.Start();
        }

        /// <summary>
        /// Field references written with the card and field prompt names become :Field_&lt;name&gt;
        /// bind parameters and string + becomes ||; the side parameter text carries a FieldName
        /// entry for each field used. A field the card does not have makes CheckExpression return
        /// false.
        /// </summary>
        [Fact]
        public void CardExpressionTranslatesToOracleSqlAndSideParameters()
        {
            TestApp.Start();
            string psm, parameter;
            Assert.True(SimpleExpressionStaticFunction.CheckExpression("D_USER", "用户.姓名 + 'x' = 'ax' AND 用户.编号 > 10", out psm, out parameter, PanExpressionValueType.BoolExpression));
            Assert.Contains(":Field_Name || 'x' = 'ax'", psm);
            Assert.Contains(":Field_ID > 10", psm);
            Assert.Contains("FieldName=\"Name\"", parameter);
            Assert.False(SimpleExpressionStaticFunction.CheckExpression("D_USER", "用户.没有的字段 = 1", out psm, out parameter, PanExpressionValueType.BoolExpression));
        }

        /// <summary>
        /// GetDataSet names the dataset after the card's description and gives each field its type,
        /// so comparing the number field with a string fails, and so does asking for a number
        /// result from a comparison.
        /// </summary>
        [Fact]
        public void CardDataSetNamesFieldsByDescriptionWithTheirTypes()
        {
            TestApp.Start();
            PanExpressionDataSet ds = SimpleExpressionStaticFunction.GetDataSet("D_USER");
            Assert.Equal("用户", ds.PromptName);
            Assert.True(new ValidateExpression().ValidateExpressionByType("用户.姓名 = '张三' AND 用户.编号 > 0", ds, PanExpressionValueType.BoolExpression, PanExpressionRunType.Server));
            Assert.False(new ValidateExpression().ValidateExpressionByType("用户.编号 = '张三'", ds, PanExpressionValueType.BoolExpression, PanExpressionRunType.Server));
            Assert.False(new ValidateExpression().ValidateExpressionByType("用户.姓名 = '张三'", ds, PanExpressionValueType.NumberExpression, PanExpressionRunType.Server));
        }

        /// <summary>
        /// Evaluates an expression on the server with one field, Order.IDs, declared as a string
        /// but holding DBNull, as an empty database column would. The engine's message is the
        /// assertion text, so a failed run shows why it failed.
        /// </summary>
        private static object Run(string expression)
        {
            FieldToValueCollection fields = new FieldToValueCollection("Order");
            fields.Add(new FieldToValue("IDs", PanExpressionValueType.StringExpression, DBNull.Value));
            object value = null;
            PanExpressionValueType type = PanExpressionValueType.NullExpression;
            string message = "";
            Assert.True(new RunExpression().RunClientServerExpression(expression, new ExpressionRunParameterCollection(), fields, PanExpressionRunType.Server, ref value, ref type, ref message), message);
            return value;
        }

        /// <summary>
        /// DBNull takes part as null: equality and LIKE against it are false, while concatenation
        /// treats it as empty, so null + 'x' gives "x".
        /// </summary>
        [Fact]
        public void EmptyFieldValueFromTheDatabaseTakesPartAsNull()
        {
            Assert.Equal(false, Run("Order.IDs = 'a'"));
            Assert.Equal("x", Run("Order.IDs + 'x'"));
            Assert.Equal(false, Run("Order.IDs LIKE 'a%'"));
        }

        /// <summary>
        /// String comparisons follow text order: 'a' &gt; 'z' is false, and a false operand makes
        /// the whole AND false.
        /// </summary>
        [Fact]
        public void StringsCompareInOrder()
        {
            Assert.Equal(false, Run("'a' > 'z'"));
            Assert.Equal(false, Run("'a' < 'b' AND 'c' >= 'd'"));
            Assert.Equal(true, Run("'b' >= 'b' AND 'a' <= 'b'"));
        }

        [Fact]
        public void OracleConversionLeavesStringLiteralsAlone()
        {
            Assert.Equal("select nvl(mail,'isnull@x.com') from d_user where code=:code and name='O''@'",
                SqlHelper.convertToOracleSql("select isnull(mail,'isnull@x.com') from d_user where code=@code and name='O''@'"));
            TestApp.Start();
            System.Data.DataTable table = VelnoNor.Service.ServiceObjectFactory.GetMetaService().DomainDao.selectSqlExternal(MobileTests.Admin(), "select 'a@b.com' as mail from dual").Tables[0];
            Assert.Equal("a@b.com", table.Rows[0][0]);
        }

        [Fact]
        public void PlugInFunctionJoinsTheCatalogueAndRunsOnServerOnly()
        {
            // 008 的表达式函数(程序启动时 PanSchemaHttpModule 登记)与函数目录文件中的函数同在目录中，只能在服务器端运行
            PanExpressionFunction function = ValidateExpression.FunctionCollection.GetFunction("bmdeptmanager");
            // The lower-case name finds the function that expressions write as BMDeptManager; its
            // entry names the implementing class and is flagged to run on the server only. An
            // empty dataset is enough to validate the call, which passes for a server run and
            // fails for a client run.
            Assert.Equal("BudgetManagerChecker/True/False", function.ClassName + "/" + function.RunServer + "/" + function.RunClient);
            Assert.Equal("IIF", ValidateExpression.FunctionCollection.GetFunction("IIF").Name);
            Assert.True(new ValidateExpression().ValidateExpressionByType("BMDeptManager('1')", new PanExpressionDataSet(), PanExpressionValueType.StringExpression, PanExpressionRunType.Server));
            Assert.False(new ValidateExpression().ValidateExpressionByType("BMDeptManager('1')", new PanExpressionDataSet(), PanExpressionValueType.StringExpression, PanExpressionRunType.Client));
        }

        [Fact]
        public void ShippedWindowsAndMenusAreFoundByName()
        {
            TestApp.Start();
            string project = Path.Combine(WebDir(), "WebPage", "Project", "PanSchema");
            // Both loaders return true on success; the lookups below depend on these registries
            // being filled from the shipped files.
            Assert.True(PanCardWindowStructure.LoadAllPanCardWindowFromFile(Path.Combine(project, "PanCardWindow.xml")));
            Assert.True(PanOtherWindowStructure.LoadAllPanOtherWindowFromFile(Path.Combine(project, "PanOtherWindow.xml")));
            PanCardWindow window = PanCardWindowStructure.GetCardWindowByName("用户窗口");
            Assert.Equal("D_USER", window.Card.Name);
            Assert.Equal("姓名", window.GetDispUnit(PanCardStructure.GetCardFieldByName("D_USER.Name")).Name);
            // The sheet window's main part refers to the very same card window instance the card
            // registry returned, so Assert.Same and not Assert.Equal is used. An unknown sheet
            // name gives null rather than throwing.
            Assert.Same(window, PanOtherWindowStructure.GetSheetWindowByName("用户单").MainPartWindow.CardWindow);
            Assert.Null(PanOtherWindowStructure.GetSheetWindowByName("没有的窗口"));

            // A one-item menu file in the temp folder replaces the menu registry; the first entry
            // of AllMenuItemDictionary is read by key 0. The finally reloads the shipped
            // PanMenu.xml so later tests see the normal menus again, then deletes the temp file.
            string menu = Path.Combine(Path.GetTempPath(), "PanMenu-platform.xml");
            File.WriteAllText(menu, "<PanMenus><PanMenuItem ID=\"M1\" Name=\"用户管理\" /></PanMenus>");
            try
            {
                Assert.True(PanMenuStructure.LoadAllPanMenuFromFile(menu));
                Assert.Equal("用户管理", PanMenuStructure.AllMenuItemDictionary[0].Name);
            }
            finally
            {
                PanMenuStructure.LoadAllPanMenuFromFile(Path.Combine(project, "PanMenu.xml"));
                File.Delete(menu);
            }
        }

        [Fact]
        public void EventsGoToTheEventLogOrElseToTheTextLog()
        {
            // The variable is saved first because the test points the Mono event log at its own
            // folder; the finally puts the old value back, and a null old value removes the
            // variable again.
            string previous = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            string dir = Path.Combine(Path.GetTempPath(), "platform-eventlog-" + Guid.NewGuid().ToString("N"));
            // The text log name uses unpadded month and day numbers, so a single-digit month gives
            // a single digit, unlike TextLogger's yyyy-MM-dd name further down.
            string textLog = AppDomain.CurrentDomain.BaseDirectory + string.Format("AppLog {0}-{1}-{2}.txt", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            try
            {
                // With local:<dir>, the event log writes entries as files under that folder, and
                // the first Application entry is expected in Application/1.log.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
                EventLogger.Log("审批出错 E1", EventLogEntryType.Error);
                Assert.Contains("审批出错 E1", File.ReadAllText(Path.Combine(dir, "Application", "1.log")));

                // 事件日志不可写时改写文本日志
                File.WriteAllText(dir + ".file", "");
                // The path now names an existing file, so no log folder can be created there;
                // EventLogger is expected to fall back to the dated text log in the base
                // directory.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir + ".file");
                EventLogger.Log("审批出错 E2", EventLogEntryType.Error);
                Assert.Contains("审批出错 E2", File.ReadAllText(textLog));

                // WriteLog puts the prefix before a padded date, and false leaves the line without
                // extra decoration, so the file holds just the text and a newline.
                TextLogger.WriteLog("platform-", "一行", false);
                string prefixed = AppDomain.CurrentDomain.BaseDirectory + "platform-" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
                Assert.Equal("一行" + Environment.NewLine, File.ReadAllText(prefixed));
                File.Delete(prefixed);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", previous);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                File.Delete(dir + ".file");
            }
        }

        [Fact]
        public void FileHelpersSizeCreateAndDelete()
        {
            string dir = Path.Combine(Path.GetTempPath(), "platform-files-" + Guid.NewGuid().ToString("N"));
            try
            {
                // Passing false is expected to leave the path uncreated, while the lower-case
                // createDirectory builds every missing level of it.
                IoFileAndDirectory.CreateDirectory(Path.Combine(dir, "a", "b"), false);
                Assert.False(Directory.Exists(dir));
                IoFileAndDirectory.createDirectory(Path.Combine(dir, "a", "b"));
                string file = Path.Combine(dir, "a", "b", "f.bin");
                File.WriteAllBytes(file, new byte[1536]);
                // GetFileSize scales by 1024 and trims zeros: 1536 bytes is 1536 / 1024 = 1.5,
                // shown as "1.5KB"; 100 bytes stays below 1024 and is shown as a byte count.
                Assert.Equal("1.5KB", IoFileAndDirectory.GetFileSize(file));
                File.WriteAllBytes(file, new byte[100]);
                Assert.Equal("100Bytes", IoFileAndDirectory.GetFileSize(file));
                // DeleteDir removes the whole tree including the nested file; the finally only
                // deletes if this step did not.
                IoFileAndDirectory.DeleteDir(dir);
                Assert.False(Directory.Exists(dir));
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ReservedWordsComeFromTheShippedKeywordList()
        {
            // 关键字表随应用发布（Web/），程序从自身目录读取
            string target = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CSharpOracleSqlserverKeyWord.xml");
            // The copy overwrites any earlier one; the matcher is expected to accept SQL words,
            // language keywords written with any capital letters, and to reject an ordinary table
            // name, while a table name may not begin with a digit.
            File.Copy(Path.Combine(WebDir(), "CSharpOracleSqlserverKeyWord.xml"), target, true);
            Assert.True(ValidateKeyWordByRegex.MatchKeyWord("select"));
            Assert.True(ValidateKeyWordByRegex.MatchKeyWord("Namespace"));
            Assert.True(ValidateKeyWordByRegex.MatchKeyWord("rownum"));
            Assert.False(ValidateKeyWordByRegex.MatchKeyWord("D_USER"));
            Assert.True(ValidateKeyWordByRegex.IsLegalTableName("User1"));
            Assert.False(ValidateKeyWordByRegex.IsLegalTableName("1表"));
        }

        // 测试项目不引用 System.Windows.Forms：其类型从 WaitingForm 的基类所在程序集取得
        private static readonly System.Reflection.Assembly Forms = typeof(WaitingForm).BaseType.Assembly;

        /// <summary>
        /// Reads a property by reflection: given a Type it reads a static property with a null
        /// target, otherwise an instance property of the object's runtime type. The forms types are
        /// only known at run time here.
        /// </summary>
        private static object Get(object o, string property)
        {
            return (o as Type ?? o.GetType()).GetProperty(property).GetValue(o is Type ? null : o);
        }

        /// <summary>在窗口的模态循环中按下第一个按钮，记下窗口标题</summary>
        private static void PressFirstButton(List<string> titles)
        {
            // A forms Timer ticks on the thread's message loop, so it still fires while Confirm or
            // Alert is blocked in its modal loop; every 100 ms it scans open forms for a button.
            object timer = Activator.CreateInstance(Forms.GetType("System.Windows.Forms.Timer"));
            timer.GetType().GetProperty("Interval").SetValue(timer, 100);
            timer.GetType().GetEvent("Tick").AddEventHandler(timer, new EventHandler(delegate
            {
                foreach (object form in (System.Collections.IEnumerable)Get(Forms.GetType("System.Windows.Forms.Application"), "OpenForms"))
                {
                    foreach (object control in (System.Collections.IEnumerable)Get(form, "Controls"))
                    {
                        // Once a button is found the timer is disposed before the click so it
                        // cannot fire again; the Count < 2 check stops a press after both expected
                        // dialogs have been recorded.
                        if (control.GetType().Name == "Button" && titles.Count < 2)
                        {
                            ((IDisposable)timer).Dispose();
                            titles.Add((string)Get(form, "Text"));
                            control.GetType().GetMethod("PerformClick").Invoke(control, null);
                            return;
                        }
                    }
                }
            }));
            // Started before the dialog call, so it is already ticking when the modal window
            // opens.
            timer.GetType().GetMethod("Start").Invoke(timer, null);
        }

        [Fact]
        public void MessageAndWaitingWindowsShowOnTheDisplay()
        {
            // 需要 X 显示（CI 中用 xvfb-run）
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "DISPLAY 未设置：请用 xvfb-run -a dotnet test 运行");
            List<string> titles = new List<string>();
            // Each PressFirstButton arms one timer for the very next dialog; Confirm returns true
            // after its first button is pressed, and the recorded titles show which windows were
            // shown, in order.
            PressFirstButton(titles);
            Assert.True(MessagePopWindow.Confirm("确定删除？"));
            PressFirstButton(titles);
            MessagePopWindow.Alert("已保存");
            Assert.Equal(new[] { "确定", "提示" }, titles);

            SynchronizationContext previous = SynchronizationContext.Current;
            // Waiting.Show is run with a WindowsFormsSynchronizationContext on this thread; the
            // previous context is restored in finally so other tests on the thread are not
            // affected.
            SynchronizationContext.SetSynchronizationContext((SynchronizationContext)Activator.CreateInstance(Forms.GetType("System.Windows.Forms.WindowsFormsSynchronizationContext")));
            try
            {
                string shown = null;
                Waiting.Show(delegate
                {
                    // Polls up to 100 times at 50 ms, about 5 seconds, for a visible WaitingForm
                    // and reads the text of its first control, which should be the message passed
                    // to Show.
                    for (int i = 0; i < 100 && shown == null; i++)
                    {
                        Thread.Sleep(50);
                        foreach (object form in (System.Collections.IEnumerable)Get(Forms.GetType("System.Windows.Forms.Application"), "OpenForms"))
                        {
                            if (form is WaitingForm && (bool)Get(form, "Visible")) shown = (string)Get(((System.Collections.IList)Get(form, "Controls"))[0], "Text");
                        }
                    }
                }, "正在处理...");
                Assert.Equal("正在处理...", shown);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        // openssl smime -sign -nodetach -noattr 对 "abc%E4%B8%AD"（URL 编码的 "abc中"）的 PKCS#7 签名，自签名证书
        internal const string SignedData = "MIIDOQYJKoZIhvcNAQcCoIIDKjCCAyYCAQExDzANBglghkgBZQMEAgEFADAbBgkqhkiG9w0BBwGgDgQMYWJjJUU0JUI4JUFEoIICFDCCAhAwggF5oAMCAQICFAho9jqh95WNwIP5VK9aWdmLsQyeMA0GCSqGSIb3DQEBCwUAMBkxFzAVBgNVBAMMDlBhblNjaGVtYSBUZXN0MCAXDTI2MTIxMDE5MTEwOVoYDzIxMjYxMTE2MTkxMTA5WjAZMRcwFQYDVQQDDA5QYW5TY2hlbWEgVGVzdDCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAvciCNCiYvX728kCBC9JD75dsDD4YNp016TmQG9quzPclqrwZ1jXPQO4XF9g1zXzZnNhWFtTSml9tiIn6+IeA83lALmyeDYQ6cGmlk8jKcRJfrcUYw7GOURnS7pZCalEn9meR0XlsUr1OR5UQ5TewyCSDI+e6pn/N9b46UlsI2AkCAwEAAaNTMFEwHQYDVR0OBBYEFPgt3PNMTYMtOrE/Rygflu62ZdbnMB8GA1UdIwQYMBaAFPgt3PNMTYMtOrE/Rygflu62ZdbnMA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADgYEAT9veGQyx2a7xdICYDW7UsHUlS+kjdc5EbZifOWdLQyryP/L1pYY9cnjwUlBZWf0bO6qMogxVwXaH5k7UhxjiPhnM0Qc3YabZDUwQurvnKjOPR1LptB3rkthlvn6gI+7pUE71cljW1kmZJOegc9WMfmFABUqaS4KUKZ0EderI01wxgdowgdcCAQEwMTAZMRcwFQYDVQQDDA5QYW5TY2hlbWEgVGVzdAIUCGj2OqH3lY3Ag/lUr1pZ2YuxDJ4wDQYJYIZIAWUDBAIBBQAwDQYJKoZIhvcNAQEBBQAEgYBCaCQQ1hpGWEG+DktN2LiwR5+lQBRWuIjsjm3wD4artZan+X7O7GtGuqXl9uDu3kSXrHrJakVNHCR49DuWVuqbvhov/chKCfM3gRsdBbM862Y14vNra/RPoPyXmJ3P3BvUB6ETnmLfQl7ZLN36Y8r/GhX4VzNm4fOSv26Lz+LMgQ==";

        [Fact]
        public void SignedDataIsVerifiedAgainstTheInput()
        {
            // 默认 CA 类型 SDCA（PanEnvironment.PanCAType）；插件经系统函数验签
            TestApp.Start();
            // CheckCA through the system functions accepts the signature for the original text.
            // Verifying against different text throws because the content recovered from the
            // signature differs from it; changing a base64 fragment inside the signature leaves no
            // recoverable content, which gives a different message.
            Assert.True(new VelnoNor.Service.RunServerFunctionClass().SystemFunction.CheckCA("abc中", SignedData, "", false));
            Exception other = Assert.Throws<Exception>(() => PanCAVerify.VerifySignedData("", "abd中", SignedData, CAVerifyType.PC));
            Assert.Equal("加密值解密后不等于原文", other.Message);
            // 原文被改动：签名不成立
            Exception tampered = Assert.Throws<Exception>(() => PanCAVerify.VerifySignedData("", "abd中", SignedData.Replace("YWJjJUU0", "YWJkJUU0"), CAVerifyType.PC));
            Assert.Equal("得不到原文", tampered.Message);
        }

        [Fact]
        public void ReportFunctionsBuildImageUrlsAndDecryptFields()
        {
            // A request is set up before the URL builders run because they build absolute URLs
            // from it; the finally clears HttpContext.Current so later tests do not inherit this
            // request. Non-ASCII query values come out percent-encoded in lower-case hex.
            MobileTests.Request(null);
            try
            {
                Assert.Equal("http://127.0.0.1/api/Accessory/GetSignImage?recordId=5&cardName=D_USER&docName=%e7%ad%be%e5%90%8d",
                    GetAccessoryImage.GetImage(5m, "D_USER", "签名"));
                Assert.Equal("http://127.0.0.1/WebPage/images/blank-check-box.png", GetAccessoryImage.GetCheckImage(false));
                Assert.Equal("http://127.0.0.1/api/Accessory/GetApproverSignImage?currentRecordID=7&docType=%e6%8a%a5%e9%94%80&approvedTitle=%e9%83%a8%e9%97%a8&repeatXCount=2",
                    PanRDLExternalFunction.GeApproverSignImagePath(7m, "报销", "部门", 2));
            }
            finally
            {
                System.Web.HttpContext.Current = null;
            }
            // FieldValueDecrypt reverses DesEncrypt; a value of only whitespace gives an empty
            // string instead of a decryption error.
            Assert.Equal("张三", PanRDLExternalFunction.FieldValueDecrypt(StringDesEncryptDecrypt.DesEncrypt("张三")));
            Assert.Equal("", PanRDLExternalFunction.FieldValueDecrypt(" "));

            string cwd = Environment.CurrentDirectory;
            string dir = Path.Combine(Path.GetTempPath(), "platform-report-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // GetExternalImagePrefixPath reads ReportDesignConfig.xml from the current
                // directory, so the test switches to an empty temp folder: with no file the prefix
                // is empty, after writing one it returns the configured value. The old working
                // directory is restored before the folder is deleted.
                Environment.CurrentDirectory = dir;
                Assert.Equal("", PanRDLExternalFunction.GetExternalImagePrefixPath(false));
                File.WriteAllText(Path.Combine(dir, "ReportDesignConfig.xml"), "<PanSchemaReportDesignConfig><ExternalImagePrefixPath>http://img/</ExternalImagePrefixPath></PanSchemaReportDesignConfig>");
                Assert.Equal("http://img/", PanRDLExternalFunction.GetExternalImagePrefixPath(false));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void EncryptedPackageIsUnpackedAndRemoved()
        {
            string dir = Path.Combine(Path.GetTempPath(), "platform-zip-" + Guid.NewGuid().ToString("N"));
            string source = Path.Combine(dir, "src");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "a.txt"), "内容");
            try
            {
                // 发布包：zip 后以 DES 加密
                MemoryStream zip = new MemoryStream();
                // FastZip packs src recursively into memory, keeping the sub folder, so the
                // unpacked path can be checked after the round trip.
                new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(zip, source, true, null, null);
                string package = Path.Combine(dir, "package.dat");
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                using (FileStream fs = File.Create(package))
                using (CryptoStream cs = new CryptoStream(fs, des.CreateEncryptor(Encoding.ASCII.GetBytes("PanSchem"), Encoding.ASCII.GetBytes("VelnoNor")), CryptoStreamMode.Write))
                {
                    byte[] bytes = zip.ToArray();
                    cs.Write(bytes, 0, bytes.Length);
                }
                // DecompressDir must decrypt with the same key and IV, unzip into out with the
                // folder layout kept, and then delete the package file.
                new VelnoNor.Service.RunServerFunctionClass().WorkFlowFunction.DecompressDir(package, Path.Combine(dir, "out"));
                Assert.Equal("内容", File.ReadAllText(Path.Combine(dir, "out", "sub", "a.txt")));
                Assert.False(File.Exists(package));

                // GetMD5Code gives lower-case hex MD5, here the standard digest of "abc"; the
                // serialized-object hash is equal for equal lists and differs when the contents
                // differ; GetGuid returns a parseable GUID that differs on each call.
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Compress.GetMD5Code("abc"));
                Assert.Equal(Compress.GetSerializableObjectMD5Code(new List<string> { "a" }), Compress.GetSerializableObjectMD5Code(new List<string> { "a" }));
                Assert.NotEqual(Compress.GetSerializableObjectMD5Code(new List<string> { "a" }), Compress.GetSerializableObjectMD5Code(new List<string> { "b" }));
                Guid guid;
                Assert.True(Guid.TryParse(GuidClass.GetGuid(), out guid));
                Assert.NotEqual(GuidClass.GetGuid(), GuidClass.GetGuid());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Smallest ITask possible: it only carries a TaskInfo, which is all TaskHelper.needToRun
        /// reads.
        /// </summary>
        private class DailyTask : ITask
        {
            public TaskInfo TaskInfo { get; set; }
        }

        [Fact]
        public void TasksRunOnTheirScheduleAndAreFoundInTaskXml()
        {
            // With a daily start type, a last run two days ago is due and one two hours ago is
            // not; switching the same task to hourly makes the two-hour gap due.
            DailyTask task = new DailyTask { TaskInfo = new TaskInfo("日结", TaskStartupType.Day, 0) };
            task.TaskInfo.LastRunTime = DateTime.Now.AddDays(-2);
            Assert.True(TaskHelper.needToRun(task));
            task.TaskInfo.LastRunTime = DateTime.Now.AddHours(-2);
            Assert.False(TaskHelper.needToRun(task));
            task.TaskInfo.StartType = TaskStartupType.Hour;
            Assert.True(TaskHelper.needToRun(task));

            TaskXmlDoc doc = new TaskXmlDoc();
            doc.RootNode.InnerXml = "<Task code=\"T1\" /><Task code=\"O'K\" />";
            // GetNodeByCode must find the second node even though its code contains an apostrophe,
            // and it returns the node object itself; an unknown code gives null.
            Assert.Same(doc.RootNode.ChildNodes[1], doc.GetNodeByCode("O'K"));
            Assert.Null(doc.GetNodeByCode("T2"));
        }
    }
}
