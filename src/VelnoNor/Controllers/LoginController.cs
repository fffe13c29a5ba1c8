/*
 * Exposes login-related POST endpoints that return R results: client settings read from app
 * config, a connectivity probe, two token logins, a check for a pending verification code, and a
 * password reset checked against the last six characters of the stored ID number. Both logins pass
 * credentials to RunServerFunctionClass.Login2 with the current HttpContext, which writes out the
 * token. The session key VerificationCode links the endpoints: while it is set, Login2 demands a
 * matching code and isNeedVerificationCode reports true, and a successful Login2 clears it. Login
 * turns every failure into an error result, while Login2 throws instead.
 */
using Newtonsoft.Json.Linq;
using VelnoNor.FileManipuLation;
using VelnoNor.Service;
using AlveLix;
using AlveLix.LogHelper;
using System;
using System.Collections;
using System.Configuration;
using System.Web;
using System.Web.Http;

namespace VelnoNor.Controllers
{
    public class LoginController : ApiController
    {
        [HttpPost]
        public R getDefaultSetting()
        {
            Hashtable ht = new Hashtable();
            // A missing setting converts to false; any value that is present must read as true or
            // false.
            bool nengzhuce = Convert.ToBoolean(ConfigurationManager.AppSettings.Get("nengzhuce"));
            bool bEncrypt = Convert.ToBoolean(ConfigurationManager.AppSettings.Get("bEncrypt"));
            ht.Add("nengzhuce", nengzhuce);
            ht.Add("serviceBaseUrl",ConfigurationManager.AppSettings.Get("serviceBaseUrl"));
            ht.Add("bEncrypt", bEncrypt);
            return R.Success(ht);
        }

        [HttpPost]
        public R ConnectionTest()
        {
            return R.Success();
        }

        [HttpPost]
        public R Login(JObject parma)
        {
            try
            {
                // A missing key makes GetValue return null, so ToString throws; the catch below
                // turns that, like any other exception, into the same failure result.
                string userCode = parma.GetValue("account").ToString();
                string password = parma.GetValue("password").ToString();
                RunServerFunctionClass rf = new RunServerFunctionClass(HttpContext.Current);
                string token = "";
                if (!rf.Login2(userCode, password, out token))
                {
                    return R.Error("登录失败", null);
                }
                return R.Success().Put("token", token);
            }
            catch (Exception)
            {
                return R.Error("登录失败", null);
            }
        }

        [HttpPost]
        public R isNeedVerificationCode()
        {
            // This is true only while a code is stored in the session.
            bool isNeed = HttpContext.Current.Session["VerificationCode"] != null;
            return R.Success(isNeed);
        }

