/*
 * Links After_EngageOnWayInfo rows to an After_ResearchFundsCL record, telling them apart from the
 * engage records in the same table by DOCTABLENAME. On insert with a BeforeCLID, the current
 * user's pending rows for that Before_ResearchFundsCL document receive the new ID; on delete, the
 * rows carrying the ID are removed. Exceptions are caught, their message goes to Message, and
 * false is returned. The update hooks return true without acting.
 */
using VelnoNor.Attributes;
using PanServerExternalFunction;
using PanSchema.DomainObject;
using VelnoNor.ExternalServiceInterface;
using System;
using System.Data;

namespace ValteRen
{
    [ValteRenClass("After_ResearchFundsCL")]
    public class After_ResearchFundsCL : SyviVo
    {
        public bool AfterInsert()
        {
            try
            {
                AFTER_RESEARCHFUNDSCL newCL = (AFTER_RESEARCHFUNDSCL)CurrentDataObj;
                decimal currentUserID = RunServerFunction.CurrentUserID;
                // No BeforeCLID means no before-document rows to claim, so the insert succeeds
                // without an update.
                if (!newCL.BeforeCLID.HasValue)
                    return true;
                decimal beforeCLID = newCL.BeforeCLID.Value;

                decimal newCLID = newCL.ID;
                // Only rows with a negative AFTERENGAGECLID, the ResearchFunds table names and the
                // current user as creator are updated, so rows already attached or owned by others
                // keep their value.
                string sql = string.Format(@"update After_EngageOnWayInfo set AFTERENGAGECLID={0} 
where AFTERENGAGECLID<0 and  DOCTABLENAME = 'After_ResearchFundsCL' and BEFOREDOCTABLENAME = 'Before_ResearchFundsCL'  and BEFOREDOCID ={1} and CREATEUSERID ={2} "
                    , newCLID, beforeCLID, currentUserID);
                RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql);

                return true;
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return false;
            }
        }

        public bool BeforeUpdate()
        {

            return true;
        }

        public bool AfterUpdate()
        {
            return true;
        }

        public bool BeforeDelete()
        {
            try
            {
                AFTER_RESEARCHFUNDSCL newCL = (AFTER_RESEARCHFUNDSCL)CurrentDataObj;
                decimal currentUserID = RunServerFunction.CurrentUserID;
                decimal newCLID = newCL.ID;
                // The DOCTABLENAME filter keeps an engage record with the same numeric ID from
                // losing its rows.
                string sql = "delete After_EngageOnWayInfo where AFTERENGAGECLID = " + newCLID + " and  DOCTABLENAME = 'After_ResearchFundsCL'";
                RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql);
                return true;
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return false;
            }
        }
    }
}
