using System.Data;
using System.Data.OleDb;
using PanServerExternalFunction;
using AlveLix;
using AlveLix.PanExpression;
using AlveLix.PanMapping;
using AlveLix.PanServerConfig;
using AlveLix.PanSQLConfigInfo;
using VelnoNor.Attributes;
using VelnoNor.Core;
using PanSchema.Converter;
using PanSchema.Exceptions;
using PanSchema.DomainObject;
using VelnoNor.ExternalServiceInterface;
using PanSchema.ExtendDataSet;
using PanSchema.ValueConverter;
using PanServer.ExtendService;
using PanServer.Services;
using PanServer.Core.Function;
using PanServer.Core.Cluster;
using PanServer.Core;
using PanSchema.DBContext;

namespace ValteRen
{
    [ValteRenClass("Rate_BudgetTopicWBDZ")]
	public class Rate_BudgetTopicWBDZ: SyviVo 
    {
        public bool AfterInsert()
     {
                DataRow cardData = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetTopicWBDZ", CurrentRecordID).Rows[0];
                 string splitCode = cardData["SplitCode_xid"].ToString();
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_BudgetSplitAccount set IsSplit='Y' where id=" + splitCode);
             return true;
        }
        public bool BeforeUpdate()
        
        {
                DataRow cardData = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetTopicWBDZ", CurrentRecordID).Rows[0];
                string splitCode = cardData["SplitCode_xid"].ToString();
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
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_BudgetSplitAccount set IsSplit='N' where id=" + splitCode);
         
            return true;
        }

    }
}