        /// <summary>
        /// 忘记密码
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R ResetPassword(JObject param)
        {
            // ids carries the six characters to check, and code is either the user's code or the
            // full ID number.
            string IDs = param["ids"].ToString();
            string code = param["code"].ToString();

            IDs = IDs.Trim();
            code = code.Trim();

            Hashtable reObj = new Hashtable();
            try
            {
                RunServerFunctionClass ormObj = new RunServerFunctionClass();
                ormObj.CreateAnonymousSession();
                // isnull holds the name of the null-replacement function for the database in use,
                // switched to nvl on Oracle.
                string isnull = "isnull";
                if (ormObj.SystemFunction.DBType == PanDataBaseType.ORA)
                {
                    isnull = "nvl";
                }

                // IDsDec holds code in the form stored in the ids column: DES-encrypted when
                // D_user.IDs is an encrypted field, and as typed otherwise.
                string IDsDec = code;
                if (SelvaNo.PanCardStructure.GetCardFieldByName("D_user.IDs").DoesEncrypt)
                    IDsDec = VelnoNor.FileManipuLation.StringDesEncryptDecrypt.DesEncrypt(code);

                // The lookup tries code as a user code first and then as an ID number. Each
                // failure path still returns R.Success, with success false in reObj, and logs the
                // input.
                string IDsNo = (string)ormObj.DBFunction.ExecuteScalar(System.Data.CommandType.Text, string.Format("select {1}(ids,'') from d_user where code='{0}'", code.Replace("'", "''"), isnull));
                if (string.IsNullOrWhiteSpace(IDsNo))
                {
                    IDsNo = (string)ormObj.DBFunction.ExecuteScalar(System.Data.CommandType.Text, string.Format("select {1}(ids,'') from d_user where ids='{0}'", IDsDec.Replace("'", "''"), isnull));
                    if (string.IsNullOrWhiteSpace(IDsNo))
                    {
                        reObj.Add("success", false);
                        reObj.Add("message", "用户不存在或者未维护身份证号！");
                        TextLogger.WriteLog("ResetPassword", "重置失败，工号或身份证号:" + code);

                        return R.Success(reObj);
                    }
                }

                // The stored ID is decrypted first, so that its plain last six characters are
                // compared.
                if (SelvaNo.PanCardStructure.GetCardFieldByName("D_user.IDs").DoesEncrypt)
                    IDsNo = VelnoNor.FileManipuLation.StringDesEncryptDecrypt.DesDecrypt(IDsNo);

                if (IDsNo.Length < 6)
                {
                    reObj.Add("success", false);
                    reObj.Add("message", "身份证号格式错误，请联系管理人员修改！");
                    TextLogger.WriteLog("ResetPassword", "重置失败，工号或身份证号:" + code);

                    return R.Success(reObj);
                }
                // For a stored value ending in abc123, ids must be exactly abc123 after trimming,
                // case included.
                string IDsLast = IDsNo.Substring(IDsNo.Length - 6);

                if (IDsLast != IDs)
                {
                    reObj.Add("success", false);
                    reObj.Add("message", "身份证号后六位错误！");
                    TextLogger.WriteLog("ResetPassword", "重置失败，工号或身份证号:" + code);
                    return R.Success(reObj);
                }
                // The DES-encrypted default password is written to the row matched by user code;
                // if that changes no row, it is written to the row matched by the encrypted ID.
                string defaultPwd = StringDesEncryptDecrypt.DesEncrypt(PanEnvironment.DefaultPassword);
                int cnt = ormObj.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, string.Format("update d_user set password='{0}' where code='{1}'", defaultPwd, code.Replace("'", "''")));
                if (cnt == 0)
                {
                    cnt = ormObj.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, string.Format("update d_user set password='{0}' where ids='{1}'", defaultPwd, IDsDec.Replace("'", "''")));
                    if (cnt == 0)
                    {
                        reObj.Add("success", false);
                        reObj.Add("message", "重置密码失败，请稍后再试！");
                        TextLogger.WriteLog("ResetPassword", "重置失败，工号或身份证号:" + code);

                        return R.Success(reObj);
                    }
                }


                reObj.Add("success", true);
                reObj.Add("message", "您的密码已重置成功，重置后的密码为" + PanEnvironment.DefaultPassword + "<br/>请及时修改默认密码！");
            }
            catch (Exception ex)
            {
                // Exceptions are reported inside reObj as success false with their message, still
                // wrapped in R.Success.
                reObj.Add("success", false);
                reObj.Add("message", ex.Message);
            }

            return R.Success(reObj);

        }

        [DecryptoParam]
        [HttpPost]
        public R Login2(JObject param)
        {
            string userCode = param["userCode"].ToString();
            string password = param["password"].ToString();
            string vCode = param["vCode"].ToString();

            // A code is demanded only while the session holds one. The input is upper-cased and
            // compared with the stored code as it is, so matching ignores case only when the
            // stored code is upper case.
            if (HttpContext.Current.Session["VerificationCode"] != null)
            {
                if (string.IsNullOrWhiteSpace(vCode))
                {
                    // Failures here are thrown rather than returned as R.Error, unlike in Login.
                    throw new Exception("验证码必填!");
                }

                string sCode = HttpContext.Current.Session["VerificationCode"].ToString();
                if (!vCode.ToUpper().Equals(sCode))
                {
                    throw new Exception("验证码错误!");
                }
            }

            string token = "";
            RunServerFunctionClass rf = new RunServerFunctionClass(HttpContext.Current);
            bool ret = rf.Login2(userCode, password,out token);
            if(ret)
            {
                // Clearing the stored code lets later logins skip the check until a new code is
                // stored.
                HttpContext.Current.Session["VerificationCode"] = null;
                return R.Success(token);
            }
            else
            {
                throw new Exception("登录失败,请检查用户名密码.");
            }
        }
    }
}
