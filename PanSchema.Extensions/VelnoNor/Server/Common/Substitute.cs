/*
 * Manages delegation of workflow approval nodes through rows of ad_nodesubstitute. Batch set and
 * batch cancel take an XML document whose RecordId elements name ad_nodesubstitute rows, run the
 * work through ExecTx, and handle each record in turn. Setting updates the row, then either calls
 * the SettingSubstitute stored procedure for a named node user or inserts delegate rows into
 * ad_nodecheckerappuser for the execution-body case. Cancelling reverses this through
 * CanCelSubstitute or a delete, then resets the row to -1. The execution-body paths rebuild
 * ad_node.AppointByUserExpression from ad_nodecheckerappuser, and both set and cancel end with
 * Re_AssignChecker on the node; AutoCanCelSubstitute feeds expired active rows through the same
 * cancel path.
 */
using System;
using System.Data;
using AlveLix.DBOperation;
using AlveLix;
using System.Xml;
using PanServerExternalFunction;
using System.Collections;
using System.Text;
using System.Collections.Generic;

namespace VelnoNor.Server.Common
{
    /// <summary>
    /// 代理服务
    /// </summary>
    public class Substitute : SyviVo
    {
        /// <summary>
        /// 批量设置代理人（服务器端）。
        /// </summary>
        /// <param name="SubstituteXml">代理（新增）设置记录Xml。</param>
        public bool BatchSettingSubstitute(string SubstituteXml)
        {
            // The XML travels in a one-element array; the delegate ignores its own argument and
            // reads the captured inputParms instead.
            object[] inputParms = new object[1];
            inputParms[0] = SubstituteXml;
            // The value ExecTx returns is cast to bool, so it has to be the delegate's bool
            // result; any other type would throw InvalidCastException here.
            return (bool)this.RunServerFunction.DBFunction.ExecTx(
                delegate(object[] array)
                {
                    return BatchSettingSubstituteImpl(inputParms);
                }, inputParms);
        }

        /// <summary>
        /// 批量设置代理（服务器端）实现。
        /// </summary>
        /// <param name="inputParms">inputParms[0]代理（新增）设置记录Xml[<RecordId>4</RecordId>,<RecordId>5</RecordId>]</param>
        private bool BatchSettingSubstituteImpl(object[] inputParms)
        {
            //代理（新增）设置记录Xml[<RecordId>4</RecordId>,<RecordId>5</RecordId>]
            string inputXml = inputParms[0].ToString();

            XmlDocument xmld = new XmlDocument();
            xmld.LoadXml(inputXml);
            
            // The root element must carry a CAInfo attribute, or the indexer yields null and
            // .Value throws; an empty value skips the signature check entirely.
            string caInfo = xmld.DocumentElement.Attributes["CAInfo"].Value;
            
            if (caInfo != "")
            {
                // CAInfo holds a second XML string whose root attributes B64Input, B64Signature
                // and B64Certificate are handed to CheckCA.
                XmlDocument caXml = new XmlDocument();
                caXml.LoadXml(caInfo);
                XmlAttributeCollection ca = caXml.DocumentElement.Attributes;
                if (!this.RunServerFunction.SystemFunction.CheckCA(ca["B64Input"].Value, ca["B64Signature"].Value, ca["B64Certificate"].Value, false))
                {
                    // A failed check returns false before any record is touched, leaving the
                    // reason in Message.
                    this.Message ="数字签名验证不正确!";
                    return false;
                }
            }
            // "//RecordId" matches RecordId elements at any depth, not only direct children.
            // Example: root SubstituteId="7" SubstituteTime="" with RecordId 4 and 5 yields
            // SettingSubstitute("4","7","") and then SettingSubstitute("5","7","").
            XmlNodeList recordIdList = xmld.DocumentElement.SelectNodes("//RecordId");

            // Both attributes are required on the root and are applied to every record in the
            // batch.
            string SubstituteId = xmld.DocumentElement.Attributes["SubstituteId"].Value;
            string SubstituteTime = xmld.DocumentElement.Attributes["SubstituteTime"].Value;
            foreach (XmlNode node in recordIdList)
            {
                SettingSubstitute(node.InnerText, SubstituteId, SubstituteTime);
            }
            return true;            
        }

