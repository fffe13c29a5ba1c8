/*
 * Keeps each fixed asset's state in Rate_AssetInfo in step with asset scrapping detail lines.
 * After insert and after update, the referenced asset's state is set to value code "03". Before
 * update and before delete, it is reset to "01". During an update the previously referenced asset
 * is restored before the current one is marked. ChangeDataStatus looks up the state row by value
 * code under parameter D_AstState.
 */
using System.Linq;
using System.Data;
using PanSchema.DomainObject;
using PanServerExternalFunction;
using VelnoNor.Attributes;
using VelnoNor.ExternalServiceInterface;

namespace ValteRen
{
    /// <summary>
    /// 固定资产报废单明细
    /// </summary>
    [ValteRenClass("Rate_AssetScrapL")]
    public class Rate_AssetScrapL : SyviVo
    {
        public bool AfterInsert()
        {
            return ChangeDataStatus("03", "更新数据状态失败(i)！");
        }

        public bool BeforeUpdate()
        {
            return ChangeDataStatus("01", "还原数据状态失败(u)！");
        }

        public bool AfterUpdate()
        {
            return ChangeDataStatus("03", "更新数据状态失败(u)！");
        }

        public bool BeforeDelete()
        {
            return ChangeDataStatus("01", "还原数据状态失败(d)！");
        }

        public bool ChangeDataStatus(string statuscode, string errMsg)
        {
            string ssql = @" update  Rate_AssetInfo
 set AssetState_xID=c.id 
 from  Rate_AssetScrapL a,d_parameter_line c,d_parameter d
 where c.sheetpointer_xID = d.id 
and d.parametercode='D_AstState' and c.valuecode='" + statuscode + @"' 
and Rate_AssetInfo.id = a.AssetNo_xID and a.id="
                + CurrentRecordID.ToString();
            int iResu = RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, ssql);
            // No updated row means the detail line, its asset or the state code was not found. The
            // hook then returns false with the caller's message.
            if (iResu < 1)
            {
                this.Message = errMsg;
                return false;
            }
            return true;
        }
    }
}
