/*
 * Assembles the select, from, where and order-by parts of a query over a field's value set, along
 * with its parameters and the list of encrypted columns. All work happens in the constructor, in a
 * fixed order. The select clause is built first because it fills selectFromTables, which the from
 * clause walks. Then come from, where and parameters from up to three filters and optional query
 * conditions, followed by ordering and encrypted fields. The getters return the stored parts, and
 * getSqlClause joins them with spaces. initCheckDoc may be called afterwards to extend select,
 * from, where and joins for a check-document operation.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using SelvaNo.Base;
using AlveLix;
using Spring.Data.Common;

namespace VelnoNor.Utils
{
    /// <summary>
    /// 值集的执行方法
    /// </summary>
    public class ReadValueSetParameter : AbstractReadsParameter
    {
		/// <summary>
		/// 字段权限需要限制的字段
		/// </summary>
		private List<String> _DataPurviewFields = new List<String>();

		/// <summary>
		/// 字段加密需要加密的字段
		/// </summary>
		private List<String> _EncryptFields = new List<String>();

		/// <summary>
		/// Card owning the value set's select, taken from its parent in initSelectClause; stays
		/// null when the parent is neither a card nor a card window.
		/// </summary>
		private PanCard _Card;

		private PanValueSet valueSet = null;

		/// <summary>
		/// db参数构造器
		/// </summary>
		private IDbParameters dbParameters;

		/// <summary>
		/// 数据库方言
		/// </summary>
		private IDbDialect dbDialect = ParamUtil.getDbDialect();

		/// <summary>
		/// Gains "table," for each table, and the constructor then trims the final comma.
		/// </summary>
		private string fromClause = " from ";

		private String orderbyClause = String.Empty;

		private String selectClause = string.Empty;

		/// <summary>
		/// Set from the select filter's FromTables in initSelectClause; if select was null it stays
		/// null and building the from clause throws.
		/// </summary>
		private StringCollection selectFromTables;

		/// <summary>
		/// sql查询语句参数 
		/// </summary>
		private string sqlParamXml;

		/// <summary>
		/// Tables already in the from clause, used to skip duplicates coming from filter
		/// FromTables.
		/// </summary>
		private StringCollection sqlTables;

		private string TreeXml = "";

		/// <summary>
		/// Join conditions from the filters' LeftOuterJoins without duplicates, plus any that
		/// initCheckDoc appends.
		/// </summary>
		private StringCollection TableJoint = new StringCollection();

		private string _TotalXml = "";

		private string _SumXml = "";

		private String whereClause = String.Empty;

        /// <summary>
		/// 
		/// </summary>
		/// <param name="field"></param>
		/// <param name="ParamValue"></param>
		public ReadValueSetParameter(SelvaNo.Base.PanCardField field,Dictionary<String, String> ParamValue, List<AlveLix.QueryFieldData> QueryFieldDataList, SelvaNo.Base.PanFilter otherFilter=null)
        {
			valueSet = field.ValueSet;
			PanSelect select = valueSet.Select;
			PanFilter selectFilter = valueSet.Select.Filter;
			PanFilter valueSetFilter = valueSet.Filter;
			
			List<PanFilter> panFilters = new List<PanFilter>();
			// The select filter, value-set filter and optional extra filter are applied in this
			// order, so their parameter numbers follow it; null entries are skipped later.
			panFilters.Add(selectFilter);
			panFilters.Add(valueSetFilter);
            panFilters.Add(otherFilter);
			

			sqlTables = new StringCollection();
			initSelectClause(select);
			initFromAndWhereClauseAndParams(panFilters,ParamValue,QueryFieldDataList);

			string userOrderBy="";

			//增加了userorderby 这个功能，
            PanCardField fieldToBeOrderBy = valueSet.Card.GetFieldByName("ValueCode");
			// When the value set's card has a ValueCode field, ascending ValueCode ordering
			// replaces the value set's own OrderByField list.
			if (fieldToBeOrderBy != null)
			{
				userOrderBy = "ValueCode asc";
			}
			initOrderByClause(userOrderBy);
			initEncryptFields();
        }

		public override string getAfterWhereClause()
		{
			return orderbyClause;
		}

		public override SelvaNo.Base.PanCard getCard()
		{
			return this._Card;
		}

		public override List<String> getDataPurviewFields()
		{
			return _DataPurviewFields;
		}

		public override IDbParameters getDbParameters()
		{
			return dbParameters;
		}

		public override List<String> getEncryptFields()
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

		public override String getSqlClause()
		{
			return getSelectClause() + " " + getFromClause() + " " + getWhereClause() + " " + getAfterWhereClause();
		}

		public override StringCollection getSqlTables()
		{
			return sqlTables;
		}

		public override StringCollection getTableJoint()
		{
			return TableJoint;
		}

		public override string getWhereClause()
		{
			return whereClause;
		}

        private void initEncryptFields()
        {
			if (valueSet != null)
			{
				List<string> fields = new List<string>();
				// Each SelectField entry is split on single spaces and its third token is taken as
				// the column's output name, so an entry needs at least three tokens, e.g. "T.Code
				// as Code" gives "Code"; a card field is encrypted only if listed under that name
				// and marked DoesEncrypt.
				foreach (string field in valueSet.Select.SelectField)
				{
					string[] array = field.Split(' ');
					fields.Add(array[2]);
				}

				foreach (PanCardField field in valueSet.Card.CardFields)
				{
					if (fields.Contains(field.Name) && field.DoesEncrypt)
					{
						this._EncryptFields.Add(field.Name);
					}
				}
			}
        }

		private void initFieldDataPurview()
        {

        }

		private void initFromAndWhereClauseAndParams(List<PanFilter> panFilters,Dictionary<string, string> ParamValue, List<AlveLix.QueryFieldData> QueryFieldDataList)
		{
			// One builder is shared by all filters and query conditions, so parameter numbering
			// runs across them without clashes.
			IDbParametersBuilder parametersBuilder = ParamUtil.getDbParametersBuilder();
			#region 设置所有涉及到的表名(不包含FilterFromTables,这是过滤关系表, 而非出现的表)
			// Tables from the select's own filter are added without a duplicate check; the filters
			// below add only tables not yet listed.
			foreach (string temp in this.selectFromTables)
			{
				this.sqlTables.Add(temp);
				this.fromClause = this.fromClause + CommonHelper.MoveString(temp) + ",";
			}
			#endregion

			#region 不同属性里面涉及到的参数,第四个参数就是那个pointer
			StringBuilder sbWhere = new StringBuilder();
			foreach (PanFilter panFilter in panFilters)
			{
				if (panFilter == null)
				{
					continue;
				}
				foreach (string temp in panFilter.FromTables)
				{
					if (this.sqlTables.Contains(temp) == false)
					{
						this.sqlTables.Add(temp);
						this.fromClause = this.fromClause + CommonHelper.MoveString(temp) + ",";
					}
				}
				foreach (string temp in panFilter.LeftOuterJoins)
					if (this.TableJoint.Contains(temp) == false)
						this.TableJoint.Add(temp);

				// Passing the same where builder and parameter builder lets each filter continue
				// both the text and the numbering.
				ParamUtil.setWhereAndParams(panFilter, ParamValue, parametersBuilder, sbWhere);
			}
			#endregion

            //不同属性里面涉及到的参数模式
            if (QueryFieldDataList != null && QueryFieldDataList.Count>0)
            {
                ParamUtil.setQueryWhereAndParams(QueryFieldDataList, parametersBuilder, sbWhere);
            }


			// Drops the trailing comma; with no tables at all, " from " becomes " from".
			this.fromClause = this.fromClause.Remove(this.fromClause.Length-1,1);
			whereClause = sbWhere.ToString();
			dbParameters = parametersBuilder.GetParameters();
		}

		/// <summary>
		/// Order-by text is userOrderBy when it is not blank, otherwise the value set's
		/// OrderByField entries joined by commas, otherwise nothing.
		/// </summary>
		private void initOrderByClause(string userOrderBy)
        {
			if (!AlveLix.StringProecss.IsNullOrBlank(userOrderBy))
			{
				orderbyClause = " order by " + userOrderBy;
			}
			else
			{
				StringCollection stringCollection = valueSet.OrderByField;
				if (stringCollection != null && stringCollection.Count > 0)
				{
					StringBuilder orderbyBuilder = new StringBuilder(" order by  ");
					foreach (string field in stringCollection)
					{
						orderbyBuilder.Append(field).Append(",");
					}
					// Taking length minus one drops the trailing comma.
					orderbyClause = orderbyBuilder.ToString(0, orderbyBuilder.Length - 1);
				}
			}
        }

		private void initRunDataSourceTotal()
		{
		}

		private void initSelectClause(PanSelect select)
		{
			// Starts from the dialect's Select text, appends each select field with a comma and
			// trims the last one; with no select, selectClause stays empty.
			StringBuilder selectClauseBuilder = new StringBuilder(this.dbDialect.Select);
			if (select != null)
			{
				#region 计算值集对应的Card
				if (select.Parent != null)
				{
					if (select.Parent is SelvaNo.Base.PanCard)
					{
						this._Card = (SelvaNo.Base.PanCard)select.Parent;
					}
					else if (select.Parent is SelvaNo.Base.PanCardWindow)
					{
						this._Card = ((SelvaNo.Base.PanCardWindow)select.Parent).Card;
					}
				}
				#endregion

				#region 设置查询部分
				foreach (string temp in select.SelectField) { selectClauseBuilder.Append(temp).Append(","); }
				selectClause = selectClauseBuilder.ToString(0,selectClauseBuilder.Length-1);
				#endregion

				selectFromTables = select.Filter.FromTables;
			}
		}

		private void initTree()
		{
		}

		public void initCheckDoc(string operateType, string docDatePeriodSql, string cardIDFieldFullName ,string CurrentUserID,string DocType)
		{
			// Every operation type adds the check-document and node columns to the select. Create,
			// Check, Review and Find also add tables, join conditions and a where filter on
			// document type, and all but Find filter on the current user as well. Any other
			// operation type changes only the select. DocType has its quotes doubled because it
			// goes inside a quoted literal.
			string docType = DocType == null ? null : DocType.Replace("'", "''");
			//排除重复
			selectClause += ",CheckDoc.ID As CheckDocID,NextNode.ID as NodeID,NextNode.DocStatus,CheckDoc.WorkFlow_xID as WorkFlowID";
			if (operateType == "Create")
			{
				fromClause += ",AD_CheckDoc CheckDoc,Ad_Node NextNode";

				TableJoint.Add(cardIDFieldFullName + " *= CheckDoc.DocumentID");
				TableJoint.Add("CheckDoc.NextNode_xID *= NextNode.ID");

				// The where part opens with " where " when whereClause is empty and with " and "
				// otherwise, followed by the date period condition when one is given.
				whereClause = whereClause+( whereClause == "" ? " where " : " and ")+ "CheckDoc.DocType='"+docType+"' and CheckDoc.CreateByUserName_Xid=" + CurrentUserID + (docDatePeriodSql == "" ? "" : " and " + docDatePeriodSql);
			}
			else if (operateType == "Check")
			{
				fromClause += ",AD_CheckDoc CheckDoc,Ad_Node NextNode,AD_CheckUser checkuser";

				TableJoint.Add("CheckDoc.ID *= checkuser.CheckDocID_Xid");
				TableJoint.Add("CheckDoc.NextNode_xID *= NextNode.ID");
				TableJoint.Add(cardIDFieldFullName + " *= CheckDoc.DocumentID");

				whereClause = whereClause + (whereClause == "" ? " where " : " and ") + "CheckDoc.DocType='"+docType+"' and checkuser.ToUser_Xid = " + CurrentUserID + (docDatePeriodSql == "" ? "" : " and " + docDatePeriodSql);
			}
			else if (operateType == "Review")
			{
				fromClause += ",AD_CheckDoc CheckDoc,Ad_Node NextNode";
				TableJoint.Add(cardIDFieldFullName + " *= CheckDoc.DocumentID");
				TableJoint.Add("CheckDoc.NextNode_xID *= NextNode.ID");
				// Review keeps only documents that have a check-info row approved by the user, and
				// the date period condition goes inside that exists subquery.
				whereClause = whereClause + (whereClause == "" ? " where " : " and ") + "CheckDoc.DocType='"+docType+"' and exists(select 1 from Ad_CheckInfo CheckInfo where CheckDoc.ID = CheckInfo.SheetPointer_Xid and  CheckInfo.ApprovedUser_Xid="+ CurrentUserID + (docDatePeriodSql == "" ? "" : " and " + docDatePeriodSql) +")";
			}
			else if (operateType == "Find")
			{
				fromClause += ",AD_CheckDoc CheckDoc,Ad_Node NextNode";
				TableJoint.Add(cardIDFieldFullName + " *= CheckDoc.DocumentID");
				TableJoint.Add("CheckDoc.NextNode_xID *= NextNode.ID");
				whereClause = whereClause + (whereClause == "" ? " where " : " and ") + " CheckDoc.DocType='" + docType + "'" + (docDatePeriodSql == "" ? "" : " and " + docDatePeriodSql);
			}
		}
		public string getSumXml
		{
			get { return _SumXml; }
		}

		public String getTreeXml
		{
			get { return TreeXml; }
		}
    }
}
