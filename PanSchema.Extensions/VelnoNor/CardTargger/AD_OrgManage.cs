/*
 * Before an AD_OrgManage row is inserted, it refuses the row if another ad_orgManage row for the
 * same OrgID still has hasdo = 'N', returning false with a message naming the record; otherwise
 * the insert goes ahead.
 */
using System.Linq;

using PanServerExternalFunction;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.Attributes;

using PanSchema.DomainObject;

namespace VelnoNor.CardTargger
{
    [ValteRenClass("AD_OrgManage")]
    public class AD_OrgManage : SyviVo
    {
        public bool BeforeInsert()
        {
            PanSchema.DomainObject.AD_ORGMANAGE orgm = (AD_ORGMANAGE)CurrentDataObj;
            // Value throws InvalidOperationException when OrgID is null, so the count check never
            // runs for such a row.
            decimal ORGID = orgm.OrgID.Value;
            //判断是否存在修改但为完结的单据
            object count = RunServerFunction.DBFunction.ExecuteScalar(System.Data.CommandType.Text, "select count(1) from ad_orgManage where orgId="+ ORGID + " and hasdo='N'");
            // The count is compared as text, so any non-zero count blocks the insert.
            if(count.ToString() != "0") {
                Message = "已存在名称为:" + orgm.Name + " 的未处理数据，无法再次添加。";
                return false;
            }
            return true;
        }
    }
}
