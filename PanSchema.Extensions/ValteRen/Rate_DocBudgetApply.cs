/*
 * Runs a named executive for the main document that this budget-apply record points to, and does
 * so around each update. Both hooks look up the ad_checkdoc row for that document joined to the
 * ad_node of its next node. They act only when the node type is "Normal" and the document type is
 * none of three excluded types. BeforeUpdate runs "作废单据预算返还2" and AfterUpdate runs "预算申请扣减2_程序",
 * each given the document type and MainDocID. BeforeUpdate turns errors into a false return, while
 * AfterUpdate lets them propagate.
 */
using System; 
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
    [ValteRenClass("Rate_DocBudgetApply")]
	public class Rate_DocBudgetApply: SyviVo 
  {

      public bool BeforeUpdate()
      {
          try
          {
              string SystemName = PanEnvironment.SystemName;

              RATE_DOCBUDGETAPPLY docBudgetApply = (RATE_DOCBUDGETAPPLY)RunServerFunction.DBFunction.Select("RATE_DOCBUDGETAPPLY", CurrentRecordID);

              // Has TOP 1 but no ORDER BY, so if several check rows match, which one is used is
              // left to the database.
              string sqla = "select top 1 a.*,b.nodetype from ad_checkdoc a,ad_node b where a.nextnode_xid=b.id and doctablename='" + docBudgetApply.MainDocTableName.Replace("'", "''") + "' and documentid=" + docBudgetApply.MainDocID.ToString() + " ";
              // Oracle has no TOP, so the query is wrapped and limited with rownum.
              if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                  sqla = "select * from (select a.*,b.nodetype from ad_checkdoc a,ad_node b where a.nextnode_xid=b.id and doctablename='" + docBudgetApply.MainDocTableName.Replace("'", "''") + "' and documentid=" + docBudgetApply.MainDocID.ToString() + " ) where rownum <= 1 ";

              DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqla).Tables[0];
              // If no check row matches, Rows[0] throws, and the catch returns false with the
              // exception text.
              string nodetype = dt.Rows[0]["nodetype"].ToString();
              string doctype = dt.Rows[0]["doctype"].ToString();
              // A non-Normal next node or one of these document types skips the executive and lets
              // the update proceed.
              if (nodetype != "Normal" || doctype == "合同审批" || doctype == "采购申请" || doctype == "合同审计")
              {
                  return true;
              }
              else
              {
                  string MainDocID = docBudgetApply.MainDocID.ToString();
                  // This local variable receives the executive's text and hides the inherited
                  // Message. The thrown exception therefore carries fixed text instead of that
                  // output.
                  string Message = string.Empty;

                  // The executive is given two inputs, in this order: the document type and then
                  // the main document ID.
                  object[] inputparams = new object[2];
                  object[] outputparams = new object[0];
                  inputparams[0] = doctype;
                  inputparams[1] = MainDocID;
                  if (RunServerFunction.SystemFunction.RunExecutive("作废单据预算返还2", ref inputparams, ref outputparams, ref Message))
                  {

                  }
                  else
                  {
                      // Throwing routes the failure into the catch, which sets the inherited
                      // Message and returns false so the update is rejected.
                      throw new Exception("处理功能作废单据预算支付返还执行失败");
                  }
                  return true;
              }
          }
          catch (Exception e)
          {
              Message = e.Message;
              return false;
          }
      }
      /// <summary>
      /// Repeats the BeforeUpdate lookup after the update but has no try/catch. A missing check row
      /// or a failed executive therefore surfaces as an exception rather than a false return.
      /// </summary>
      public bool AfterUpdate()
      {
          string SystemName = PanEnvironment.SystemName;

          RATE_DOCBUDGETAPPLY docBudgetApply = (RATE_DOCBUDGETAPPLY)RunServerFunction.DBFunction.Select("RATE_DOCBUDGETAPPLY", CurrentRecordID);

          string sqla = "select top 1 a.*,b.nodetype from ad_checkdoc a,ad_node b where a.nextnode_xid=b.id and doctablename='" + docBudgetApply.MainDocTableName.Replace("'", "''") + "' and documentid=" + docBudgetApply.MainDocID.ToString() + " ";
          if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
              sqla = "select * from (select a.*,b.nodetype from ad_checkdoc a,ad_node b where a.nextnode_xid=b.id and doctablename='" + docBudgetApply.MainDocTableName.Replace("'", "''") + "' and documentid=" + docBudgetApply.MainDocID.ToString() + " ) where rownum <= 1 ";

          DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqla).Tables[0];
          string nodetype = dt.Rows[0]["nodetype"].ToString();
          string doctype = dt.Rows[0]["doctype"].ToString();
          if (nodetype != "Normal" || doctype == "合同审批" || doctype == "采购申请" || doctype == "合同审计")
          {
              return true;
          }
          else
          {
              string MainDocID = docBudgetApply.MainDocID.ToString();
              string Message = string.Empty;
              
              object[] inputparams = new object[2];
              object[] outputparams = new object[0];
              inputparams[0] = doctype;
              inputparams[1] = MainDocID;
              // Runs the executive that pairs with the one run in BeforeUpdate, after the record
              // has been saved.
              if (RunServerFunction.SystemFunction.RunExecutive("预算申请扣减2_程序", ref inputparams, ref outputparams, ref Message))
              {

              }
              else
              {
                  // The text is the same as the BeforeUpdate failure, even though a different
                  // executive was run here.
                  throw new Exception("处理功能作废单据预算支付返还执行失败");
              }
              return true;
          }
      }

    }

}
