/*
 * Turns a ReadDTO into the pieces of a parameterised SQL read. The constructor runs fixed steps in
 * order. The select step resolves the select element, picks the card and stores the select's
 * tables. The from/where step reads those tables, adds each filter's tables and joins, and builds
 * the where text and parameters through one shared builder. The order-by, encryption and
 * data-purview steps then take the rest from the DTO. initCheckDoc can be called afterwards to
 * widen the query with approval-workflow columns, tables, joins and conditions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using SelvaNo.Base;
using SelvaNo;
using Spring.Context;
using Spring.Data.Common;
using AlveLix;

namespace VelnoNor.Utils
{


    public class ReadParameter : AbstractReadsParameter
    {
        private PanCard _Card = null;
        private List<string> _DataPurviewFields = new List<string>();
        private List<string> _EncryptFields = new List<string>();
        private IDbParameters dbParameters = null;
        private IDbDialect dbDialect = ParamUtil.getDbDialect();
        private string _SumXml = "";
        private string _TotalXml = "";
        private string fromClause = " from ";
        private string orderbyClause = String.Empty;
        private string selectClause = String.Empty;
        private StringCollection selectFromTables = null;
        private AlveLix.ReadDTO readDTO = null;
        private StringCollection sqlTables;
        private StringCollection TableJoint = new StringCollection();
        private string TreeXml = "";
        private string whereClause = String.Empty;

        public ReadParameter(ReadDTO readDTO)
        {
            sqlTables = new StringCollection();
            this.readDTO = readDTO;
            // initSelectClause must come first: it sets _Card and selectFromTables, which
            // initFromAndWhereClauseAndParams reads.
            initSelectClause();
            initFromAndWhereClauseAndParams();
            initOrderByClause();
            initTree();
            initEncryptFields();
            initRunDataSourceTotal();
            initFieldDataPurview();
        }

        public override string getAfterWhereClause()
        {
            // The order-by clause is the text placed after the where clause; it is empty when no
            // ordering applies.
            return this.orderbyClause;
        }

        public override PanCard getCard()
        {
            return this._Card;
        }
        public override List<string> getDataPurviewFields()
        {
            return _DataPurviewFields;
        }

        public override IDbParameters getDbParameters()
        {
            // Stays null when readDTO.Filter is null, because parameters are only built when
            // filters are present.
            return this.dbParameters;
        }
        public override List<string> getEncryptFields()
        {
            return _EncryptFields;
        }

        public override string getFromClause()
        {
            return fromClause;
        }
        public override string getSelectClause()
        {
            return selectClause;
        }

        public override string getSqlClause()
        {
            // Joins are not included here; callers apply getTableJoint separately.
            return this.getSelectClause() + " " + this.getFromClause() + " " + this.getWhereClause() + " " + this.getAfterWhereClause();
        }

        public override StringCollection getSqlTables()
        {
            return sqlTables;
        }

        public override StringCollection getTableJoint()
        {
            return this.TableJoint;
        }

        public override string getWhereClause()
        {
            return whereClause;
        }

        private void initEncryptFields()
        {
            // Assigns the DTO's list reference itself, so the builder and the DTO share one list.
            _EncryptFields = readDTO.EncryptFields;
        }

        private void initFieldDataPurview()
        {
            _DataPurviewFields = readDTO.DataPurviewFields;
        }

        /// <summary>
        /// 初始化Fromclause and Whereclause
        /// </summary>
        private void initFromAndWhereClauseAndParams()
        {


            //以下开始装载_Filter相关
            IDbParametersBuilder paramsBuilder = ParamUtil.getDbParametersBuilder();

            // The select's own tables come first; tables from filters below are added only when
            // not already listed.
            foreach (string fromTable in selectFromTables ?? new StringCollection())
            {
                sqlTables.Add(fromTable);
                fromClause += CommonHelper.MoveString(fromTable) + ",";
            }
            ReturnValueDTOList filters = readDTO.Filter;
            if (filters == null)
            {
                // With no filters only the trailing comma is removed. whereClause and dbParameters
                // keep their defaults, empty and null.
                fromClause = fromClause.Remove(fromClause.Length - 1, 1);
            }
            else
            {
                StringBuilder Where = new StringBuilder();
                foreach (ReturnValueDTO retValue in filters)
                {
                    PanFilter filter=null;
                    // Each filter element is resolved from its BelongTo and ID. If one cannot be
                    // found the method returns at once, and later filters and the query are not
                    // processed.
                    filter = (PanFilter)(ParamUtil.getPanElement(retValue.BelongTo, retValue.ID));
                    if (filter == null)
                    {
                        return;
                    }
                    foreach (string fromTable in filter.FromTables)
                    {
                        if (!sqlTables.Contains(fromTable))
                        {
                            sqlTables.Add(fromTable);
                            fromClause += CommonHelper.MoveString(fromTable) + ",";
                        }
                    }
                    foreach (string item in filter.LeftOuterJoins)
                    {
                        if (!TableJoint.Contains(item))
                        {
                            TableJoint.Add(item);
                        }
                    }
                    // All filters share paramsBuilder and the Where buffer, so their conditions
                    // and parameters build up into one clause and one parameter set.
                    ParamUtil.setWhereAndParams(filter, retValue.ParameId2Value, paramsBuilder, Where);
                }

                List<QueryFieldData> Query = readDTO.Query;
                if (Query != null)
                {
                    // The DTO's query conditions are added after the filters, into the same buffer
                    // and builder.
                    ParamUtil.setQueryWhereAndParams(Query, paramsBuilder, Where);
                }

                // Drops the trailing comma left by the table loops.
                fromClause = fromClause.Remove(fromClause.Length - 1, 1);
                whereClause = Where.ToString();
                dbParameters = paramsBuilder.GetParameters();

            }
        }

        /// <summary>
        /// 初始化OrderClause
        /// </summary>
        private void initOrderByClause()
        {
            //检查是否有用户定义的排序字段
            IList<AlveLix.UserOrderByDTO> userOrderBys = readDTO.UserOrderBy;
            // UserOrderBy must not be null. A user-chosen ordering takes priority over the
            // configured OrderBy.
            if (userOrderBys.Count > 0)
            {
                string order = " order by ";
                for (int i = 0; i < userOrderBys.Count; i++)
                {
                    UserOrderByDTO ub = userOrderBys[i];
                    // Example: entries (Name, asc) and (Code, desc) build " order by Name asc,Code
                    // desc,", and TrimEnd then removes the final comma.
                    order = order + ub.Field + " " + ub.Order + ",";
                }
                this.orderbyClause = order.TrimEnd(new char[] { ',' });
            }
            else
            {
                OrderByDTO orderbyDTO = readDTO.OrderBy;

                if (orderbyDTO != null)
                {
                    string orderbyId = orderbyDTO.ID;
                    string orderbyBelongTo = orderbyDTO.BelongTo;
                    string orderbyType = orderbyDTO.Type;
                    StringBuilder ordertbyStb = new StringBuilder(" order by  ");
                    StringCollection orderbyCollection = null;
                    if (orderbyType != null)
                    {
                        // Only the "CardWindow" and "ValueSet" types are resolved. Any other type
                        // leaves the collection null, and no ordering is set.
                        if (orderbyType == "CardWindow")
                        {
                            PanCardWindow cardWindow = ((PanCardWindow)(ParamUtil.getPanElement(orderbyBelongTo,
                                orderbyId)));
                            orderbyCollection = cardWindow.OrderByField;
                        }
                        else if (orderbyType == "ValueSet")
                        {
                            PanValueSet pvs = ((PanValueSet)(ParamUtil.getPanElement(orderbyBelongTo, orderbyId)));
                            orderbyCollection = pvs.OrderByField;
                        }
                    }

                    if (orderbyCollection != null)
                    {
                        // An empty field list also leaves orderbyClause empty; otherwise the last
                        // comma is cut off.
                        if (orderbyCollection.Count > 0)
                        {
                            foreach (string item in orderbyCollection)
                            {
                                ordertbyStb.Append(item).Append(",");
                            }
                            this.orderbyClause = ordertbyStb.ToString(0, ordertbyStb.Length - 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 初始化DS总计信息
        /// </summary>
        private void initRunDataSourceTotal()
        {

        }

        /// <summary>
        /// 初始化Selectclause
        /// </summary>
        private void initSelectClause()
        {
            BaseElementDTO selectDTO = readDTO.Select;
            StringBuilder select = new StringBuilder(dbDialect.Select);

            // If the select element cannot be found, selectClause stays empty, _Card stays null
            // and selectFromTables stays null.
            var  selectSql = (PanSelect)(ParamUtil.getPanElement(selectDTO.BelongTo, selectDTO.ID));
            if (selectSql != null)
            {
                if (selectSql.Parent != null)
                {
                    // The card comes from the select's parent, either directly when the parent is
                    // a card or through its card window. Any other parent leaves _Card null.
                    if (selectSql.Parent is PanCard)
                    {
                        _Card = (PanCard)selectSql.Parent;
                    }
                    else if (selectSql.Parent is PanCardWindow)
                    {
                        _Card = ((PanCardWindow)selectSql.Parent).Card;
                    }
                }

                foreach (string fieldSelect in selectSql.SelectField)
                {
                    select.Append(fieldSelect).Append(",");
                }
                // Drops the trailing comma after the last field.
                selectClause = select.ToString(0, select.Length - 1);
                if (selectSql.Filter != null)
                    selectFromTables = selectSql.Filter.FromTables;
            }

        }

        /// <summary>
        /// 初始化所有Tree的数据
        /// </summary>
        private void initTree()
        {

        }

        /// <summary>
        /// 如果是根据单据类型进行查找，会扩充一些列，来填充存在某些节点上的单据
        /// </summary>
        /// <param name="operateType">类型类型如Find</param>
        /// <param name="docDatePeriodSql">时间where影响sql</param>
        /// <param name="cardIDFieldFullName">卡片名称.ID</param>
        /// <param name="CurrentUserID">登录Id</param>
        /// <param name="DocType">单据类型</param>
        public void initCheckDoc(string operateType, string docDatePeriodSql, string cardIDFieldFullName,
            string CurrentUserID, string DocType)
        {
            // The four workflow columns are appended for every operateType; tables, joins and
            // conditions are added only for the four types handled below.
            selectClause += ",CheckDoc.ID As CheckDocID,NextNode.ID as NodeID,NextNode.DocStatus,CheckDoc.WorkFlow_xID as WorkFlowID";
            if (operateType == "Create")
            {
                fromClause += ",AD_CheckDoc CheckDoc,Ad_Node NextNode";
                // Join conditions use the "*=" left outer join notation and go to TableJoint
                // rather than into the where clause.
                TableJoint.Add(cardIDFieldFullName + " *= CheckDoc.DocumentID");
                TableJoint.Add("CheckDoc.NextNode_xID *= NextNode.ID");
                // Appends " where " when no clause exists yet, otherwise " and ". DocType is
                // quoted after escaping, while CurrentUserID is inserted without quotes.
                whereClause = whereClause + (whereClause == "" ? " where " : " and ") + "CheckDoc.DocType='" +
                              escapeSqlLiteral(DocType) + "' and CheckDoc.CreateByUserName_Xid=" + CurrentUserID +
                              (docDatePeriodSql == "" ? "" : " and " + docDatePeriodSql);
            }
            else if (operateType == "Check")
            {
                fromClause += ",AD_CheckDoc CheckDoc,Ad_Node NextNode,AD_CheckUser checkuser"; ;
                // Check adds the check-user table, so documents are matched through
                // checkuser.ToUser_Xid against the current user.
                TableJoint.Add("CheckDoc.ID *= checkuser.CheckDocID_Xid");
                TableJoint.Add("CheckDoc.NextNode_xID *= NextNode.ID");
                TableJoint.Add(cardIDFieldFullName + " *= CheckDoc.DocumentID");
                whereClause = whereClause + (whereClause == "" ? " where " : " and ") + "CheckDoc.DocType='" +
                              escapeSqlLiteral(DocType) + "' and checkuser.ToUser_Xid = " + CurrentUserID +
                              (docDatePeriodSql == "" ? "" : " and " + docDatePeriodSql);
            }
            else if (operateType == "Review")
            {
                fromClause += ",AD_CheckDoc CheckDoc,Ad_Node NextNode"; ;
                TableJoint.Add(cardIDFieldFullName + " *= CheckDoc.DocumentID");
                TableJoint.Add("CheckDoc.NextNode_xID *= NextNode.ID");
                // Review matches documents the user has approved, through an exists subquery; the
                // date-period condition is placed inside that subquery.
                whereClause = whereClause + (whereClause == "" ? " where " : " and ") + "CheckDoc.DocType='" +
                              escapeSqlLiteral(DocType) +
                              "' and exists(select 1 from Ad_CheckInfo CheckInfo where CheckDoc.ID = CheckInfo.SheetPointer_Xid and  CheckInfo.ApprovedUser_Xid=" +
                              CurrentUserID + (docDatePeriodSql == "" ? "" : " and " + docDatePeriodSql) + ")";
            }
            else if (operateType == "Find")
            {
                fromClause += ",AD_CheckDoc CheckDoc,Ad_Node NextNode";
                TableJoint.Add(cardIDFieldFullName + " *= CheckDoc.DocumentID");
                TableJoint.Add("CheckDoc.NextNode_xID *= NextNode.ID");
                // Find filters only by document type and date period, with no user condition.
                whereClause = whereClause + (whereClause == "" ? " where " : " and ") + " CheckDoc.DocType='" +
                              escapeSqlLiteral(DocType) + "'" + (docDatePeriodSql == "" ? "" : " and " + docDatePeriodSql);
            }
        }

        private static string escapeSqlLiteral(string value)
        {
            // Doubles each single quote so the value stays inside its SQL literal; for example,
            // a'b becomes a''b. A null value stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        public string getSumXml
        {
            get { return _SumXml; }
        }

        public string getTreeXml
        {
            get { return TreeXml; }
        }
    }
}
