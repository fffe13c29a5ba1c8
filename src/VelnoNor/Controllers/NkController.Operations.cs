/*
 * Exposes HTTP POST actions on a partial API controller. Each action reads named fields from a
 * JSON body, splices them into SQL text and runs it through RunServerFunctionObject.DBFunction,
 * returning the outcome wrapped in R. Most string inputs go through SqlHelper.getSafeParam before
 * they are concatenated. Lookups return either a scalar turned into a string, usually a count, or
 * a DataTable converted by DataTableToClient. CreateBudgetSelectData first clears the caller's
 * rows in Rate_BudgetTmp, then runs the normal budget builder and then the project builder, while
 * getGKWhereStr and getPrefixSql only assemble SQL text and execute nothing.
 */
using Newtonsoft.Json.Linq;
using VelnoNor.Server;
using AlveLix;
using System;
using System.Linq;
using System.Data;
using PanServerExternalFunction.Business;
using ICSharpCode.SharpZipLib.Zip;
using Aspose.Cells;
using System.Web.Http;
using PanSchema.DomainObject;
using VelnoNor;
using System.Data.SqlClient;

namespace VelnoNor.Controllers
{
    public partial class NkController : BaseApiController
    {
        /// <summary>
        /// 修改首页提醒状态
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R UpdateRemindStatus(JObject param)
        {
            // decimal.Parse rejects non-numeric text with a FormatException, so only a number
            // reaches the SQL. A missing "id" key fails earlier, because ToString is called on
            // null.
            decimal ids = decimal.Parse(param["id"].ToString());
            // The update also matches on the session user, so a caller only confirms notice rows
            // addressed to that user.
            decimal userid = RunServerFunctionObject.CurrentUserID;

            // getdate() is the default form; only the Oracle dialect swaps in the sysdate
            // statement below, and every other dialect keeps this one.
            string sql = "update ad_noticepublish set ConfirmSign='Y',ConfirmDate=getdate() where SHEETPOINTER_XID=" + ids + " and TO_USERCODE_XID=" + userid;

            if (RunServerFunctionObject.DBFunction.getDbDialet() == PanDataBaseType.ORACLE)
            {
                sql = "update ad_noticepublish set ConfirmSign='Y',ConfirmDate=sysdate where SHEETPOINTER_XID=" + ids + " and TO_USERCODE_XID=" + userid;

            }

            // The affected row count is not read, so success is returned even when no notice row
            // matched.
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sql);

            return R.Success(true);

        }

        [DecryptoParam]
        [HttpPost]
        public R UpParentSJSQ(JObject param)
        {
            // flag is written as a quoted string into ISSJSQ, while pid is spliced unquoted as the
            // numeric row ID.
            string flag = param["flag"].ToString();
            string pid = param["pid"].ToString();
            flag = SqlHelper.getSafeParam(flag);
            pid = SqlHelper.getSafeParam(pid);
            string sql = "UPDATE D_FINANCESUBJECT SET ISSJSQ='" + flag + "' WHERE ID=" + pid + "";
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
            return R.Success(true);
        }


        /// <summary>
        /// 生成新的文件名
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R GenNewFileName(JObject param)
        {
            string CardName = param["CardName"].ToString();
            string RecordId = param["RecordId"].ToString();
            CardName = SqlHelper.getSafeParam(CardName);
            RecordId = SqlHelper.getSafeParam(RecordId);
            // Candidate names take the form yyyyMMdd + "IMG" + n, with n counting up from 1 on
            // each call.
            string today = @DateTime.Now.ToString("yyyyMMdd");
            string results = "";
            string sql = "";
            string newdocname = "";
            int i = 1;
            // Probes one candidate per pass. If IMG1.jpg and IMG2.jpg already exist for this card
            // and record, the counts come back 1, 1 and then 0, and the IMG3 name is chosen.
            while (results == "")
            {
                newdocname = today + "IMG" + i;
                // The existence check compares against the name with a ".jpg" suffix, but the name
                // returned to the client has no extension.
                sql = "select count(1) from ATTACHER where cardname='" + CardName + "' and recordid =" + RecordId + " and docname = '" + newdocname + ".jpg'";
                // The scalar count is compared as text, so only the exact string "0" ends the
                // loop.
                string obj = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql).ToString();
                if (obj == "0")
                {
                    results = newdocname;
                }
                i++;
            }

