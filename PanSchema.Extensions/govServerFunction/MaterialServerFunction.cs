using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelnoNor.Core;
using AlveLix;
using LogHelper = AlveLix.LogHelper;
using System.Data;
using PanServerExternalFunction;
using Nullables;
using PanSchema.DomainObject;
using AlveLix.DBOperation;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Specialized;

namespace govServerFunction
{
	/// <summary>
	/// Plugin class whose functions are invoked by click triggers; RunServerFunction,
	/// CurrentRecordID, CurrentUserID and DocType used throughout come from the base class.
	/// </summary>
	[PanPluginClassAttr]
	public class MaterialServerFunction : SyviVo
	{
		#region 创建物资采购计划台账写入
		/// <summary>
		/// 创建物资采购计划台账写入
		/// </summary>
		/// <returns></returns>
		[PanPlugInFunctionAttr("物资采购计划台账写入", "物资管理", PlugInFunctionType.ClickTrigger, new string[] { })]
		public bool CreateMaterialPlanAccount()
		{
			// The method returns true only when no exception reaches the catch below; the worker's
			// boolean result is not inspected, so every failure reaches the caller as an
			// exception.
			try
			{
				// The object[] argument of the delegate is not used; the worker takes all its
				// input from the current record.
				this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
				{
					return Delegate_CreateMaterialPlanAccount();
				});
			}
			catch (Exception ex)
			{
				LogHelper.TextLogger.WriteLog("Material", "创建物资采购计划台账(CreateMaterialPlanAccount)：" + ex.Message);
				// Only the original message is carried into the new exception, prefixed with the
				// function's description; the log line above records the same message under the
				// method name.
				throw new Exception("创建物资采购计划台账发生错误：" + ex.Message);
			}
			return true;
		}
		
