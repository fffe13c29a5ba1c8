/*
 * Keeps the IsSplit flag on the Rate_BudgetSplitAccount row named by this record's SplitCode_xid.
 * The flag is set to 'Y' after an insert or update and to 'N' before an update or delete. Because
 * the update hooks come in a pair, a changed SplitCode_xid clears the flag on the old account and
 * sets it on the new one. None of these methods catch exceptions, so a missing card row or a
 * failed statement propagates to the caller.
 */
using System.Data;
using System.Data.OleDb;
using PanServerExternalFunction;
using AlveLix;
using VelnoNor.Attributes;
using VelnoNor.Core;
using PanSchema.DomainObject;
using VelnoNor.ExternalServiceInterface;

namespace ValteRen
{
    [ValteRenClass("Rate_BudgetTopicWBDZ")]
	public class Rate_BudgetTopicWBDZ: SyviVo 
    {
        public bool AfterInsert()
     {
                DataRow cardData = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetTopicWBDZ", CurrentRecordID).Rows[0];
                 string splitCode = cardData["SplitCode_xid"].ToString();
                // An empty SplitCode_xid produces "where id=" with no value, and the statement
                // fails.
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_BudgetSplitAccount set IsSplit='Y' where id=" + splitCode);
             return true;
        }
        public bool BeforeUpdate()
        
        {
                DataRow cardData = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetTopicWBDZ", CurrentRecordID).Rows[0];
                string splitCode = cardData["SplitCode_xid"].ToString();
                // Clears the flag on the account that is linked before the change, and AfterUpdate
                // then marks whichever account is linked afterwards.
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_BudgetSplitAccount set IsSplit='N' where id=" + splitCode);
            return true;
            
       }
        public bool AfterUpdate()
        {

            DataRow cardData = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetTopicWBDZ", CurrentRecordID).Rows[0];
            string splitCode = cardData["SplitCode_xid"].ToString();
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_BudgetSplitAccount set IsSplit='Y' where id=" + splitCode);
           
            return true;
        }
       
        public bool BeforeDelete()
        {

            DataRow cardData = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetTopicWBDZ", CurrentRecordID).Rows[0];
            string splitCode = cardData["SplitCode_xid"].ToString();
            // Clears the flag before the link record is removed, while SplitCode_xid can still be
            // read.
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_BudgetSplitAccount set IsSplit='N' where id=" + splitCode);
         
            return true;
        }

    }
}
