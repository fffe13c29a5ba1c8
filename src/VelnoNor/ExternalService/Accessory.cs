/*
 * Maps attachment rows in the attacher table to file paths and passes count and delete requests to
 * server stubs. Both lookups read cardname, docname and datemark and send each row through
 * GetFilePath(DataRow), which builds the path with the string overload. The services and user
 * session come from ExternalServiceBase.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using AlveLix;
using VelnoNor.Service;

namespace VelnoNor.ExternalService
{
    /// <summary>
    /// 附件服务：附件存放于 上传目录\表单名\yyyyMM\文件名_yyyyMMddHHmmss
    /// </summary>
    public class Accessory : ExternalServiceBase, VelnoNor.ExternalServiceInterface.AccessoryInterface
    {
        /// <summary>
        /// A stored datemark must match this pattern exactly, or ParseExact throws FormatException.
        /// </summary>
        private const string DateMarkFormat = "yyyy-MM-dd HH:mm:ss";

        public Accessory(RunServerFunctionClass serverFunctionObject)
            : base(serverFunctionObject)
        {

        }

        public string[] GetFilePath(decimal recordID, string cardName, string filterType, string filterValue)
        {
            // The parameter marker comes from DBFunction, so the same SQL text matches the
            // placeholder syntax of the configured database.
            string prefix = ServerFunctionObject.DBFunction.GetParameterPrefix();
            // Rows marked discard = 'Y' are left out, and a null discard counts as kept. Ordering
            // by id returns paths in record order, and no match gives an empty array.
            string sql = "select cardname,docname,datemark from attacher where cardname=" + prefix + "CardName and recordid=" + prefix + "RecordID"
                + " and filtertype=" + prefix + "FilterType and filtervalue=" + prefix + "FilterValue and (discard is null or discard<>'Y') order by id";
            Spring.Data.Common.IDbParameters parms = Utils.ParamUtil.getDbParameters();
            parms.Add("CardName", DbType.String).Value = cardName;
            parms.Add("RecordID", DbType.Decimal).Value = recordID;
            parms.Add("FilterType", DbType.String).Value = filterType;
            parms.Add("FilterValue", DbType.String).Value = filterValue;
            DataTable dt = ServerFunctionObject.serviceStub.DomainDao.selectSqlWithoutCheck(sql, parms).Tables[0];
            string[] result = new string[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                result[i] = GetFilePath(dt.Rows[i]);
            }
            return result;
        }

        public int GetTotalAttacher(decimal recordID, string cardName)
        {
            // The invariant culture keeps the id free of culture-specific separators.
            return ServerFunctionObject.serviceStub.GetTotalAttacher(UserSession, recordID.ToString(CultureInfo.InvariantCulture), cardName);
        }

        public string GetFilePath(string CardName, string DateMark, string FileName)
        {
            string dateMark = DateTime.ParseExact(DateMark, DateMarkFormat, CultureInfo.InvariantCulture).ToString("yyyyMMddHHmmss");
            // The first six characters of the 14-digit stamp are the year and month, which name
            // the folder. The whole stamp is appended to the file name, so the same document name
            // uploaded at different seconds maps to different files.
            return Path.Combine(PanEnvironment.UploadsPath, CardName, dateMark.Substring(0, 6), FileName + "_" + dateMark);
        }

        public string GetFilePath(decimal accessoryId)
        {
            // Unlike the record lookup, this query does not filter out discarded rows, and an
            // unknown id throws.
            string sql = "select cardname,docname,datemark from attacher where id=" + accessoryId.ToString(CultureInfo.InvariantCulture);
            DataTable dt = ServerFunctionObject.serviceStub.DomainDao.selectSqlWithoutCheck(sql, null).Tables[0];
            if (dt.Rows.Count == 0)
            {
                throw new Exception("找不到附件:" + accessoryId.ToString(CultureInfo.InvariantCulture));
            }
            return GetFilePath(dt.Rows[0]);
        }

        private string GetFilePath(DataRow attacher)
        {
            return GetFilePath(attacher["cardname"].ToString(), attacher["datemark"].ToString(), attacher["docname"].ToString());
        }

        public void DeleteAccessory(decimal accessoryId)
        {
            // The stub receives the current user session along with the attachment id.
            ServerFunctionObject.attacherStub.DeleteAccessory(UserSession, accessoryId);
        }
    }
}
