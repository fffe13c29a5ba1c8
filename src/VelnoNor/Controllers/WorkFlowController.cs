/*
 * Serves HTTP endpoints for a document approval workflow: designing flows made of nodes, edges
 * (conditions) and notes, loading and saving them, showing a document's progress through a flow,
 * and running approval actions such as submit, approve, batch approve, reject and bring back. Most
 * methods build SQL text and run it through RunServerFunctionObject.DBFunction, after passing free
 * text through SqlText, which doubles quotes, or ids through SqlId, which requires a
 * comma-separated list of numbers. Saving goes from SaveWorkFlow to CheckExpressionList for
 * validation, then to SaveWorkFlowTrue inside ExecTx, which maps client-side negative node ids to
 * newly inserted ids before writing child rows and edges. GetWorkFlowForShow and
 * GetWorkflowForShowPassHtmlByZS both rank the nodes in a document's forward and back history,
 * then use those ranks to mark which nodes and edges were passed. Where SQL syntax differs,
 * branches choose Oracle or SQL Server text by checking DBType or getDbDialet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Collections.Specialized;
using System.Collections;
using System.Text;
using AlveLix;
using SelvaNo.Base;
using SelvaNo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PanSchema.DomainObject;
using PanSchemaSimpleExpression;
using AlveLix.DBOperation;
using VelnoNor.Core;
using VelnoNor.Models.WorkFlow;
using AlveLix.LogHelper;
using VelnoNor.Models.Common;
using VelnoNor.ExternalServiceInterface;
using Dictionary = System.Collections.Generic.Dictionary<string, object>;

namespace VelnoNor.Controllers
{
    /// <summary>
    /// 工作流程控制类
    /// </summary>
    public class WorkFlowController : BaseApiController
    {
        /// <summary>
        /// 工作流程配置服务初始化
        /// </summary>
        /// <returns>返回字典Dictionary对象</returns>
        [HttpGet]
        public Dictionary GetBasic()
        {

            // Builds one response holding everything the flow designer loads at start: the note
            // catalogue, a map from document type to window, client and server function lists
            // grouped by category, companies, relations, node-user descriptions, and an ErrorInfo
            // text that lists workflow server executives with no matching registered server
            // procedure.
            Dictionary returnHash = new Dictionary();
            #region 检查.Net端和Java端配置流程里的方法
            // Collects one line for each mismatch found by the cross-check further down. It stays
            // empty when every workflow server executive has a matching procedure in the same
            // category.
            string errorInfo = "";
            DataTable dtWorkFlowNote = RunServerFunctionObject.DBFunction.GetCardData("AD_WorkFlowNote", "1=1");
            returnHash.Add("WorkFlowNoteList", this.DataTableToClientRowList(dtWorkFlowNote, PanCardStructure.GetCardByName("AD_WorkFlowNote"), false));

            //取得单据类型以及打开窗口
            Dictionary<string, string> dic_DocTypeWindow = new Dictionary<string, string>();
            // GetAllDocTypes may return null, and in that case DocTypeAndWindow is sent as an
            // empty map instead of failing.
            List<PanReceiptType> allDocType = SelvaNo.PanRoleStructure.GetAllDocTypes();
            if (allDocType != null)
            {
                foreach (PanReceiptType docType in allDocType)
                {
                    // Dictionary.Add throws on a repeated key, so two document types with the same
                    // Name would fail the whole request. The value is the name of the window that
                    // opens the document.
                    dic_DocTypeWindow.Add(docType.Name, docType.SheetWindow.Name);
                }
            }
            returnHash.Add("DocTypeAndWindow", dic_DocTypeWindow);

            //取得客户端方法清单（节点使用的，分类，清单）
            Dictionary<string, List<string>> dic_Client = new Dictionary<string, List<string>>();
            //取得应用流程方法清单（利用节点使用的，分类，清单）
            Dictionary<string, List<string>> dic_Server1 = new Dictionary<string, List<string>>();
            PanExecutive[] executives = SelvaNo.PanRoleStructure.GetAllExecutives();
            foreach (PanExecutive executive in executives)
            {
                // Only executives that run application processes and are flagged as workflow are
                // kept. They are split by whether the procedure's external function runs on the
                // server: server ones go to dic_Server1, which is used only for the cross-check
                // and is never returned, and the rest go to dic_Client.
                if (executive.ExecutiveEvent == PanExecutiveEventType.ExecuteApplicationProcesses)
                {
                    if (executive.AppProcesses.IsWorkFlow)
                    {
                        if (executive.AppProcesses.Procedure.ExternalFunction.IsServerFunction)
                        {
                            // A category's list is created the first time the category appears, so
                            // names are grouped by category in the order they are met.
                            if (!dic_Server1.ContainsKey(executive.AppProcesses.Category))
                                dic_Server1.Add(executive.AppProcesses.Category, new List<string>());
                            dic_Server1[executive.AppProcesses.Category].Add(executive.Name);
                        }
                        else
                        {
                            if (!dic_Client.ContainsKey(executive.AppProcesses.Category))
                                dic_Client.Add(executive.AppProcesses.Category, new List<string>());
                            dic_Client[executive.AppProcesses.Category].Add(executive.Name);
                        }
                    }
                }
            }
            // Rebuilds the map from a key-sorted sequence so that client categories are serialized
            // in alphabetical order.
            dic_Client = dic_Client.OrderBy(key => key.Key).ToDictionary(o => o.Key, p => p.Value);
            returnHash.Add("ClientFuntionList", dic_Client);

            Dictionary<string, List<string>> dic_Server2 = new Dictionary<string, List<string>>();
            // dic_Server2 holds every registered procedure of type SERVERFUNCTION grouped by
            // category. It is the list sent back as ServerFunctionList and the reference list for
            // the check below.
            List<ProcedureData> lstServerFunNodes = new List<ProcedureData>(AlveLix.PanSchemaProcedure.GetAll().Where(x => x.Type == AlveLix.PlugInFunctionType.SERVERFUNCTION));
            lstServerFunNodes.ForEach(a =>
            {
                if (!dic_Server2.ContainsKey(a.Category))
                    dic_Server2.Add(a.Category, new List<string>());
                dic_Server2[a.Category].Add(a.Name);
            }
            );

            // Sorts server categories by name in the same way as the client list.
            dic_Server2 = dic_Server2.OrderBy(key => key.Key).ToDictionary(o => o.Key, p => p.Value);


            // Worked case: if dic_Server1 has category "A" with ["f1","f2"] and dic_Server2["A"]
            // holds only "f1", one missing-function line for f2 is appended. If "A" is absent from
            // dic_Server2, a missing-category line is appended, followed by one missing-function
            // line listing f1;f2 joined by semicolons.
            foreach (KeyValuePair<string, List<string>> key in dic_Server1)
            {
                if (dic_Server2.ContainsKey(key.Key))
                {
                    List<string> list1 = key.Value;
                    List<string> list2 = dic_Server2[key.Key];
                    foreach (string str in list1)
                    {
                        if (!list2.Contains(str))
                        {
                            errorInfo += "没有处理功能:" + str + "\r\n";
                        }
                    }
                }
                else
                {
                    errorInfo += "没有分类:" + key.Key + "\r\n";
                    errorInfo += "没有处理功能:" + string.Join(";", key.Value) + "\r\n";
                }
            }
            returnHash.Add("ServerFunctionList", dic_Server2);

            #endregion
            //读取公司清单
            DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select id,name from d_organization where iscompany='Y' and INVALID='N'");
            // Only companies flagged iscompany='Y' and not invalid are listed. Each entry holds
            // string id and name.
            List<Dictionary> lstOrgs = new List<Dictionary>();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                Dictionary dic = new Dictionary();
                dic.Add("id", row["id"].ToString());
                dic.Add("name", row["name"].ToString());
                lstOrgs.Add(dic);
            }
            returnHash.Add("CompanyList", lstOrgs);

            // SQL Server converts the numeric id with CONVERT(varchar,...). Oracle has no such
            // form, so its branch gets text by concatenating the id with a string literal.
            string selectsql = "select CONVERT(varchar,id) as id,relationname as name from AD_WorkFlowRelation";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                selectsql = "select id||'' as id,relationname as name from AD_WorkFlowRelation";
            }
            //读取关联
            DataSet dsR = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, selectsql);
            List<Dictionary> lstRelations = new List<Dictionary>();
            foreach (DataRow row in dsR.Tables[0].Rows)
            {
                Dictionary dic = new Dictionary();

                dic.Add("id", row["id"].ToString());
                dic.Add("name", row["name"].ToString());
                lstRelations.Add(dic);
            }


            returnHash.Add("WorkFlowRelationList", lstRelations);

            // The "1=1" filter reads every row of the node-user description table. Only the Name
            // column is sent to the client.
            List<string> nodeUserDes = new List<string>();
            DataTable dtNodeUserDesList = RunServerFunctionObject.DBFunction.GetCardData("D_NODEUSERDESLIST", "1=1");
            foreach (DataRow dRow in dtNodeUserDesList.Rows)
            {
                nodeUserDes.Add(dRow["Name"].ToString());
            }
            returnHash.Add("NodeUserDesList", nodeUserDes);


            // ErrorInfo is added last and is an empty string when the cross-check found nothing.
            returnHash.Add("ErrorInfo", errorInfo);
            return returnHash;
        }

        /// <summary>
        /// 分页获取用户清单
        /// </summary>
        /// <param name="param">page:页码;text:查询条件</param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public Dictionary GetUserList(JObject param)
        {
            Dictionary result = new Dictionary();
            List<VelnoNor.Models.WorkFlow.WorkFlowUserInfo> list = new List<VelnoNor.Models.WorkFlow.WorkFlowUserInfo>();
            // The page number is 1-based and must be numeric, because int.Parse throws
            // FormatException otherwise. The page size is fixed at 20.
            int newpage = int.Parse(param["page"].ToString());//前台传来的页码   
            string text = param["text"].ToString();//前台传来的查询条件   
            int every = 20;//每页数量   
            // Both bounds are inclusive row numbers. For example, page 3 gives rows 41 to 60 and
            // page 1 gives rows 1 to 20. Page 0 gives -19 to 0, which matches no rows.
            int startpage = (newpage - 1) * every + 1;//所取数据集开始条数   
            int endpage = newpage * every;//所取数据集最后条数   
            //查询语句     
            string s = "select count(1) from d_user r where  isvisiable = 'Y'";//查询总条数
            // On SQL Server the inner query numbers rows itself with row_number() ordered by r.id.
            // The Oracle version leaves the numbering out and adds it later with rownum in the
            // wrapper query.
            string sql = "select row_number() over( order by r.id) as tempRowNumber,  r.id,r.code,r.name,n1.name as company,n2.name as orgname from d_user r left join d_organization n1 on n1.id=r.company_xid\r\nleft join  d_organization n2 on n2.id = r.orgname_xid where r.isvisiable = 'Y'";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                sql = "select   r.id,r.code,r.name,n1.name as company,n2.name as orgname from d_user r left join d_organization n1 on n1.id=r.company_xid\r\nleft join  d_organization n2 on n2.id = r.orgname_xid where r.isvisiable = 'Y'";
            }
            // The search text is quote-doubled by SqlText and placed into LIKE '%...%' on both
            // name and code. Any '%' or '_' typed by the user still acts as a wildcard.
            if (text != "")
            {//根据名称查询                                      
                text = SqlText(text);
                s += " and (r.name like '%" + text + "%' or r.code like '%" + text + "%')";
                sql += " and (r.name like '%" + text + "%' or r.code like '%" + text + "%')";
            }
            // count(1) always returns one row, so the scalar is a number and total holds the full
            // filtered count rather than the page size.
            object isnull = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, s);
            int total = int.Parse(isnull.ToString());//获取总条数

            // The outer query keeps only the rows whose tempRowNumber falls inside the page bounds
            // worked out above.
            string strsql = "select * from (" + sql + ")t where tempRowNumber >=" + startpage.ToString() + " and  tempRowNumber <=" + endpage.ToString();
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                // Oracle numbers the rows with rownum in a nested select. The inner alias t is
                // needed because rownum must be taken from an already-built result before it can
                // be filtered by range.
                strsql = "select * from (select t.*, rownum as tempRowNumber from (" + sql + ") t) where tempRowNumber >=" + startpage.ToString() + " and tempRowNumber <=" + endpage.ToString();
            }

            DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strsql);//每页数据集
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                list.Add(new WorkFlowUserInfo
                {
                    UserID = row["id"].ToString(),
                    UserCode = row["code"].ToString(),
                    UserName = row["name"].ToString(),
                    Company = row["company"].ToString(),
                    OrgName = row["orgname"].ToString()
                });
            }

            // total is the number of matching users across all pages, and list holds at most 20
            // entries.
            result.Add("total", total);
            result.Add("list", list);
            return result;
        }

        /// <summary>
        /// 根据工作流主表ID获取工作流的信息
        /// </summary>
        /// <param name="WorkFlowId"></param>
        /// <returns></returns>
        [HttpGet]
        public Dictionary GetWorkFlowInfo(string WorkFlowId)
        {
            // Loads one flow for the designer: its header, its notes sorted by vertical position,
            // its edges, and every node together with that node's approvers, check factors and
            // window factors.
            Dictionary returnHash = new Dictionary();

            WorkFlowInfo workFlowInfo = new WorkFlowInfo();

            // A WorkFlowId that is not a number makes decimal.Parse throw here, before the queries
            // below that put the id into filter text.
            DataTable dtWorkFlow = RunServerFunctionObject.DBFunction.GetCardData("AD_WorkFlow", decimal.Parse(WorkFlowId));
            // If no flow has this id, WorkFlowInfo is returned with its default values, but notes,
            // edges and nodes are still queried by the same id.
            if(dtWorkFlow.Rows.Count>0)
            {
                DataRow dr = dtWorkFlow.Rows[0];
                workFlowInfo.DBID = dr["ID"].ToString();
                workFlowInfo.Code = dr["Code"].ToString();
                workFlowInfo.Name = dr["Name"].ToString();
                workFlowInfo.DocTypeName = dr["DocTypeName"].ToString();
                workFlowInfo.IsSubWorkFlow = dr["IsSubWorkFlow"].ToString();
                workFlowInfo.Organization = dr["Organization"].ToString();
                workFlowInfo.Organization_xID = dr["Organization_xID"].ToString();
                workFlowInfo.IsStandard = dr["IsStandard"].ToString();
                workFlowInfo.IsActive = dr["IsActive"].ToString();
            }
            returnHash.Add("WorkFlowInfo", workFlowInfo);

            List<WorkFlowNote> noteList = new List<WorkFlowNote>();
            DataTable dtNote = RunServerFunctionObject.DBFunction.GetCardData("AD_WorkFlowNoteList", "AD_WorkFlowNoteList.sheetpointer_xid=" + WorkFlowId, "order by DispY",null) ;
            foreach(DataRow row in dtNote.Rows)
            {
                noteList.Add(new WorkFlowNote {
                    DBID=row["id"].ToString(),
                    NoteName=row["NoteName"].ToString(),
                    NoteName_Xid=row["NoteName_Xid"].ToString(),
                    DispX=row["DispX"].ToString(),
                    DispY=row["DispY"].ToString(),
                    Des = row["Des"].ToString()
                });

            }
            //排序
            noteList.Sort(delegate(WorkFlowNote item1, WorkFlowNote item2)
            {
                // Sorts by the integer value of DispY whatever order the database returned. A
                // DispY that is empty or not an integer makes int.Parse throw inside the comparer,
                // which fails the request.
                return int.Parse(item1.DispY).CompareTo(int.Parse(item2.DispY));
            });
            returnHash.Add("WorkFlowNoteList", noteList);

            List<WorkFlowCondition> conditionList = new List<WorkFlowCondition>();

            // Edges belonging to the flow. The ConditionParameters column is sent as Parameter,
            // the name SaveWorkFlowTrue reads back.
            DataTable dtCondition = RunServerFunctionObject.DBFunction.GetCardData("AD_Condition", "AD_Condition.sheetpointer_xid=" + WorkFlowId);
            foreach (DataRow row in dtCondition.Rows)
            {
                conditionList.Add(new WorkFlowCondition
                {
                    DBID = row["ID"].ToString(),
                    NodeFrom_XID = row["NodeFrom_XID"].ToString(),
                    NodeTo_XID = row["NodeTo_XID"].ToString(),
                    PointList = row["PointList"].ToString(),
                    Description = row["Description"].ToString(),
                    ConditionPSM = row["ConditionPSM"].ToString(),
                    ConditionPIM = row["ConditionPIM"].ToString(),
                    Parameter = row["ConditionParameters"].ToString()
                });
            }
            returnHash.Add("ConditionList", conditionList);

            // Each node row causes three more queries through the helper methods below, so a flow
            // with N nodes costs 3N extra reads.
            DataTable dtNode = RunServerFunctionObject.DBFunction.GetCardData("Ad_Node", "Ad_Node.sheetpointer_xid=" + WorkFlowId);

            List<WorkFlowNode> nodeList = new List<WorkFlowNode>();
            foreach (DataRow row in dtNode.Rows)
            {
                // An x position strictly between 400 and 430 is snapped to 415. For example, 412
                // and 429 become "415", while 400 and 430 stay as they are. The value must parse
                // as an integer or the request fails.
                string nodex = row["NodeX"].ToString();
                if (int.Parse(nodex) > 400 && int.Parse(nodex) < 430)
                {
                    nodex = "415";
                }

                // Every column is sent as text. The nested lists come from the helpers keyed by
                // the node id, and SaveWorkFlowTrue reads the same property names when the flow is
                // saved back.
                nodeList.Add(new WorkFlowNode
                {
                    DBID = row["id"].ToString(),
                    AllowEditDocument = row["AllowEditDocument"].ToString(),
                    AllowPrintDocument = row["AllowPrintDocument"].ToString(),
                    AllowUnCheck = row["AllowUnCheck"].ToString(),
                    AppointCheckerExpression = row["AppointCheckerExpression"].ToString(),
                    AppointUser = row["AppointUser"].ToString(),
                    AppointUserID = row["AppointUser_xID"].ToString(),
                    AutoCheckOwnDoc = row["AutoCheckOwnDoc"].ToString(),
                    CanAutoCheck = row["CanAutoCheck"].ToString(),
                    CanBackIn = row["CanBackIn"].ToString(),
                    CanReverse = row["CanReverse"].ToString(),
                    CanSelectBackToNode = row["CanSelectBackToNode"].ToString(),
                    DocStatus = row["DocStatus"].ToString(),
                    DutyDes = row["DutyDes"].ToString(),
                    EditAttacher = row["EditAttacher"].ToString(),
                    ExecutiveAfter = row["ExecutiveAfter"].ToString(),
                    GroupIndex = row["GroupIndex"].ToString(),
                    IsAssign = row["IsAssign"].ToString(),
                    IsAutoNode = row["IsAutoNode"].ToString(),
                    IsNeedCA = row["IsNeedCA"].ToString(),
                    MustHaveAttachment = row["MustHaveAttachment"].ToString(),
                    NodeCode = row["NodeCode"].ToString(),
                    NodeName = row["NodeName"].ToString(),
                    NodeType = row["NodeType"].ToString(),
                    NodeX = nodex,
                    NodeY = row["NodeY"].ToString(),
                    OnlyDepartmentManager = row["OnlyDepartmentManager"].ToString(),
                    ProcedureAfter = row["ProcedureAfter"].ToString(),
                    ProcedureAfterBack = row["ProcedureAfterBack"].ToString(),
                    ProcedureAfterReject = row["ProcedureAfterReject"].ToString(),
                    ProcedureBackIn = row["ProcedureBackIn"].ToString(),
                    ProcedureBeforeBack = row["ProcedureBeforeBack"].ToString(),
                    ProcedureInNode = row["ProcedureInNode"].ToString(),
                    ProcedureName = row["ProcedureName"].ToString(),
                    ProcessName = row["ProcessName"].ToString(),
                    ProcessVoucher = row["ProcessVoucher"].ToString(),
                    TicketQty = row["TicketQty"].ToString(),
                    TitleDescription = row["TitleDescription"].ToString(),
                    ProcedureBeforeReject = row["ProcedureBeforeReject"].ToString(),
                    SubWorkFlowID = row["SubWorkFlowCode_xID"].ToString(),
                    SubWorkFlowName=row["SubWorkFlowName"].ToString(),
                    NodeUserList = GetWorkFlowNodeUser(row["ID"].ToString()),
                    //加载工作流节点审批人数据
                    CheckFactorList = GetWorkFlowCheckFactor(row["ID"].ToString()),
                    //加载工作流节点检查要素数据
                    CheckWindowFactorList = GetWorkFlowCheckWindowFactor(row["ID"].ToString()),
                    //加载工作流节点检查窗口数据
                    MaxStayTime = row["MaxStayTime"].ToString(),
                    CanEditBudgetInfo = row["CanEditBudgetInfo"].ToString()
                });
            }
            returnHash.Add("NodeList", nodeList);

            return returnHash;
        }

        /// <summary>
        /// Returns the approver rows stored under one node, that is Ad_NodeUser rows whose
        /// sheetpointer is the node id, with each column as text.
        /// </summary>
        private List<WorkFlowNodeUser> GetWorkFlowNodeUser(string nodeid)
        {
            List<WorkFlowNodeUser> list = new List<WorkFlowNodeUser>();
            // The node id is concatenated into the filter; callers pass ids read from the
            // database.
            DataTable nodeUserList = RunServerFunctionObject.DBFunction.GetCardData("Ad_NodeUser", "Ad_NodeUser.sheetpointer_xid=" + nodeid);
            foreach (DataRow row in nodeUserList.Rows)
            {
                list.Add(new WorkFlowNodeUser { 
                ComName=row["ComName"].ToString(),
                ConPara=row["ConPara"].ToString(),
                ConPIM=row["ConPIM"].ToString(),
                ConPSM=row["ConPSM"].ToString(),
                DoesOwnCompany=row["DoesOwnCompany"].ToString(),
                ID = row["ID"].ToString(),
                NodeID=row["NodeID"].ToString(),
                OrgName=row["OrgName"].ToString(),
                UserCode=row["UserCode"].ToString(),
                UserName=row["UserName"].ToString(),
                UserName_xID=row["UserName_xID"].ToString()
                });
            }
            return list;
        }

        /// <summary>
        /// Returns the field-level rules for one node: whether each display unit is editable,
        /// hidden or required.
        /// </summary>
        private List<WorkFlowCheckFactor> GetWorkFlowCheckFactor(string nodeid)
        {
            List<WorkFlowCheckFactor> list = new List<WorkFlowCheckFactor>();
            DataTable nodeUserList = RunServerFunctionObject.DBFunction.GetCardData("AD_CheckFactor", "AD_CheckFactor.sheetpointer_xid=" + nodeid);
            foreach (DataRow row in nodeUserList.Rows)
            {
                list.Add(new WorkFlowCheckFactor
                {
                    CanEdit = row["CanEdit"].ToString(),
                    IsHidden = row["IsHidden"].ToString(),
                    NotNullable = row["NotNullable"].ToString(),
                    DispUnit = row["DispUnit"].ToString(),
                    ID = row["ID"].ToString()
                });
            }
            return list;
        }

        /// <summary>
        /// Returns the window-level rules for one node: whether data is required and whether rows
        /// may be added, deleted or edited in each named window.
        /// </summary>
        private List<CheckWindowFactor> GetWorkFlowCheckWindowFactor(string nodeid)
        {
            List<CheckWindowFactor> list = new List<CheckWindowFactor>();
            DataTable nodeUserList = RunServerFunctionObject.DBFunction.GetCardData("AD_CheckWindowFactor", "AD_CheckWindowFactor.sheetpointer_xid=" + nodeid);
            foreach (DataRow row in nodeUserList.Rows)
            {
                list.Add(new CheckWindowFactor
                {
                    WindowName = row["WindowName"].ToString(),
                    MustHaveData = row["MustHaveData"].ToString(),
                    AddAble = row["AddAble"].ToString(),
                    DeleteAble = row["DeleteAble"].ToString(),
                    EditAble = row["EditAble"].ToString(),
                    ID = row["ID"].ToString()
                });
            }
            return list;
        }

        /// <summary>
        /// 获取所有的子工作流信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public Dictionary<string, string> GetSubWorkFlowList()
        {
            // Maps sub-workflow name to id. Rows are ordered by notusing, so 'N' rows come before
            // 'Y' rows, and because the first name seen wins, an in-use sub-flow is kept over a
            // retired one that has the same name.
            Dictionary<string, string> list = new Dictionary<string, string>();
            DataTable ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select id,name from ad_workflow where issubworkflow='Y' order by notusing").Tables[0];
            foreach(DataRow row in ds.Rows)
            {
                if (!list.ContainsKey(row["name"].ToString()))
                    list.Add(row["name"].ToString(),row["id"].ToString());
            }
            return list;
        }

        /// <summary>
        /// 保存工作流图数据
        /// </summary>
        /// <param name="WorkFlowInfoJSON"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R SaveWorkFlow(JObject WorkFlowInfoJSON)
        {
            // Writes a fixed log entry before any parsing or checking.
            AlveLix.LogHelper.TextLogger.WriteLog("TestLCContract", "调用临床接口：");
            // The four sections are read from the posted object. A missing key makes the indexer
            // return null, and the ToString call then throws before any validation.
            WorkFlowInfo workFlowInfo = JsonConvert.DeserializeObject<WorkFlowInfo>(WorkFlowInfoJSON["WorkFlowInfo"].ToString());
            List<WorkFlowNode> workFlowNodes=JsonConvert.DeserializeObject<List<WorkFlowNode>>(WorkFlowInfoJSON["NodeList"].ToString());
            List<WorkFlowCondition> workFlowConditionList = JsonConvert.DeserializeObject<List<WorkFlowCondition>>(WorkFlowInfoJSON["ConditionList"].ToString());
            List<WorkFlowNote> workFlowNoteList = JsonConvert.DeserializeObject<List<WorkFlowNote>>(WorkFlowInfoJSON["WorkFlowNoteList"].ToString());
            
            //检查实体的数据
            StringBuilder sb = CheckExpressionList(workFlowInfo, workFlowNodes, workFlowConditionList);
            // Expression validation runs before the license check and before any write. All error
            // lines are returned together, one per invalid expression.
            if (sb.Length > 0)
                return R.Error(sb.ToString());
            else
            {
                //检查流程数量
                string count = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select count(1) from ad_workflow where notusing='N'").ToString();
                if (int.Parse(count) > PanEnvironment.AuthInfo.WorkflowNum)
                {
                    return R.Error("已超出授权的" + PanEnvironment.AuthInfo.WorkflowNum.ToString() + "个可用流程数，操作被终止");
                }
                else
                {
                    try
                    {
                        // The header, nodes, child rows, edges and notes are all written by
                        // SaveWorkFlowTrue inside ExecTx. Exceptions it throws, such as a
                        // duplicate name or a node that still has waiting documents, come back as
                        // R.Error carrying the message.
                        RunServerFunctionObject.DBFunction.ExecTx(new AlveLix.DBOperation.PanTransactionDelegate(delegate
                       {
                           SaveWorkFlowTrue(workFlowInfo, workFlowNodes, workFlowConditionList, workFlowNoteList);
                           return true;
                       }));
                        return R.Success();
                    }
                    catch (Exception exp)
                    {
                        return R.Error(exp.Message);
                    }
                }
            }
        }

        [DecryptoParam]
        [HttpPost]
        public R SaveWorkFlowNote(JObject obj)
        {
            // GetValue returns null when ID is absent. A null or empty ID inserts a new note;
            // otherwise the existing row is loaded by id and updated. NoteCode and NoteName must
            // be present, or ToString throws.
            object id = obj.GetValue("ID");

            string code = obj.GetValue("NoteCode").ToString();
            string name = obj.GetValue("NoteName").ToString();
            if (id != null && id.ToString() != "")
            {
                AD_WORKFLOWNOTE wfn = RunServerFunctionObject.DBFunction.SelectEntity<AD_WORKFLOWNOTE>(decimal.Parse(id.ToString()));
                wfn.NoteCode = code;
                wfn.NoteName = name;
                RunServerFunctionObject.DBFunction.Update(wfn);
            }
            else
            {
                AD_WORKFLOWNOTE wfn = new AD_WORKFLOWNOTE();
                wfn.NoteCode = code;
                wfn.NoteName = name;
                RunServerFunctionObject.DBFunction.Insert(wfn);
            }
            // Returns the whole refreshed note catalogue so the client can redraw its list after
            // the change.
            DataTable d = RunServerFunctionObject.DBFunction.GetCardData("AD_WorkFlowNote", "1=1");
            return R.Success(d);
        }


        [DecryptoParam]
        [HttpPost]
        public R RemoveWorkFlowNote(JObject obj)
        {
            // Deletes one catalogue entry by numeric id and returns the remaining catalogue. An id
            // that is not a number throws in decimal.Parse.
            string id = obj.GetValue("ID").ToString();
            decimal[] lst = { decimal.Parse(id) };
            RunServerFunctionObject.DBFunction.Delete("AD_WorkFlowNote", lst);
            DataTable data = RunServerFunctionObject.DBFunction.GetCardData("AD_WorkFlowNote", "1=1");
            return R.Success(data);
        }

        [DecryptoParam]
        [HttpPost]
        public R SaveNodeUserDes(JObject obj)
        {
            // Same insert-or-update pattern as SaveWorkFlowNote, applied to the node-user
            // description table.
            object id = obj.GetValue("ID");

            string code = obj.GetValue("Code").ToString();
            string name = obj.GetValue("Name").ToString();
            if (id != null && id.ToString() != "")
            {
                D_NODEUSERDESLIST nodeUserDes = RunServerFunctionObject.DBFunction.SelectEntity<D_NODEUSERDESLIST>(decimal.Parse(id.ToString()));
                nodeUserDes.Code = code;
                nodeUserDes.Name = name;
                RunServerFunctionObject.DBFunction.Update(nodeUserDes);
            }
            else
            {
                D_NODEUSERDESLIST nodeUserDes = new D_NODEUSERDESLIST();
                nodeUserDes.Code = code;
                nodeUserDes.Name = name;
                RunServerFunctionObject.DBFunction.Insert(nodeUserDes);
            }
            // Returns every description row after the change so the client list stays in step with
            // the table.
            DataTable d = RunServerFunctionObject.DBFunction.GetCardData("D_NodeUserDesList", "1=1");
            return R.Success(d);
        }


        [DecryptoParam]
        [HttpPost]
        public R RemoveNodeUserDes(JObject obj)
        {
            // Deletes one description by numeric id and returns the remaining rows.
            string id = obj.GetValue("ID").ToString();
            decimal[] lst = { decimal.Parse(id) };
            RunServerFunctionObject.DBFunction.Delete("D_NodeUserDesList", lst);
            DataTable data = RunServerFunctionObject.DBFunction.GetCardData("D_NodeUserDesList", "1=1");
            return R.Success(data);
        }

        private void SaveWorkFlowTrue(WorkFlowInfo workFlowInfo, List<WorkFlowNode> workFlowNodes, List<WorkFlowCondition> workFlowConditionList, List<WorkFlowNote> workFlowNoteList)
        {
            // An empty DBID means the flow is new. In that case duplicate checks run and the
            // header is inserted; otherwise the stored header is loaded and updated.
            string workFlowID = workFlowInfo.DBID;
            AD_WORKFLOW ed = null;

            #region 保存流程主表信息
            // Only new flows are checked: the name must be unique among in-use flows and, for main
            // (non-sub) flows, only one in-use flow may exist per organization and document type.
            // Either failure throws, which ends the surrounding transaction call.
            if (workFlowID == "")
            {
                //检查是否重名，如果重名则不能增加
                string name = workFlowInfo.Name;
                // The name is quote-doubled and compared exactly. Rows with notusing other than
                // 'N' do not count as duplicates.
                object objFlowCount = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select count(1) from ad_workflow where   notusing='N' and name='" + SqlText(name) + "'");
                if (objFlowCount.ToString() != "0")
                    throw new Exception("流程名称已经存在，请修改流程名称");

                //检查是否存在子工作流类型不是Y的单据类型
                string org = workFlowInfo.Organization_xID;

                string doctypename = workFlowInfo.DocTypeName;
                // Sub-flows skip the organization and document type check, so several sub-flows
                // may share both.
                if (workFlowInfo.IsSubWorkFlow == "N")
                {
                    object objCount = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select count(1) from ad_workflow where Organization_xID=" + SqlId(org) + " and DocTypeName='" + SqlText(doctypename) + "' and IsSubWorkFlow='N' and notusing='N'");
                    if (objCount.ToString() != "0")
                        throw new Exception("此单据类型在当前单位已经存在流程");
                }
                // A new header gets its Code from the AD_WorkFlow sequence and is marked in use.
                // Creation fields are set only on this path.
                ed = new AD_WORKFLOW();
                ed.Code = RunServerFunctionObject.DBFunction.GetSequence("AD_WorkFlow", "Code", "", "");
                ed.CreatedDate = DateTime.Now;
                ed.CreatedBy_xID = RunServerFunctionObject.CurrentUserID;
                ed.NotUsing = "N";
                // null marks "insert" for the branch further down. It also keeps the empty string
                // from being used as a parent id before the real id exists.
                workFlowID = null;
            }
            else
            {
                ed = RunServerFunctionObject.DBFunction.SelectEntity<AD_WORKFLOW>(decimal.Parse(workFlowID));
            }
            // This "N" is overwritten a few lines later by the client's IsSubWorkFlow, so the
            // stored value is the one the client sent.
            ed.IsSubWorkFlow = "N";
            ed.IsActive = workFlowInfo.IsActive;
            ed.UpdatedDate = DateTime.Now;
            ed.UpdatedBy_xID = RunServerFunctionObject.CurrentUserID;
            ed.Name = workFlowInfo.Name;
            // Organization_xID is required; an empty value makes decimal.Parse throw.
            ed.Organization_xID = decimal.Parse(workFlowInfo.Organization_xID);
            ed.DocTypeName = workFlowInfo.DocTypeName;
            ed.IsSubWorkFlow = workFlowInfo.IsSubWorkFlow;
            ed.IsStandard = workFlowInfo.IsStandard;
            // After the insert, workFlowID holds the new database id. Every node, edge and note
            // below uses it as its parent key.
            if (workFlowID == null)
            {
                ed = RunServerFunctionObject.DBFunction.InsertEntity<AD_WORKFLOW>(ed);
                workFlowID = ed.ID.ToString();
            }
            else
            {
                RunServerFunctionObject.DBFunction.UpdateEntity<AD_WORKFLOW>(ed);
            }
            #endregion

            #region 保存流程各个节点信息
            // Maps each client node DBID to its database id. Existing nodes map to themselves, and
            // new nodes, which have negative ids, are remapped after insert. A DBID repeated in
            // the payload throws on Add.
            Dictionary<string, string> keyNodeList = new Dictionary<string, string>();
            foreach (WorkFlowNode node in workFlowNodes)
            {
                keyNodeList.Add(node.DBID, node.DBID);
            }
            //首先删除掉客户端以及服务器端结构比客户端多的数据
            DataTable dtNode = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select id,nodename from AD_Node where sheetpointer_xid = " + workFlowID).Tables[0];
            foreach (DataRow r in dtNode.Rows)
            {
                // A stored node missing from the payload is deleted, but only if no document is
                // currently waiting at it. One waiting document aborts the whole save and names
                // the node.
                if (!keyNodeList.Keys.Contains(r["id"].ToString()))
                {
                    //1.判断是否有数据
                    object count = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select count(1) from ad_checkdoc where workflow_xid='" + workFlowID + "' and nextnode_xid=" + r["id"].ToString());
                    // Checks ad_checkdoc.nextnode_xid, the node each document currently sits at;
                    // finished history rows elsewhere do not block the delete.
                    if (count.ToString() != "0")
                    {
                        throw new Exception("节点上存在审批单据,不能发布.节点名为" + r["nodename"].ToString());
                    }
                    //2.如果没有数据，删除此节点
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete AD_Node where id =" + r["id"].ToString());
                }
                //清除此节点上的审批人、检查要素和检查窗口数据
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete AD_NODEUSER where SheetPointer_xID =" + r["id"].ToString());
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete AD_CheckFactor where SheetPointer_xID =" + r["id"].ToString());
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete AD_CheckWindowFactor where SheetPointer_xID =" + r["id"].ToString());
            }
            // Runs for every stored node, kept ones included. Their approvers, check factors and
            // window factors are cleared here and rebuilt from the payload in the loop below, so
            // child rows are always replaced as a whole.
            bool isNewNode = false;
            //保存节点
            AD_NODE node1 = null;
            foreach (WorkFlowNode wfn in workFlowNodes)
            {
                isNewNode = false;
                // A negative DBID marks a node the client created: "-3" gets a new NodeCode and is
                // inserted, while "57" is loaded and updated. An empty DBID throws, and zero is
                // treated as an existing id.
                if (decimal.Parse(wfn.DBID) < 0)
                {
                    isNewNode = true;
                    node1 = new AD_NODE();
                    node1.NodeCode = RunServerFunctionObject.DBFunction.GetSequence("AD_Node", "NodeCode", "", "");
                }
                else
                    node1 = RunServerFunctionObject.DBFunction.SelectEntity<AD_NODE>(decimal.Parse(wfn.DBID));

                node1.AllowEditDocument = wfn.AllowEditDocument;
                node1.AllowPrintDocument = wfn.AllowPrintDocument;
                node1.AllowUnCheck = wfn.AllowUnCheck;
                node1.AppointCheckerExpression = wfn.AppointCheckerExpression;
                // Optional references such as the appointed user, sub-flow and maximum stay time
                // go through NullableDecimal.Parse. GroupIndex, NodeX, NodeY and TicketQty use
                // decimal.Parse and must be present.
                node1.AppointUser_xID = Nullables.NullableDecimal.Parse(wfn.AppointUserID);
                node1.AutoCheckOwnDoc = wfn.AutoCheckOwnDoc;
                node1.CanAutoCheck = wfn.CanAutoCheck;
                node1.CanBackIn = wfn.CanBackIn;
                node1.CanReverse = wfn.CanReverse;
                node1.CanSelectBackToNode = wfn.CanSelectBackToNode;
                node1.DocStatus = wfn.DocStatus;
                node1.DutyDes = wfn.DutyDes;
                node1.EditAttacher = wfn.EditAttacher;
                node1.ExecutiveAfter = wfn.ExecutiveAfter;
                node1.GroupIndex = decimal.Parse(wfn.GroupIndex);
                node1.IsAssign = wfn.IsAssign;
                node1.IsAutoNode = wfn.IsAutoNode;
                node1.IsNeedCA = wfn.IsNeedCA;
                node1.MustHaveAttachment = wfn.MustHaveAttachment;
                node1.NodeName = wfn.NodeName;
                node1.NodeType = wfn.NodeType;
                node1.NodeX = decimal.Parse(wfn.NodeX);
                node1.NodeY = decimal.Parse(wfn.NodeY);
                node1.OnlyDepartmentManager = wfn.OnlyDepartmentManager;
                node1.ProcedureAfter = wfn.ProcedureAfter;
                node1.ProcedureAfterBack = wfn.ProcedureAfterBack;
                node1.ProcedureAfterReject = wfn.ProcedureAfterReject;
                node1.ProcedureBackIn = wfn.ProcedureBackIn;
                node1.ProcedureBeforeBack = wfn.ProcedureBeforeBack;
                node1.ProcedureBeforeReject = wfn.ProcedureBeforeReject;
                node1.ProcedureInNode = wfn.ProcedureInNode;
                node1.ProcedureName = wfn.ProcedureName;
                node1.ProcessName = wfn.ProcessName;
                node1.ProcessVoucher = wfn.ProcessVoucher;
                node1.SheetPointer_xID = decimal.Parse(workFlowID);
                node1.SubWorkFlowCode_xID = Nullables.NullableDecimal.Parse(wfn.SubWorkFlowID);
                node1.TicketQty = decimal.Parse(wfn.TicketQty);
                node1.TitleDescription = wfn.TitleDescription;
                node1.MaxStayTime = Nullables.NullableDecimal.Parse(wfn.MaxStayTime);
                node1.CanEditBudgetInfo = wfn.CanEditBudgetInfo;
                // For a new node, the inserted entity's ID replaces the negative key in
                // keyNodeList, so the child rows and edges below resolve to the real row.
                if (isNewNode)
                {
                    node1 = RunServerFunctionObject.DBFunction.InsertEntity<AD_NODE>(node1);
                    keyNodeList[wfn.DBID] = node1.ID.ToString();
                }
                else
                {
                    RunServerFunctionObject.DBFunction.UpdateEntity<AD_NODE>(node1);
                }

                #region 保存审批人数据
                // Approvers are always inserted as new rows, because the old rows for this node
                // were deleted above. An existing node therefore ends up with exactly the
                // approvers the client sent.
                foreach (WorkFlowNodeUser wfn2 in wfn.NodeUserList)
                {
                    AD_NODEUSER nodeuser = new AD_NODEUSER();
                    nodeuser.ConPara = wfn2.ConPara;
                    nodeuser.ConPIM = wfn2.ConPIM;
                    nodeuser.ConPSM = wfn2.ConPSM;
                    nodeuser.DoesOwnCompany = wfn2.DoesOwnCompany;
                    // keyNodeList yields the real node id for new and existing nodes alike, so
                    // child rows never carry the client's negative id.
                    nodeuser.SheetPointer_xID = decimal.Parse(keyNodeList[wfn.DBID]);
                    nodeuser.UserName_xID = decimal.Parse(wfn2.UserName_xID);
                    RunServerFunctionObject.DBFunction.InsertEntity<AD_NODEUSER>(nodeuser);
                }
                #endregion
                #region 保存检查要素数据
                // Check factors are rebuilt the same way, one row per display unit rule sent by
                // the client.
                foreach (WorkFlowCheckFactor wfn2 in wfn.CheckFactorList)
                {
                    AD_CHECKFACTOR checkFactor = new AD_CHECKFACTOR();
                    checkFactor.CanEdit = wfn2.CanEdit;
                    checkFactor.DispUnit = wfn2.DispUnit;
                    checkFactor.IsHidden = wfn2.IsHidden;
                    checkFactor.NotNullable = wfn2.NotNullable;
                    checkFactor.SheetPointer_xID = decimal.Parse(keyNodeList[wfn.DBID]);
                    RunServerFunctionObject.DBFunction.InsertEntity<AD_CHECKFACTOR>(checkFactor);
                }

                #endregion
                #region 保存检查窗口数据
                // Window factors are rebuilt the same way, one row per window rule sent by the
                // client.
                foreach (CheckWindowFactor wfn2 in wfn.CheckWindowFactorList)
                {
                    AD_CHECKWINDOWFACTOR checkWindowFactor = new AD_CHECKWINDOWFACTOR();
                    checkWindowFactor.AddAble = wfn2.AddAble;
                    checkWindowFactor.DeleteAble = wfn2.DeleteAble;
                    checkWindowFactor.EditAble = wfn2.EditAble;
                    checkWindowFactor.MustHaveData = wfn2.MustHaveData;
                    checkWindowFactor.WindowName = wfn2.WindowName;
                    checkWindowFactor.SheetPointer_xID = decimal.Parse(keyNodeList[wfn.DBID]);
                    RunServerFunctionObject.DBFunction.InsertEntity<AD_CHECKWINDOWFACTOR>(checkWindowFactor);
                }

                #endregion
            }
            #endregion

            #region 保存条件数据
            //保存条件.先删除条件再增加
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete AD_CONDITION where sheetpointer_xid=" + workFlowID);

            // All edges of the flow were just deleted, so only the payload's edges remain. Each
            // endpoint goes through keyNodeList, which lets an edge refer to a new node by its
            // negative id; an endpoint not among the payload's nodes throws KeyNotFoundException.
            foreach (WorkFlowCondition con in workFlowConditionList)
            {
                AD_CONDITION cond = new AD_CONDITION();
                cond.ConditionParameters = con.Parameter;
                cond.ConditionPIM = con.ConditionPIM;
                cond.ConditionPSM = con.ConditionPSM;
                cond.Description = con.Description;
                // For example, an edge from "-2" to "57", where node -2 was inserted as 130, is
                // stored from 130 to 57.
                cond.NodeFrom_xID = decimal.Parse(keyNodeList[con.NodeFrom_XID]);
                cond.NodeTo_xID = decimal.Parse(keyNodeList[con.NodeTo_XID]);
                cond.PointList = con.PointList;
                cond.SheetPointer_xID = decimal.Parse(workFlowID);
                RunServerFunctionObject.DBFunction.InsertEntity<AD_CONDITION>(cond);
            }
            #endregion

            #region 保存流程便签数据
            // Notes use the same delete-then-insert approach, so the stored notes always match the
            // client list exactly.
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete AD_WorkFlowNoteList where sheetpointer_xid=" + workFlowID);

            foreach (WorkFlowNote con in workFlowNoteList)
            {
                AD_WORKFLOWNOTELIST cond = new AD_WORKFLOWNOTELIST();
                cond.Des = con.Des;
                cond.DispX = con.DispX;
                cond.DispY = con.DispY;
                // A note with no catalogue entry is stored with NoteName_xID 0. For example, ""
                // becomes 0 and "12" becomes 12.
                cond.NoteName_xID = decimal.Parse(con.NoteName_Xid == "" ? "0" : con.NoteName_Xid);
                cond.SheetPointer_xID = decimal.Parse(workFlowID);
                RunServerFunctionObject.DBFunction.InsertEntity<AD_WORKFLOWNOTELIST>(cond);
            }

            #endregion
        }


        /// <summary>
        /// 重新计算流程图审批人
        /// </summary>
        /// <param name="WorkFlowInfoJSON">流程信息</param>
        /// <returns>String</returns>
        [HttpPost]
        public String ReAssignChecker(dynamic WorkFlowInfoJSON)
        {
            try
            {
                
                // This action has no DecryptoParam attribute, so it decrypts the dynamic argument
                // itself before reading WorkFlowInfo.
                WorkFlowInfoJSON = DecryptoParam(WorkFlowInfoJSON);

                WorkFlowInfo workFlowInfo = JsonConvert.DeserializeObject<WorkFlowInfo>(WorkFlowInfoJSON["WorkFlowInfo"].ToString());

                // A flow that has never been saved has no stored nodes, so there is nothing to
                // recompute.
                if (String.IsNullOrEmpty(workFlowInfo.DBID))
                {
                    return "新建流程无需计算审批人！";
                }
                // The stored DBID goes through SqlId, so a non-numeric id throws and comes back as
                // the message text. Nodes are read from the database, not from the posted graph.
                DataTable NodeList = this.RunServerFunctionObject.DBFunction.GetCardData("AD_Node", "AD_Node.Sheetpointer_xID=" + SqlId(workFlowInfo.DBID));
                foreach (DataRow dr in NodeList.Rows)
                {
                    // Start and End nodes are skipped, and every other node of the flow has its
                    // approvers recomputed by Re_AssignChecker.
                    if (dr["NodeType"].ToString() == "Start" || dr["NodeType"].ToString() == "End")
                        continue;
                    this.RunServerFunctionObject.WorkFlowFunction.Re_AssignChecker(dr["id"].ToString());
                }
                return "重新计算成功";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        #region 检查保存的流程合法性
        private StringBuilder CheckExpressionList(WorkFlowInfo workFlowInfo, List<WorkFlowNode> workFlowNodes, List<WorkFlowCondition> workFlowConditionList)
        {
            // Collects every expression error instead of stopping at the first. SaveWorkFlow
            // treats an empty builder as valid.
            StringBuilder sb = new StringBuilder();

            string docType = workFlowInfo.DocTypeName;
            foreach (WorkFlowNode node in workFlowNodes)
            {
                // A node's appointed-checker text is checked as a string-valued expression list in
                // the context of the document type's main card.
                if (!CheckServerExpressionListReturnString(docType, node.AppointCheckerExpression))
                {
                    sb.AppendLine("流程的节点\"" + node.NodeName + "\"的指定审批人表达式错误");
                }
            }
            // An edge's ConditionPIM is checked as a Boolean expression. An empty condition counts
            // as valid.
            foreach (WorkFlowCondition cond in workFlowConditionList)
            {
                if (!CheckServerExpression(docType, cond.ConditionPIM, PanExpressionValueType.BOOLEAN))
                {
                    sb.AppendLine("流程的边的条件表达式\"" + cond.ConditionPIM + "\"不合法");
                }
            }
            return sb;
        }

        public bool CheckServerExpressionListReturnString(string docType, string expressionList)
        {
            // An empty list counts as valid. An unknown document type makes every non-empty
            // expression invalid, because there is no card to check against.
            if (expressionList == "")
                return true;

            PanReceiptType senderDocType = PanRoleStructure.GetDocType(docType) as PanReceiptType;
            if (senderDocType == null)
            {
                return false;
            }
            // The data set offered to the expression is built from the main part sheet's card of
            // the document type, so only that card's fields can be referenced.
            PanCard senderCard = senderDocType.Sheet.GetMainPartSheet().Card as PanCard;//传入的参数的单据类型对应的实体
            String SourceExpressionString = expressionList;
            PanExpressionRunType PanExpressionRunType1 = PanExpressionRunType.SERVERFUNCTION;
            PanExpressionValueType expressValueType = PanExpressionValueType.STRING;
            //表达式中可以使用的数据集
            List<PanExpressionDataSet> dataSets = new List<PanExpressionDataSet>();
            PanExpressionDataSet currentDataSet = SimpleExpressionStaticFunction.GetDataSet(senderCard.Name);//构建当前实体(界面)的数据集
            dataSets.Add(currentDataSet);
            PanExpressionParameterCollection parameters = new PanExpressionParameterCollection(true, false);
            // Returns the checker's result as it is.
            if (SimpleExpressionStaticFunction.CheckExpressionList(SourceExpressionString, PanExpressionRunType1, expressValueType, dataSets, parameters))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 检查数据库中存储的边条件中的表达式，给生成条件用
        /// </summary>
        /// <param name="DocTypeName">单据类型，根据单据类型的页面解析条件</param>
        /// <param name="PIM">要检查的条件表达式</param>
        /// <param name="PSM">解析后的条件表达式</param>
        /// <returns></returns>
        public bool CheckDBExpression(string DocTypeName, string PIM, out string PSM, out string Parameter, PanExpressionValueType valueType)
        {
            // Public entry that also returns PSM, the parsed form, and Parameter for a stored
            // condition. It only forwards to CheckExpressionWithType.
            return CheckExpressionWithType(DocTypeName, PIM, out PSM, out Parameter, valueType);
        }

        private bool CheckExpressionWithType(string DocTypeName, string PIM, out string PSM, out string Parameter, PanExpressionValueType ValueType)
        {

            // Both outputs are set to empty first, so every false path still assigns them as out
            // parameters require.
            PSM = "";
            Parameter = "";
            if (!StringProecss.IsNullOrBlank(DocTypeName))
            {
                if (!StringProecss.IsNullOrBlank(DocTypeName))
                {
                    // The expression is parsed against the main card of the document type. A blank
                    // or unknown type returns false with empty outputs.
                    PanReceiptType pdType = PanRoleStructure.GetDocType(DocTypeName);
                    if (pdType != null)
                    {
                        string cardName = pdType.Sheet.GetMainPartSheet().Card.Name;
                        if (SimpleExpressionStaticFunction.CheckExpression(cardName, PIM,
                            out PSM, out Parameter, ValueType))
                            return true;
                    }

                }
                return false;
            }
            else
                return false;
        }
        #endregion

        #region 检查流程图中的表达式的合法性
        public bool CheckServerExpression(string docTypeName, string expression, PanExpressionValueType valueType)
        {
            // A null or empty expression counts as valid, matching how nodes and edges without
            // conditions are treated.
            if (expression == null|| expression=="")
            {
                return true;
            }

            // An unknown document type makes a non-empty expression invalid.
            PanReceiptType senderDocType = PanRoleStructure.GetDocType(docTypeName);
            if (senderDocType == null)
            {
                return false;
            }

            PanCard senderCard = senderDocType.Sheet.GetMainPartSheet().Card;//传入的参数的单据类型对应的实体
            List<PanExpressionDataSet> dataSets = new List<PanExpressionDataSet>();
            PanExpressionDataSet currentDataSet = SimpleExpressionStaticFunction.GetDataSet(senderCard.Name);//构建当前实体(界面)的数据集
            dataSets.Add(currentDataSet);

            PanExpressionParameterCollection parameters = new PanExpressionParameterCollection(true, false);
            //应用表达式检查表达式是否有错
            return SimpleExpressionStaticFunction.CheckExpression(expression, valueType, parameters, dataSets, PanExpressionRunType.SERVERFUNCTION);
        }
        #endregion
        #region 根据单据ID获取流程图数据
        //根据单据ID获取工作流图数据
        [HttpPost]
        public Dictionary<string, object> GetWorkFlowForShow(JObject parma)
        {
            // Decrypts the posted ids and passes them to the GET overload, so both routes return
            // the same shape.
            parma = this.DecryptoParam(parma,false);
            string WorkFlowID = parma["WorkFlowID"].ToString();
            string CheckdocID = parma["CheckdocID"].ToString();
            return GetWorkFlowForShow(WorkFlowID, CheckdocID);
        }

        //根据单据ID获取工作流图数据
        [HttpGet]
        public Dictionary<string, object> GetWorkFlowForShow(string WorkFlowID, string CheckdocID)
        {

            Dictionary<string, object> retHash = new Dictionary<string, object>();

            // Both ids pass through SqlHelper.getSafeParam before they are placed into SQL text
            // below.
            WorkFlowID = SqlHelper.getSafeParam(WorkFlowID);
            CheckdocID = SqlHelper.getSafeParam(CheckdocID);
            //过掉的节点ID
            decimal currentNodeID = -1;
            List<decimal> fowardList = new List<decimal>();
            List<decimal> backList = new List<decimal>();
            Dictionary<decimal, decimal> dicPassNodes = new Dictionary<decimal, decimal>();
            // When a document id is given, its history drives the display, and its own
            // workflow_xid, read after the ranking, replaces any WorkFlowID passed in.
            if (CheckdocID != "")
            {
                //获得经过的节点信息
                this.RunServerFunctionObject.WorkFlowFunction.GetCheckDocNodeList(Decimal.Parse(CheckdocID), ref currentNodeID, ref fowardList, ref backList);

                // Ranks are given in order: forward nodes get 1..n, then the current node if not
                // already ranked, then back nodes. For example, forward [10,11], current 12 and
                // back [13] give 10:1, 11:2, 12:3, 13:4. A node id repeated across the lists makes
                // Add throw.
                int index = 1;
                foreach (decimal fowardid in fowardList)
                {
                    dicPassNodes.Add(fowardid, index);
                    index++;
                }

                // The current node is ranked only if the forward list does not already include it,
                // which keeps the ranks consecutive.
                if (!dicPassNodes.ContainsKey(currentNodeID))
                {
                    dicPassNodes.Add(currentNodeID, index);
                    index++;
                }


                // Back nodes continue the numbering after the current node.
                foreach (decimal backID in backList)
                {
                    dicPassNodes.Add(backID, index);
                    index++;
                }

                //根据单据ID获取工作流ID
                WorkFlowID = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select workflow_xid from ad_checkdoc where id =" + CheckdocID).ToString();
            }
            // With neither a document nor a flow id, the result is an empty map.
            if (WorkFlowID != "")
            {
                // A workflow id with no matching row makes Rows[0] throw.
                DataTable dtWorkFlow = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select code,name from ad_workflow where id =" + WorkFlowID).Tables[0];
                retHash.Add("WorkFlowCode", dtWorkFlow.Rows[0]["code"].ToString());
                retHash.Add("WorkFlowName", dtWorkFlow.Rows[0]["name"].ToString());

                List<HybridDictionary> nodeList = new List<HybridDictionary>();
                // Returns every node of the flow with its position and type. Pass and Current
                // flags are then added from the ranking above.
                DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, " select id,nodename,nodex,nodey,nodetype from ad_node  where sheetpointer_xid =" + WorkFlowID);
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    HybridDictionary node = new HybridDictionary();
                    node.Add("DBID", row["id"].ToString());
                    node.Add("NodeName", row["nodename"].ToString());
                    node.Add("NodeX", row["nodex"].ToString());
                    node.Add("NodeY", row["nodey"].ToString());
                    node.Add("NodeType", row["nodetype"].ToString());
                    // Any ranked node counts as passed, whether it was reached going forward or
                    // going back.
                    if (dicPassNodes.ContainsKey(decimal.Parse(row["id"].ToString())))
                        node.Add("Pass", "Y");
                    else
                        node.Add("Pass", "N");

                    if (currentNodeID == decimal.Parse(row["id"].ToString()))
                        node.Add("Current", "Y");
                    else
                        node.Add("Current", "N");
                    nodeList.Add(node);
                }
                retHash.Add("NodeList", nodeList);


                // fromNodeID and toNodeID are reused across rows and reset on each row before use.
                DataTable dtCondition = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select id,nodefrom_xid,nodeto_xid,PointList from ad_condition  where sheetpointer_xid =" + WorkFlowID).Tables[0];
                decimal fromNodeID = -1;
                decimal toNodeID = -1;
                List<HybridDictionary> conditionList = new List<HybridDictionary>();
                foreach (DataRow row in dtCondition.Rows)
                {
                    HybridDictionary condition = new HybridDictionary();
                    condition.Add("DBID", row["id"].ToString());
                    condition.Add("NodeFrom_XID", row["NodeFrom_XID"].ToString());
                    condition.Add("NodeTo_XID", row["NodeTo_XID"].ToString());
                    condition.Add("PointList", row["PointList"].ToString());
                    fromNodeID = decimal.Parse(row["NodeFrom_XID"].ToString());
                    toNodeID = decimal.Parse(row["NodeTo_XID"].ToString());
                    // An edge is marked passed only when both ends are ranked and their ranks are
                    // consecutive. Using the example ranks, 11→12 (2 and 3) is passed but 10→12 (1
                    // and 3) is not, and because Abs is used, 12→11 would count too.
                    if (dicPassNodes.ContainsKey(fromNodeID) && dicPassNodes.ContainsKey(toNodeID) && Math.Abs(dicPassNodes[fromNodeID] - dicPassNodes[toNodeID]) == 1)
                    {
                        condition.Add("Pass", "Y");
                    }
                    else
                    {
                        condition.Add("Pass", "N");
                    }
                    conditionList.Add(condition);

                }
                retHash.Add("ConditionList", conditionList);
                // The left join keeps notes whose catalogue entry is missing, for example id 0,
                // with an empty NoteName. Rows are ordered by their vertical position.
                DataTable dtNote = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select note.notename,list.dispx,list.dispy,list.des,list.notename_xid from AD_WorkFlowNoteList list left join AD_WorkFlowNote note on list.notename_xid=note.id where list.sheetpointer_xid=" + WorkFlowID+" order by dispy").Tables[0];
                List<HybridDictionary> noteList = new List<System.Collections.Specialized.HybridDictionary>();
                foreach (DataRow row in dtNote.Rows)
                {
                    HybridDictionary node = new HybridDictionary();
                    node.Add("DispX", row["DispX"].ToString());
                    node.Add("DispY", row["DispY"].ToString());
                    node.Add("NoteName", row["NoteName"].ToString());
                    node.Add("NoteName_xID", row["NoteName_xID"].ToString());
                    node.Add("Des", row["Des"].ToString());
                    noteList.Add(node);
                }
                retHash.Add("NoteList", noteList);
            }

            return retHash;
        }


        #endregion

        #region 柔性审批
        [HttpGet]
        /// <summary>
        /// 获取柔性流程中当前可以处理人
        /// </summary>
        /// <param name="CheckDocID">单据的审批ID</param>
        /// <returns>List-userid</returns>
        public List<string> GetFlexibleUserInfo(string CheckDocID, string NodeID)
        {
            // Returns display names of the users for a node of a document: users already assigned
            // when the node is the document's current node, and users computed by the workflow
            // engine otherwise.
            List<string> userList = new List<string>();
            decimal currentnodeid = System.Convert.ToDecimal(CheckDocID);
            // currentnodeid holds the converted document id. It is used only to read the
            // document's current node.
            object nodeid = this.RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select nextnode_xid from ad_checkdoc where id=" + currentnodeid.ToString());
            // Compares the stored current node with NodeID as text, so both must be written the
            // same way for the current-node branch to be chosen.
            if (nodeid.ToString() == NodeID)
            {
                //如果是当前节点，那么把当前ID的审批人显示出来就可以了。
                DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select name from d_user where exists(select 1 from ad_checkuser where d_user.id=ad_checkuser.touser_xid and checkdocid_xid=" + currentnodeid.ToString() + ") ").Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    userList.Add(row["name"].ToString());
                }
            }
            else
            {
                //如果不是当前节点，计算节点上的审批人
                List<String> idlst = GetDtNodeUserWithPurviewByCheckDoc(CheckDocID, NodeID);
                userList.AddRange(idlst);
            }
            return userList;
        }
        //通过单据ID和节点ID，计算节点审批人
        public List<String> GetDtNodeUserWithPurviewByCheckDoc(string CheckDocID, string NodeID)
        {
            try
            {
                // GetChecker returns user ids for the node. They are joined with commas into an IN
                // list, and an empty list skips the query and returns an empty result.
                List<string> checkerList = this.RunServerFunctionObject.WorkFlowFunction.GetChecker(CheckDocID, NodeID);

                List<string> namelst = new List<string>();
                if (checkerList.Count > 0)
                {
                    string ids = String.Join(",", checkerList.ToArray());
                    // Names are returned sorted by name, not in the order GetChecker gave them.
                    DataSet ds1 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select name from d_user where id in (" + ids + ") order by name asc");
                    foreach (DataRow r in ds1.Tables[0].Rows)
                    {
                        namelst.Add(r[0].ToString());
                    }
                }
                return namelst;
            }
            catch (Exception exc)
            {
                // Every failure, the query included, is rethrown with a fixed configuration-error
                // prefix before the original message.
                throw new Exception("业务流程图配置异常，请联系管理人员！" + exc.Message);
            }
        }
        //通过单据ID和节点ID，计算节点审批人
        public Dictionary<string, string> GetDtNodeUserWithPurviewByCheckDoc2(string CheckDocID, string NodeID)
        {
            try
            {
                // Same computation as GetDtNodeUserWithPurviewByCheckDoc, but it keeps ids mapped
                // to names so callers can return both.
                List<string> checkerList = this.RunServerFunctionObject.WorkFlowFunction.GetChecker(CheckDocID, NodeID);

                Dictionary<string, string> id_name = new Dictionary<string, string>();
                if (checkerList.Count > 0)
                {
                    string ids = String.Join(",", checkerList.ToArray());
                    DataSet ds1 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select id,name from d_user where id in (" + ids + ") order by name asc");
                    foreach (DataRow r in ds1.Tables[0].Rows)
                    {
                        // The IN query yields each user row once, so Add never sees a repeated id
                        // even if GetChecker lists a user twice.
                        id_name.Add(r[0].ToString(), r[1].ToString());
                    }
                }
                return id_name;
            }
            catch (Exception exc)
            {
                throw new Exception("业务流程图配置异常，请联系管理人员！" + exc.Message);
            }
        }
        #endregion

        #region 提示信息配置

        /// <summary>
        /// 获取界面上所有显示单元的全名（分页界面名-显示单元名）
        /// </summary>
        /// <param name="param">SheetWindowName:展现单据的界面</param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public List<string> GetCheckFactorList(JObject param)
        {
            // SheetWindowName is required. An unknown window name is not an error and simply gives
            // an empty list.
            if (param["SheetWindowName"] == null)
            {
                throw new Exception("检查传入参数 SheetWindowName 为NULL");
            }
          
            string SheetWindowName = param["SheetWindowName"].ToString();
            //找到界面对象
            PanSheetWindow sheetWindow = PanOtherWindowStructure.GetSheetWindowByName(SheetWindowName);

            List<string> FullDispUnitNames = new List<string>();
            // Collection starts at the main part window and goes down through every nested part
            // window.
            if (sheetWindow != null)
            {
                AddDispUnitFullName(sheetWindow.MainPartWindow, ref FullDispUnitNames);
            }
            return FullDispUnitNames;
        }

        private void AddDispUnitFullName(PanPartSheetWindow PartSheetWindow, ref List<string> FullDispUnitNames)
        {
            // Adds "partName-unitName" for each display unit of this part, then recurses into
            // child parts, so names come depth-first. For example, "Main-Amount" comes before any
            // "Detail-..." entry.
            PanDispUnit[] dispUnits = PartSheetWindow.CardWindow.DispUnits;
            string partSheetWindowName = PartSheetWindow.Name;
            foreach (PanDispUnit du in dispUnits)
            {
                FullDispUnitNames.Add(partSheetWindowName + "-" + du.Name);
            }
            // PartWindows is iterated without a null check here, unlike GetPartWindows, so this
            // path expects the collection to exist.
            foreach (PanPartSheetWindow ppsw in PartSheetWindow.PartWindows)
            {
                AddDispUnitFullName(ppsw, ref FullDispUnitNames);
            }
        }

        /// <summary>
        /// 获取界面上所有分页界面的名称
        /// </summary>
        /// <param name="param">SheetWindowName:展现单据的界面</param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public List<string> GetCheckOperationPurviewList(JObject param)
        {
            if (param["SheetWindowName"] == null)
            {
                throw new Exception("检查传入参数 SheetWindowName 为NULL");
            }

            string SheetWindowName = param["SheetWindowName"].ToString();
            // Returns the main part window name followed by every descendant part window name.
            List<string> partWindowName = new List<string>();
            //找到界面对象
            PanSheetWindow sheetWindow = PanOtherWindowStructure.GetSheetWindowByName(SheetWindowName);

            if (sheetWindow != null)
            {
                // The main part is added here because GetPartWindows adds only children.
                partWindowName.Add(sheetWindow.MainPartWindow.Name);
                GetPartWindows(sheetWindow.MainPartWindow, ref partWindowName);
            }
            return partWindowName;
        }

        private static void GetPartWindows(PanPartSheetWindow partSheetWindow, ref List<string> allPartSheetWindows)
        {
            // A null PartWindows is treated as a leaf. The walk is pre-order, so each parent comes
            // before its children.
            if (partSheetWindow.PartWindows != null)
            {
                foreach (PanPartSheetWindow ppsw in partSheetWindow.PartWindows)
                {
                    allPartSheetWindows.Add(ppsw.Name);
                    GetPartWindows(ppsw, ref allPartSheetWindows);
                }
            }
        }
        #endregion

        #region 审批流程跳转

        [DecryptoParam]
        [HttpPost]
        //查看审批进度图，给确定节点后面的审批人加一个标识
        public R GetWorkflowForShowPassHtmlByZS(JObject args)
        {
            // Builds a progress view of a document: flow header with current, start and end node
            // ids, plus the Normal nodes visited in its history, each with its nearby note and
            // approver names and ids.
            string WorkFlowID = ""; ;
            string msg = "";
            // checkdocid is required. If it is empty, no history is read and the result has
            // neither WorkFlow nor Node keys but is still a success.
            string CheckdocID = args["checkdocid"].ToString();
            Hashtable result = new Hashtable();

            #region 获取工作流数据
            try
            {
                //过掉的节点ID
                decimal currentNodeID = -1;
                List<decimal> fowardList = new List<decimal>();
                List<decimal> backList = new List<decimal>();
                Dictionary<decimal, decimal> dicPassNodes = new Dictionary<decimal, decimal>();

                // Ranks forward, current and back nodes exactly as GetWorkFlowForShow does, though
                // only the set of keys is used below.
                if (CheckdocID != "")
                {
                    //获得经过的节点信息
                    this.RunServerFunctionObject.WorkFlowFunction.GetCheckDocNodeList(Decimal.Parse(CheckdocID), ref currentNodeID, ref fowardList, ref backList);

                    int index = 1;
                    foreach (decimal fowardid in fowardList)
                    {
                        dicPassNodes.Add(fowardid, index);
                        index++;
                    }

                    if (!dicPassNodes.ContainsKey(currentNodeID))
                    {
                        dicPassNodes.Add(currentNodeID, index);
                        index++;
                    }


                    foreach (decimal backID in backList)
                    {
                        dicPassNodes.Add(backID, index);
                        index++;
                    }

                    //根据单据ID获取工作流ID
                    WorkFlowID = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select workflow_xid from ad_checkdoc where id =" + CheckdocID).ToString();
                }
                // The workflow id comes from the document itself, so this runs only when a
                // document id was given.
                if (WorkFlowID != "")
                {
                    Dictionary<string, string> wfForShow_1 = new Dictionary<string, string>();
                    DataTable dtWorkFlow = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select code,name from ad_workflow where id =" + WorkFlowID).Tables[0];
                    wfForShow_1.Add("Code", dtWorkFlow.Rows[0]["code"].ToString());
                    wfForShow_1.Add("Name", dtWorkFlow.Rows[0]["name"].ToString());
                    // Current is -1 when GetCheckDocNodeList reports no current node.
                    wfForShow_1.Add("Current", currentNodeID.ToString());
                    result.Add("WorkFlow", wfForShow_1);

                    // GroupIndex defaults to "1" when the current node has no row. Only ranked
                    // nodes in the current node's group, or ranked nodes that are not Normal,
                    // appear in the result.
                    string GroupIndex = "1";
                    object GroupIndexObj = this.RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select groupindex from ad_node where id=" + currentNodeID.ToString());
                    if (GroupIndexObj != null)
                        GroupIndex = GroupIndexObj.ToString();

                    //获取是否人员显示模式
                    object s1 = this.RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select IsNoLCXS from AD_OverallControl");


                    List<Dictionary<string, string>> wfForShow_3_Node = new List<Dictionary<string, string>>();
                    // Walks the ranked history nodes. A node filtered out by group or type returns
                    // no row and is skipped.
                    foreach (decimal id in dicPassNodes.Keys)
                    {
                        // id is a decimal from the ranking, so its text is numeric. GroupIndex
                        // comes from the database.
                        DataTable ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, " select id,nodename,nodex,nodey,nodetype,dutydes,processname from ad_node  where (groupindex='" + GroupIndex + "' or NodeType !='Normal') and  id =" + id.ToString()).Tables[0];
                        if (ds.Rows.Count == 0)
                            continue;
                        Dictionary<string, string> node = new Dictionary<string, string>();
                        DataRow row = ds.Rows[0];
                        // Start and End ids are stored in the header map. A second Start or End
                        // row in the history would make Add throw.
                        if (row["nodetype"].ToString() == "Start")
                        {
                            wfForShow_1.Add("Start", row["id"].ToString());
                        }

                        if (row["nodetype"].ToString() == "End")
                        {
                            wfForShow_1.Add("End", row["id"].ToString());
                        }


                        // Only Normal nodes get an entry in the Node list.
                        if (row["nodetype"].ToString() == "Normal")
                        {
                            node.Add("DBID", row["id"].ToString());
                            node.Add("NodeName", row["nodename"].ToString());
                            node.Add("ProcessName", row["processname"].ToString());
                            // Looks for a note whose DispY is strictly within 25 of the node's y.
                            // For nodeY 200 the range is dispy > 175 and < 225. When several notes
                            // match, ExecuteScalar takes the first row.
                            string nodeY = row["nodey"].ToString();
                            string getNoteSql = "";
                            // SQL Server joins strings with +, and other dialects use ||. Both
                            // produce "noteName&description".
                            if (RunServerFunctionObject.DBFunction.getDbDialet() == PanDataBaseType.SQLSERVER)
                                 getNoteSql = "select note.notename+'&'+list.des from AD_WorkFlowNoteList list,AD_WorkFlowNote note where list.notename_xid=note.id and list.sheetpointer_xid=" + WorkFlowID + " and dispy >" + (int.Parse(nodeY) - 25).ToString() + " and dispy<" + (int.Parse(nodeY) + 25).ToString();
                            else
                            {
                                getNoteSql = "select note.notename||'&'||list.des from AD_WorkFlowNoteList list,AD_WorkFlowNote note where list.notename_xid=note.id and list.sheetpointer_xid=" + WorkFlowID + " and dispy >" + (int.Parse(nodeY) - 25).ToString() + " and dispy<" + (int.Parse(nodeY) + 25).ToString();
                            }
                            object info = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, getNoteSql);
                            if (info != null)
                            {
                                // Splits on '&' to recover the name and description. A description
                                // that itself contains '&' keeps only its text up to that
                                // character.
                                node.Add("Note", info.ToString().Split('&')[0]);
                                node.Add("DutyDes", info.ToString().Split('&')[1]);
                            }
                            else
                            {
                                // Without a note, the node's own DutyDes column is used instead of
                                // a note description.
                                node.Add("Note", "");
                                node.Add("DutyDes", row["dutydes"].ToString());
                            }

                            #region 获取节点上的审批人
                            // The document's current node, read again for each node, is compared
                            // with the loop's node id below.
                            object nextnode_xid = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select nextnode_xid from ad_checkdoc where id=" + CheckdocID);

                            List<string> userList = new List<string>();
                            List<string> userIDList = new List<string>();

                            // When the global IsNoLCXS setting is "Y" in any letter case, approver
                            // names and ids are sent empty.
                            if (s1 != null && s1.ToString().ToUpper() == "Y")
                            {
                                node.Add("UserName", "");
                                node.Add("UserID", "");
                            }
                            else
                            {

                                // At the current node, show the users the document is waiting on
                                // right now.
                                if (decimal.Parse(nextnode_xid.ToString()) == id)
                                {
                                    //如果是当前节点，那么把当前ID的审批人显示出来就可以了。
                                    DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select id,name from d_user where exists(select 1 from ad_checkuser where d_user.id=ad_checkuser.touser_xid and checkdocid_xid=" + CheckdocID + ") ").Tables[0];
                                    foreach (DataRow row3 in dt.Rows)
                                    {
                                        userList.Add(row3["name"].ToString());
                                        userIDList.Add(row3["id"].ToString());
                                    }
                                    node.Add("UserName", string.Join(";", userList.ToArray()));
                                    node.Add("UserID", String.Join(";", userIDList.ToArray()));
                                }
                                else
                                {
                                    // At other nodes, the users recorded as in-use approvers in
                                    // AD_CHECKINFO come first. Only when there are none does it
                                    // fall back to the engine's computed approvers.
                                    Dictionary<String, String> Lst = GetDtNodeUserWithPurByCheckDoc(CheckdocID, id.ToString());
                                    // null, not an empty map, is the signal that no approval
                                    // records exist.
                                    if (Lst == null)
                                    {
                                        Lst = GetDtNodeUserWithPurviewByCheckDoc2(CheckdocID, id.ToString());
                                    }
                                    //如果不是当前节点，那么把全部的审批人显示出来
                                    if (Lst != null)
                                    {
                                        foreach (string uid in Lst.Keys)
                                        {
                                            userList.Add(Lst[uid]);
                                            userIDList.Add(uid);
                                        }
                                    }
                                    node.Add("UserName", string.Join(";", userList.ToArray()));
                                    node.Add("UserID", String.Join(";", userIDList.ToArray()));
                                }
                            }
                            #endregion
                            wfForShow_3_Node.Add(node);
                        }
                    }

                    result.Add("Node", wfForShow_3_Node);
                }

                // Any exception in the block, including a missing workflow row, is returned as
                // R.Error with its message.
                return R.Success(result);

            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            #endregion
            return R.Error(msg);
        }

        //通过单据ID和节点ID，计算节点审批人
        public Dictionary<String, String> GetDtNodeUserWithPurByCheckDoc(string CheckDocID, string NodeID)
        {
            // Returns distinct users recorded in in-use AD_CHECKINFO rows for the node and
            // document, or null when there are none. Both ids are checked by SqlId.
            Dictionary<String, String> Lst = null;
            string Sql = "select distinct u.* from AD_CHECKINFO d left join d_user u on d.APPROVEDUSER_XID=u.id where NODE_XID= " + SqlId(NodeID) + " and SHEETPOINTER_XID=" + SqlId(CheckDocID) + " and  ISUSING='Y'";


            DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];
            // The map is created only when rows exist. That is why callers see null instead of an
            // empty map and use it to choose the fallback.
            if (dt.Rows.Count > 0)
                Lst = new Dictionary<String, String>();
            foreach (DataRow dr in dt.Rows)
            {
                Lst.Add(dr["id"].ToString(), dr["name"].ToString());
            }
            return Lst;
        }
        /// <summary>
        /// 获取审批进度信息
        /// </summary>
        /// <param name="obj">CheckDocID:单据的审批ID</param>
        /// <returns>List<HybridDictionary></returns>
        [HttpPost]
        public List<HybridDictionary> GetCheckInfo(JObject obj)
        {
            // Decrypts the body and returns the approval history of the document named by
            // CheckDocID.
            obj = DecryptoParam(obj, false);
            return GetCheckInfoList(obj["CheckDocID"].ToString());
        }

        private List<HybridDictionary> GetCheckInfoList(string CheckDocID)
        {
            List<HybridDictionary> infoList = new List<HybridDictionary>();
            // Ordered by approval time, with ID as the tie-break, so records sharing a timestamp
            // keep a stable order.
            DataTable dtCheckInfo = RunServerFunctionObject.DBFunction.GetCardData("Ad_CheckInfo", "Ad_CheckInfo.sheetpointer_xid=" + SqlId(CheckDocID) + " order by ApprovedTime asc,Ad_CheckInfo.ID asc");
            HybridDictionary infoNode = null;
            foreach (DataRow dataRow in dtCheckInfo.Rows)
            {
                infoNode = new HybridDictionary();
                infoNode.Add("IsApproved", dataRow["IsApproved"].ToString());
                infoNode.Add("ApprovedTitle", dataRow["ApprovedTitle"].ToString());
                infoNode.Add("IsUsing", dataRow["IsUsing"].ToString());
                infoNode.Add("ApprovedUser", dataRow["ApprovedUser"].ToString());
                infoNode.Add("ApprovedUserID", dataRow["ApprovedUser_xID"].ToString());
                infoNode.Add("CheckResult", dataRow["CheckResult"].ToString());
                infoNode.Add("ApprovedTime", dataRow["ApprovedTime"].ToString());
                infoNode.Add("NodeType", dataRow["NodeType"].ToString());
                // Records for the Start node are shown with the fixed label instead of the node
                // name.
                infoNode.Add("NodeName", dataRow["NodeType"].ToString() == "Start" ? "制单" : dataRow["Node"].ToString());
                infoNode.Add("NodeID", dataRow["Node_xID"].ToString());
                // A record pointing at a sub-document gets that document's full history nested
                // under SubCheckInfo. The recursion goes as deep as the sub-flow chain.
                if (dataRow["SubCheckDocID"].ToString() != "")
                {
                    infoNode.Add("SubCheckInfo", GetCheckInfoList(dataRow["SubCheckDocID"].ToString()));
                }

                infoList.Add(infoNode);
            }
            return infoList;
        }

        [HttpPost]
        public List<HybridDictionary> GetCheckInfo2(JObject obj)
        {
            obj = DecryptoParam(obj, false);
            return GetCheckInfoList2(obj["CheckDocID"].ToString());
        }

        private List<HybridDictionary> GetCheckInfoList2(string CheckDocID)
        {
            List<HybridDictionary> infoList = new List<HybridDictionary>();
            // Builds a flat history: finished records first, ordered by time, then one row for
            // each user the document is still waiting on.
            DataTable dtCheckInfo = RunServerFunctionObject.DBFunction.GetCardData("Ad_CheckInfo", "Ad_CheckInfo.sheetpointer_xid=" + SqlId(CheckDocID) + " order by ApprovedTime asc");
            HybridDictionary infoNode = null;
            foreach (DataRow dataRow in dtCheckInfo.Rows)
            {
                infoNode = new HybridDictionary();
                infoNode.Add("ApprovedUser", dataRow["ApprovedUser"].ToString());
                infoNode.Add("CheckResult", dataRow["CheckResult"].ToString());
                infoNode.Add("ApprovedTime", dataRow["ApprovedTime"].ToString());
                infoNode.Add("ApprovedTitle", dataRow["Node"].ToString());
                infoNode.Add("NodeName", dataRow["Node"].ToString());
                infoNode.Add("NodeType", dataRow["NodeType"].ToString());
                infoNode.Add("ToNodeName", dataRow["ToNodeName"].ToString());
                // AssignUsers holds comma-separated user ids, which are turned into a comma-joined
                // list of names.
                infoNode.Add("ToUser", GetTargetUserInfo(dataRow["AssignUsers"].ToString()));
                infoList.Add(infoNode);
            }

            // Pending rows come from AD_CHECKUSER joined to the node they came from and the target
            // user. Their result, time and target fields are empty, and they have no ApprovedTitle
            // or NodeType keys.
            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select n.NODENAME, u.NAME from AD_CHECKUSER r , AD_NODE n, D_USER u where\r\nr.FROMNODEID_XID = n.id and u.id = r.TOUSER_XID and  r.CHECKDOCID_XID = " + SqlId(CheckDocID)).Tables[0];

            foreach (DataRow dataRow in dt.Rows)
            {
                infoNode = new HybridDictionary();

                infoNode.Add("ApprovedUser", dataRow["NAME"].ToString());
                infoNode.Add("CheckResult", "");
                infoNode.Add("ApprovedTime", "");
                infoNode.Add("NodeName", dataRow["NODENAME"].ToString());
                infoNode.Add("ToNodeName", "");
                infoNode.Add("ToUser", "");
                infoList.Add(infoNode);
            }


            return infoList;
        }

        private string GetTargetUserInfo(string userids)
        {
            // An empty id list returns "" without querying. Otherwise names come back in database
            // order, joined by commas.
            if (userids == "")
                return "";

            DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select name from d_user where id in(" + userids + ")");
            List<string> nodenames = new List<string>();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                nodenames.Add(row[0].ToString());
            }
            return String.Join(",", nodenames);
        }


        /// <summary>
        /// 获取节点显示样式控制
        /// </summary>
        /// <param name="obj">单据类和节点ID,单据类型ID</param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary GetWorkFlowNodeInfo(JObject obj)
        {
            HybridDictionary result = new HybridDictionary();
            string NodeId = "";
            string doctype = "";
            // With a null body, NodeId stays empty and the current user's Start node is used.
            obj = DecryptoParam(obj, false);
            if (obj != null)
            {
                NodeId = obj["NodeId"].ToString();
                doctype = obj["DocType"].ToString();
            }
            DataTable dtn = null;
            // Without a node id, the Start node of the flow that the engine picks for the current
            // user and document type is used. Rows[0] throws if that flow has no Start node.
            if (NodeId == "")
            {
                decimal userid = this.RunServerFunctionObject.CurrentUserID;
                string WorkFlowID_xid = this.RunServerFunctionObject.WorkFlowFunction.GetWorkFlowIDByUserID(userid.ToString(), doctype);
                dtn = RunServerFunctionObject.DBFunction.GetCardData("AD_Node", "AD_Node.NodeType='Start' and AD_Node.SheetPointer_xID = " + WorkFlowID_xid);
                NodeId = dtn.Rows[0]["ID"].ToString();
            }
            else
                dtn = RunServerFunctionObject.DBFunction.GetCardData("AD_Node", decimal.Parse(NodeId));

            DataTable dtcf = RunServerFunctionObject.DBFunction.GetCardData("AD_CheckFactor", "AD_CheckFactor.SheetPointer_xID = " + NodeId.ToString());
            DataTable dtcwf = RunServerFunctionObject.DBFunction.GetCardData("AD_CheckWindowFactor", "AD_CheckWindowFactor.SheetPointer_xID = " + NodeId.ToString());
            // Returns the node row, its check factors and window factors in client row format,
            // plus the node id actually used, so the caller learns the Start node id when none was
            // given.
            result.Add("Node", DataTableToClientRowList(dtn, PanCardStructure.GetCardByName("AD_Node"), false)[0]);
            result.Add("CheckFactor", DataTableToClientRowList(dtcf, PanCardStructure.GetCardByName("AD_CheckFactor"), false));
            result.Add("CheckWindowFactor", DataTableToClientRowList(dtcwf, PanCardStructure.GetCardByName("AD_CheckWindowFactor"), false));
            result.Add("NodeId", NodeId);
            return result;
        }
        /// <summary>
        /// 获取公司的名称
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary GetCompanyName()
        {
            // Maps the id of each active company to its name. Ids are table keys, so Add never
            // sees a repeat.
            HybridDictionary result = new HybridDictionary();
            #region 获取公司代码和名称
            DataTable d = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select id,NAME from D_ORGANIZATION where ISCOMPANY='Y' and INVALID='N'").Tables[0];
            foreach (DataRow r in d.Rows)
            {
                result.Add(r[0].ToString(), r[1].ToString());
            }

            #endregion
            return result;
        }
        /// <summary>
        /// 获取流程图上可以发送的下一步
        /// </summary>
        /// <param name="args">单据的checkid和nodeid</param>
        /// <returns></returns>
        [HttpPost]
        public List<HybridDictionary> GetWokFlowRoute(JObject args)
        {
            // For each edge leaving NodeID, returns the target node with its ticket quantity and
            // type, a display style, and the users GetChecker computes for it on this document.
            args = DecryptoParam(args, false);
            string checkdocid = args["CheckDocID"].ToString();
            string NodeID = SqlId(args["NodeID"].ToString());
            List<HybridDictionary> listroute = new List<HybridDictionary>();
            // NodeID has passed SqlId. checkdocid is passed only to GetChecker.
            DataTable dtn = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select NODETO_XID from AD_CONDITION where NODEFROM_XID=" + NodeID).Tables[0];
            foreach (DataRow drn in dtn.Rows)
            {
                HybridDictionary onelink = new HybridDictionary();
                // Reads the target node of the edge. Two edges to the same target produce two
                // entries.
                DataTable dtnode = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select id,nodename,ticketqty,AppointCheckerExpression,NodeType from ad_node where id=" + drn[0].ToString()).Tables[0];
                DataRow drniode = dtnode.Rows[0];
                onelink.Add("TicketQty", drniode["ticketqty"].ToString());
                onelink.Add("NodeID", drniode["id"].ToString());
                onelink.Add("NodeName", drniode["nodename"].ToString());
                onelink.Add("NodeType", drniode["NodeType"].ToString());

                string expression = drniode["AppointCheckerExpression"].ToString();
                // An appointed-checker expression that is exactly GetALLManager() asks the client
                // to show the OrgManager style. Any other text, including empty, gives Normal.
                if (expression == "GetALLManager()")
                {
                    onelink.Add("ShowStyle", "OrgManager");
                }
                else
                {
                    onelink.Add("ShowStyle", "Normal");
                }
                //计算审批人
                List<string> users = this.RunServerFunctionObject.WorkFlowFunction.GetChecker(checkdocid, drniode["id"].ToString());
                List<HybridDictionary> list1 = new List<HybridDictionary>();
                // No computed users means an empty UserList. Otherwise users are read with their
                // department name.
                if (users.Count != 0)
                {
                    string checkers = string.Join(",", users);
                    // This is an inner join on D_ORGANIZATION, so a user whose ORGNAME_XID matches
                    // no organization is left out of UserList.
                    DataTable duser = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select r.id,r.code,r.name,n.name as orgName from d_user r ,D_ORGANIZATION n where r.ORGNAME_XID=n.ID and  r.id in(" + checkers + ")").Tables[0];
                    foreach (DataRow dr in duser.Rows)
                    {
                        HybridDictionary onecheck = new HybridDictionary();
                        onecheck.Add("UserID", dr["id"].ToString());
                        onecheck.Add("UserCode", dr["code"].ToString());
                        onecheck.Add("UserName", dr["name"].ToString());
                        onecheck.Add("OrgName", dr["orgName"].ToString());
                        list1.Add(onecheck);
                    }
                }
                onelink.Add("UserList", list1);
                listroute.Add(onelink);
            }
            return listroute;
        }

        #endregion

        #region 单据催办
        [HttpPost]
        public Hashtable SetUrge(JObject p)
        {
            // Marks the document as urged by setting isurge to 'Y' and reports the outcome as
            // success and message entries.
            p = DecryptoParam(p, false);
            JToken ValueToken;
            // checkdocid is read with TryGetValue and converted to a string. The update below
            // passes it through SqlId.
            p.TryGetValue("checkdocid", out ValueToken);
            string checkdocid = ValueToken.ToObject<string>();
            Hashtable ht = new Hashtable();
            try
            {
                // Any database or id-format failure is caught and reported with success false and
                // the exception message.
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "update ad_checkdoc set isurge='Y' where id=" + SqlId(checkdocid));
                ht.Add("success", true);
                ht.Add("message", "催办成功！");
            }
            catch (Exception ex)
            {
                ht.Add("success", false);
                ht.Add("message", ex.Message);
            }
            return ht;
        }
        #endregion

        #region 工作流图设计

        [HttpPost]
        [HttpGet]
        public HybridDictionary GetAllWorkFlow()
        {
            // Lists every AD_WorkFlow row, whatever its in-use or active flags, as a flat tree
            // node with no children and a checked state.
            HybridDictionary result = new HybridDictionary();
            try
            {
                // No filter or order is applied, so rows come in database order.
                string sql = "select * from AD_WorkFlow";
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                List<TreeNode> treeNodes = new List<TreeNode>();
                foreach (DataRow r in dt.Rows)
                {
                    TreeNode treenode = new TreeNode();
                    treenode.id = r["id"].ToString();
                    treenode.text = r["NAME"].ToString();
                    treenode.docName = r["doctypename"].ToString();
                    treenode.state = new HybridDictionary();
                    treenode.state = new HybridDictionary();
                    treenode.state.Add("checked", "true");
                    treenode.children = new List<TreeNode>();
                    treeNodes.Add(treenode);
                }
                result.Add("success", true);
                result.Add("data", treeNodes);
                return result;
            }
            catch (Exception ex)
            {
                result.Add("success", false);
                result.Add("Message", ex.Message);
                result.Add("data", new ArrayList());
                return result;
            }

        }

        [HttpPost]
        [HttpGet]
        public HybridDictionary GetAllWorkFlowV2()
        {
            // Same listing as GetAllWorkFlow, but as plain maps that use a "label" key instead of
            // "text".
            HybridDictionary result = new HybridDictionary();
            try
            {
                string sql = "select * from AD_WorkFlow";
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                List<HybridDictionary> treeNodes = new List<HybridDictionary>();
                foreach (DataRow r in dt.Rows)
                {
                    HybridDictionary treenode = new HybridDictionary();
                    treenode.Add("id", r["id"].ToString());
                    treenode.Add("label", r["NAME"].ToString());
                    treenode.Add("docName", r["doctypename"].ToString());
                    treeNodes.Add(treenode);
                }
                result.Add("success", true);
                result.Add("data", treeNodes);
                return result;
            }
            catch (Exception ex)
            {
                result.Add("success", false);
                result.Add("Message", ex.Message);
                result.Add("data", new ArrayList());
                return result;
            }

        }

        [HttpPost]
        [HttpGet]
        public HybridDictionary GetNodeByAllWorkFlow(decimal id)
        {
            // Returns every column of every node under the flow, with each value as text, so the
            // client receives the full AD_Node schema.
            HybridDictionary result = new HybridDictionary();
            try
            {
                // id is bound as a decimal action parameter, so only a number reaches the
                // concatenated query.
                string sql = "select * from AD_Node where sheetpointer_xid=" + id;
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                List<Hashtable> hashNodes = new List<Hashtable>();
                foreach (DataRow r in dt.Rows)
                {
                    Hashtable hashNode = new Hashtable();
                    foreach (DataColumn c in dt.Columns)
                    {
                        hashNode.Add(c.ColumnName, r[c.ColumnName].ToString());
                    }
                    hashNodes.Add(hashNode);
                }
                result.Add("success", true);
                result.Add("data", hashNodes);
                return result;
            }
            catch (Exception ex)
            {
                result.Add("success", false);
                result.Add("Message", ex.Message);
                result.Add("data", new ArrayList());
                return result;
            }

        }
        #endregion
        #region 创建单据CPConfig
        [HttpPost]
        public HybridDictionary CreateCPConfig(JObject p)
        {
            // Creates one cp_config row for each node id in NodeCodeXID, all sharing the same
            // supervise flag, field list, prompt expression and workflow.
            HybridDictionary result = new HybridDictionary();
            try
            {
                p = DecryptoParam(p, false);

                JToken NodeCodeXIDToken;
                p.TryGetValue("NodeCodeXID", out NodeCodeXIDToken);
                JToken IsSuperviseToken;
                p.TryGetValue("IsSupervise", out IsSuperviseToken);

                JToken FieldListTokenc;
                p.TryGetValue("FieldList", out FieldListTokenc);
                JToken PromptExpressionTokenc;
                p.TryGetValue("PromptExpression", out PromptExpressionTokenc);

                JToken WorkFlowCodeXIDToken;
                p.TryGetValue("WorkFlowCodeXID", out WorkFlowCodeXIDToken);
                // All five keys must be present. Otherwise the method returns failure and echoes
                // the received parameters in the message.
                if (NodeCodeXIDToken == null || IsSuperviseToken == null || FieldListTokenc == null || PromptExpressionTokenc == null || WorkFlowCodeXIDToken == null)
                {
                    result.Add("success", false);
                    result.Add("message", "传递参数不正确。"+p.ToString());
                    return result;
                }
                // Ids go through SqlId and free text through SqlText before being placed in the
                // script. NodeCodeXID may list several ids separated by commas.
                string NodeCodeXID = SqlId(NodeCodeXIDToken.ToObject<String>());
                string IsSupervise = SqlText(IsSuperviseToken.ToObject<String>());
                string FieldList = SqlText(FieldListTokenc.ToObject<String>());
                string PromptExpression = SqlText(PromptExpressionTokenc.ToObject<String>());
                string WorkFlowCodeXID = SqlId(WorkFlowCodeXIDToken.ToObject<String>());
                // Each comma-separated id becomes one insert. For example, "5,6,7" makes three
                // rows.
                String[] nodeList = NodeCodeXID.Split(',');
                string sql = "";
                if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    // Oracle runs an anonymous block. FieldList is assigned once to a variable
                    // declared with the column's own type and reused by every insert.
                    sql = "DECLARE  clobValue cp_config.FieldList%TYPE; begin clobValue:='"+FieldList+"';";
                    // The first id comes from the CP_CONFIG sequence, and later rows add one each.
                    // With a start of 100 and "5,6,7", the rows get 100, 101 and 102.
                    decimal id = RunServerFunctionObject.DBFunction.GetSequence("CP_CONFIG");
                    // The same script moves the CP_CONFIG counter forward by the number of rows,
                    // so the next caller's ids start after this batch.
                    string _sql_ = "update ad_sequence set currentnext=currentnext+" + nodeList.Length.ToString() + " where name='CP_CONFIG';";
                    sql += _sql_;
                    for (int i = 0; i < nodeList.Length; i++)
                    {
                        sql += "insert into cp_config (ID,NodeCode_XID,IsSupervise,FieldList,PromptExpression,WorkFlowCode_XID)values(" + id.ToString() + "," + nodeList[i] + ",'" + IsSupervise + "',clobValue,'" + PromptExpression + "'," + WorkFlowCodeXID + ");";
                        id++;
                    }
                    sql+=" end;";
                }
                else
                {
                    decimal id = RunServerFunctionObject.DBFunction.GetSequence("CP_CONFIG");
                    string _sql_ = "update ad_sequence set currentnext=currentnext+" + nodeList.Length.ToString() + " where name='CP_CONFIG';";
                    sql += _sql_;
                    for (int i = 0; i < nodeList.Length; i++)
                    {
                        sql += "insert into cp_config (ID,NodeCode_XID,IsSupervise,FieldList,PromptExpression,WorkFlowCode_XID)values(" + id.ToString() + "," + nodeList[i] + ",'" + IsSupervise + "','" + FieldList + "','" + PromptExpression + "'," + WorkFlowCodeXID + ");";
                        id++;
                    }
                }
                // The counter update and all inserts run as one ExecuteNonQuery call. Any failure
                // is reported with success false and the message.
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                result.Add("success", true);
                return result;
            }
            catch (Exception ex)
            {
                result.Add("success", false);
                result.Add("Message", ex.Message);
                result.Add("data", new ArrayList());
                return result;
            }

        }

        #endregion

        #region 退回/获取退回节点
        /// <summary>
        /// 获取可以退回的节点信息
        /// 获取output="是否可以退回入口"  value="退回方式"
        /// </summary>
        /// <param name="param">checkDocId</param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R GetCanBackNodes(JObject param)
        {
            try
            {
                // Returns the nodes a document may be sent back to, as NodeId and NodeName pairs.
                string strCheckDocId = param["checkDocId"].ToString();
                decimal checkDocId = decimal.Parse(strCheckDocId);
                Dictionary<decimal, string> dictNode = new Dictionary<decimal, string>();
                // Takes the document's approved, in-use records, newest first by ID.
                System.Data.DataRow[] rowsChecked = RunServerFunctionObject.DBFunction.GetCardData("AD_CheckInfo", "AD_CheckInfo." + VelnoNor.Cards.AD_CHECKINFO.Field_SheetPointer_xID + " = " + checkDocId.ToString() + " and AD_CheckInfo." + VelnoNor.Cards.AD_CHECKINFO.Field_IsApproved + " = 'Y' and AD_CheckInfo." + VelnoNor.Cards.AD_CHECKINFO.Field_IsUsing + " = 'Y'").Select("", VelnoNor.Cards.AD_CHECKINFO.Field_ID + " desc");

                // "1" is the group used when the document has no approved records, which leads to
                // the Start node below.
                string fristGroupIndex = "1";
                string tmpGroupIndex = "";
                int newNodeIndex = 0;

                if (rowsChecked != null && rowsChecked.Length > 0)
                {

                    // The newest record's group is the current group. The loop walks back through
                    // consecutive records of that group and stops at the first record from another
                    // group.
                    fristGroupIndex = rowsChecked[0]["GroupIndex"].ToString();
                    for (int i = 0; i < rowsChecked.Length; i++)
                    {
                        tmpGroupIndex = rowsChecked[i]["GroupIndex"].ToString();
                        // newNodeIndex ends on the oldest record of the current run. With groups
                        // [2,2,1], it stops at index 1 and the record at index 2 is not read.
                        if (tmpGroupIndex == fristGroupIndex)
                        {
                            newNodeIndex = i;

                            // Within the run, only nodes whose CanBackIn is "Y" are offered, each
                            // node once.
                            if (Convert.ToString(rowsChecked[i]["CanBackIn"]) == "Y" && !dictNode.ContainsKey(Convert.ToDecimal(rowsChecked[i][VelnoNor.Cards.AD_CHECKINFO.Field_Node_xID])))
                            {
                                dictNode.Add(Convert.ToDecimal(rowsChecked[i][VelnoNor.Cards.AD_CHECKINFO.Field_Node_xID]), Convert.ToString(rowsChecked[i][VelnoNor.Cards.AD_CHECKINFO.Field_Node]));
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // In group "1", or with no records, the flow's Start node is always offered. The
                // Start node is found from the document's workflow, and Rows[0] throws if the flow
                // has none.
                if (fristGroupIndex == "1")
                {
                    AD_CHECKDOC checkDoc = (AD_CHECKDOC)RunServerFunctionObject.DBFunction.Select("AD_CheckDoc", checkDocId);
                    DataTable dtStartNode = RunServerFunctionObject.DBFunction.GetCardData("AD_Node", "AD_Node." + VelnoNor.Cards.AD_NODE.Field_SheetPointer_xID + " = " + checkDoc.WorkFlow_xID.Value.ToString() + " and AD_Node.NodeType='Start'");
                    if (!dictNode.ContainsKey(Convert.ToDecimal(dtStartNode.Rows[0][VelnoNor.Cards.AD_NODE.Field_ID])))
                        dictNode.Add(Convert.ToDecimal(dtStartNode.Rows[0][VelnoNor.Cards.AD_NODE.Field_ID]), Convert.ToString(dtStartNode.Rows[0][VelnoNor.Cards.AD_NODE.Field_NodeName]));
                }
                else
                {
                    // In any other group, the node of the group's oldest record is offered even if
                    // its CanBackIn is not "Y".
                    if (!dictNode.ContainsKey(Convert.ToDecimal(rowsChecked[newNodeIndex][VelnoNor.Cards.AD_CHECKINFO.Field_Node_xID])))
                        dictNode.Add(Convert.ToDecimal(rowsChecked[newNodeIndex][VelnoNor.Cards.AD_CHECKINFO.Field_Node_xID]), Convert.ToString(rowsChecked[newNodeIndex][VelnoNor.Cards.AD_CHECKINFO.Field_Node]));
                }
                List<Dictionary<string, string>> listNode = new List<Dictionary<string, string>>();
                foreach (decimal key in dictNode.Keys)
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("NodeId", key.ToString());
                    dict.Add("NodeName", dictNode[key]);
                    listNode.Add(dict);
                }
                return R.Success(listNode);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        #endregion

        #region 获取节点上隐藏的字段名称
        /// <summary>
        /// 获取节点上隐藏的字段名称
        /// </summary>
        /// <param name="param">checkDocId:单据的ID;nodeId:单据当前所在的审批节点</param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R GetWorkFlowNodeInfoForFieldIsHidden(JObject param)
        {
            // Returns the display units marked hidden for the nodes relevant to the current user
            // on this document, without duplicates.
            string checkDocId = SqlId(param["checkDocId"].ToString());
            string nodeId = SqlId(param["nodeId"].ToString());
            List<string> lstSheetPointerXID = new List<string>();
            // SqlId returns an empty input unchanged, so an empty checkDocId leads here and the
            // given node id is used directly.
            if (checkDocId == "")
            {
                lstSheetPointerXID.Add(nodeId);
            }
            else
            {
                // The nodes where the current user approved this document are used. If there are
                // none, the document's current node is used.
                string getApprovedNodeIdSql = " select node_xid from ad_checkinfo  where sheetpointer_xid=" + checkDocId + " and approveduser_xid=" + this.RunServerFunctionObject.CurrentUserID.ToString();
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, getApprovedNodeIdSql).Tables[0];
                if (dt.Rows.Count == 0)
                {
                    String strNodeId = this.RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select nextnode_xid from ad_checkdoc where id=" + checkDocId).ToString();
                    lstSheetPointerXID.Add(strNodeId);
                }
                else
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        lstSheetPointerXID.Add(dr["node_xid"].ToString());
                    }
                }
            }
            string sheetPointerXIDs = String.Join(",", lstSheetPointerXID.ToArray());
            // The node ids are joined into an IN list. Only check factors flagged ishidden='Y' are
            // read.
            DataTable dtRetTable = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select  dispunit from ad_checkfactor where ishidden='Y' and sheetpointer_xid in (" + sheetPointerXIDs + ")").Tables[0];

            String tmpCheckFactor = "";
            StringCollection retList = new StringCollection();
            foreach (DataRow dataRowCheckFactor in dtRetTable.Rows)
            {
                tmpCheckFactor = dataRowCheckFactor["dispunit"].ToString();
                // StringCollection.Contains removes repeats when the same unit is hidden on
                // several nodes.
                if (!retList.Contains(tmpCheckFactor))
                {
                    retList.Add(tmpCheckFactor);
                }
            }
            return R.Success(retList);
        }

        #endregion

        #region 撤回审批

        /// <summary>
        ///检查该单据是否可以撤回
        /// </summary>
        /// <param name="param">checkDocId:单据的ID</param>
        [DecryptoParam]
        [HttpPost]
        public R CheckCanBringBack(JObject param)
        {
            // Returns, as R.Success, the engine's verdict on whether the document can be fetched
            // back.
            string checkDocId = param["checkDocId"].ToString();
            bool reusltBool = RunServerFunctionObject.WorkFlowFunction.CheckCanFetchWorkFlowDocument(checkDocId);
            return R.Success(reusltBool);
        }
        #endregion

        #region 获取常用流程处理语

        [HttpPost]
        public R GetCustomInfo()
        {
            // Lists the current user's saved phrases as id and message pairs.
            HybridDictionary result = new HybridDictionary();
            try
            {
                string sql = "select id,ProInfo from AC_CustomInfo where CreateCode_xID=" + RunServerFunctionObject.CurrentUserID;
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                List<HybridDictionary> hashData = new List<HybridDictionary>();
                foreach (DataRow r in dt.Rows)
                {
                    HybridDictionary hash = new HybridDictionary();
                    hash.Add("id", r["id"].ToString());
                    hash.Add("message", r["ProInfo"].ToString());
                    hashData.Add(hash);
                }
                result.Add("success", true);
                result.Add("data", hashData);
            }
            catch (Exception ex)
            {
                result.Add("success", false);
                result.Add("message", ex.Message);
            }
            // Always wrapped in R.Success. A failure appears only as success false inside the
            // payload.
            return R.Success(result);
        }

        [DecryptoParam]
        [HttpPost]
        public R SaveCustomInfo(JObject param)
        {
            // Applies a batch of phrase changes for the current user in one ExecuteNonQuery call
            // and reserves sequence ids for the new rows.
            HybridDictionary result = new HybridDictionary();
            try
            {
                string data = param["data"].ToString();
                // data is a JSON array text of objects with id, message and operate. The cast
                // fails if the text is not an array.
                JArray listData = (JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(data);
                List<string> sqlList = new List<string>();
                int index = 0;
                // The insert stamps the current time with the dialect's own function: getdate() on
                // SQL Server and sysdate on Oracle.
                string getCurrentDateStr = "getdate()";
                if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    getCurrentDateStr = "sysdate";
                }
                string insertSql = "insert into AC_CustomInfo (ID,ProInfo,CreateCode_xID,CreateTime) values({0},'{1}'," + RunServerFunctionObject.CurrentUserID + "," + getCurrentDateStr + ")";
                string deleteSql = "delete from  AC_CustomInfo where id={0}";
                string updateSql = " update AC_CustomInfo set  ProInfo='{0}' where id={1}";
                foreach (JToken token in listData)
                {
                    string id = SqlId(token["id"].ToString());
                    string message = SqlText(token["message"].ToString());
                    string operate = token["operate"].ToString();
                    // An entry without id is an insert and gets the placeholder "@id@+n". After
                    // the sequence is read, this becomes an expression the database evaluates, for
                    // example "50+1", "50+2".
                    if (string.IsNullOrEmpty(id))
                    {
                        index++;
                        sqlList.Add(string.Format(insertSql, "@id@+" + index.ToString(), message, RunServerFunctionObject.CurrentUserID));
                        continue;
                    }
                    // With an id, operate "D" deletes the row and any other value updates its
                    // text.
                    if (operate == "D")
                    {
                        sqlList.Add(string.Format(deleteSql, id));
                        continue;
                    }
                    sqlList.Add(string.Format(updateSql, message,  id));
                }
                // The placeholder is replaced with the sequence value. With sequence 50 and two
                // inserts, the rows get 51 and 52.
                decimal id2 = RunServerFunctionObject.DBFunction.GetSequence("AC_CustomInfo");
                for (int i = 0; i < sqlList.Count; i++)
                {
                    sqlList[i] = sqlList[i].Replace("@id@", id2.ToString());
                }
                // The counter is set to id2 plus the number of inserts, which is 52 in that
                // example, so the ids used are marked as taken.
                string _u = " update AD_SEQUENCE set currentnext=" + (id2 + index) + " where name='AC_CUSTOMINFO'";
                sqlList.Add(_u);
                // The statements run in list order, inserts, deletes and updates as met, with the
                // sequence update last.
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(sqlList.ToArray(), true);
                result.Add("success", true);
            }
            catch (Exception ex)
            {
                result.Add("success", false);
                result.Add("message", ex.Message);
            }
            return R.Success(result);
        }

        #endregion

        #region 复制流程
        [DecryptoParam]
        [HttpPost]
        public R CopyWorkFlow(JObject param)
        {
            // Clones a flow under a new name, document type and organization, copying nodes, edges
            // and notes. Returns the new flow's code.
            string id = SqlId(param["id"].ToString());//被克隆的流程ID
            string Name = param["Name"].ToString();//克隆流程的名称
            string DocType = param["DocType"].ToString();//克隆流程的单据类型
            string OrgID = param["OrgID"].ToString();//克隆流程的机构
            string OrgName = param["OrgName"].ToString();//克隆流程的机构
            //检查流程名称是否已存在
            string existNameSql = "select count(1) from ad_workflow where Name='" + SqlText(Name) + "' and ISACTIVE='Y' and notusing='N'";
            // The name must be unique among active in-use flows. A clash throws directly instead
            // of returning R.Error.
            string existName = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, existNameSql).ToString();
            if (existName != "0")
            {
                throw new Exception("已经存在名称为：" + Name + " 的流程");
            }
            //检查机构和单据类型是否已存在
            string existDocTypeSql = "select count(1) from ad_workflow where   notusing='N' and  doctypename='" + SqlText(DocType) + "' and organization_xid=" + SqlId(OrgID);
            // Only one in-use flow is allowed per document type and organization. This check also
            // throws directly.
            string existDocType = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, existDocTypeSql).ToString();
            if (existDocType != "0")
            {
                throw new Exception("已经存在组织机构名称为：" + OrgName + ",单据类型为：" + DocType + " 的流程");
            }
            // Filled inside the transaction delegate and read after ExecTx returns.
            string NewWorkFlowCode = "";//克隆流程的编号
            // The header, nodes, edges and notes are created within one ExecTx call.
            RunServerFunctionObject.DBFunction.ExecTx(new AlveLix.DBOperation.PanTransactionDelegate(delegate
            {
                //复制流程头
                NameValueCollection WorkFlow_Table = new NameValueCollection();
                // Creation and update dates are written as yyyy-MM-dd strings. The clone is always
                // active, in use, standard and a main flow.
                WorkFlow_Table.Add("CreatedBy_xID", RunServerFunctionObject.CurrentUserID.ToString());
                WorkFlow_Table.Add("CreatedDate", System.DateTime.Now.ToString("yyyy-MM-dd"));
                WorkFlow_Table.Add("DocTypeName", DocType);
                WorkFlow_Table.Add("Code", RunServerFunctionObject.DBFunction.GetSequence("AD_WorkFlow", "Code", "", ""));
                WorkFlow_Table.Add("IsActive", "Y");
                WorkFlow_Table.Add("NotUsing", "N");
                WorkFlow_Table.Add("IsSubWorkFlow", "N");
                WorkFlow_Table.Add("IsStandard", "Y");
                WorkFlow_Table.Add("Name", Name);
                WorkFlow_Table.Add("Organization_xID", OrgID);
                WorkFlow_Table.Add("UpdatedBy_xID", RunServerFunctionObject.CurrentUserID.ToString());
                WorkFlow_Table.Add("UpdatedDate", System.DateTime.Now.ToString("yyyy-MM-dd"));

                // CreateSingle returns the inserted object, whose ID and Code are read back for
                // the children and the response.
                AbstractDomainObject newWorkFlow = RunServerFunctionObject.DBFunction.CreateSingle("AD_WorkFlow", WorkFlow_Table, null);
                string newWorkFlowID = newWorkFlow.getValue("ID").ToString();
                NewWorkFlowCode = newWorkFlow.getValue("Code").ToString();
                SelvaNo.Base.PanReceiptType receiptType = SelvaNo.PanRoleStructure.GetDocType(DocType);
                string SheetWindow_Name = "";
                SheetWindow_Name = receiptType.SheetWindow.Name;

                //取得节点表
                DataTable Ad_Node_table = RunServerFunctionObject.DBFunction.GetCardData("AD_Node", "AD_Node.Sheetpointer_xID=" + id);
                // Maps each source node id to its copy's id so the edges can be re-pointed.
                Dictionary<string, string> keyNodeList = new Dictionary<string, string>();//使用克隆流程节点ID替换被克隆节点的ID
                foreach (DataRow r in Ad_Node_table.Rows)
                {
                    // Each node is loaded again as a domain object so its values can be read
                    // through getValue.
                    AbstractDomainObject obj = RunServerFunctionObject.DBFunction.Select("AD_Node", decimal.Parse(r["id"].ToString()));
                    AD_NODE node1 = new AD_NODE();
                    NameValueCollection nodeInfo = new NameValueCollection();
                    nodeInfo.Add("SheetPointer_xID", newWorkFlowID);
                    // GroupIndex is reset to "1" on every copy. Optional columns are copied only
                    // when non-null.
                    nodeInfo.Add("GroupIndex", "1");
                    nodeInfo.Add("IsAutoNode", obj.getValue("IsAutoNode").ToString());
                    nodeInfo.Add("IsNeedCA", obj.getValue("IsNeedCA").ToString());
                    nodeInfo.Add("MustHaveAttachment", obj.getValue("MustHaveAttachment").ToString());
                    nodeInfo.Add("NodeName", obj.getValue("NodeName").ToString());
                    nodeInfo.Add("NodeCode", RunServerFunctionObject.DBFunction.GetSequence("AD_Node", "NodeCode", "", ""));
                    nodeInfo.Add("NodeType", obj.getValue("NodeType").ToString());
                    nodeInfo.Add("NodeX", obj.getValue("NodeX").ToString());
                    nodeInfo.Add("NodeY", obj.getValue("NodeY").ToString());
                    nodeInfo.Add("TicketQty", obj.getValue("TicketQty").ToString());
                    nodeInfo.Add("EditAttacher", obj.getValue("EditAttacher").ToString());
                    nodeInfo.Add("CanReverse", obj.getValue("CanReverse").ToString());
                    nodeInfo.Add("OnlyDepartmentManager", obj.getValue("OnlyDepartmentManager").ToString());
                    nodeInfo.Add("CanAutoCheck", obj.getValue("CanAutoCheck").ToString());
                    nodeInfo.Add("AllowPrintDocument", obj.getValue("AllowPrintDocument").ToString());
                    nodeInfo.Add("AllowEditDocument", obj.getValue("AllowEditDocument").ToString());
                    nodeInfo.Add("AllowUnCheck", obj.getValue("AllowUnCheck").ToString());
                    nodeInfo.Add("AutoCheckOwnDoc", obj.getValue("AutoCheckOwnDoc").ToString());
                    nodeInfo.Add("CanSelectBackToNode", obj.getValue("CanSelectBackToNode").ToString());
                    nodeInfo.Add("CanBackIn", obj.getValue("CanBackIn").ToString());
                    nodeInfo.Add("IsAssign", obj.getValue("IsAssign").ToString());
                    nodeInfo.Add("DocStatus", obj.getValue("DocStatus").ToString());
                    nodeInfo.Add("ProcessName", obj.getValue("ProcessName").ToString());
                    nodeInfo.Add("CanEditBudgetInfo", obj.getValue("CanEditBudgetInfo").ToString());
                    // Only nodes, edges and notes are copied in this delegate. Node approver,
                    // check-factor and window-factor rows are never read here.
                    if (obj.getValue("AppointCheckerExpression") != null)
                    {
                        nodeInfo.Add("AppointCheckerExpression", obj.getValue("AppointCheckerExpression").ToString());
                    }
                    if (obj.getValue("AppointUser") != null)
                    {
                        nodeInfo.Add("AppointUser", obj.getValue("AppointUser").ToString());
                    }
                    if (obj.getValue("TitleDescription") != null)
                    {
                        nodeInfo.Add("TitleDescription", obj.getValue("TitleDescription").ToString());
                    }
                    if (obj.getValue("AppointUser_xID") != null)
                    {
                        nodeInfo.Add("AppointUser_xID", obj.getValue("AppointUser_xID").ToString());
                    }
                    if (obj.getValue("ProcedureName") != null)
                    {
                        nodeInfo.Add("ProcedureName", obj.getValue("ProcedureName").ToString());
                    }
                    if (obj.getValue("ProcedureAfter") != null)
                    {
                        nodeInfo.Add("ProcedureAfter", obj.getValue("ProcedureAfter").ToString());
                    }
                    if (obj.getValue("ProcedureBeforeReject") != null)
                    {
                        nodeInfo.Add("ProcedureBeforeReject", obj.getValue("ProcedureBeforeReject").ToString());
                    }
                    if (obj.getValue("ProcedureAfterReject") != null)
                    {
                        nodeInfo.Add("ProcedureAfterReject", obj.getValue("ProcedureAfterReject").ToString());
                    }
                    if (obj.getValue("ProcedureInNode") != null)
                    {
                        nodeInfo.Add("ProcedureInNode", obj.getValue("ProcedureInNode").ToString());
                    }
                    if (obj.getValue("ProcedureBackIn") != null)
                    {
                        nodeInfo.Add("ProcedureBackIn", obj.getValue("ProcedureBackIn").ToString());
                    }
                    if (obj.getValue("ProcedureBeforeBack") != null)
                    {
                        nodeInfo.Add("ProcedureBeforeBack", obj.getValue("ProcedureBeforeBack").ToString());
                    }
                    if (obj.getValue("ProcedureAfterBack") != null)
                    {
                        nodeInfo.Add("ProcedureAfterBack", obj.getValue("ProcedureAfterBack").ToString());
                    }
                    if (obj.getValue("ProcessVoucher") != null)
                    {
                        nodeInfo.Add("ProcessVoucher", obj.getValue("ProcessVoucher").ToString());
                    }
                    if (obj.getValue("ExecutiveAfter") != null)
                    {
                        nodeInfo.Add("ExecutiveAfter", obj.getValue("ExecutiveAfter").ToString());
                    }
                    node1.setValue(nodeInfo);
                    node1 = (AD_NODE)RunServerFunctionObject.DBFunction.Insert(node1);
                    // The source id is taken from the object's "id" value and the copy's id from
                    // the inserted node.
                    keyNodeList.Add(obj.getValue("id").ToString(), node1.ID.ToString());
                }

                //取得条件表
                DataTable Ad_Condition_table = RunServerFunctionObject.DBFunction.GetCardData("AD_Condition", "AD_Condition.SheetPointer_xID=" + id);
                foreach (DataRow r in Ad_Condition_table.Rows)
                {
                    AbstractDomainObject obj = RunServerFunctionObject.DBFunction.Select("AD_Condition", decimal.Parse(r["id"].ToString()));

                    AD_CONDITION cond = new AD_CONDITION();

                    NameValueCollection condInfo = new NameValueCollection();
                    condInfo.Add("SheetPointer_xID", newWorkFlowID);
                    // Both edge ends are translated to the copies. An end outside the source
                    // flow's nodes throws and stops the clone.
                    condInfo.Add("NodeFrom_xID", keyNodeList[obj.getValue("NodeFrom_xID").ToString()]);
                    condInfo.Add("NodeTo_xID", keyNodeList[obj.getValue("NodeTo_xID").ToString()]);
                    condInfo.Add("PointList", obj.getValue("PointList").ToString());
                    if (obj.getValue("ConditionPSM") != null)
                    {
                        condInfo.Add("ConditionPSM", obj.getValue("ConditionPSM").ToString());
                    }
                    if (obj.getValue("ConditionPIM") != null)
                    {
                        condInfo.Add("ConditionPIM", obj.getValue("ConditionPIM").ToString());
                    }
                    if (obj.getValue("ConditionParameters") != null)
                    {
                        condInfo.Add("ConditionParameters", obj.getValue("ConditionParameters").ToString());
                    }
                    if (obj.getValue("Description") != null)
                    {
                        condInfo.Add("Description", obj.getValue("Description").ToString());
                    }
                    cond.setValue(condInfo);
                    RunServerFunctionObject.DBFunction.Insert(cond);
                }
                //复制工作流便签
                DataTable Ad_WorkFlowNoteList = RunServerFunctionObject.DBFunction.GetCardData("AD_WorkFlowNoteList", "AD_WorkFlowNoteList.SheetPointer_xID=" + id);
                // Notes keep their catalogue reference and position. Only the parent changes to
                // the new flow.
                foreach (DataRow r in Ad_WorkFlowNoteList.Rows)
                {
                    AbstractDomainObject obj = RunServerFunctionObject.DBFunction.Select("AD_WorkFlowNoteList", decimal.Parse(r["id"].ToString()));

                    AD_WORKFLOWNOTELIST noteList = new AD_WORKFLOWNOTELIST();

                    NameValueCollection noteListInfo = new NameValueCollection();
                    noteListInfo.Add("SheetPointer_xID", newWorkFlowID);
                    noteListInfo.Add("NoteName_xID", obj.getValue("NoteName_xID").ToString());
                    noteListInfo.Add("DispY", obj.getValue("DispY").ToString());
                    noteListInfo.Add("DispX", obj.getValue("DispX").ToString());
                    if (obj.getValue("Des") != null)
                    {
                        noteListInfo.Add("Des", obj.getValue("Des").ToString());
                    }
                    noteList.setValue(noteListInfo);
                    RunServerFunctionObject.DBFunction.Insert(noteList);
                }

                return true;
            }), null);
            // Returns the code assigned inside the delegate.
            return R.Success(NewWorkFlowCode);
        }
        #endregion

        #region 删除工作流

        /// <summary>
        /// 删除工作流
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R DeleteWorkFlow(JObject param)
        {
            // Deletes the flow by card name and reports true only when the call returns 1. This
            // method does not check whether documents use the flow; CheckWorkFlowCanDelete does.
            string id = param["id"].ToString();
            decimal[] queryList = { decimal.Parse(id) };
            int i = RunServerFunctionObject.DBFunction.DeletebyCardName("AD_WorkFlow", queryList);//返回值一定=1,可不判断
            if (i == 1) 
                return R.Success(true); 
            else
                return R.Success(false);
        }

        /// <summary>
        ///根据流程id判断该流程是否被单据使用，如果使用，则不能被删除
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R CheckWorkFlowCanDelete(JObject param)
        {
            // Returns false while any document in ad_checkdoc references the flow, and true
            // otherwise.
            string id = param["id"].ToString();
            string selectSql = "select count(1) from ad_checkdoc where workflow_xid=" + SqlId(id) ;
            string c = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, selectSql).ToString();
            if (c != "0")  return R.Success(false);
            else   return R.Success(true);
        }

        #endregion

        #region 工作流参数重新计算审批人
        [DecryptoParam]
        [HttpPost]
        public R ChangeNodeChecker(JObject param)
        {
            // Applies a logged change request: it adds or removes node approvers, records each
            // outcome, trims the change's ext_node rows, and recomputes approvers for each
            // affected node.
            string MainID = SqlId(param["MainID"].ToString());
            string getCurrentDateStr = "getdate()";
            if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                getCurrentDateStr = "sysdate";
            }
            // All work runs inside ExecTx, and its return value is sent back in R.Success.
            var resultStr = RunServerFunctionObject.DBFunction.ExecTx(new PanTransactionDelegate(delegate(object[] _)
            {
                //查询一共修改了那些信息，取得后，先更改人员，再重新计算审批人
                DataTable dtLog = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select * from AD_ChangeNodeChecker_log where docid=" + MainID).Tables[0];
                // A change request with no log rows throws.
                if (dtLog.Rows.Count == 0)
                    throw new Exception("没有修改信息");

                string ChangeType = "";
                string UserID = "";
                string UserName = "";
                string RelID = "";
                string NodeID = "";
                string LogID = "";
                string ExecuteResult = "";
                NameValueCollection fieldList = new NameValueCollection();
                int i = 0;
                foreach (DataRow dr in dtLog.Rows)
                {
                    fieldList.Clear();
                    ChangeType = dr["TypeName"].ToString();
                    UserID = dr["UserID"].ToString();
                    UserName = dr["UserName"].ToString();
                    RelID = dr["RelID"].ToString();
                    NodeID = dr["NodeID"].ToString();
                    LogID = dr["ID"].ToString();
                    // "新增审批人" inserts an approver row for the node. "删除审批人" deletes it, and a
                    // delete that removes nothing is recorded as not found.
                    switch (ChangeType)
                    {
                        case "新增审批人":
                            fieldList.Add("UserName_xID", UserID);
                            fieldList.Add("SheetPointer_xID", NodeID);
                            RunServerFunctionObject.DBFunction.Insert("AD_NodeUser", fieldList, null);
                            ExecuteResult = "执行成功";
                            break;
                        case "删除审批人":
                            i = RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete from AD_NodeUser where UserName_xID=" + UserID + " and sheetpointer_xid=" + NodeID);
                            if (i > 0)
                            {
                                ExecuteResult = "执行成功";
                            }
                            else
                            {
                                ExecuteResult = "未找到该审批人";
                            }
                            break;
                        default:
                            break;
                    }
                    // Stores the outcome text on this log row.
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "update AD_ChangeNodeChecker_log set result='" + ExecuteResult + "' where id=" + LogID);

                    // Stamps the change request's execute time using the dialect's own clock
                    // function. This runs once for each log row.
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "update AD_ChangeNodeChecker set ExecuteTime=" + getCurrentDateStr + " where id=" + MainID);

                    // Finds this request's ext_node rows whose nodeid is not named in the log.
                    // Those rows and the Ext_NodeUser rows under their child nodes are deleted
                    // below.
                    DataTable dtWfNode = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select id from ext_node where sheetpointer_xid =" + MainID + " and nodeid not in (select nodeid from AD_ChangeNodeChecker_log where docid=" + MainID + " )").Tables[0];
                    foreach (DataRow wfNodeRow in dtWfNode.Rows)
                    {
                        // Child user rows go first, then the node row, so no user row is left
                        // pointing at a deleted node.
                        RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete   from Ext_NodeUser where sheetpointer_xid in (select id from Ext_Node where sheetpointer_xid=" + wfNodeRow["id"].ToString() + ")");

                        RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete from ext_node where id =" + wfNodeRow["id"].ToString());
                    }

                    // Approvers for the logged node are recomputed after its approver rows have
                    // changed.
                    RunServerFunctionObject.WorkFlowFunction.Re_AssignChecker(NodeID);
                }

                return true;
            }), null);
            return R.Success(resultStr);
        }
        #endregion

        #region 工作流参数重新计算审批人
        [DecryptoParam]
        [HttpPost]
        private R ChangeChecker(JObject param)
        {
            // Replaces old approvers with new ones in the node approver rows of the flows listed
            // for each change, then recomputes the listed nodes' approvers.
            string MainID = SqlId(param["MainID"].ToString());
            var resultStr = RunServerFunctionObject.DBFunction.ExecTx(new PanTransactionDelegate(delegate(object[] _)
            {
                //取得审批人清单
                DataTable dtChanges = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select id,userID,newuserid,username,newusername from ad_changechecker_user where sheetpointer_xid=" + MainID).Tables[0];
                // Temporary negative ids make the swap work in two passes. For A→B and B→A: pass
                // one sets A to -10000 and B to -10001, and pass two sets -10000 to B and -10001
                // to A. Direct updates would merge both users into one.
                int keyInt = -10000;//用于替换主键负数的随意数GUID是一串数字

                //用于保存临时负数，转换成替换后的主键
                Dictionary<string, string> keyList = new Dictionary<string, string>();

                string tempChangeUserID = "";

                // Pass one updates only rows of nodes that belong to flows listed in
                // ad_changechecker_workflow for that change.
                string sql_Successful = " update ad_nodeuser set username_xid={0} where username_xid={1} and    exists(select 1 from ad_changechecker_workflow w, ad_node e where   e.sheetpointer_xid = w.workflowid and ad_nodeuser.sheetpointer_xid = e.id and w.sheetpointer_xid = {2})";
                // Pass two also sets islock to 'N' on the moved rows.
                string sql_Delete = " update ad_nodeuser set islock='N',username_xid={0} where username_xid={1} and    exists(select 1 from ad_changechecker_workflow w, ad_node e where e.id=ad_nodeuser.sheetpointer_xid and e.sheetpointer_xid = w.workflowid   and w.sheetpointer_xid = {2})";

                int userCount = dtChanges.Rows.Count;
                if (userCount == 0)
                    throw new Exception("没有维护需要变更的审批人");
                // The arrays are sized by the number of changes, one statement per change in each
                // pass.
                string[] ret_Successful = new string[userCount];
                int icount = 0;
                string desc = "";
                foreach (DataRow r in dtChanges.Rows)
                {
                    tempChangeUserID = r["id"].ToString();
                    string wfCount = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select count(1) from ad_changechecker_workflow where sheetpointer_xid=" + tempChangeUserID).ToString();
                    if (wfCount == "0")
                        throw new Exception("没有维护" + r["username"].ToString() + "需要变更的流程");
                    // Remembers which change and new user each temporary id belongs to. A change
                    // with no listed flows throws before any update runs.
                    keyList.Add(keyInt.ToString(), tempChangeUserID + "&" + r["newuserid"].ToString());

                    // Pass one statement: old user id to temporary id, limited to this change's
                    // flows.
                    ret_Successful[icount] = String.Format(sql_Successful, keyInt.ToString(), r["userid"].ToString(), tempChangeUserID);
                    icount++;

                    desc += r["username"].ToString() + "--->" + r["newusername"].ToString() + "\r\n";

                    keyInt--;
                }
                //将原来的审批的人，更改为成功的结果
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(ret_Successful, false);

                //审批人数量替换
                ret_Successful = new string[userCount];
                // Pass two goes through the temporary ids and builds one statement for each.
                icount = 0;
                string newuid = "";
                foreach (KeyValuePair<string, string> newuser in keyList)
                {
                    tempChangeUserID = (newuser.Value.Split('&'))[0];
                    newuid = (newuser.Value.Split('&'))[1];
                    ret_Successful[icount] = String.Format(sql_Delete, newuid, newuser.Key, tempChangeUserID);
                    icount++;
                }

                //将临时的审批人，更改为正式的审批人
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(ret_Successful, false);

                // Marks the request handled with a readable "old--->new" summary. Oracle uses
                // sysdate instead of getdate().
                string sql__ = "update ad_changechecker set executestatus='已处理' ,executetime=getdate() ,des='" + SqlText(desc) + "' where id=" + MainID;
                if (this.RunServerFunctionObject.DBFunction.getDbDialet() == PanDataBaseType.ORACLE)
                {
                    sql__ = "update ad_changechecker set executestatus='已处理', executetime=sysdate,des='" + SqlText(desc) + "' where id=" + MainID;
                }
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sql__);
                //查询出需要计算的节点

                DataTable nodeTable = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, @"select nodeid from AD_ChangeChecker_Node node,AD_ChangeChecker_WorkFlow wf,AD_ChangeChecker_User us
where us.sheetpointer_xid=" + MainID + " and us.id=wf.sheetpointer_xid and wf.id=node.sheetpointer_xid").Tables[0];
                // Recomputes approvers for every node listed under the request's users and flows.
                foreach (DataRow nrow in nodeTable.Rows)
                {
                    RunServerFunctionObject.WorkFlowFunction.Re_AssignChecker(nrow[0].ToString());
                }
                return true;
            }), null);
            return R.Success(resultStr);
        }
        #endregion

        #region 撤回流程
        [DecryptoParam]
        [HttpPost]
        public R BringBackDocument(JObject param)
        {
            Dictionary<string, object> output = new Dictionary<string, object>();
            try
            {
                // Asks the engine to fetch the document back. Success or failure is reported in
                // the payload, always inside R.Success.
                string CheckDocId = param["CheckDocId"].ToString();
                this.RunServerFunctionObject.WorkFlowFunction.FetchWorkFlowDoc(CheckDocId);
                output.Add("Succeed", true);
            }
            catch (Exception ex)
            {
                output.Add("Succeed", false);
                output.Add("Message", ex.Message);
            }
            return R.Success(output);
        }

        #endregion

        #region 退回处理
        [DecryptoParam]
        [HttpPost]
        public R RejectDocument(JObject param)
        {
            Dictionary<string, object> output = new Dictionary<string, object>();
            try
            {
                // CheckDocId, CheckInfo and BackNodeId must all be present. A missing one throws
                // inside the try and is reported as failure.
                string CheckDocId = param["CheckDocId"].ToString();
                string CheckInfo = param["CheckInfo"].ToString();
                string BackNodeId = param["BackNodeId"].ToString();

                // Removes HTML non-breaking space entities from the comment before it is stored.
                string nullCheckResult = CheckInfo.Replace("&nbsp;", "");

                // Sends the document back to BackNodeId with the cleaned comment.
                this.RunServerFunctionObject.WorkFlowFunction.RejectWorkFlowDoc(CheckDocId, nullCheckResult, BackNodeId);
                output.Add("Succeed", true);
            }
            catch (Exception ex)
            {
                output.Add("Succeed", false);
                output.Add("Message", ex.Message);
            }
            return R.Success(output);
        }
        #endregion

        #region 批量处理

        [DecryptoParam]
        [HttpPost]
        public R BatchApproveDocument(JObject param)
        {
            Dictionary<string, object> output = new Dictionary<string, object>();
            //默认返回成功
            bool isSucceed = true;
            List<string> resultlist = new List<string>();
            int i = 0;
            try
            {
                // CheckDocIds is a semicolon-separated list. Every document is approved with the
                // same comment and signature data.
                string CheckDocIds = param["CheckDocIds"].ToString();
                string CaInfo = param["CaInfo"].ToString();
                string CheckInfo = param["CheckInfo"].ToString();

                string[] checkDocIdList = CheckDocIds.Split(new char[] { ';' });
                string checkDocId;
                // One CheckInfoData object is shared by all documents in the batch.
                CheckInfoData checkData = new CheckInfoData();
                checkData.IsApproved = true;
                checkData.CheckResult = CheckInfo;
                checkData.CA = CaInfo;
                checkData.CheckType = CheckType.IsApproved;
                // i is declared outside so that both catch blocks can report the 1-based position
                // of the failing document.
                for (; i < checkDocIdList.Length; i++)
                {
                    checkDocId = checkDocIdList[i];
                    try
                    {
                        RunServerFunctionObject.WorkFlowFunction.DriveWorkFlow(this.RunServerFunctionObject.CurrentUserID.ToString(), checkDocId, checkData);
                    }
                    catch (Exception ex)
                    {
                        // One document failing does not stop the rest. Its message is split on ';'
                        // and each part is prefixed with its position; for example, document 2
                        // failing with "a;b" adds two lines for entry 2.
                        isSucceed = false;
                        string checkResult = ex.Message;
                        string[] checkDocResult = checkResult.Split(new char[] { ';' });
                        foreach (string str in checkDocResult)
                        {
                            resultlist.Add("第" + (i + 1).ToString() + "条：" + str);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures before the loop, such as a missing parameter, are reported against
                // position 1.
                isSucceed = false;
                resultlist.Add("第" + (i + 1).ToString() + "条：" + ex.Message);
            }
            output.Add("Succeed", isSucceed);
            output.Add("Message", "");
            output.Add("CheckNullable", resultlist);
            return R.Success(output);
        }
        #endregion

        #region 审批功能
        [DecryptoParam]
        [HttpPost]
        public R DriveDocument(JObject param)
        {
            // All five parameters are read outside the try blocks, so a missing key throws out of
            // the action instead of being reported in the payload.
            string CheckDocId = param["CheckDocId"].ToString();
            string CheckInfo = param["CheckInfo"].ToString();
            string AssignUsers = param["AssignUsers"].ToString();
            string CaInfo = param["CaInfo"].ToString();
            string TargetNodeID = param["TargetNodeID"].ToString();//柔性支持
            Dictionary<string, object> output = new Dictionary<string, object>();
            
            // Removes HTML non-breaking space entities from the approval comment.
            string nullCheckResult = CheckInfo.Replace("&nbsp;", "");
            CheckInfoData checkData = new CheckInfoData();
            checkData.IsApproved = true;
            checkData.CheckResult = nullCheckResult;
            checkData.CA = CaInfo;
            checkData.AssignUsers = AssignUsers;
            checkData.CheckType = CheckType.IsApproved;
            checkData.TargetNodeID = TargetNodeID;//柔性支持
            try
            {
                // An engine failure is reported as Succeed false, with its message split on ';'
                // into CheckNullable so each problem appears as its own line.
                try
                {
                    RunServerFunctionObject.WorkFlowFunction.DriveWorkFlow(this.RunServerFunctionObject.CurrentUserID.ToString(), CheckDocId, checkData);
                    output.Add("Succeed", true);
                }
                catch (Exception ex)
                {
                    string checkResult = ex.Message;
                    string[] checkDocResult = checkResult.Split(new char[] { ';' });
                    output.Add("Succeed", false);
                    output.Add("CheckNullable", checkDocResult);
                }
            }
            catch (Exception ex)
            {
                output.Add("Succeed", false);
                output.Add("Message", ex.Message);
            }
            return R.Success(output);
        }
        #endregion

        #region 提交审批

        /// <summary>
        /// 提交单据
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R SubmitDocument(JObject param)
        {
               // Pre-submit checks run first. Any problem they return blocks the submission and is
               // sent back in CheckNullable.
               string CheckDocId = param["CheckDocId"].ToString();
               string AssignUsers = param["AssignUsers"].ToString();
               Dictionary<string, object> output = new Dictionary<string, object>();
               //提交前进行检查，如果有错误，则给出错误记录，如果没有错误，则进行处理
               List<string> checkResults = this.RunServerFunctionObject.WorkFlowFunction.CheckBeforeDriveWorkFlow(CheckDocId);

               // Submission goes through workFlowService, which is reached by casting to
               // RunServerFunctionClass. Another implementation of RunServerFunctionObject would
               // make the cast throw.
               if (checkResults.Count > 0)
               {
                   output.Add("Succeed", false);
                   output.Add("CheckNullable", checkResults);
               }
               else
               {
                   ((VelnoNor.Service.RunServerFunctionClass)this.RunServerFunctionObject).workFlowService.SubmitWorkFlow(this.RunServerFunctionObject.UserSession, this.RunServerFunctionObject.CurrentUserID.ToString(), CheckDocId, AssignUsers);
                   output.Add("Succeed", true);
               }
               return R.Success(output);
        }
        #endregion

        #region SQL参数处理
        private static string SqlText(string value)
        {
            // Doubles single quotes, so O'Neil becomes O''Neil. It does not add surrounding
            // quotes; callers put the result between quotes themselves, and null is returned as
            // null.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string SqlId(string value)
        {
            // Null or empty input is returned unchanged, which some callers rely on to detect a
            // missing id.
            if (string.IsNullOrEmpty(value))
                return value;
            decimal number;
            // Each comma-separated part must parse as a decimal with an optional sign and decimal
            // point in invariant culture. "12, 15" passes, while "12;1", "1e5" or "12," throws
            // ArgumentException.
            foreach (string part in value.Split(','))
            {
                if (!decimal.TryParse(part.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
                    throw new ArgumentException("非法的ID参数：" + value);
            }
            // The original text is returned, spaces included, so callers embed exactly what was
            // checked.
            return value;
        }
        #endregion
    }
}
