/*
 * Fans a notice publish row marked for all users out into one ad_noticePublish row per user whose
 * isvisiable is 'Y'. Each new row has toalluser and confirmsign set to 'N' and the same
 * SheetPointer_xID. Ids are taken as a block starting at ad_sequence's currentnext, and the
 * inserts are sent in batches as PL/SQL begin … end blocks. Afterwards the sequence is moved past
 * the block and the source row's ToAllUser is set to "N".
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using PanServerExternalFunction;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.Attributes;

using PanSchema.DomainObject;

using Oracle.ManagedDataAccess.Client;

namespace ValteRen
{
    /// <summary>
    /// 通知单发布，设置发布范围内容
    /// </summary>
    [ValteRenClass("AD_NoticePublish")]
    public class AD_NoticePublish : SyviVo
    {
        public bool AfterInsert()
        {
            // Reloads the record by CurrentRecordID rather than casting CurrentDataObj; if nothing
            // is found, or ToAllUser is anything but "Y", no fan-out happens.
            AD_NOTICEPUBLISH publish = (AD_NOTICEPUBLISH)RunServerFunction.DBFunction.Select("AD_NOTICEPUBLISH", CurrentRecordID);
            if (publish != null && publish.ToAllUser == "Y")
            {
                return DealAllUser(publish);
            }

            return true;
        }

        /// <summary>
        /// 全员处理
        /// </summary>
        /// <param name="publish"></param>
        /// <returns></returns>
        private bool DealAllUser(AD_NOTICEPUBLISH publish)
        {
            DataTable userList = RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text,
                string.Format(@"select ID from d_User where isvisiable='Y'")).Tables[0];
            // With no visible users, nothing is inserted and neither the sequence nor the flag
            // changes, yet the result is still true.
            if (userList.Rows.Count > 0)
            {
                StringBuilder builder = new StringBuilder();
                // The unbox cast needs the scalar to arrive as a decimal; row i then gets id
                // baseID + i.
                decimal baseID = (decimal)RunServerFunction.DBFunction.ExecuteScalar(System.Data.CommandType.Text,
                string.Format(@"select currentnext from ad_sequence where name='AD_NOTICEPUBLISH'"));

                for (int i = 0; i < userList.Rows.Count; i++)
                {
                    builder.AppendFormat(@"insert into ad_noticePublish(ID,to_usercode_xid,toalluser,confirmsign,sheetpointer_xid)
values({0}, {1}, 'N', 'N',{2});", baseID + i, Convert.ToDecimal(userList.Rows[i]["ID"]), publish.SheetPointer_xID);
                    
                    // Flushes when i is 0, 300, 600… and at the last row. With 701 users the
                    // blocks hold row 0 alone, then rows 1–300, 301–600 and 601–700; with 5 users
                    // they hold row 0, then rows 1–4.
                    if (i%300 == 0 || i == userList.Rows.Count - 1)
                    {
                        RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, "begin " + builder.ToString() + " end; ");
                        builder.Clear();
                    }
                }
                // Sets currentnext to baseID plus the user count, one past the last id handed out.
                RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text,
                    string.Format(@"update ad_sequence set currentnext={0} where name='AD_NOTICEPUBLISH'", baseID + userList.Rows.Count));
                // Clearing the flag leaves the source row no longer marked as addressed to all
                // users once its per-user rows exist.
                publish.ToAllUser = "N";
                RunServerFunction.DBFunction.Update(publish);
            }
            return true;
        }
    }
}
