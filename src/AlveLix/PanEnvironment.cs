/*
 * Holds process-wide configuration as static members that any code in the application domain reads
 * and writes directly, with no initialisation order enforced: each value keeps its field default
 * until some caller assigns it. Most properties simply forward to a private backing field, though
 * several backing fields are themselves public, so writing the field or the property changes the
 * same value. Only the two project path properties compute their result, combining the application
 * base directory with SystemName.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AlveLix
{
    /// <summary>
    /// Summary description for PanEnvironment.
    /// </summary>
    public static class PanEnvironment
    {

        private static decimal _TaskTime = 600;  //任务时间
        private static string _TaskLogStyle = "file"; //任务类型
        private static int _TaskLogLevel = 1;   //任务 级别
        /// <summary>
        /// Null until some caller assigns it, so readers must handle the unset case.
        /// </summary>
        public static PanAuthInfo AuthInfo = null;
        private static int _Permission = 0;      //用户权限
        /// <summary>
        /// The PanCAType property shares this public field, so a write through either one is seen
        /// by both.
        /// </summary>
        public static string _PanCAType = "SDCA";
        /// <summary>
        /// Same storage as the License property; it starts as an empty string, not null.
        /// </summary>
        public static string _License = "";//jracerkey返回的密钥
        private static int _TimesToDrive = 1;//重试连接的次数
        private static int _SleepTime = 1000;//Sleep的毫秒数
        private static string _LogStyle = "none";//  file,LogFile.Log或none
        /// <summary>
        /// These three paths have no default and stay null until assigned, so reading
        /// PanReportFile, PanReportMenuTreeFile or PanTaskFile early can return null.
        /// </summary>
        private static string _PanReportFile;
        private static string _PanReportMenuTreeFile;
        private static string _PanTaskFile;
        private static bool _PanInheritPurview = false;
        /// <summary>
        /// Kept as a string rather than a bool, so besides true and false it can hold the mode
        /// names listed in the trailing comment; callers compare the text themselves.
        /// </summary>
        private static string _GetSequenceByADO = "true";//   ISNULL,TOP,TOP1:用ADO获取序列号(1、ISNULL;2、链接中数量TOP(数量)不够是用ISNULL；3、指定使用TOP);   false:用DataSet获取序列号(Max+1)
        private static string _SystemName = "Ics";
        private static string _GrpCorpName = "";
        private static string _CompanyName = "";
        private static string _Version = "1.0.0";
        /// <summary>
        /// Null by default, unlike most string settings here, which start with a value.
        /// </summary>
        private static string _PanDoesSubstituteCheckCA;  //检查权限时,是否替换掉查看的数据内容
        private static bool _IsDeBug = false;
        /// <summary>
        /// Created once when the type initialises; the CardTrigger setter can swap it for another
        /// instance or for null. Keys use the default case-sensitive string comparer.
        /// </summary>
        private static Dictionary<string, string> _CardTrigger = new Dictionary<string, string>();
        /// <summary>
        /// Null until a caller assigns a delegate; invoking it before then throws
        /// NullReferenceException.
        /// </summary>
        public static Func<string, object> GetObjectDef;
        /// <summary>
        /// These three public fields have no property wrapper and start as null.
        /// </summary>
        public static string DefaultPassword;
        public static string UploadsPath;
        public static string Operations;
        /// <summary>
        /// 用户权限
        /// </summary>
        public static int Permission
        {
            get
            {
                return PanEnvironment._Permission;
            }
            set
            {
                PanEnvironment._Permission = value;
            }
        }
        public static string PanCAType
        {
            get
            {
                return PanEnvironment._PanCAType;
            }
            set
            {
                PanEnvironment._PanCAType = value;
            }
        }

        public static String License
        {
            get
            {
                return PanEnvironment._License;
            }
            set
            {
                PanEnvironment._License = value;
            }
        }

        /// <summary>
        /// 重试连接的次数
        /// </summary>
        public static int TimesToDrive
        {
            get
            {
                return PanEnvironment._TimesToDrive;
            }
            // Stored without a range check, so zero or negative counts pass through to whoever
            // reads them.
            set
            {
                PanEnvironment._TimesToDrive = value;
            }
        }

        /// <summary>
        /// Sleep的毫秒数
        /// </summary>
        public static int SleepTime
        {
            get
            {
                return PanEnvironment._SleepTime;
            }
            // Any int is accepted here, including zero and negatives.
            set
            {
                PanEnvironment._SleepTime = value;
            }
        }

        public static string LogStyle
        {
            get
            {
                return PanEnvironment._LogStyle;
            }
            set
            {
                PanEnvironment._LogStyle = value;
            }
        }

        public static string PanReportFile
        {
            get
            {
                return PanEnvironment._PanReportFile;
            }
            set
            {
                PanEnvironment._PanReportFile = value;
            }
        }


        public static string PanReportMenuTreeFile
        {
            get
            {
                return PanEnvironment._PanReportMenuTreeFile;
            }
            set
            {
                PanEnvironment._PanReportMenuTreeFile = value;
            }
        }

        /// <summary>
        /// 任务时间d
        /// </summary>
        public static decimal TaskTime
        {
            get
            {
                return PanEnvironment._TaskTime;
            }
            set
            {
                PanEnvironment._TaskTime = value;
            }

        }

        ///// <summary>
        ///// 任务类型
        ///// </summary>
        public static string TaskLogStyle
        {
            get
            {
                return PanEnvironment._TaskLogStyle;
            }
            set
            {
                PanEnvironment._TaskLogStyle = value;
            }
        }

        /// <summary>
        /// 任务级别
        /// </summary>
        public static int TaskLogLevel
        {
            get
            {
                return PanEnvironment._TaskLogLevel;
            }
            set
            {
                PanEnvironment._TaskLogLevel = value;
            }
        }
        ///// <summary>
        ///// 任务配置文件
        ///// </summary>
        public static string PanTaskFile
        {
            get
            {
                return PanEnvironment._PanTaskFile;
            }
            set
            {
                PanEnvironment._PanTaskFile = value;
            }
        }

        ///// <summary>
        ///// 是否继承权限
        ///// </summary>
        public static bool PanInheritPurview
        {
            get
            {
                return PanEnvironment._PanInheritPurview;
            }
            set
            {
                PanEnvironment._PanInheritPurview = value;
            }
        }


        /// <summary>
        /// 获取序列的方式
        /// </summary>
        public static string GetSequenceByADO
        {
            get
            {
                return PanEnvironment._GetSequenceByADO;
            }
            set
            {
                PanEnvironment._GetSequenceByADO = value;
            }
        }


        /// <summary>
        /// 参照类型替换
        /// </summary>
        public static string PanDoesSubstituteCheckCA
        {
            get
            {
                return PanEnvironment._PanDoesSubstituteCheckCA;
            }
            set
            {
                PanEnvironment._PanDoesSubstituteCheckCA = value;
            }
        }

        /// <summary>
        /// 系统名称
        /// </summary>
        public static string SystemName
        {
            get
            {
                return PanEnvironment._SystemName;
            }
            // Also changes ProjectPath, which reads this value on every access.
            set
            {
                PanEnvironment._SystemName = value;
            }
        }

        public static string GrpCorpName
        {
            get
            {
                return PanEnvironment._GrpCorpName;
            }
            set
            {
                PanEnvironment._GrpCorpName = value;
            }
        }

        /// <summary>
        /// Root folder shared by all systems, computed on every read rather than cached; with a
        /// base directory of C:\app\ it returns C:\app\WebPage\Project.
        /// </summary>
        public static string ProjectPublicPath
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebPage", "Project");
            }
        }

        /// <summary>
        /// Adds SystemName under the ProjectPublicPath folders, so the default Ics gives
        /// C:\app\WebPage\Project\Ics, and changing SystemName changes the next result. A null
        /// SystemName makes Path.Combine throw ArgumentNullException, and a rooted SystemName
        /// replaces the whole base.
        /// </summary>
        public static string ProjectPath
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebPage", "Project",SystemName);
            }
        }

        public static string CompanyName
        {
            get
            {
                return PanEnvironment._CompanyName;
            }
            set
            {
                PanEnvironment._CompanyName = value;
            }
        }

        public static string Version
        {
            get
            {
                return PanEnvironment._Version;
            }
            set
            {
                PanEnvironment._Version = value;
            }
        }
        public static bool IsDeBug
        {
            get
            {
                return PanEnvironment._IsDeBug;
            }
            set
            {
                PanEnvironment._IsDeBug = value;
            }
        }

        public static Dictionary<string, string> CardTrigger
        {
            get
            {
                return PanEnvironment._CardTrigger;
            }
            // Replaces the shared dictionary reference: code that kept the old instance keeps
            // seeing its entries, and assigning null makes later reads return null.
            set
            {
                PanEnvironment._CardTrigger = value;
            }
        }
    }
}