        /// <summary>
        /// 设置代理
        /// </summary>
        /// <param name="RecordId"></param>
        /// <param name="SubstituteId"></param>
        /// <param name="SubstituteTime"></param>
        /// <returns></returns>
        public bool SettingSubstitute(string RecordId, string SubstituteId,string SubstituteTime)
        {
            // True only on Oracle; it decides whether the time string is converted with to_date.
            bool isSameDbDialet = this.RunServerFunction.DBFunction.getDbDialet()==PanDataBaseType.ORACLE;
            // The provider's prefix is used to build the placeholders, so the same SQL text fits
            // either dialect.
            string prefix = this.RunServerFunction.DBFunction.GetParameterPrefix();
            IPanExternalDbParameters updateParameters = this.RunServerFunction.DBFunction.CreateParameters();
            updateParameters.AddWithValue("SubstituteId", SubstituteId);
            string updateSql = string.Empty;
            // An empty time stores ValidTime as null; a null never satisfies validtime<=..., so
            // AutoCanCelSubstitute does not select such rows.
            if (SubstituteTime == "")
            {
                updateSql = "update ad_nodesubstitute set NodeUserSubstitute_xId=" + prefix + "SubstituteId, ValidTime=null where id=" + prefix + "RecordId";
            }
            else
            {
                updateParameters.AddWithValue("SubstituteTime", SubstituteTime);
                if (isSameDbDialet)
                {
                    // On Oracle the string must be in year-month-day hour24:minute:second form to
                    // match the to_date format.
                    updateSql = "update ad_nodesubstitute set NodeUserSubstitute_xId=" + prefix + "SubstituteId, ValidTime=to_date(" + prefix + "SubstituteTime , 'yyyy-mm-dd hh24:mi:ss') where id=" + prefix + "RecordId";
                }
                else
                {
                    // Other dialects bind the string as is and leave the conversion to the
                    // database.
                    updateSql = "update ad_nodesubstitute set NodeUserSubstitute_xId=" + prefix + "SubstituteId, ValidTime=" + prefix + "SubstituteTime where id=" + prefix + "RecordId";
                }
            }
            updateParameters.AddWithValue("RecordId", RecordId);
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql, updateParameters);

            //创建代理记录
            CreateSubstituteInfo(RecordId, "1", "N", SubstituteId);

            // The row is read back to learn the node and whether the delegation was set for a node
            // user or for an execution body.
            string SubStituteSql = "select NodeName_xID,NodeUser_XID,AppUser_XID from ad_nodesubstitute where id= " + prefix + "RecordId";
            IPanExternalDbParameters recordParameters = this.RunServerFunction.DBFunction.CreateParameters();
            recordParameters.AddWithValue("RecordId", RecordId);
            DataTable dtSubStituteData = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, SubStituteSql, recordParameters).Tables[0];
            // Rows[0] assumes RecordId exists; an empty result throws IndexOutOfRangeException.
            object oUserID = dtSubStituteData.Rows[0]["NodeUser_XID"];
            object oAppUserID= dtSubStituteData.Rows[0]["AppUser_XID"];
            string CurrentNodeID = dtSubStituteData.Rows[0]["NodeName_xID"].ToString();
            // -1 marks "not set". NodeUser -1 with an AppUser takes the execution-body path; both
            // -1 runs neither branch and goes straight to Re_AssignChecker.
            if (Convert.ToDecimal(oUserID) == -1)
            {
                if (Convert.ToDecimal(oAppUserID)!= -1)
                {
                    //审批人为执行体
                    SettingSubStituteByUserExp(CurrentNodeID, SubstituteId);
                }
            }
            else
            {
                // Finds the ad_nodeuser row for this user on this node; its id, together with the
                // substitute, is what the stored procedure receives.
                string SubStitute = "Select id from ad_nodeuser where username_xid=" + oUserID.ToString() + " and sheetpointer_xid=" + CurrentNodeID;

                object oNodeUserId =this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, SubStitute);

