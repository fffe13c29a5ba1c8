/*
 * Exposes HTTP actions that each build their own RunServerFunctionClass with a hard-coded
 * PanSession, run fixed SQL through its DBFunction, and return a HybridDictionary holding a
 * "success" flag plus either "data" or "message". GetMenus reads role-menu rows into Menu objects
 * and logs the outcome. EncryptUserInfo and EncryptUserIDsInfo rewrite D_USER columns with
 * DES-encrypted values, and use IsDesEncrypted so that values which already decrypt are not
 * encrypted again. EncryptUserInfoTest only reads: it encrypts the backup columns again and
 * reports rows whose current values differ. Exceptions inside the query loops are caught and
 * returned in the result rather than thrown.
 */
using VelnoNor.FileManipuLation;
using VelnoNor.Models;
using VelnoNor.Service;
using AlveLix;
using LogHelper = AlveLix.LogHelper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web.Http;

namespace VelnoNor.Controllers
{
    public class TestController : BaseApiController
    {
        [System.Web.Http.HttpGet]
        public IList<string> GetObjects()
        {
            // Returns the object definition names of the ServiceObjectFactory application context
            // as they are.
            return ServiceObjectFactory.ApplicationContext.GetObjectDefinitionNames();
        }

        [System.Web.Http.HttpGet]
        public HybridDictionary GetMenus()
        {
            var result = new HybridDictionary();
            var service = new RunServerFunctionClass();
            service.UserSession = new PanSession("admin", "0", "admin", "001", "0", "001", "", DateTime.Now);

            string funName = "dbo.fun_getPYShort";
            // On Oracle the function is called without the dbo. schema prefix; every other DBType
            // keeps dbo.fun_getPYShort.
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                funName = "fun_getPYShort";
            }
            // The function name is placed into the select so each row gets an extra zjm column;
            // only menus linked to role id 0 are returned, deduplicated by distinct and ordered by
            // sortby.
            string str = string.Format(@"select distinct m.*,{0}(m.ITEMNAME) as zjm from AD_ROLEMENU r left join ad_menuitem m
                                        on m.id = r.MENUITEMNAME_XID
                                        where r.rolename_xid in(0) 
                                        order by sortby", funName);

            try
            {
                // Only the first table of the result set is read; with no rows the list stays
                // empty and the call still reports success with zero menus.
                var dt = service.DBFunction.DataSetCreate(CommandType.Text, str).Tables[0];

                var list = new List<Menu>();
                foreach (DataRow dr in dt.Rows)
                {
                    var menu = new Menu();
                    // DBNull fields become empty strings through ToString, so a missing value
                    // yields "" rather than null.
                    menu.executiveId = dr["EXECUTIVEID"].ToString();
                    menu.name = dr["ITEMNAME"].ToString();
                    menu.id = dr["ID"].ToString();
                    menu.icon = dr["IMAGENAME"].ToString();
                    menu.pId = dr["PARENTITEMNAME_XID"].ToString();
                    menu.code = dr["ITEMCODE"].ToString();
                    // zjm is lower-cased, unlike the other fields, which are copied as read.
                    menu.zjm = dr["zjm"].ToString().ToLower();
                    list.Add(menu);
                }
                result.Add("success", true);
                result.Add("data", list);

                // Success is logged under the TimeOut category with the current time and the
                // number of menus read.
                LogHelper.TextLogger.WriteLog("TimeOut", string.Format(@"状态：成功；时间：{0}；菜单数：{1}", DateTime.Now, list.Count()));
            }
            catch (Exception ex)
            {
                // On failure no "data" key is set; the caller gets the exception message instead,
                // and the same message is written to the log.
                result.Add("success", false);
                result.Add("message", ex.Message);

                LogHelper.TextLogger.WriteLog("TimeOut", string.Format(@"状态：失败；时间：{0}；信息：{1}", DateTime.Now, ex.Message));
            }
            return result;
        }

        [System.Web.Http.HttpGet]
        [System.Web.Http.HttpPost]
        public HybridDictionary EncryptUserInfo()
        {
            var result = new HybridDictionary();
            var service = new RunServerFunctionClass();
            service.UserSession = new PanSession("admin", "0", "admin", "001", "0", "001", "", DateTime.Now);

            string str = "select * from D_USER u ";

            try
            {
                // All D_USER rows are read at once and then updated one at a time.
                var userdt = service.DBFunction.DataSetCreate(CommandType.Text, str).Tables[0];

                foreach (DataRow dr in userdt.Rows)
                {
                    string id = dr["ID"].ToString();
                    string phone = dr["MOBILEPHONE"].ToString();
                    string code = dr["PUBLICCODE"].ToString();
                    // Empty values are left as they are, and values that already decrypt are not
                    // encrypted again, so running this action twice stores the same data as
                    // running it once.
                    if (phone.Length > 0 && !IsDesEncrypted(phone))
                    {
                        phone = StringDesEncryptDecrypt.DesEncrypt(phone);
                    }
                    if (code.Length > 0 && !IsDesEncrypted(code))
                    {
                        code = StringDesEncryptDecrypt.DesEncrypt(code);
                    }

                    // Every row is written back, even when neither value changed.
                    string upsql = "update D_User set mobilePhone='" + phone + "',publicCode='" + code + "' where id=" + id;
                    // Each update runs on its own, so if one throws, the rows already updated stay
                    // changed while the response reports failure.
                    service.DBFunction.ExecuteNonQuery(CommandType.Text, upsql);
                }

                result.Add("success", true);
                result.Add("data", null);
            }
            catch (Exception ex)
            {
                result.Add("success", false);
                result.Add("message", ex.Message);
            }
            return result;
        }