            return R.Success(results);
        }
        //权限设置：查询所有可授权的角色
        [HttpPost]
        public R Operation_SelectChildRoles()
        {
            // The joins to the parent role, its user links and users can repeat a child row, but
            // only crs columns are selected, so DISTINCT collapses those repeats. Only enabled
            // roles not named 'admin' are kept, ordered by role code.
            string sql = "select distinct(crs.ROLEID),crs.ROLENAME,crs.ROLECODE,crs.DESCRIPTION from rolestree crs" +
                "\r\n    left join rolestree rs  on rs.roleid = crs.fatherid_xid" +
                "\r\n    left join ad_userrole ur on rs.roleid = ur.sheetpointer_xid" +
                "\r\n    left join d_user u on u.id = ur.username_xid" +
                "\r\n    where crs.roleenable = 'Y'  and crs.rolename != 'admin'  order by rolecode";
            DataTable result = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            return R.Success(DataTableToClient(result));
        }
        //获取职务
        [HttpPost]
        public R Operation_SelectDuty()
        {
            // Returns the lines of the parameter header named 职务. Lines flagged ISINVALID='Y' are
            // skipped, and a NULL ISINVALID also fails the != comparison in SQL.
            string sql = "select l.id,l.valuecode,l.valuename,l.notes from d_parameter_line l ,d_parameter t" +
                "\r\n    where l.sheetpointer_xid =t.id and t.parametername='职务' and l.ISINVALID!='Y'";
            DataTable result = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            return R.Success(DataTableToClient(result));
        }
        //获取性别
        [HttpPost]
        public R Operation_SelectSex()
        {
            // Same shape as the duty lookup, keyed on the header name 性别, but with no ISINVALID
            // filter, so invalid lines are returned as well.
            string sql = "select l.id,l.valuecode,l.valuename,l.notes from d_parameter_line l ,d_parameter t" +
                "\r\n    where l.sheetpointer_xid =t.id and t.parametername='性别'";
            DataTable result = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            return R.Success(DataTableToClient(result));
        }

        //部门类别
        [HttpPost]
        public R Operation_SelectDepartType()
        {
            // Keyed on ParameterCode D_BMLB rather than on a parameter name.
            string sql = "select l.id,l.valuecode,l.valuename,l.notes from d_parameter_line l ,d_parameter t" +
                "\r\n    where l.sheetpointer_xid =t.id and t.ParameterCode='D_BMLB'";
            DataTable result = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            return R.Success(DataTableToClient(result));
        }

        //获取流程列表新接口
        [HttpPost]
        public R Operation_SelectWorkFlowList_New()
        {
            // The comma join drops workflows whose organization_xid has no matching organization.
            // There is no active or in-use filter here, unlike the per-user variant.
            string sql = "select wf.ID,wf.CODE,wf.NAME,wf.DOCTYPENAME,n.NAME as COMNAME from ad_workflow wf,d_organization n" +
                "\r\n    where wf.organization_xid=n.id";
            DataTable result = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            return R.Success(DataTableToClient(result));
        }

        //获取流程列表根据当前用户
        [DecryptoParam]
        [HttpPost]
        public R Operation_SelectWorkFlowListWithUser(JObject param)
        {
            string UserID = param["UserID"].ToString();
            UserID = SqlHelper.getSafeParam(UserID);
            // Keeps active, in-use workflows in which the user is a node user on at least one
            // node. EXISTS yields one row per workflow even when the user sits on several nodes.
            string sql = "select wf.ID,wf.CODE,wf.NAME,wf.DOCTYPENAME,n.NAME as COMNAME from ad_workflow wf,d_organization n" +
                "\r\n    where wf.organization_xid=n.id and wf.isactive='Y' and wf.notusing='N' and exists( select 1 from ad_node node,ad_nodeuser nu" +
                "\r\n    where nu.sheetpointer_xid=node.id and node.sheetpointer_xid= wf.id  and nu.username_xid=" + UserID + ")";
            DataTable result = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            return R.Success(DataTableToClient(result));
        }
        //获取打印标签值
        [DecryptoParam]
        [HttpPost]
        public R Operation_GetWordMap(JObject param)
        {
            string tablename = param["tablename"].ToString();
            tablename = SqlHelper.getSafeParam(tablename);
            // Returns the ShowName/Field label pairs configured for one import table name.
            string sql = "select ShowName,Field from ext_wordsmap where imptabname='" + tablename + "'";
            DataTable result = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            return R.Success(DataTableToClient(result));
        }

        //验证节点是否合用
        [DecryptoParam]
        [HttpPost]
        public R CW_YDSPPZ_CheckNodeExist(JObject param)
        {
            string nodeCode_xid = param["nodeCode_xid"].ToString();
            string recordid = param["recordid"].ToString();
            nodeCode_xid = SqlHelper.getSafeParam(nodeCode_xid);
            recordid = SqlHelper.getSafeParam(recordid);

            // Excludes the record being edited (id != recordid), so a result of "0" means no other
            // CP_CONFIG row already uses this node code.
            string sql = "select COUNT(NODECODE_XID) as COUNT from CP_CONFIG where NODECODE_XID=" + nodeCode_xid + " and id!=" + recordid;
            string obj = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql).ToString();
            return R.Success(obj);
        }

        /// <summary>
        /// 验证展示的变量域
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R ACExpressionExpressionValue(JObject param)
        {
            string itemname = param["itemname"].ToString();
            itemname = SqlHelper.getSafeParam(itemname);
            // Matches on the exact ITEMNAME and adds the element type through elementtype_xid; an
            // unknown name yields an empty table.
            string sqlQuery3 = "select e.elementtype,t.ITEMNAME from AC_ACCOUNTITEMELEMENT t,AC_ELEMENTTYPE e\r\n    where t.elementtype_xid = e.id and t.ITEMNAME ='" + itemname + "'";
            DataTable dt3 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlQuery3).Tables[0];


            return R.Success(DataTableToClient(dt3));
        }

        /// <summary>
        /// 验证展示的变量域2
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R ACExpressionExpressionValue2(JObject param)
        {
            string elementname = param["elementname"].ToString();
            elementname = SqlHelper.getSafeParam(elementname);
            // Same lookup as the item version, but over header elements matched by HEADERNAME.
            string sqlQuery4 = "select e.elementtype,t.HEADERNAME from AC_AccountHeaderElement t,AC_ELEMENTTYPE e\r\n    where t.elementtype_xid = e.id and t.HEADERNAME ='" + elementname + "'";
            DataTable dt4 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlQuery4).Tables[0];

            return R.Success(DataTableToClient(dt4));
        }

        /// <summary>
        /// 验证excel导入名称重复性
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R ExcelImport(JObject param)
        {
            string oper = param["oper"].ToString();
            string values = param["values"].ToString();
            oper = SqlHelper.getSafeParam(oper);
            // The operator cannot be a bound parameter, so it is checked against a fixed list
            // after trimming and lower-casing. The untrimmed original is still what goes into the
            // SQL, so " LIKE " passes and is spliced as typed.
            if (!new[] { "=", "<>", "!=", "like", "not like" }.Contains((oper ?? "").Trim().ToLower()))
                return R.Error("比较符不正确：" + oper);
            AlveLix.DBOperation.IPanExternalDbParameters parameters = RunServerFunctionObject.DBFunction.CreateParameters();
            // The compared value travels as a bound parameter, named with the dialect's prefix
            // from GetParameterPrefix.
            parameters.AddWithValue("values", values);

            string sql = "select SHEETPOINTER_XID from ad_importsetline where cardname " + oper + " " + RunServerFunctionObject.DBFunction.GetParameterPrefix() + "values";
            // Only the first column of the first row is read. Convert.ToString turns a null result
            // (no match) into an empty string.
            object result = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql, parameters);
            string obj = Convert.ToString(result);
            return R.Success(obj);
        }

        //合同审批检查合同编码
        [DecryptoParam]
        [HttpPost]
        public R CW_HTSPBCheckCode_billcode(JObject param)
        {
            string curcode = param["curcode"].ToString();
            string billcode = param["billcode"].ToString();
            curcode = SqlHelper.getSafeParam(curcode);
            billcode = SqlHelper.getSafeParam(billcode);

            // Counts approvals that use the same contract code under a different bill code, so the
            // current bill is not counted against itself.
            string sql = "select count(1) from C_CONTRACTAPPROVAL where contractcode='" + curcode + "' and billcode!='" + billcode + "'";
            string obj = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql).ToString();
            return R.Success(obj);
        }

        /************************业务类型设置*************************/

        [DecryptoParam]
        [HttpPost]
        public R CW_YWSX_CheckPrefix1(JObject param)
        {
            string docprefix = param["docprefix"].ToString();
            docprefix = SqlHelper.getSafeParam(docprefix);
            // Counts every row with this prefix, for a record that does not exist yet;
            // CheckPrefix2 below is the form that excludes the record being edited.
            string sql = "select COUNT(1) COUNT from Rate_BillPrefix where DOCPREFIX='" + docprefix + "'";
            string obj = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql).ToString();
            return R.Success(obj);
        }

        [DecryptoParam]
        [HttpPost]
        public R CW_YWSX_CheckPrefix2(JObject param)
        {
            string docprefix = param["docprefix"].ToString();
            string id = param["id"].ToString();
            docprefix = SqlHelper.getSafeParam(docprefix);
            id = SqlHelper.getSafeParam(id);
            // Excludes the record's own id, so saving a record unchanged still returns "0".
            string sql = "select COUNT(1) COUNT from Rate_BillPrefix where DOCPREFIX='" + docprefix + "' and id !=" + id;
            string obj = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql).ToString();
            return R.Success(obj);
        }
        [DecryptoParam]
        [HttpPost]
        public R GetTaskStatus(JObject param)
        {
            string taskid = param["taskid"].ToString();
            string recordid = param["recordid"].ToString();
            taskid = SqlHelper.getSafeParam(taskid);
            recordid = SqlHelper.getSafeParam(recordid);
            // Counts other early-warning rows bound to the same task, excluding the record being
            // edited.
            string sql = "select count(1) from AD_EARLYWARNING where TASKNAME_XID=" + taskid + " and id !=" + recordid;
            string obj = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql).ToString();

            return R.Success(obj);
        }

        // 获取历史亲友录
        [DecryptoParam]
        [HttpPost]
        public R CW_JDBX_GetLbInfo(JObject param)
        {
            string applyID = param["applyID"].ToString();

            // applyID is spliced unquoted as the parent ID; the result is every guest row of that
            // application.
            applyID = SqlHelper.getSafeParam(applyID);

            string sql = " SELECT GUESTDUTY,GUESTNAME,GUESTORG,ISMAIN " +
                " FROM RATE_GUESTINFO WHERE SHEETPOINTER_XID=" + applyID;

            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql).Tables[0];

            return R.Success(DataTableToClient(dt));
        }


        // 差旅-查款项接待-陪同
        [DecryptoParam]
        [HttpPost]
        public R CW_JDBX_GetPtInfo(JObject param)
        {
            string applyID = param["applyID"].ToString();

            // Returns the accompanying-person rows of one application, matched on
            // SHEETPOINTER_XID.
            applyID = SqlHelper.getSafeParam(applyID);

            string sql = "SELECT ACCNAME,COMPANY,DUTY " +
                " FROM Rate_AccompanyInfo WHERE SHEETPOINTER_XID=" + applyID;

            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql).Tables[0];

            return R.Success(DataTableToClient(dt));
        }

        /// <summary>
        /// 预算表选择界面，生成数据到临时表
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R CreateBudgetSelectData(JObject o)
        {
            try
            {
                // Value<String> returns null for an absent key. Only userid and doctype are passed
                // through getSafeParam for the delete; the builders receive the raw values.
                String userid = o.Value<String>("userid");
                String doctype = o.Value<String>("doctype");
                String year = o.Value<String>("year");
                String bussinesstype = o.Value<String>("bussinesstype");
                String subject = o.Value<String>("subject");
                String subjectl = o.Value<String>("subjectl");
                String orgid = o.Value<String>("orgid");
                String gkselect = o.Value<String>("gkselect");
                String gkorg = o.Value<String>("gkorg");

                //先把数据删除
                string sqldel = " delete from  Rate_BudgetTmp where UserName_xID="
                + SqlHelper.getSafeParam(userid) + " and doctype='" + SqlHelper.getSafeParam(doctype) + "'";
                // Clears this user's temporary rows for the document type first, so the two
                // builders that follow, normal budgets and then project budgets, replace the
                // previous selection instead of adding to it.
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sqldel);

                //创建预算选择界，常规的，非项目的
                CreateBudgetSelectDataNormal(userid, doctype, year, bussinesstype, subject, subjectl, orgid, gkselect, gkorg);

                //创建预算选择界，常规的，项目的
                CreateBudgetSelectDataProj(userid, doctype, year, bussinesstype, subject, subjectl, orgid);

                return R.Success(true);

            }
            catch (Exception ex)
            {
                // Any exception from the delete or either builder becomes an error result carrying
                // the exception message. Statements that had already run are not undone here.
                return R.Error(ex.Message, null);
            }

        }

        /// <summary>
        /// Builds the budget filter from two SQL aliases, dd (budget account) and r (resolution
        /// row), which the surrounding query must define. The custom fragment comes from the
        /// registered BudgetTmpGKStringSvr object when one exists, and it is appended only in the
        /// gkselect = "Y" branch.
        /// </summary>
        private string getGKWhereStr(string gkselect, string gkorg, string orgid, string orgWhere, string pdepidsStr, string pdepid)
        {
            string custom_str = "";
            IBudgetTmpGKStringInterface customclass = (IBudgetTmpGKStringInterface)PanEnvironment.GetObjectDef("BudgetTmpGKStringSvr");
            if (customclass != null)
            {
                custom_str = customclass.customGKWhereStr(orgid);
            }
            // gkselect must not be null; any value other than "Y" takes the composite branch.
            if (gkselect.Equals("Y"))
            {
                return "dd.UpOrgName_xID=" + gkorg + " " + custom_str;
            }
            else
            {

                // A row passes if the account has no resolution rows; or the resolution org
                // matches orgWhere; or it belongs to a parent department listed in pdepidsStr that
                // sets childcanuse; or it is pdepid and the org matching orgWhere is flagged
                // ISPARENTBUDGET. orgWhere is inserted right after a column, so it must begin with
                // a comparison such as "in (...)".
                return @"( not exists(select 1 from RATE_BUDGETRESOLVEL where sheetpointer_xid=dd.id) 
                            or (r.orgcode_xid " + orgWhere + @" ) 
                            or (r.orgcode_xid in(" + pdepidsStr + @") and  r.childcanuse = 'Y') 
                            or (r.ORGCODE_XID=" + SqlHelper.getSafeParam(pdepid) + @" and  exists(select 1 id from D_ORGANIZATION where id " + orgWhere + @"  and ISPARENTBUDGET='Y') ) 
                        ) ";
            }
        }

        /// <summary>
        /// 获取预算选择界面的基础数据
        /// </summary>
        /// <returns></returns>
        private string getPrefixSql()
        {
            // Chooses where the amounts come from by budget type: 按部门分解 reads the per-department
            // resolution row r, 按总额控制 reads the account totals on dd, and any other type falls
            // back to r. budgetorgid is r's org only for per-department budgets and dd.ComCode_xid
            // otherwise. Because the joins are left joins, an account without resolution rows
            // still appears once, with its r columns null.
            return @"select 
                         dd.id,r.id rid,dd.FCostsItemL_xID,dd.financeaccount_xid,dd.uporgname_xid,
                         case  when t.name='按部门分解' then r.budgetamount when t.name='按总额控制' then dd.budgetamount else r.budgetamount end budgetamount,
                         case  when t.name='按部门分解' then  r.frozenamount when t.name='按总额控制' then dd.frozenamount else  r.frozenamount end frozenamount,
                         case  when t.name='按部门分解' then  r.frozenremain when t.name='按总额控制' then dd.frozenremain else  r.frozenremain end frozenremain,
                         case  when t.name='按部门分解' then  r.isusedamount when t.name='按总额控制' then dd.isusedamount else  r.isusedamount end isusedamount,
                         case  when t.name='按部门分解' then  r.isusedremain when t.name='按总额控制' then dd.isusedremain else  r.isusedremain end isusedremain ,
                         case  when t.name='按部门分解' then  r.OrgCode_xid when t.name='按总额控制' then dd.ComCode_xid else  dd.ComCode_xid end budgetorgid 
                    from RATE_BUDGETACCOUNT dd
                    left join RATE_BUDGETRESOLVEL r on dd.id=r.sheetpointer_xid
                    left join rate_BudgetType  t on dd.budgetype_xid= t.id
                    left join D_FinanceCostsItem i on i.id=dd.FCostsItem_xid";
        }

    }
}