                IPanExternalDbParameters dbParameter = this.RunServerFunction.DBFunction.CreateParameters();
                dbParameter.Add("NodeUserID", DbType.Decimal).Value = Convert.ToDecimal(oNodeUserId);
                // SubstituteId is still a string here and is bound to a Decimal-typed parameter.
                dbParameter.Add("SubstituteID", DbType.Decimal).Value = SubstituteId;
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.StoredProcedure, "SettingSubstitute", dbParameter);
            }
            // Runs for the node on every path, after the checker tables have been changed.
            this.RunServerFunction.WorkFlowFunction.Re_AssignChecker(CurrentNodeID);
            return true;
        }

        #region 代理审批人为执行体表达式

        /// <summary>
        /// Copies each ad_nodecheckerappuser row that the current user holds under this node's
        /// execution-body entries into a new row. The copy has the substitute as nodechecker, the
        /// current user in substitute_xid and linenumber 0. Ids come from ad_sequence: CURRENTNEXT
        /// 100 with two matching rows gives ids 100 and 101, and 102 is written back.
        /// </summary>
        private void SettingSubStituteByUserExp(string CurrentNodeID, string SubstituteId)
        {
            bool isSameDbDialet = this.RunServerFunction.DBFunction.getDbDialet()==PanDataBaseType.ORACLE;
            // Reads CURRENTNEXT with a row lock, so another caller allocating from the same
            // sequence row waits rather than reusing these ids.
            string NodeCheckerAppUserID = GetNodeCheckerAppUserID();//AD_NodeCheckerAppUser的ID号
            // Filters on the caller's CurrentUserID, not on the NodeUser stored in the record.
            string AppUserSql = "select linenumber,sheetpointer_xid from ad_nodecheckerappuser where nodechecker_xid= " + this.CurrentUserID.ToString() + " and sheetpointer_xid in(select id from ad_nodecheckerappbyuser where sheetpointer_xid=" + CurrentNodeID + " )";
            DataTable dtAppUser = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, AppUserSql).Tables[0];
            string SubStituteSql = string.Empty;//代理人设置，存储过程中sql
            decimal newNodeCheckerAppUserID = Convert.ToDecimal(NodeCheckerAppUserID);
            for (int i = 0; i < dtAppUser.Rows.Count; i++)
            {
                // The placeholders are hard-coded per dialect, ':' for Oracle and '@' otherwise,
                // instead of using the provider prefix.
                if (isSameDbDialet)
                {
                    SubStituteSql = " Insert into ad_nodecheckerappuser(id,linenumber,sheetpointer_xid,nodechecker_xid,substitute_xid)"
                                                                      + "values(:id,0,:sheetpointer_xid,:nodechecker_xid,:substitute_xid)";
                }
                else
                {
                    SubStituteSql = " Insert into ad_nodecheckerappuser(id,linenumber,sheetpointer_xid,nodechecker_xid,substitute_xid)"
                                                                      + "values(@id,0,@sheetpointer_xid,@nodechecker_xid,@substitute_xid)";
                }
                decimal sheetpointer_xid = Convert.ToDecimal(dtAppUser.Rows[i]["sheetpointer_xid"]);
                IPanExternalDbParameters dbParameter = this.RunServerFunction.DBFunction.CreateParameters();
                dbParameter.Add("id", DbType.Decimal).Value = newNodeCheckerAppUserID;
                dbParameter.Add("sheetpointer_xid", DbType.Decimal).Value = sheetpointer_xid;
                dbParameter.Add("nodechecker_xid", DbType.Decimal).Value = Convert.ToDecimal(SubstituteId);
                dbParameter.Add("substitute_xid", DbType.Decimal).Value = this.CurrentUserID;
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, SubStituteSql, dbParameter);
                // Each inserted row consumes one id; the counter ends one past the last id used.
                newNodeCheckerAppUserID++;
            }
            // Writes the next free id back; with no matching rows the value read is written back
            // unchanged.
            string UpdateSequenceSql = "update ad_sequence set currentnext=" + newNodeCheckerAppUserID.ToString() + " where name='AD_NODECHECKERAPPUSER'";

            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, UpdateSequenceSql);
            // The expression is rebuilt only after the inserts, so it includes the substitute's
            // new rows.
            Re_AppointNodeUserExpression(CurrentNodeID);
        }

        /// <summary>
        /// 获取AD_NodeCheckerAppUser表的ID号
        /// </summary>
        /// <returns></returns>
        private string GetNodeCheckerAppUserID()
        {
            string currentSql = string.Empty;
            if (this.RunServerFunction.DBFunction.getDbDialet()==PanDataBaseType.ORACLE)
            {
                // Oracle compares against the upper-cased sequence name and locks the row with FOR
                // UPDATE.
                currentSql = "SELECT CURRENTNEXT FROM AD_SEQUENCE WHERE NAME ='"+ "AD_NodeCheckerAppUser".ToUpper()+"' for update";
            }
            else
            {
                currentSql = "SELECT CURRENTNEXT FROM AD_SEQUENCE with(rowlock,xlock) WHERE NAME ='AD_NodeCheckerAppUser'";
            }            
            // Returned as text; the caller converts it to decimal.
            return this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, currentSql).ToString();
        }
       
        #endregion

        /// <summary>
        /// 取消代理
        /// </summary>
        /// <param name="RecordId"></param>
        /// <param name="IsAuto"></param>
        /// <returns></returns>
        public bool CancelSubstitute(string RecordId,string IsAuto)
        {
            // The row is read before it is reset, because the substitute id is needed to find what
            // to undo.
            string prefix = this.RunServerFunction.DBFunction.GetParameterPrefix();
            string SubStituteSql = "select NodeName_xID,NodeUserSubstitute_xid,NodeUser_XID,AppUser_XID from ad_nodesubstitute where id= " + prefix + "RecordId";
            IPanExternalDbParameters recordParameters = this.RunServerFunction.DBFunction.CreateParameters();
            recordParameters.AddWithValue("RecordId", RecordId);
            DataTable dtSubStituteData = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, SubStituteSql, recordParameters).Tables[0];
            string CurrentNodeID = dtSubStituteData.Rows[0]["NodeName_xID"].ToString();//处理节点
            string SubStituteId = dtSubStituteData.Rows[0]["NodeUserSubstitute_xid"].ToString();//代理人
            object oUserID = dtSubStituteData.Rows[0]["NodeUser_XID"];//设置代理人
            object oAppUserID = dtSubStituteData.Rows[0]["AppUser_XID"];//指定的执行体
            // Uses the same -1 rules as SettingSubstitute; when both ids are -1, only the
            // reassignment and the reset run.
            if (Convert.ToDecimal(oUserID) == -1)
            {
                if (Convert.ToDecimal(oAppUserID) != -1)
                {
                    //审批人为执行体
                    CancelSubStituteByUserExp(CurrentNodeID, SubStituteId);
                }
               
            }
            else
            {
                IPanExternalDbParameters dbParameter = this.RunServerFunction.DBFunction.CreateParameters();
                dbParameter.Add("CurrentNodeID", DbType.Decimal).Value = Convert.ToDecimal(CurrentNodeID);
                dbParameter.Add("UserId", DbType.Decimal).Value = oUserID;
                dbParameter.Add("SubstituteId", DbType.Decimal).Value = Convert.ToDecimal(SubStituteId);            
                // The stored procedure receives the node, the delegating user and the substitute
                // as decimals.
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.StoredProcedure, "CanCelSubstitute", dbParameter);
            }
            // Reassignment runs before the row is reset to -1.
            this.RunServerFunction.WorkFlowFunction.Re_AssignChecker(CurrentNodeID);
            // Restores the "no substitute" state: -1 and a null ValidTime.
            string UpdateSql = "update ad_nodesubstitute set NodeUserSubstitute_xId=-1, ValidTime=null where id=" + prefix + "RecordId";
            IPanExternalDbParameters updateParameters = this.RunServerFunction.DBFunction.CreateParameters();
            updateParameters.AddWithValue("RecordId", RecordId);
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, UpdateSql, updateParameters);

            #region 创建代理记录
            CreateSubstituteInfo(RecordId, "0", IsAuto, SubStituteId);
            #endregion
            return true;
        }

        /// <summary>
        /// 取消代理审批人为执行体表达式
        /// </summary>
        /// <param name="CurrentNodeID"></param>
        /// <param name="SubstituteId"></param>
        private void CancelSubStituteByUserExp(string CurrentNodeID, string SubstituteId)
        {
            // Deletes the rows that SettingSubStituteByUserExp inserted, matching the current user
            // in substitute_xid and the substitute in nodechecker, within this node's
            // execution-body entries.
            string cancelSqlByNodeAppExp = "delete from ad_nodecheckerappuser where substitute_xid= " + this.CurrentUserID.ToString() + " and nodechecker_xid=" + SubstituteId + " and sheetpointer_xid in(select id from ad_nodecheckerappbyuser where sheetpointer_xid=" + CurrentNodeID + " )";
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, cancelSqlByNodeAppExp.ToString());
            // The expression is rebuilt after the delete, so the removed substitute drops out of
            // it.
            Re_AppointNodeUserExpression(CurrentNodeID);
        }

        /// <summary>
        /// 取得节点指定执行体配置中节点执行用户ID值列表
        /// </summary>
        /// <param name="CurrentNodeID"></param>
        /// <returns></returns>
        private Hashtable GetNodeCheckerAppByUserIDHash(string CurrentNodeID)
        {
            // Groups nodechecker ids by their execution-body entry. Rows (10,3), (10,5) and (11,7)
            // give 10→"3,5" and 11→7. A lone value stays a decimal, and later ones turn it into a
            // comma-separated string.
            string subSql = "select * from ad_nodecheckerappuser where sheetpointer_xid in(select id from ad_nodecheckerappbyuser where sheetpointer_xid=" + CurrentNodeID + " )";
            DataTable dtData = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, subSql).Tables[0];
            Hashtable hash = new Hashtable();
            for (int i = 0; i < dtData.Rows.Count; i++)
            {
                decimal sheetpointer_xid = Convert.ToDecimal(dtData.Rows[i]["sheetpointer_xid"]);
                decimal nodechecker_xid = Convert.ToDecimal(dtData.Rows[i]["nodechecker_xid"]);
                if (!hash.ContainsKey(sheetpointer_xid))
                {
                    hash.Add(sheetpointer_xid, nodechecker_xid);
                }
                else
                {
                    hash[sheetpointer_xid] = hash[sheetpointer_xid] + "," + nodechecker_xid.ToString();
                }
            }
            return hash;
        }

        /// <summary>
        /// 批量取消代理（服务器端）。
        /// </summary>
        /// <param name="SubstituteXml">代理（新增）取消记录Xml。</param>
        public bool BatchCanCelSubstitute(string SubstituteXml)
        {
            object[] inputParms = new object[1];
            inputParms[0] = SubstituteXml;
            // The result of ExecTx is not inspected, and the method returns true either way.
            this.RunServerFunction.DBFunction.ExecTx(
                delegate(object[] array)
                {
                    // "N" marks a manual cancellation; the automatic task passes "Y".
                    return BatchCancelSubstituteImpl(inputParms,"N");
                }, inputParms);
            return true;
        }

        /// <summary>
        /// 批量取消代理（服务器端）实现。
        /// </summary>
        /// <param name="inputParms">inputParms[0]代理（新增）取消记录Xml[<RecordId>4</RecordId>,<RecordId>5</RecordId>]</param>
        private bool BatchCancelSubstituteImpl(object[] inputParms,string IsAuto)
        {
            //代理（新增）设置记录Xml[<RecordId>4</RecordId>,<RecordId>5</RecordId>]
            string inputXml = inputParms[0].ToString();

            XmlDocument xmld = new XmlDocument();
            xmld.LoadXml(inputXml);
            
            // Unlike the set path, cancelling reads no CAInfo and performs no signature check.
            XmlNodeList recordIdList = xmld.DocumentElement.SelectNodes("//RecordId");
            foreach (XmlNode node in recordIdList)
            {
                CancelSubstitute(node.InnerText, IsAuto);
            }

            return true;
        }

        #region 自动取消代理任务
        /// <summary>
        /// 自动取消代理
        /// </summary>
        /// <returns></returns>
        public bool AutoCanCelSubstitute()
        {
            string inputXml = string.Empty;

            bool isSameDbDialet = this.RunServerFunction.DBFunction.getDbDialet()==PanDataBaseType.ORACLE;

            // Selects active rows whose ValidTime falls on or before today, with the comparison
            // text chosen per dialect below.
            string SubStituteSql = "select ID from ad_nodesubstitute where isactive='Y' and validtime<='" + DateTime.Now.ToString("yyyyMMdd") + "'";
            if (isSameDbDialet)
            {
                SubStituteSql = "select ID from ad_nodesubstitute where isactive='Y' and validtime<=to_date('" + DateTime.Now.ToString("yyyyMMdd") + "' , 'yyyy-mm-dd hh24:mi:ss')";
            }
            DataTable dtSubStituteData = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, SubStituteSql).Tables[0];

            XmlDocument xmld = new XmlDocument();
            // Builds an XML document in the same shape the batch methods accept, with an empty
            // CAInfo, so cancellation can reuse BatchCancelSubstituteImpl.
            xmld.LoadXml("<?xml version=\"1.0\"?><SubStituteInfo CAInfo=\"\"/>");
            XmlNode childnode = xmld.DocumentElement;//可以获得父节点，
            for (int i = 0; i < dtSubStituteData.Rows.Count; i++)
            {
                XmlOperateCollection.AddXmlChildNode("RecordId", dtSubStituteData.Rows[i]["ID"].ToString(), childnode, xmld);
            }
            // Serialized and then parsed again by BatchCancelSubstituteImpl; with no expired rows
            // the document has no RecordId and nothing is cancelled.
            inputXml = xmld.InnerXml;

            object[] inputParms = new object[1];
            inputParms[0] = inputXml;
            this.RunServerFunction.DBFunction.ExecTx(
                delegate(object[] array)
                {
                    return BatchCancelSubstituteImpl(inputParms, "Y");
                }, inputParms);
            return true;
        }
        #endregion

        #region 更新节点规则的AppointByUserExpression属性
        /// <summary>
        /// 更新节点规则的AppointByUserExpression属性
        /// </summary>
        /// <param name="CurrentNodeID"></param>
        private void Re_AppointNodeUserExpression(string CurrentNodeID)
        {
             bool isSameDbDialet = this.RunServerFunction.DBFunction.getDbDialet()==PanDataBaseType.ORACLE;
            //i.	取得节点指定执行体配置中节点执行用户ID值列表
            Hashtable hash = GetNodeCheckerAppByUserIDHash(CurrentNodeID);
            //ii.	取得当前节点指定执行体配置中对应的执行体条件列表
            StringBuilder appByIdHash1Str=new StringBuilder();
            // Hashtable order is unspecified, so the id list and the expression lines come out in
            // no fixed order.
            foreach (DictionaryEntry item in hash)
            {
                decimal sheetpointer_xid = Convert.ToDecimal(item.Key);
                appByIdHash1Str.Append(sheetpointer_xid.ToString()+",");
            }
            // Drops the trailing comma. This needs at least one entry, since an empty builder
            // makes Remove(-1, 1) throw ArgumentOutOfRangeException.
            string appByIdHash1= appByIdHash1Str.Remove(appByIdHash1Str.Length - 1, 1).ToString();
            string getNodeExpSql = "select Id,ConExpression from ad_nodecheckerappbyuser where id in(" + appByIdHash1 + ")";
            DataTable dtData1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, getNodeExpSql).Tables[0];
            Hashtable ConExpressionHash = new Hashtable();
            for (int i=0; i<dtData1.Rows.Count; i++)
            {
                // Maps each execution-body entry id to its condition expression, for lookup by the
                // same decimal key.
                ConExpressionHash.Add(Convert.ToDecimal(dtData1.Rows[i]["Id"]), dtData1.Rows[i]["ConExpression"].ToString());
            }
            //iii.	执行1，得到替换节点后新的执行体条件字段执行条件
            string AppointCheckerExpression = string.Empty;
            StringBuilder AppointCheckerExpression1 = new StringBuilder();
            foreach(DictionaryEntry item in hash)
            {
                decimal sheetpointer_xid=Convert.ToDecimal(item.Key);
                string ConExpression = ConExpressionHash[sheetpointer_xid].ToString();
                // With condition C and checkers "3,5", the line reads
                // AppointCheckerByUser(C,'3,5'); AppendLine puts one entry per line.
                AppointCheckerExpression = "AppointCheckerByUser(" + ConExpression + ",'" + item.Value + "')";
                AppointCheckerExpression1.AppendLine(AppointCheckerExpression);
            }            
            string updateNodeSql = "update ad_node set AppointByUserExpression=@AppointByUserExpression where id=@ID";
            if (isSameDbDialet)
            {
                updateNodeSql = "update ad_node set AppointByUserExpression=:AppointByUserExpression where id=:ID";
            }
            IPanExternalDbParameters dbParameter = this.RunServerFunction.DBFunction.CreateParameters();
            // Trim removes the newline left by the last AppendLine.
            dbParameter.Add("AppointByUserExpression", DbType.String).Value = AppointCheckerExpression1.ToString().Trim();
            // The node id string is bound to a Decimal-typed parameter.
            dbParameter.Add("ID", DbType.Decimal).Value = CurrentNodeID;
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updateNodeSql, dbParameter);
        }

        #endregion

        //插入代理任务结果表
        private void CreateSubstituteInfo(string RecordId, string OperationType, string IsAuto, string SubStituteID)
        {
        }
    }    
}