        [System.Web.Http.HttpGet]
        [System.Web.Http.HttpPost]
        public HybridDictionary EncryptUserInfoTest()
        {
            var result = new HybridDictionary();
            var service = new RunServerFunctionClass();
            service.UserSession = new PanSession("admin", "0", "admin", "001", "0", "001", "", DateTime.Now);

            string str = "select * from D_USER u ";

            try
            {
                var userdt = service.DBFunction.DataSetCreate(CommandType.Text, str).Tables[0];

                var hd = new HybridDictionary();

                foreach (DataRow dr in userdt.Rows)
                {
                    string id = dr["ID"].ToString();
                    string name = dr["NAME"].ToString();
                    string phone = dr["MOBILEPHONE"].ToString();
                    string code = dr["PUBLICCODE"].ToString();

                    // The _BAK columns hold the values to check against; a field whose backup is
                    // empty is skipped for that row.
                    string phone_bak = dr["MOBILEPHONE_BAK"].ToString();
                    string code_bak = dr["PUBLICCODE_BAK"].ToString();
                    if (phone_bak.Length > 0)
                    {
                        string phone1 = StringDesEncryptDecrypt.DesEncrypt(phone_bak);
                        // Example: if backup 123 encrypts to X but MOBILEPHONE holds Y, the row
                        // with ID 7 adds key 7_MobilePhone with the value name:123 Y X.
                        if (phone1 != phone)
                        {
                            // HybridDictionary.Add throws on a repeated key, so two rows with the
                            // same ID would stop the loop and return failure.
                            hd.Add(id + "_MobilePhone", name + ":" + phone_bak + " " + phone + " " + phone1);
                        }
                    }
                    if (code_bak.Length > 0)
                    {
                        string code1 = StringDesEncryptDecrypt.DesEncrypt(code_bak);
                        if (code1 != code)
                        {
                            hd.Add(id + "_PublicCode", name + ":" + code_bak + " " + code + " " + code1);
                        }
                    }
                }

                result.Add("success", true);
                // data holds only the mismatches, so an empty dictionary means every nonempty
                // backup encrypts to its current value.
                result.Add("data", hd);
            }
            catch (Exception ex)
            {
                result.Add("success", false);
                result.Add("message", ex.Message);
            }
            return result;
        }

        [System.Web.Http.HttpGet]
        [System.Web.Http.HttpPost]
        public HybridDictionary EncryptUserIDsInfo()
        {
            var result = new HybridDictionary();
            var service = new RunServerFunctionClass();
            service.UserSession = new PanSession("admin", "0", "admin", "001", "0", "001", "", DateTime.Now);

            string str = "select * from D_USER u ";

            try
            {
                var userdt = service.DBFunction.DataSetCreate(CommandType.Text, str).Tables[0];

                foreach (DataRow dr in userdt.Rows)
                {
                    string id = dr["ID"].ToString();
                    string IDs = dr["IDS"].ToString();
                    // Follows the same rule as the phone and code columns: empty values and values
                    // that already decrypt are kept unchanged.
                    if (IDs.Length > 0 && !IsDesEncrypted(IDs))
                    {
                        IDs = StringDesEncryptDecrypt.DesEncrypt(IDs);
                    }

                    string upsql = "update D_User set IDs='" + IDs + "' where id=" + id;
                    // Every row is rewritten, and updates made before an exception are not undone.
                    service.DBFunction.ExecuteNonQuery(CommandType.Text, upsql);
                }

                result.Add("success", true);
                result.Add("data", null);
            }
            catch (Exception ex)
            {
                result.Add("success", false);
                result.Add("message", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 值是否已是加密结果（能解密即已加密，重复执行时不再加密）
        /// </summary>
        private static bool IsDesEncrypted(string value)
        {
            try
            {
                // The decrypted text is discarded; only whether DesDecrypt throws matters.
                StringDesEncryptDecrypt.DesDecrypt(value);
                return true;
            }
            catch (Exception)
            {
                // Any exception, whatever its type, is read as the value not yet being encrypted.
                return false;
            }
        }
    }
}