		/// <summary>
		/// 真实处理方法
		/// </summary>
		/// <returns></returns>
		private bool Delegate_CreateMaterialPlanAccount()
		{
			// Delete, inserts and the sequence update all collect here and are sent as one
			// multi-statement batch at the end, so nothing is written until every row has been
			// processed.
			StringBuilder cmdsTotal = new StringBuilder();
            //先查询计划单据的仓库ID，如果是001001仓库，直接返回不用生成台账
            string sql1 = "select w.HOUSECODE,w.HOUSENAME from Rate_MaterialPlan p left outer join D_WAREHOUSE w on p.WAREHOUSE_XID=w.ID where p.ID=" + this.CurrentRecordID;
            // Looks up the warehouse of the plan through a left join; a plan with no warehouse
            // yields a row with a null HOUSECODE, whose ToString gives an empty string.
            DataTable dt1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql1).Tables[0];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                string wareCode = dt1.Rows[0]["HOUSECODE"].ToString();
                // Only an exact code of 001001 skips the ledger, returning true before any
                // statement is built; a missing plan row or an empty code falls through to normal
                // processing.
                if (wareCode=="001001")
                {
                    return true;
                }
            }
			// The current-time expression is pasted into the insert template, so InsertTime is set
			// by the database clock, not the application server's.
			string getDateFunction = "getdate()";
			if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
			{
				getDateFunction = "sysdate";
			}
			string sql = "select * from Rate_MaterialPlanL where SHEETPOINTER_XID=" + (this.CurrentRecordID);
			DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
			if (dt != null && dt.Rows.Count > 0)
			{
                // Deleting the plan's existing ledger rows first makes a second run rebuild the
                // ledger instead of duplicating it.
                cmdsTotal.AppendLine("delete from Rate_MaterialPlanAccount where  ParentDocID_XID=" + this.CurrentRecordID + ";");
                // Placeholders: {0} new ledger ID, {1} plan ID, {2} detail line ID, {3} material
                // ID; every new row starts with IsUsed 'N'.
                string cmdsTemplate = "insert into Rate_MaterialPlanAccount (ID,ParentDocID_xID,DocID_XID,MaterialID_XID,IsUsed,InsertTime) values({0},{1},{2},{3},'N'," + getDateFunction + ");";
				// IDs are handed out locally from the value GetSequence returns and the next value
				// is written back by the final update; with a start of 500 and three detail lines
				// the rows get 500, 501 and 502.
				decimal startID = this.RunServerFunction.DBFunction.GetSequence("Rate_MaterialPlanAccount");
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					string id = dt.Rows[i]["ID"].ToString();
					string materialID = dt.Rows[i]["MATERIALID_XID"].ToString();
					
					cmdsTotal.AppendLine(string.Format(cmdsTemplate, startID, this.CurrentRecordID, id, materialID));
					startID++;
				}
				// After the loop startID is the first unused ID, 503 in the example above; lower()
				// on both sides makes the sequence name match regardless of case.
				cmdsTotal.AppendLine("update AD_SEQUENCE set CURRENTNEXT=" + (startID) + " where lower(NAME)=lower('Rate_MaterialPlanAccount'); ");
			}
			else
			{
                // A plan without detail lines throws before the batch runs, so no delete or insert
                // is sent for it.
                throw new Exception("未查询到物资采购计划单据 " + this.CurrentRecordID + " 下的明细信息！");
			}

			// Reached only with a filled batch, because the branch without detail lines throws.
			if (cmdsTotal.Length > 0)
			{
				this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, cmdsTotal.ToString());
			}
			return true;
		}
		#endregion

		#region 创建物资购置申请台账写入
		/// <summary>
		/// 创建物资购置申请台账写入
		/// </summary>
		/// <returns></returns>
		[PanPlugInFunctionAttr("物资购置申请台账写入", "物资管理", PlugInFunctionType.ClickTrigger, new string[] { })]
		public bool CreateMaterialApplyAccount()
		{
			try
			{
				this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
				{
					return Delegate_CreateMaterialApplyAccount();
				});
			}
			catch (Exception ex)
			{
				LogHelper.TextLogger.WriteLog("Material", "创建物资购置申请台账（CreateMaterialApplyAccount）" + ex.Message);
				throw new Exception("创建物资购置申请台账发生错误：" + ex.Message);
			}
			return true;
		}

		/// <summary>
		/// 真实处理方法
		/// </summary>
		/// <returns></returns>
		private bool Delegate_CreateMaterialApplyAccount()
		{
			// Builds two ledgers for a purchase application: one header row in
			// Rate_MaterialApplyMainAccount and one line row per application detail in
			// Rate_MaterialApplyAccount.
			StringBuilder cmdsTotal = new StringBuilder();
			string getDateFunction = "getdate()";
            // On Oracle the column is written as the quoted identifier "NUM", which Oracle matches
            // case-sensitively against the upper-case column name; SQL Server uses it unquoted.
            string Number = "NUM";
			if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
			{
				getDateFunction = "sysdate";
                Number = "\"NUM\"";
			}
			string sql = "select * from Rate_MaterialApplyL where SHEETPOINTER_XID=" + (this.CurrentRecordID);
			DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
			if (dt != null && dt.Rows.Count > 0)
			{
                // The header gets exactly one ID, so the sequence is advanced by one in the update
                // appended after the insert.
                decimal mainSeq= this.RunServerFunction.DBFunction.GetSequence("Rate_MaterialApplyMainAccount");
                // Removing any previous header for the application keeps one header row per
                // application when the function is run again.
                cmdsTotal.AppendLine("delete from Rate_MaterialApplyMainAccount where ApplyID_XID=" + (this.CurrentRecordID) + ";");
                // IsCheckAll starts as 'N'; the cancel and check workers later recompute it from
                // the line ledger.
                cmdsTotal.AppendLine("insert into Rate_MaterialApplyMainAccount (ID,ApplyID_XID,IsCheckAll) values(" + mainSeq.ToString() + "," + (this.CurrentRecordID) + ",'N');");
                cmdsTotal.AppendLine("update AD_SEQUENCE set CURRENTNEXT=" + (mainSeq + 1).ToString() + " where lower(NAME)=lower('Rate_MaterialApplyMainAccount'); ");

                // Old line rows are removed for the same rerun reason as the header.
                cmdsTotal.AppendLine("delete from Rate_MaterialApplyAccount where  ParentDocID_XID=" + (this.CurrentRecordID) + ";");
				// Placeholders {4} and {5} both receive the detail NUM, so a line of 10 starts
				// with NUM 10 and CanCheckNumber 10, while reserved, checked and cancelled
				// counters all start at 0.
				string cmdsTemplate = "insert into Rate_MaterialApplyAccount (ID,ParentDocID_xID,DocID_XID,MaterialID_XID,"+Number+",CanCheckNumber,ReservedCheckNumber,CheckNumber,ReservedCancelNumber,CancelNumber,InsertTime) values({0},{1},{2},{3},{4},{5},0,0,0,0," + getDateFunction + ");";
				decimal startID = this.RunServerFunction.DBFunction.GetSequence("Rate_MaterialApplyAccount");
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					string id = dt.Rows[i]["ID"].ToString();
					string materialID = dt.Rows[i]["MATERIALID_XID"].ToString();
                    string num = dt.Rows[i]["NUM"].ToString();
					// num is passed twice to fill both the quantity and the initial
					// CanCheckNumber.
					cmdsTotal.AppendLine(string.Format(cmdsTemplate, startID, this.CurrentRecordID, id, materialID,num,num));
					startID++;
				}
				// Writes the line sequence back exactly as in the plan ledger: start plus number
				// of detail lines.
				cmdsTotal.AppendLine("update AD_SEQUENCE set CURRENTNEXT=" + (startID) + " where lower(NAME)=lower('Rate_MaterialApplyAccount'); ");
			}
			else
			{
                throw new Exception("未查询到物资购置申请单据 " + this.CurrentRecordID + " 下的明细信息！");
			}

			if (cmdsTotal.Length > 0)
			{
				this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, cmdsTotal.ToString());
			}
			return true;
		}

        #endregion

        #region 创建物资购置申请作废台账写入
        /// <summary>
        /// 创建物资购置申请作废台账
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("物资购置申请作废台账写入", "物资管理", PlugInFunctionType.ClickTrigger, new string[] { })]
        public bool CreateMaterialCancelAccount()
        {
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
                {
                    return Delegate_CreateMaterialCancelAccount();
                });
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("Material", "创建物资购置申请核减台账（CreateMaterialCancelAccount）" + ex.Message);
                throw new Exception("创建物资购置申请核减台账发生错误：" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// 真实处理方法
        /// </summary>
        /// <returns></returns>
        private bool Delegate_CreateMaterialCancelAccount()
        {
            // Records each cancellation detail as a row pointing at the application ledger line it
            // reduces.
            StringBuilder cmdsTotal = new StringBuilder();
            string getDateFunction = "getdate()";
            if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                getDateFunction = "sysdate";
            }
            string sql = "select * from Rate_MaterialCancelL where SHEETPOINTER_XID=" + (this.CurrentRecordID);
            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                // Rebuilding per cancellation document keeps reruns from duplicating rows.
                cmdsTotal.AppendLine("delete from Rate_MaterialCancelAccount where  ParentDocID_XID=" + (this.CurrentRecordID) + ";");
                // Placeholders: {0} new ID, {1} cancellation document, {2} detail line, {3}
                // application ledger line, {4} cancelled quantity.
                string cmdsTemplate = "insert into Rate_MaterialCancelAccount (ID,ParentDocID_xID,DocID_XID,ApplyAccountID_XID,CancelNumber,InsertTime) values({0},{1},{2},{3},{4}," + getDateFunction + ");";
                decimal startID = this.RunServerFunction.DBFunction.GetSequence("Rate_MaterialCancelAccount");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string id = dt.Rows[i]["ID"].ToString();
                    string applyAccountID = dt.Rows[i]["APPLYACCOUNTID_XID"].ToString();
                    string cancelNumber = dt.Rows[i]["CANCELNUMBER"].ToString();
                    cmdsTotal.AppendLine(string.Format(cmdsTemplate, startID, this.CurrentRecordID, id, applyAccountID, cancelNumber));
                    startID++;
                }
                // Sequence write-back as in the other ledger builders.
                cmdsTotal.AppendLine("update AD_SEQUENCE set CURRENTNEXT=" + (startID) + " where lower(NAME)=lower('Rate_MaterialCancelAccount'); ");
            }
            else
            {
                throw new Exception("未查询到物资购置申请作废单据 " + this.CurrentRecordID + " 下的明细信息！");
            }

            if (cmdsTotal.Length > 0)
            {
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, cmdsTotal.ToString());
            }
            return true;
        }

        /// <summary>
        /// 根据物资购置申请作废台账更新物资申请台账
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("更新物资购置申请台账状态（增加核减数量）", "物资管理", PlugInFunctionType.ClickTrigger, new string[] { })]
        public bool UpdateMaterialApplyAccountState_IncreaseCancelledNumber()
        {
            // Adds the cancelled quantities of the current cancellation document to the
            // application ledger.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
                {
                    // true selects the plus sign in the worker.
                    return Delegate_UpdateMaterialApplyAccount_CancelNumber(true);
                });
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("Material", "更新物资购置申请台账状态（UpdateMaterialApplyAccountState_IncreaseCancelledNumber）" + ex.Message);
                throw new Exception("更新物资购置申请台账状态失败：" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// 根据物资购置申请作废台账更新物资申请台账
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("更新物资购置申请台账状态（减少核减数量）", "物资管理", PlugInFunctionType.ClickTrigger, new string[] { })]
        public bool UpdateMaterialApplyAccountState_DecreaseCancelledNumber()
        {
            // Reverses the increase made by the method above by subtracting the same quantities.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
                {
                    // false selects the minus sign in the worker.
                    return Delegate_UpdateMaterialApplyAccount_CancelNumber(false);
                });
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("Material", "更新物资购置申请台账状态（UpdateMaterialApplyAccountState_DecreaseCancelledNumber）" + ex.Message);
                throw new Exception("更新物资购置申请台账状态失败：" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// 真实处理方法
        /// </summary>
        /// <returns></returns>
        private bool Delegate_UpdateMaterialApplyAccount_CancelNumber(bool state)
        {
            // The sign decides direction: with a ledger CancelNumber of 3 and a detail
            // CANCELNUMBER of 2, '+' gives 5 and '-' gives 1.
            string StateSymbol = state ? "+" : "-";
            StringBuilder cmdsTotal = new StringBuilder();
            string sql = "select * from Rate_MaterialCancelL where SHEETPOINTER_XID=" + (this.CurrentRecordID);
            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            // Unlike the ledger builders, a document without detail lines does not throw here; the
            // updates are skipped and only the header flag below is recomputed.
            if (dt != null && dt.Rows.Count > 0)
            {
                // Each detail line produces one relative update on the application ledger line it
                // names, so applying and reversing the same document leaves the counter where it
                // started.
                string cmdsTemplate = "update Rate_MaterialApplyAccount set CancelNumber = CancelNumber " + StateSymbol + "{0} where ID={1}";
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string applyAccountID = dt.Rows[i]["APPLYACCOUNTID_XID"].ToString();
                    string cancelNumber = dt.Rows[i]["CANCELNUMBER"].ToString();
                    cmdsTotal.AppendLine(string.Format(cmdsTemplate, cancelNumber, applyAccountID));
                }
            }
            if (cmdsTotal.Length > 0)
            {
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, cmdsTotal.ToString());
            }

            // The cancellation's purchaseid_xid is joined to the header ledger ID, which gives
            // both the header row to flag and the application whose lines are counted.
            string sql2 = "select a.ID,a.APPLYID_XID from Rate_MaterialCancel c inner join Rate_MaterialApplyMainAccount a on c.purchaseid_xid=a.ID  where c.ID=" + (this.CurrentRecordID);
            DataTable dt2 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                string applyID = dt2.Rows[0]["APPLYID_XID"].ToString();
                string applyAccountID = dt2.Rows[0]["ID"].ToString();
                // Counts all ledger lines of the application, to compare with the number of fully
                // settled lines below.
                string sql3 = "select count(ID) from Rate_MaterialApplyAccount where PARENTDOCID_XID=" + applyID;
                object sum1 = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, sql3);
                // A line counts as settled when its quantity equals checked plus cancelled, e.g.
                // NUM 10 with CheckNumber 7 and CancelNumber 3.
                string sql4 = "select count(ID) from Rate_MaterialApplyAccount where  Num=CheckNumber+CancelNumber and PARENTDOCID_XID=" + applyID;
                if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql4 = "select count(ID) from Rate_MaterialApplyAccount where \"NUM\"=CheckNumber+CancelNumber and PARENTDOCID_XID=" + applyID;
                }
                object sum2 = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, sql4);
                // The two counts are compared as strings; IsCheckAll becomes 'Y' only when every
                // line is settled, e.g. 4 of 4, and 'N' for 3 of 4; an application with no lines
                // gives 0 and 0, hence 'Y'.
                string a = sum1.ToString() == sum2.ToString() ? "Y" : "N";
                string sql5 = "update Rate_MaterialApplyMainAccount set IsCheckAll ='" + a + "' where ID=" + applyAccountID;
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql5);
            }
            return true;
        }

        #endregion
        
        #region 创建物资验收申请台账写入
        /// <summary>
        /// 创建物资验收申请台账写入
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("物资验收申请台账写入", "物资管理", PlugInFunctionType.ClickTrigger, new string[] { })]
        public bool CreateMaterialCheckAccount()
        {
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
                {
                    return Delegate_CreateMaterialCheckAccount();
                });
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("Material", "创建物资验收申请台账（CreateMaterialCheckAccount）" + ex.Message);
                throw new Exception("创建物资购置验收台账发生错误：" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// 真实处理方法
        /// </summary>
        /// <returns></returns>
        private bool Delegate_CreateMaterialCheckAccount()
        {
            // Records each acceptance detail as a row linked to the application ledger line it
            // checks.
            StringBuilder cmdsTotal = new StringBuilder();
            string getDateFunction = "getdate()";
            if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                getDateFunction = "sysdate";
            }
            string sql = "select * from Rate_MaterialCheckL where SHEETPOINTER_XID=" + (this.CurrentRecordID);
            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                // Rebuilding per acceptance document keeps reruns from duplicating rows.
                cmdsTotal.AppendLine("delete from Rate_MaterialCheckAccount where  ParentDocID_XID=" + (this.CurrentRecordID) + ";");
                // New rows start with PutInIsUsed and IsPutIn 'N' and OUTNUMBER 0; put-in later
                // sets IsPutIn and issue costing raises OUTNUMBER.
                string cmdsTemplate = "insert into Rate_MaterialCheckAccount (ID,ParentDocID_xID,DocID_XID,ApplyAccountID_XID,PutInIsUsed,IsPutIn,CheckNumber,InsertTime,OUTNUMBER) values({0},{1},{2},{3},'N','N',{4}," + getDateFunction + ",0);";
                decimal startID = this.RunServerFunction.DBFunction.GetSequence("Rate_MaterialCheckAccount");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string id = dt.Rows[i]["ID"].ToString();
                    string applyAccountID = dt.Rows[i]["APPLYACCOUNTID_XID"].ToString();
                    string checkNumber = dt.Rows[i]["CHECKNUMBER"].ToString();
                    cmdsTotal.AppendLine(string.Format(cmdsTemplate, startID, this.CurrentRecordID, id, applyAccountID, checkNumber));
                    startID++;
                }
                // Sequence write-back as in the other ledger builders.
                cmdsTotal.AppendLine("update AD_SEQUENCE set CURRENTNEXT=" + (startID) + " where lower(NAME)=lower('Rate_MaterialCheckAccount'); ");
            }
            else
            {
                throw new Exception("未查询到物资验收申请单据 " + this.CurrentRecordID + " 下的明细信息！");
            }

            if (cmdsTotal.Length > 0)
            {
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, cmdsTotal.ToString());
            }
            return true;
        }


        /// <summary>
        /// 根据物资验收申请台账更新物资购置申请台账
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("更新物资购置申请台账状态（增加验收数量）", "物资管理", PlugInFunctionType.ClickTrigger, new string[] { })]
        public bool UpdateMaterialApplyAccountState_IncreaseCheckedNumber()
        {
            // Adds the checked quantities of the current acceptance document to the application
            // ledger.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
                {
                    return Delegate_UpdateMaterialApplyAccount_CheckNumber(true);
                });
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("Material", "更新物资购置申请台账状态（UpdateMaterialApplyAccountState_IncreaseCheckedNumber）" + ex.Message);
                throw new Exception("更新物资购置申请台账状态失败：" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// 根据物资验收申请台账更新物资购置申请台账
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("更新物资购置申请台账状态（减少验收数量）", "物资管理", PlugInFunctionType.ClickTrigger, new string[] { })]
        public bool UpdateMaterialApplyAccountState_DecreaseCheckedNumber()
        {
            // Reverses the increase by subtracting the same checked quantities.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
                {
                    return Delegate_UpdateMaterialApplyAccount_CheckNumber(false);
                });
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("Material", "更新物资购置申请台账状态（UpdateMaterialApplyAccountState_DecreaseCheckedNumber）" + ex.Message);
                throw new Exception("更新物资购置申请台账状态失败：" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// 真实处理方法
        /// </summary>
        /// <returns></returns>
        private bool Delegate_UpdateMaterialApplyAccount_CheckNumber(bool state)
        {
            // '+' when accepting, '-' when reversing, applied to CheckNumber only.
            string StateSymbol = state ? "+" : "-";
            StringBuilder cmdsTotal = new StringBuilder();
            string sql = "select * from Rate_MaterialCheckL where SHEETPOINTER_XID=" + (this.CurrentRecordID);
            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            // A document without detail lines skips the updates without throwing and only
            // recomputes the header flag.
            if (dt != null && dt.Rows.Count > 0)
            {
                // CanCheckNumber is recomputed as NUM minus the two reserved counters, not from
                // CheckNumber; with NUM 10, ReservedCheckNumber 3 and ReservedCancelNumber 1 it
                // becomes 6 whatever CheckNumber changes to.
                string cmdsTemplate = "update Rate_MaterialApplyAccount set CheckNumber = CheckNumber " + StateSymbol + "{0},CanCheckNumber=NUM-ReservedCheckNumber-ReservedCancelNumber where ID={1}";
                // The Oracle template differs only in whitespace, so both databases run the same
                // statement with NUM unquoted.
                if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    cmdsTemplate = "update Rate_MaterialApplyAccount set CheckNumber = CheckNumber " + StateSymbol + "{0},CanCheckNumber= NUM - ReservedCheckNumber-ReservedCancelNumber where ID={1}";
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string applyAccountID = dt.Rows[i]["APPLYACCOUNTID_XID"].ToString();
                    string checkNumber = dt.Rows[i]["CHECKNUMBER"].ToString();
                    cmdsTotal.AppendLine(string.Format(cmdsTemplate, checkNumber, applyAccountID));
                }
            }
            if (cmdsTotal.Length > 0)
            {
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, cmdsTotal.ToString());
            }

            // The acceptance document's purchaseid_xid leads to the header ledger row and its
            // application, as in the cancel worker.
            string sql2 = "select a.ID,a.APPLYID_XID from Rate_MaterialCheck c inner join Rate_MaterialApplyMainAccount a on c.purchaseid_xid=a.ID  where c.ID=" + (this.CurrentRecordID);
            DataTable dt2 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                string applyID = dt2.Rows[0]["APPLYID_XID"].ToString();
                string applyAccountID = dt2.Rows[0]["ID"].ToString();
                // Counts lines whose quantity is still larger than the reserved check and cancel
                // totals; NUM 10 with reservations 8 and 2 is not counted.
                string sql3 = "select count(ID) from Rate_MaterialApplyAccount where  NUM > ReservedCheckNumber+ReservedCancelNumber and PARENTDOCID_XID=" + applyID;
                if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    // Identical to the default query, so both databases use the same text.
                    sql3 = "select count(ID) from Rate_MaterialApplyAccount where NUM > ReservedCheckNumber+ReservedCancelNumber and PARENTDOCID_XID=" + applyID;
                }
                object obj1 = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, sql3);
                // Any open line keeps IsCheckAll at 'N'; it becomes 'Y' only when the count is
                // zero, including for an application without lines.
                string a = Convert.ToInt32(obj1) > 0 ? "N" : "Y" ;
                string sql5 = "update Rate_MaterialApplyMainAccount set IsCheckAll ='" + a + "' where ID=" + applyAccountID;
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql5);
            }
            return true;
        }
        #endregion

        #region 根据物资验收申请台账更新物资申请台账入库状态
        /// <summary>
        /// 根据物资验收申请台账更新物资验收申请台账入库状态
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("更新物资验收申请台账状态（修改入库状态）", "物资管理", PlugInFunctionType.ClickTrigger, new string[] { })]
        public bool UpdateMaterialCheckAccountState_PutIn()
        {
            // Marks the acceptance rows of the current put-in document as put in and adds the
            // quantities to material stock.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
                {
                    return Delegate_UpdateMaterialCheckAccount_PutInState(true);
                });
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("Material", "更新物资验收申请台账状态（UpdateMaterialCheckAccountState_PutIn）" + ex.Message);
                throw new Exception("更新物资验收申请台账状态失败：" + ex.Message);
            }
            return true;
        }

        [PanPlugInFunctionAttr("更新物资验收申请台账状态（归还入库状态）", "物资管理", PlugInFunctionType.ClickTrigger, new string[] { })]
        public bool UpdateMaterialCheckAccountState_NotPutIn()
        {
            // Reverses the put-in: clears the flag, subtracts the quantities and recomputes the
            // average price.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(delegate (object[] b)
                {
                    return Delegate_UpdateMaterialCheckAccount_PutInState(false);
                });
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("Material", "更新物资验收申请台账状态（UpdateMaterialCheckAccountState_NotPutIn）" + ex.Message);
                throw new Exception("更新物资验收申请台账状态失败：" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// 真实处理方法
        /// </summary>
        /// <returns></returns>
        private bool Delegate_UpdateMaterialCheckAccount_PutInState(bool state)
        {
            // The sign and the IsPutIn value are chosen together, so one flag controls both the
            // ledger flag and the stock direction.
            string StateSymbol = state ? "+" : "-";
            string IsPutIn = state ? "Y" : "N";
            StringBuilder cmdsTotal = new StringBuilder();
            // Oracle needs the quoted identifier for the NUM column selected from the put-in line.
            string Num = "NUM";
            if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                Num = "\"NUM\"";
            }
            // Each put-in line is joined through the acceptance ledger and application ledger to
            // the application line, giving the material, the purchase-type code and the amount
            // entering stock.
            string sql = "select\r\n" +
                        "                                ca.ID as CHECKACCOUNTID,aa.MATERIALID_XID,p." + Num + ",p.INSTOREAMOUNT,pl.VALUECODE as PURCHASETYPECODE ,al.INQUIRYUNITPRICE\r\n" +
                        "                            from Rate_MaterialPutInL p\r\n" +
                        "                                inner join Rate_MaterialCheckAccount ca on p.CHECKACCOUNTID_XID=ca.ID\r\n" +
                        "                                inner join Rate_MaterialApplyAccount aa on ca.APPLYACCOUNTID_XID=aa.ID\r\n" +
                        "                                inner join Rate_MaterialApplyL al on aa.DOCID_XID=al.ID\r\n" +
                        "                                left join D_PARAMETER_LINE pl on pl.ID=al.PURCHASETYPE_XID\r\n" +
                        "                            where p.SHEETPOINTER_XID=" + (this.CurrentRecordID);
            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                // Template 1 sets the acceptance row's IsPutIn; template 2 moves PutInNumber,
                // StockNumber and DYNAMICSTOCK by the same quantity and overwrites AveragePrice.
                string cmdsTemplate1 = "update Rate_MaterialCheckAccount set IsPutIn = '" + IsPutIn + "' where ID={0};";
                string cmdsTemplate2 = "update Rate_MaterialInfo set PutInNumber=PutInNumber" + StateSymbol + "{0},StockNumber=StockNumber" + StateSymbol + "{1},DYNAMICSTOCK=DYNAMICSTOCK" + StateSymbol + "{2},AveragePrice={3} where ID={4};";
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string checkAccountID = dt.Rows[i]["CHECKACCOUNTID"].ToString();
                    cmdsTotal.AppendLine(string.Format(cmdsTemplate1, checkAccountID));


                    string materialID = dt.Rows[i]["MATERIALID_XID"].ToString();
                    // Convert.ToInt64 and Convert.ToDecimal throw on a database null, which aborts
                    // the worker before any statement is sent.
                    long num = Convert.ToInt64(dt.Rows[i]["NUM"]);
                    string purchsaseTypeCode = dt.Rows[i]["PURCHASETYPECODE"].ToString();
                    decimal inquiryUnitPrice = Convert.ToDecimal(dt.Rows[i]["INQUIRYUNITPRICE"]);
                    decimal inStoreAmount = Convert.ToDecimal(dt.Rows[i]["INSTOREAMOUNT"]);
                    long StockNumber = 0;
                    decimal UnitPrice=0;
                    decimal AveragePrice = 0;
                    decimal AvgPrice = 0;
                    // Defaults used only if the material lookup succeeds; a missing material
                    // throws below.
                    long ScatterRatio = 1;
                    //查询实际库存量和平均价
                    string sqlCheck1 = "select ID,StockNumber,UnitPrice,AveragePrice,ScatterRatio from Rate_MaterialInfo where id=" + materialID;
                    DataTable dtCheck1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlCheck1).Tables[0];
                    if (dtCheck1 != null && dtCheck1.Rows.Count > 0)
                    {
                        StockNumber = Convert.ToInt64(dtCheck1.Rows[0]["StockNumber"]);//库存量
                        UnitPrice = Convert.ToDecimal(dtCheck1.Rows[0]["UnitPrice"]);
                        AveragePrice=Convert.ToDecimal(dtCheck1.Rows[0]["AveragePrice"]);
                        ScatterRatio = Convert.ToInt64(dtCheck1.Rows[0]["ScatterRatio"]);
                        // A zero or negative ratio is treated as 1, so whole-unit quantities are
                        // never multiplied by zero.
                        if (ScatterRatio <= 0) ScatterRatio = 1;
                        // MU002 lines are converted to loose units, e.g. NUM 5 with a ratio of 12
                        // becomes 60; MU001, any other code and an empty code from the left join
                        // keep the quantity as is.
                        switch (purchsaseTypeCode)
                        {
                            case "MU002":
                                num = num * ScatterRatio;
                                break;
                            case "MU001":
                                break;
                            default:
                                break;
                        }
                        // A material without an average price starts from its unit price.
                        if (AveragePrice == 0) AveragePrice = UnitPrice;
                        // Weighted average on put-in: stock 100 at 2.00 plus 60 units worth 150
                        // gives (200 + 150) / 160 = 2.1875; if stock plus quantity is zero the
                        // decimal division throws.
                        if (state)
                            AvgPrice = (StockNumber * AveragePrice + inStoreAmount) / (StockNumber + num);
                        else
                        {
                            // Reversal removes the same amount: stock 160 at 2.1875 less 60 units
                            // worth 150 gives (350 - 150) / 100 = 2.00; when the whole stock is
                            // removed the division is skipped and AvgPrice stays 0.
                            if (StockNumber - num != 0)
                                AvgPrice = (StockNumber * AveragePrice - inStoreAmount) / (StockNumber-num);
                            // A negative result from the reversal is stored as 0.
                            if (AvgPrice < 0) AvgPrice = 0;
                        }
                            

                    }
                    else
                    {
                        // A missing material aborts the worker before the batch is sent, so no
                        // line of the document is applied.
                        throw new Exception("找不到 ID=" + materialID + " 的物资信息。");
                    }

                    // The same converted quantity goes into all three counters; for a reversal the
                    // sign in the template turns them into subtractions.
                    cmdsTotal.AppendLine(string.Format(cmdsTemplate2, num, num, num, AvgPrice, materialID));
                }
            }
            if (cmdsTotal.Length > 0)
            {
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, cmdsTotal.ToString());
            }
            return true;
        }

        #endregion

        #region 根据物资出库台账更新物资信息台账
        /// <summary>
        /// 根据物资出库台账更新物资信息库存
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("更新物资信息库存状态（修改库存状态核减）", "物资管理", PlugInFunctionType.ClickTrigger, new string[] { })]
        public bool UpdateMaterialInventoryState_ReduceStock()
        {
            // Issues stock for the current outbound document by subtracting the issued quantities.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
                {
                    return Delegate_UpdateMaterialInfo_StockNumber(true);
                });
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("Material", "更新物资信息库存状态（UpdateMaterialInventoryState_ReduceStock）" + ex.Message);
                throw new Exception("更新物资信息库存状态失败：" + ex.Message);
            }
            return true;
        }

        [PanPlugInFunctionAttr("更新物资信息库存状态（归还库存状态核加）", "物资管理", PlugInFunctionType.ClickTrigger, new string[] { })]
        public bool UpdateMaterialInventoryState_IncreaseStock()
        {
            // Returns stock for the outbound document by adding the quantities back.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
                {
                    return Delegate_UpdateMaterialInfo_StockNumber(false);
                });
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("Material", "更新物资信息库存状态（UpdateMaterialInventoryState_IncreaseStock）" + ex.Message);
                throw new Exception("更新物资信息库存状态失败：" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// 真实处理方法
        /// </summary>
        /// <returns></returns>
        private bool Delegate_UpdateMaterialInfo_StockNumber(bool state)
        {
            // Here true means issue and selects '-', the opposite mapping from the other workers
            // where true selects '+'.
            string StateSymbol = state ? "-" : "+";
            StringBuilder cmdsTotal = new StringBuilder();
            // Left joins keep outbound lines whose type or material cannot be found; a missing
            // material then yields null stock values.
            string sql = "select m.ID as MaterialID,m.NAME,m.SCATTERRATIO,m.STOCKNUMBER, o.OUTNUMBER,l.VALUECODE as OutTypeCode from Rate_MaterialOutL o left join D_PARAMETER_LINE l on l.ID=o.OUTTYPE_XID left join RATE_MATERIALINFO m on m.ID=o.MATERIALID_XID where o.SHEETPOINTER_XID=" + this.CurrentRecordID;
            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                // Each line becomes one relative update of StockNumber on its material.
                string cmdsTemplate = "update Rate_MaterialInfo set StockNumber=StockNumber" + StateSymbol + "{0} where ID={1};";
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string materialID = dt.Rows[i]["MaterialID"].ToString();
                    string materialName = dt.Rows[i]["NAME"].ToString();
                    long stockNumber = Convert.ToInt64(dt.Rows[i]["STOCKNUMBER"]);//库存数量
                    long num = Convert.ToInt64(dt.Rows[i]["OUTNUMBER"]);//领用数量
                    string outTypeCode = dt.Rows[i]["OutTypeCode"].ToString();
                    // The selected column is SCATTERRATIO; DataRow lookup falls back to a
                    // case-insensitive match, so "ScatterRatio" finds it. The ratio is used as
                    // read, without a fallback to 1.
                    long scatterRatio = Convert.ToInt64(dt.Rows[i]["ScatterRatio"]);//散整比
                    // MU002 lines are converted to loose units, e.g. 5 boxes with a ratio of 12
                    // become 60; MU001 and any other code keep the quantity.
                    switch (outTypeCode)
                    { 
                        case "MU002":
                            num = num * scatterRatio;
                            break;
                        case "MU001":
                            break;
                        default:
                            break;
                    }
                    // Only issuing is checked: with 50 in stock, 60 loose units throw and nothing
                    // from the document is applied; returns are never limited.
                    if (state && num > stockNumber)
                    {
                        throw new Exception("物资:" + materialName + " (散量)库存数量 " + stockNumber + " 少于本次领用(散量)数量" + num + ",无法出库!");
                    }
                    cmdsTotal.AppendLine(string.Format(cmdsTemplate, num, materialID));
                }
            }
            if (cmdsTotal.Length > 0)
            {
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, cmdsTotal.ToString());
            }
            return true;
        }

        /// <summary>
        /// 根据物资出库台账更新物资信息台账
        /// </summary>
        /// <returns></returns>
        public bool ModifyMaterialInfo()
        {
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
                {
                    return Delegate_ModifyMaterialInfo();
                });
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("Material", "修改物资信息（ModifyMaterialInfo）" + ex.Message);
                throw new Exception("修改物资信息失败：" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// 真实处理方法
        /// </summary>
        /// <returns></returns>
        private bool Delegate_ModifyMaterialInfo()
        {
            return true;
        }  
        #endregion

        #region 物资库存预警检测和发送告警消息
        /// <summary>
        /// 物资库存预警检测和发送告警消息
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("物资库存预警检测和发送告警消息", "物资管理", PlugInFunctionType.ClickTrigger, new string[] { })]
        public bool MaterialStockAlarmSendMessage()
        {
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
                {
                    return Delegate_MaterialStockAlarmSendMessage();
                });
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("Material", "物资库存预警检测和发送告警消息(MaterialStockAlarmSendMessage)：" + ex.Message);
                throw new Exception("物资库存预警检测和发送告警消息发生错误：" + ex.Message);
            }
            return true;
        }
        
        /// <summary>
        /// 真实处理方法
        /// </summary>
        /// <returns></returns>
        private bool Delegate_MaterialStockAlarmSendMessage()
        {
            
            //查询出所有物资管理员角色
            List<HybridDictionary> RoleAlarmList = new List<HybridDictionary>();
            // Pairs each material-manager role with its CLASSCODE, a comma-separated list of
            // material class codes.
            string sqlRole = "select r.ROLEID,r.ROLECODE,r.ROLENAME,m.CLASSCODE from RATE_MATERIALUSERROLE m inner join ROLESTREE r  on r.ROLEID=m.ROLENAME_XID";
            DataTable dtRole = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlRole).Tables[0];
            if (dtRole!=null && dtRole.Rows.Count>0)
            {
                for(int i=0;i<dtRole.Rows.Count;i++)
                {
                    HybridDictionary RoleAlarm = new HybridDictionary();
                    DataRow drRole = dtRole.Rows[i];
                    decimal roleId = Convert.ToDecimal(drRole["ROLEID"]);
                    string roleCode = System.DBNull.Value.Equals(drRole["ROLECODE"]) ? "" : drRole["ROLECODE"].ToString();
                    string roleName = System.DBNull.Value.Equals(drRole["ROLENAME"]) ? "" : drRole["ROLENAME"].ToString();
                    string classCode = System.DBNull.Value.Equals(drRole["CLASSCODE"]) ? "" : drRole["CLASSCODE"].ToString();
                    RoleAlarm.Add("RoleID", roleId);
                    RoleAlarm.Add("RoleCode", roleCode);
                    RoleAlarm.Add("RoleName", roleName);
                    List<HybridDictionary> AlarmList = new List<HybridDictionary>();
                    // A role with an empty class code skips the lookup, keeps an empty list and
                    // still gets a notice reporting 0 materials.
                    if (classCode.Length>0)
                    {
                        // Quotes are doubled and each comma becomes a separator of quoted values,
                        // so "01,02" becomes '01', '02' for the IN list; spaces around codes are
                        // kept.
                        classCode = "'" + classCode.Replace("'", "''").Replace(",", "', '") + "'";
                        // Only valid materials with a positive threshold and stock below it are
                        // reported.
                        string sqlAlarm = "select ID,ALARMSTOCK,STOCKNUMBER,NAME from RATE_MATERIALINFO where MATERIALCLASSCODE in (" + classCode + ") and ALARMSTOCK>0 and STOCKNUMBER<ALARMSTOCK and ISINVALID='N'";
                        DataTable dtAlarm = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlAlarm).Tables[0];
                        if (dtAlarm!=null && dtAlarm.Rows.Count > 0)
                        {
                            // The longest material name in this role's list sets the padding
                            // width, so names line up in the notice body.
                            int NameMaxLength = 0;
                            for (int j = 0; j < dtAlarm.Rows.Count; j++)
                            {
                                HybridDictionary Alarm = new HybridDictionary();
                                DataRow drAlarm = dtAlarm.Rows[j];
                                int nameLength = drAlarm["NAME"].ToString().Length;
                                if (nameLength > NameMaxLength) NameMaxLength = nameLength;
                                Alarm.Add("ID", drAlarm["ID"]);
                                Alarm.Add("Name", drAlarm["NAME"]);
                                Alarm.Add("AlarmStock", drAlarm["ALARMSTOCK"]);
                                Alarm.Add("StockNumber", drAlarm["STOCKNUMBER"]);
                                AlarmList.Add(Alarm);
                            }
                            foreach (HybridDictionary Detail in AlarmList)
                            {
                                // Names are padded to the longest name and the stock and threshold
                                // numbers are right-aligned to three characters; longer numbers
                                // are not truncated.
                                Detail.Add("AlarmMessage", "物资 " + Detail["Name"].ToString().PadRight(NameMaxLength,' ') + " 库存（" + Detail["StockNumber"].ToString().PadLeft(3)+ "）告警！，请尽快采购补充库存！(预警阈值：" + Detail["AlarmStock"].ToString().PadLeft(3) + ")");
                            }
                        }
                        else
                        {
                            // A role whose classes have no low-stock material gets no notice at
                            // all, unlike a role without class codes.
                            continue;
                        }
                    }
                    RoleAlarm.Add("AlarmCount", AlarmList.Count);
                    // The notice title carries the count and a timestamp formatted as
                    // month-day:hour:minute.
                    RoleAlarm.Add("AlarmMessage", "物资库存告警！截止当前 " + DateTime.Now.ToString("M-d:HH:mm") + " ，共有 " + AlarmList.Count + " 类物资库存量低于预警阈值！");
                    RoleAlarm.Add("AlarmList", AlarmList);
                    RoleAlarmList.Add(RoleAlarm);
                }
            }
            //循环发送物资告警消息
            foreach (HybridDictionary dic in RoleAlarmList)
            {
                StringBuilder sb = new StringBuilder();
                // The body is one line per low-stock material, empty for a role without class
                // codes.
                List<HybridDictionary> AlarmList = (List<HybridDictionary>)dic["AlarmList"];
                foreach (HybridDictionary alarm in AlarmList)
                {
                    sb.AppendLine(alarm["AlarmMessage"].ToString());
                }
                // The notice is marked as system-created, runs from today's date to ten days later
                // and is published by the current user.
                AD_NOTICE notice = new AD_NOTICE
                {
                    BeginDate = Convert.ToDateTime(DateTime.Now.Date),
                    CreateBySystem = "Y",
                    Sign = "Y",
                    DocType= this.DocType,
                    BillCode="",
                    EndDate = Convert.ToDateTime(DateTime.Now.AddDays(10).Date),
                    Theme = dic["AlarmMessage"].ToString(),
                    Notice = sb.ToString(),
                    PublishMan_xID = Convert.ToDecimal(this.CurrentUserID),
                    NoticeType = "系统消息",
                    PublishTime = Convert.ToDateTime(DateTime.Now),
                    OperationDate = Convert.ToDateTime(DateTime.Now),
                    OperatorCode_xID = Convert.ToDecimal(this.CurrentUserID),
                };
                // The inserted notice is taken back from Insert so its ID can link the publish
                // row.
                notice = (AD_NOTICE)this.RunServerFunction.DBFunction.Insert(notice);
                // Each notice is addressed only to the role it was built for, not to all users,
                // and starts unconfirmed.
                AD_NOTICEPUBLISH noticePublish = new AD_NOTICEPUBLISH
                {
                    SheetPointer_xID = notice.ID,
                    To_RoleName_xID = Convert.ToDecimal(dic["RoleID"]),
                    ToAllUser = "N",
                    ConfirmSign = "N"
                };
                this.RunServerFunction.DBFunction.Insert(noticePublish);



            }
            return true;
        }
        #endregion

        #region 计算物资出库总价
        /// <summary>
        /// 计算物资出库总价
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("计算物资领用出库总价", "物资管理", PlugInFunctionType.ClickTrigger, new string[] { })]
        public bool CalucateMaterialOutLAmount()
        {
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
                {
                    return Delegate_CalucateMaterialOutLAmount();
                });
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("Material", "出库的成本价格计算异常：" + ex.Message);
                throw new Exception("出库的成本价格计算异常：" + ex.Message);
            }
            return true;
        }


        /// <summary>
        /// 计算物资出库总价
        /// </summary>
        private bool Delegate_CalucateMaterialOutLAmount()
        {
            // Maps "按散量" (by loose quantity) and "按整量" (by whole quantity) to their parameter-line
            // IDs; both helpers below compare type IDs against it.
            HybridDictionary outType = getOutTypeDataTable();
            //获取当前出库单据下，每个物资真正的出库量，如果该物资是整量就乘以整散比
            HybridDictionary DicMaterial2RealOutNumberBySheetId = getRealOutNumberForMaterialOutL(this.CurrentRecordID, outType);

            StringBuilder cmdsTotal = new StringBuilder();
            // Each material of the sheet is costed separately by consuming accepted, put-in ledger
            // rows oldest first.
            foreach (decimal materialId in DicMaterial2RealOutNumberBySheetId.Keys)
            {
                // Remaining loose quantity still to be priced for this material; it shrinks as
                // ledger rows are used.
                int materialOutNumber = Convert.ToInt32(DicMaterial2RealOutNumberBySheetId[materialId]);//每个物资要出库的数量
                decimal totalAmount = 0.0M;//总价
                //获取该物资id对应的台账明细
                List<HybridDictionary> listForAmount = getSurplusNumberAndMoneyListByMaterialId(materialId, outType);
                foreach (HybridDictionary dic in listForAmount)
                {
                    // Example: 25 to issue against rows with 10 left at 2 and 20 left at 3 takes
                    // 10 (20) then 15 (45), total 65, and raises their OUTNUMBER by 10 and 15.
                    if (materialOutNumber > 0)
                    {
                        int surplusNumber = Convert.ToInt32(dic["SURPLUSNUMBER"]);//台账数量
                        int currentOutNumber = 0;
                        //当前单据中要出库的物资数量小于 该台账的剩余数量
                        if (materialOutNumber < surplusNumber)
                        {
                            currentOutNumber = materialOutNumber;
                            materialOutNumber = 0;
                            totalAmount = (decimal)currentOutNumber * Convert.ToDecimal(dic["RealINQUIRYUNITPRICE"]) + totalAmount;
                        }//当前单据中要出库的物资数量大于等于 该台账的剩余数量
                        else
                        {
                            currentOutNumber = surplusNumber;
                            materialOutNumber = materialOutNumber - surplusNumber;
                            totalAmount = (decimal)currentOutNumber * Convert.ToDecimal(dic["RealINQUIRYUNITPRICE"]) + totalAmount;
                        }
                        // The used quantity is recorded on the acceptance ledger row so a later
                        // sheet sees less remaining there.
                        cmdsTotal.AppendLine(string.Format("update RATE_MATERIALCHECKACCOUNT set OUTNUMBER = OUTNUMBER + {0} where ID= {1};", currentOutNumber, dic["CHECKACCOUNT_XID"].ToString()));
                    }
                    else
                    {
                        // Once the request is covered the remaining, newer rows are left
                        // untouched.
                        break;
                    }

                }


                //materialOutNumber>0说明，出库量大于台账入库量。可能导致财务总账目录物资很少，导致计算的成本过低
                if (materialOutNumber > 0)
                {
                    LogHelper.TextLogger.WriteLog("Material", "物资领用计算总价时，发现领用量大于实际的入库量，物资ID为" + materialId.ToString());
                    string sqlIsnull = "isnull";
                    if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle) sqlIsnull = "nvl";
                    string sql = string.Format("select {1}(UNITPRICE,0) from RATE_MATERIALINFO  where ID={0}", materialId, sqlIsnull);
                    object obj = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, sql);
                    decimal InquiryUnitPrice = Convert.ToDecimal(obj);
                    totalAmount = (decimal)materialOutNumber * InquiryUnitPrice + totalAmount;
                }
                // The total is written to every outbound line of this material on the sheet.
                cmdsTotal.AppendLine(string.Format("update RATE_MATERIALOUTL set AMOUNT={0} where SHEETPOINTER_XID={1} and MATERIALID_XID={2};", totalAmount, this.CurrentRecordID, materialId));

            }
            if (cmdsTotal.Length > 0)
            {
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, cmdsTotal.ToString());
            }
            return true;
        }
        /// <summary>
        /// 获取当前出库单据下，每个物资真正的出库量，如果该物资是整量就乘以整散比
        /// </summary>
        /// <param name="sheetId"></param>
        /// <param name="outType"></param>
        /// <returns></returns>
        private HybridDictionary getRealOutNumberForMaterialOutL(decimal sheetId, HybridDictionary outType)
        {
            // Keys are material IDs as decimal; a sheet with the same material on two lines makes
            // Add throw, aborting the costing.
            HybridDictionary dic = new HybridDictionary();
            string sql = @"select ml.MATERIALID_XID,ml.OUTNUMBER,ml.OUTTYPE_XID,m.SCATTERRATIO from RATE_MATERIALOUTL ml
                            join RATE_MATERIALINFO m on ml.MATERIALID_XID = m.ID
                            where ml.SHEETPOINTER_XID=" + sheetId.ToString();
            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            // A sheet without lines, or whose materials are all missing from RATE_MATERIALINFO
            // because of the inner join, throws.
            if (dt.Rows.Count < 1)
            {
                throw new Exception("没有找到当前单据下的任何领用明细！");
            }
            foreach (DataRow dr in dt.Rows)
            {
                // The stored IDs are strings, so the comparison matches text; if no MU002 entry
                // exists the lookup gives null and every line is treated as loose.
                if (dr["OUTTYPE_XID"].ToString().Equals(outType["按整量"]))
                {
                    // Whole-unit lines are converted to loose units, e.g. 3 with a ratio of 10
                    // gives 30.
                    int currenttNumber = Convert.ToInt32(dr["OUTNUMBER"]) * Convert.ToInt32(dr["SCATTERRATIO"]);
                    dic.Add(Convert.ToDecimal(dr["MATERIALID_XID"]), currenttNumber);
                }
                else
                {
                    dic.Add(Convert.ToDecimal(dr["MATERIALID_XID"]), Convert.ToInt32(dr["OUTNUMBER"]));
                }
            }

            return dic;

        }

        /// <summary>
        /// 获取字典中购买方式的id，分别是按散量，按整量
        /// </summary>
        /// <returns></returns>
        private HybridDictionary getOutTypeDataTable()
        {
            HybridDictionary dic = new HybridDictionary();
            // Reads the lines of the M_UnitType parameter; a missing parameter or empty list
            // throws below.
            string sql = @"select ID,VALUECODE,VALUENAME from D_PARAMETER_LINE where SHEETPOINTER_XID =(select ID from D_PARAMETER where PARAMETERCODE='M_UnitType')";
            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt.Rows.Count < 1)
            {
                throw new Exception("没有找到购买方式、出库方式的字典数据！");
            }
            foreach (DataRow dr in dt.Rows)
            {
                // Only codes MU001 and MU002 are kept; a duplicated code makes Add throw.
                if (dr["VALUECODE"].ToString().Equals("MU001"))
                {
                    dic.Add("按散量", dr["ID"].ToString());
                }
                if (dr["VALUECODE"].ToString().Equals("MU002"))
                {
                    dic.Add("按整量", dr["ID"].ToString());
                }
            }
            return dic;
        }

        /// <summary>
        /// 根据物资获取到物资的台账入库数据
        /// </summary>
        /// <param name="MaterialId">物资ID</param>
        /// <param name="outType">购买方式，分别是按散量，按整量</param>
        /// <returns></returns>
        private List<HybridDictionary> getSurplusNumberAndMoneyListByMaterialId(decimal MaterialId, HybridDictionary outType)
        {
            // Returns the material's ledger rows that still have stock to issue, oldest first,
            // each with its remaining loose quantity and loose unit price.
            List<HybridDictionary> listResult = new List<HybridDictionary>();

            //isnull nvl
            string isnull = "isnull";
            // isnull on SQL Server and nvl on Oracle both turn a null OUTNUMBER into 0 in the
            // query.
            if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle) isnull = "nvl";

            //sqlserver和oracle都支持case when
            string sql = string.Format(@"select
                                            al.MATERIALID_XID,al.PURCHASETYPE_XID,al.INQUIRYUNITPRICE
                                            ,m.SCATTERRATIO
                                            ,c.ID as CHECKACCOUNT_XID,c.CHECKNUMBER,{1}(c.OUTNUMBER,0) as OUTNUMBER,c.INSERTTIME
                                        from RATE_MATERIALCHECKACCOUNT c
                                        join RATE_MATERIALAPPLYACCOUNT a on c.APPLYACCOUNTID_XID=a.ID
                                        join RATE_MATERIALAPPLYL al on al.ID=a.DOCID_XID
                                        join RATE_MATERIALINFO m on m.ID=al.MATERIALID_XID
                                        join D_PARAMETER_LINE pl on pl.ID=al.PURCHASETYPE_XID
                                        where c.ISPUTIN='Y'
                                            and (case
                                                        when pl.VALUECODE='MU001' and {1}(c.OUTNUMBER,0)<c.CHECKNUMBER then 1
                                                        when pl.VALUECODE='MU002' and {1}(c.OUTNUMBER,0)<(c.CHECKNUMBER * m.SCATTERRATIO) then 1
                                                        else 0
                                                end) = 1
                                            and al.MATERIALID_XID={0}
                                        order by c.INSERTTIME asc", MaterialId, isnull);
            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                HybridDictionary dic = new HybridDictionary();
                dic.Add("CHECKACCOUNT_XID", dr["CHECKACCOUNT_XID"]);//台账明细id
                dic.Add("INSERTTIME", Convert.ToDateTime(dr["INSERTTIME"]));//明细入账日期
                // Whole-unit purchases are restated per loose unit; the check uses the ID while
                // the query above uses the code.
                if (dr["PURCHASETYPE_XID"].ToString().Equals(outType["按整量"]))
                {
                    // A box price of 24 with a ratio of 12 gives a loose price of 2.
                    decimal currentRealInquiryUnitPrice = Convert.ToDecimal(dr["INQUIRYUNITPRICE"]) / Convert.ToDecimal(dr["SCATTERRATIO"]);
                    dic.Add("RealINQUIRYUNITPRICE", currentRealInquiryUnitPrice);//当前散量的单价
                    // OUTNUMBER is already in loose units: 2 boxes with a ratio of 12 and 5 issued
                    // leave 24 - 5 = 19.
                    int surplusNumber = Convert.ToInt32(dr["CHECKNUMBER"]) * Convert.ToInt32(dr["SCATTERRATIO"]) - Convert.ToInt32(dr["OUTNUMBER"]);
                    dic.Add("SURPLUSNUMBER", surplusNumber);//当前散量的台账剩余的散量数量
                }
                else
                {
                    dic.Add("RealINQUIRYUNITPRICE", Convert.ToDecimal(dr["INQUIRYUNITPRICE"]));//当前散量的单价
                    // Loose purchases use checked minus issued directly, e.g. 10 - 4 leaves 6 at
                    // the inquiry price.
                    dic.Add("SURPLUSNUMBER", Convert.ToInt32(dr["CHECKNUMBER"]) - Convert.ToInt32(dr["OUTNUMBER"]));//当前散量的台账剩余的散量数量
                }
                listResult.Add(dic);

            }
            return listResult;
        }
        #endregion
    }
}
