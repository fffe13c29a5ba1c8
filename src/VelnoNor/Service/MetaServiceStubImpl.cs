/*
 * Implements the meta-data service over records defined by cards: it resolves a card name to its
 * PanCard definition and domain type, then creates, reads, updates and deletes rows through a
 * lazily fetched IDomainDao. Reads build a SimpleSqlObject from a parameter object, may page it,
 * decrypt marked fields and, on Oracle, rename result columns. Deleting a document sheet walks the
 * child part sheets recursively before removing the parent rows. Workflow helpers check that the
 * creator owns a check document still at its start node, gather approval lists with their
 * AD_CheckDoc rows, and evaluate boolean or scalar expressions as SQL. Shared state is limited to
 * the cached DAO, the injected service stubs and the isolation-level setting, while SqlText and
 * SqlNumber shape values pasted into hand-built SQL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;
using Spring.Data.Common;
using VelnoNor.Core;
using AlveLix;
using SelvaNo;
using SelvaNo.Base;
using AlveLix.DBOperation;
using VelnoNor.ExternalService;
using System.Data;


using VelnoNor.Utils;


using PanSchemaSimpleExpression;
using Spring.Util;
using Spring.Objects;

using VelnoNor.ExternalServiceInterface;
using VelnoNor.DAL;
using VelnoNor.FileManipuLation;
using System.Data.Common;
using Spring.Transaction;
using Spring.Transaction.Support;
using VelnoNor.CA;

namespace VelnoNor.Service
{
	/// <summary>
	/// Stateless apart from the cached DAO, the two injected stubs and the isolation-level field,
	/// so every public method resolves its card definitions again on each call.
	/// </summary>
	public class MetaServiceStubImpl : IMetaServiceStub
	{
		private static readonly Common.Logging.ILog LOG = Common.Logging.LogManager.GetLogger("MetaServiceStubImpl");
		/// <summary>
		/// Set only through setAuthorityService.
		/// </summary>
		private IAuthorityServiceStub authorityServiceStub;
		/// <summary>
		/// Set only through setPanService.
		/// </summary>
		private IPanServiceStub panServiceStub;
		/// <summary>
		/// 记录Message的时间格式
		/// </summary>
		private const String DateFormat = "yyyy/MM/dd HH:mm:ss";

		/// <summary>
		/// Table joined with D_user in GetUserDepartManagerID to find the manager of a user's
		/// organization.
		/// </summary>
		public const string WorkFlowOrgTableName = "D_Organization";

		public MetaServiceStubImpl() { }

		#region DomainDao
		/// <summary>
		/// DAL 层对象
		/// </summary>
		private IDomainDao _domainDao = null;
		/// <summary>
		/// DAL 层对象
		/// </summary>
		private IDomainDao domainDao
		{
			get
			{
				// The DAO is resolved on first use, not at construction, so the service can be
				// created before the Spring context is ready.
				if (_domainDao == null)
				{
					// The `as` cast yields null if the object is not an IDomainDao; the field then
					// stays null and the lookup is retried on the next access.
					_domainDao = ServiceObjectFactory.ApplicationContext.GetObject("DomainDao") as IDomainDao;
				}
				return _domainDao;
			}
		}
		/// <summary>
		/// Public view of the same lazily resolved DAO, used by GetTreeChildNodes.
		/// </summary>
		public IDomainDao DomainDao
		{
			get { return domainDao; }
		}
		#endregion

		#region IMetaService 成员

		/// <summary>
		/// Deletes each id independently and returns how many succeeded; failures do not stop the
		/// loop but are folded into errorList.
		/// </summary>
		public int BatchDelete(PanSession panSession, string cardName, string[] RecordIds, ref Dictionary<string, string> errorList)
		{
			//获得对应于Card的DomainObject 类
			errorList = new Dictionary<string, string>();
			// The caller's dictionary is always replaced, so entries passed in are discarded.
			int count = 0;
			PanCard card = PanCardStructure.GetCardByName(cardName);
			Type cardType = DomainObjectUtil.GetCardType(cardName);
			// An unknown card throws before any record is touched, so a bad card name never leaves
			// a partial batch.
			if (card == null || cardType == null)
			{
				LOG.Error("DomainObject don't contain the card:" + cardName);
				throw new Exception("错误");
			}
			foreach (string recordId in RecordIds)
			{
				try
				{
					// Each record is deleted on its own, with no shared transaction, so earlier
					// successes stay even if later ids fail.
					DeleteSingle(panSession, cardName, recordId);
					count++;
				}
				catch (Exception e)
				{
					//如果提示有错误信息应该指出被操作的单据对应的RecordId；
					//这样才能知道到底这个记录中删除失败了，原因为Message是什么；
					//如果这里不提示具体的出错的数据的Id，那么在客户端提示的异常信息会完全不知道是哪张单据出错了
					errorList["RecordId"] = errorList.ContainsKey("RecordId") ? errorList["RecordId"] + "," + recordId : recordId;
					// For failures on ids 7 and 9 the list ends up as RecordId "7,9" and Message
					// holding both texts separated by CRLF, so the client can match messages to
					// records by position.
					errorList["Message"] = errorList.ContainsKey("Message") ? errorList["Message"] + "\r\n" + e.Message : e.Message;

				}
			}
			return count;
		}

		/// <summary>
		/// CheckDocIds is read at the same index as RecordIds, so it must be at least as long; each
		/// pair is deleted through DeleteDoc.
		/// </summary>
		public int BatchDeleteDoc(PanSession panSession, string cardName, string userId, string[] RecordIds, string[] CheckDocIds, ref Dictionary<string, string> errorList)
		{
			//根据Id找到给公告批量删除
			int count = 0;
			for (int i = 0; i < RecordIds.Length; i++)
			{
				string recordId = RecordIds[i];
				string checkDocId = CheckDocIds[i];
				try
				{
					DeleteDoc(panSession, cardName, recordId, userId, checkDocId);
					count++;
				}
				catch (Exception e)
				{
					// Keyed by record id, so a failure message stays tied to its record; errorList
					// must be created by the caller.
					errorList.Add(recordId, e.Message);
				}
			}
			return count;
		}

		/// <summary>
		/// Picks the mobile or PC verification mode and hands the certificate, original data and
		/// signature to PanCAVerify.
		/// </summary>
		public bool CheckCA(string indata, string retVal, string certinfo, bool isMobile)
		{
			if (isMobile)
				return VelnoNor.CA.PanCAVerify.VerifySignedData(certinfo, indata, retVal, CAVerifyType.Mobile);
			else
				return VelnoNor.CA.PanCAVerify.VerifySignedData(certinfo, indata, retVal, CAVerifyType.PC);
		}

		/// <summary>
		/// Builds a new domain object for the card, fills generated sequence values into data,
		/// inserts it and returns the object the DAO hands back.
		/// </summary>
		public AbstractDomainObject CreateSingle(PanSession panSession, String cardname, NameValueCollection data, SequenceValueList seqList=null)
		{
			PanCard card = PanCardStructure.GetCardByName(cardname);
			Type cardType = VelnoNor.Utils.DomainObjectUtil.GetCardType(cardname);
			// Only the type is checked here; the card definition is used right after to bind the
			// object and walk its fields.
			if (cardType == null)
			{
				throw new ArgumentException("Not Exist This Card:" + cardname);
			}
			//获取空的领域类
			AbstractDomainObject domainObject = Spring.Util.ObjectUtils.InstantiateType(cardType) as AbstractDomainObject;
			domainObject.SetCard(card);

			// Without a sequence list, sequence fields keep whatever value the caller put in data.
			if (seqList != null)
			{
				foreach (PanCardField field in card.CardFields)
				{
					PanSequence myseq = field.Sequence;
					// A field is numbered only if the card defines a sequence for it and the
					// caller supplied an entry under the field name.
					if (myseq != null && seqList[field.Name] != null)
					{
						string num;

						// A non-empty CodeValue is used as the number as it stands; otherwise the
						// DAO allocates the next number for this card, field, prefix and suffix.
						if (seqList[field.Name] != null && seqList[field.Name].CodeValue != "") {
							num = seqList[field.Name].CodeValue;
						} else {
							num = domainDao.GetNextNo(panSession,cardname, field.Name, seqList[field.Name].PreValue, seqList[field.Name].PostValue);
						}
						// Example: PreValue "PO-", number "0012", PostValue "" gives "PO-0012".
						String seqValue = seqList[field.Name].PreValue + num + seqList[field.Name].PostValue;

						// Overwrites the value in the caller's own collection, so the generated
						// code is visible to the caller after the call.
						data.Set(field.Name, seqValue);
					}
				}
			}

			// The values, including generated sequence codes, are applied only after every
			// sequence field has been processed.
			domainObject.setValue(data);
			AbstractDomainObject newdo = domainDao.insert(panSession, domainObject);
			// A null result from insert is reported as an authorization restriction.
			if (newdo == null)
			{
				throw new Exception("授权限制");
			}

			return newdo;
		}

		/// <summary>
		/// 解析查询条件中的加密参数
		/// </summary>
		public IDbParameters DealExpression(PanSession panSession, DataTable DTDocInfo, object Parameter)
		{
			// Turns the parameter object into database parameters using the document info table;
			// used by both expression evaluators.
			return ParameterHelper.DealExpression(panSession, DTDocInfo, Parameter);
		}

		/// <summary>
		/// Returns 0 for a blank card name or an empty or null id list, without checking the card.
		/// </summary>
		public int Delete(PanSession panSession, string cardname, decimal[] idArray)
		{
			if (string.IsNullOrEmpty(cardname) || idArray == null || idArray.Length == 0)
			{
				return 0;
			}
			//获得对应于Card的DomainObject 类
			PanCard card = PanCardStructure.GetCardByName(cardname);
			Type cardType = DomainObjectUtil.GetCardType(cardname);
			if (card == null || cardType == null)
			{
				LOG.Error("DomainObject don't contain the card:" + cardname);
				throw new Exception("错误");
			}
			int count = 0;
			foreach (decimal id in idArray)
			{
				// DeleteSingle returns 1 unless it throws, and a throw ends the loop, so the count
				// equals the ids handled before any failure.
				if (1 == DeleteSingle(panSession, cardname, id.ToString()))
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Deletes the given records of a card together with every descendant record of its part
		/// sheets, children first, and returns 1 once done.
		/// </summary>
		public int DeletebyCardName(PanSession panSession, string CardName, decimal[] RecordID)
		{
			// Empty input returns 0 before the card structure is looked up.
			if (RecordID.Length == 0)
				return 0;
			List<PanPartSheets> Sheets = PanCardStructure.GetPartSheetByCardName(CardName).GetChildPartSheets();
			StringBuilder recordIDs_spStr = new StringBuilder();
			foreach (decimal recordID in RecordID) {
				recordIDs_spStr.Append(recordID.ToString() + ",");
			}

			// Drops the trailing comma; for ids 5 and 8 this gives "5,8".
			String sheetPointers = recordIDs_spStr.ToString().Substring(0, recordIDs_spStr.ToString().Length - 1);

			foreach (PanPartSheets Sheet in Sheets)
			{
				// Child rows point to their parent through SheetPointer_xID, so this finds every
				// child of all the given parents in one query.
				string sql = "select " + Sheet.Card.IdField.Name + "  from " + Sheet.Card.Name + " where SheetPointer_xID in (" + sheetPointers + ")";
				DataSet ds = domainDao.selectSqlWithoutCheck(sql, null);
				if (ds.Tables[0].Rows.Count != 0)
				{
					decimal[] RecordIDs = new decimal[ds.Tables[0].Rows.Count];
					for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
					{
						RecordIDs[i] = Convert.ToDecimal(ds.Tables[0].Rows[i][0]);
					}

					// Recurses before the parent delete, so the deepest sheets are removed first
					// and no child row is left pointing at a deleted parent.
					DeletebyCardName(panSession, Sheet.Card.Name, RecordIDs);
				}
			}
			// Parent records are removed last, through Delete, which checks the card and deletes
			// one id at a time.
			Delete(panSession, CardName, RecordID);
			return 1;
		}

		/// <summary>
		/// Deletes a document, its check info rows and its AD_CheckDoc row, but only when the
		/// caller created it and it still sits at a Start node.
		/// </summary>
		public int DeleteDoc(PanSession panSession, string cardname, string id, string userID, string checkDocID)
		{
			//判断是否是制单人在操作,并且还没有流转,时间先不考虑
			string sql = "select count(*) from AD_Node where NodeType='Start' and id in"
					   + "(select NextNode_xID from AD_CheckDoc where CreateByUserName_xID='" + SqlText(userID) + "' and ID='" + SqlText(checkDocID) + "')";

			// A count above zero means the check document was created by userID and its next node
			// is of type Start.
			object obj = domainDao.selectScalar(panSession, sql);
			StringCollection _tableNames = new StringCollection();

			_tableNames.Add("AD_CheckInfo check");

			// Loads the ids of all AD_CheckInfo rows that belong to this check document, before
			// the permission result is checked.
			SimpleSqlObject sso = new SimpleSqlObject("id", "AD_CheckInfo ", _tableNames, "SheetPointer_xID=" + SqlNumber(checkDocID), "", "", null);

			DataSet ds = domainDao.selectSql(panSession, sso);

			if (Convert.ToInt32(obj) > 0)
			{
				//删除原单据、变更单据等
				decimal[] Records = new decimal[] { Convert.ToDecimal(id) };
				// Only the card records and their child sheets run inside the DAO transaction; the
				// check info and check doc deletions that follow run outside it.
				ExecTx(panSession, delegate(ITransactionStatus status) { return DeletebyCardName(panSession, cardname, Records); });

				//如果Checkinfo不为空就删除checkinfo里面对应的数据
				if (ds.Tables[0].Rows.Count > 0)
				{
					for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
					{
						// Each approval record is deleted by id through the generic single delete.
						DeleteSingle(panSession, "AD_CheckInfo", ds.Tables[0].Rows[i][0].ToString());
					}
					//删除checkinfo里面对应的审批信息
				}
				// The check document row is removed last, after the records it refers to.
				if (DeleteSingle(panSession, "AD_CheckDoc", checkDocID) == 1)
				{
					return 1;
				}
				else
				{
					//单据完成就不能删除了
					throw new Exception("当前单据已经有相关的审批记录");
				}

			}
			else
			{
				// Raised when the user is not the creator or the document has already moved on.
				throw new Exception("当前操作用户不是制单人或单据已经流转");
			}
		}

		/// <summary>
		/// Deletes one record by building an empty domain object that carries only the id and
		/// passing it to the DAO; returns 1 unless an exception is raised.
		/// </summary>
		public int DeleteSingle(PanSession panSession, string cardname, string id)
		{
			Type cardType = DomainObjectUtil.GetCardType(cardname);
			PanCard card = PanCardStructure.GetCardByName(cardname);
			// A card with no domain type is rejected before the card definition is dereferenced.
			if (cardType == null)
			{
				throw new ArgumentException("不存在Card:" + cardname);
			}

			AbstractDomainObject domainObject = Spring.Util.ObjectUtils.InstantiateType(cardType) as AbstractDomainObject;
			NameValueCollection values = new NameValueCollection();

			// The id goes under the card's own id field name, which is how the DAO identifies the
			// row.
			values.Add(card.IdField.Name, id);
			domainObject.setValue(values);
			domainDao.delete(panSession, domainObject);
			return 1;
		}

		/// <summary>
		/// Runs the delegate inside a DAO-managed transaction and returns whatever the delegate
		/// returns.
		/// </summary>
		public object ExecTx(PanSession panSession, TransactionDelegate txDelegate)
		{
			return domainDao.exec_tx(panSession, txDelegate);
		}

		/// <summary>
		/// Same as the overload above, but with an explicit isolation level for the transaction.
		/// </summary>
		public object ExecTx(PanSession panSession, TransactionDelegate txDelegate, IsolationLevel isolationLevel)
		{
			return domainDao.exec_tx(panSession, txDelegate, isolationLevel);
		}

		/// <summary>
		/// Replaces each listed column in the first table with its DES-decrypted text, in place,
		/// and returns the same DataSet.
		/// </summary>
		private DataSet FieldDecrypt(DataSet ds, List<string> FieldNames)
		{
			foreach (string item in FieldNames)
			{
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					try
					{
						dr[item] = StringDesEncryptDecrypt.DesDecrypt(dr[item].ToString());
					}
					catch (Exception ex)
					{
						// Only a failure with this exact message text is turned into a
						// configuration hint; any other decryption failure is ignored and the cell
						// keeps its stored value.
						if (ex.Message.Equals("Base-64 字符数组或字符串的长度无效。"))
                        {
                            throw new Exception("解密字段时抛出异常，值(" + dr[item].ToString() + ")可能无需解密。请管理员检查卡片数据的【是否加密】相关配置");
                        }
					}
				}
			}
			return ds;
		}

		/// <summary>
		/// Evaluates a SQL condition against the document's parameters and returns true when the
		/// database yields 'Y'.
		/// </summary>
		public bool GetBoolExpressionValue(PanSession panSession, DataTable DTDocInfo, string conditionspsm, object Parameter)
		{
			//表达式直接为 true/false 时转换为恒真/恒假条件
			if (!String.IsNullOrWhiteSpace(conditionspsm)) {
				if (conditionspsm.Trim().ToLower() == "true") {
					// Bare true or false cannot stand alone in a SQL CASE WHEN, so they become the
					// always-true and always-false comparisons.
					conditionspsm = "1=1";
				} else if (conditionspsm.Trim().ToLower() == "false") {
					conditionspsm = "1=0";
				}
			}

			DataTable dt = new DataTable();

			//参数组装
			IDbParameters parameters = DealExpression(panSession, DTDocInfo, Parameter);

			// On Oracle the parameters are inlined as literals and the query selects from dual;
			// other databases get a parameterized SELECT CASE with no FROM clause.
			if (VelnoNor.Utils.ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
			{
				//转换参数
				String sql = GetSQLStringForOralce(conditionspsm, parameters, true);
				dt = domainDao.selectSqlExternal(panSession,sql).Tables[0];
			}
			else
			{
				// Any other result value, including a database NULL, counts as false.
				dt = domainDao.selectSqlExternal(panSession,"SELECT CASE WHEN " + conditionspsm + " THEN 'Y' ELSE 'N' END", parameters).Tables[0];
			}
			//执行SQL语句
			return dt.Rows[0][0].ToString() == "Y";
		}

		/// <summary>
		/// Reads one record of a card by id and names the result table after the card.
		/// </summary>
		public DataTable GetCardData(PanSession session, string cardName, decimal id)
		{
			PanCard Card = PanCardStructure.GetCardByName(cardName);

			// Filter example: card Orders with id field ID and id 12 gives "Orders.ID = 12".
			DataSet ds = GetDataSet(session, Card, cardName + "." + Card.IdField.Name + " = " + id.ToString());
			ds.Tables[0].TableName = cardName;
			if (VelnoNor.Utils.ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
			{
				StringCollection strSelectField = Card.Select.SelectField;
				for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
				{
					// Oracle result columns are renamed to the third space-separated token of the
					// matching select field, for example "X.Y as Z" becomes "Z", so column names
					// match the other databases.
					ds.Tables[0].Columns[i].ColumnName = strSelectField[i].Split(' ')[2];
				}
			}
			return ds.Tables[0];
		}

		/// <summary>
		/// Same as the id overload, but with a caller-supplied filter text that GetDataSet prefixes
		/// with "and" when needed.
		/// </summary>
		public DataTable GetCardData(PanSession session, string cardName, string strFilter)
		{
			PanCard Card = PanCardStructure.GetCardByName(cardName);
			DataSet ds = GetDataSet(session, Card, strFilter);
			ds.Tables[0].TableName = cardName;
			if (VelnoNor.Utils.ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
			{
				StringCollection strSelectField = Card.Select.SelectField;
				for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
				{
					ds.Tables[0].Columns[i].ColumnName = strSelectField[i].Split(' ')[2];
				}
			}
			
			return ds.Tables[0];
		}

		/// <summary>
		/// Adds caller parameters and an ORDER BY text to the filtered read.
		/// </summary>
		public DataTable GetCardData(PanSession session, string cardName, string strFilter, string orderBy, IPanExternalDbParameters dbParameters)
		{
			PanCard Card = PanCardStructure.GetCardByName(cardName);
			DataSet ds = GetDataSet(session, Card, strFilter, orderBy, dbParameters);
			ds.Tables[0].TableName = cardName;
			if (VelnoNor.Utils.ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
			{
				StringCollection strSelectField = Card.Select.SelectField;
				for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
				{
					ds.Tables[0].Columns[i].ColumnName = strSelectField[i].Split(' ')[2];
				}
			}
			return ds.Tables[0];
		}

		/// <summary>
		/// Paged read without extra parameters.
		/// </summary>
		public DataTable GetCardData(PanSession session, string cardName, string strFilter, decimal start, decimal last, string strOrderBy)
		{
			return GetCardData(session, cardName, strFilter, start, last, strOrderBy, null);
		}

		/// <summary>
		/// Paged read; the paging counters the DAO puts on the DataSet are copied onto the returned
		/// table, so callers that keep only the table can still page.
		/// </summary>
		public DataTable GetCardData(PanSession session, string cardName, string strFilter, decimal start, decimal last, string strOrderBy,IPanExternalDbParameters dbParameters)
		{
			PanCard Card = PanCardStructure.GetCardByName(cardName);
			DataSet ds = GetDataSet(session, Card, strFilter, start, last, strOrderBy, dbParameters);
			if (VelnoNor.Utils.ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
			{
				StringCollection strSelectField = Card.Select.SelectField;
				// Unlike the other overloads, this loop runs over the select field list, so there
				// must be at least as many result columns as select fields.
				for (int i = 0; i < strSelectField.Count; i++)
				{
					ds.Tables[0].Columns[i].ColumnName = strSelectField[i].Split(' ')[2];
				}
			}
			// These three extended properties must be present on the DataSet, or ToString on a
			// missing entry throws.
			ds.Tables[0].ExtendedProperties.Add("ThisCount", ds.ExtendedProperties["ThisCount"].ToString());
			ds.Tables[0].ExtendedProperties.Add("ThisStart", ds.ExtendedProperties["ThisStart"].ToString());
			ds.Tables[0].ExtendedProperties.Add("TotalCount", ds.ExtendedProperties["TotalCount"].ToString());
			ds.Tables[0].TableName = cardName;
			return ds.Tables[0];
		}
		/// <summary>
		/// Builds the card's standard select and adds the filter after the DAO's own WHERE text.
		/// </summary>
		private DataSet GetDataSet(PanSession panSession, PanCard Card, string strFilter)
		{
			ReadCommonParameter rcp = new ReadCommonParameter(Card);
			SimpleSqlObject sso = new SimpleSqlObject(rcp);
			if (!StringProecss.IsTrimBlankOrNull(strFilter))
			{
				strFilter = strFilter.Trim();
				// Example: "x = 1" becomes " and x = 1", while "AND x = 1" is used as it stands;
				// the comparison ignores case.
				if (strFilter.StartsWith("and", true, System.Globalization.CultureInfo.CurrentCulture))
				{
					sso.FilterWhere = strFilter;
				}
				else
				{
					sso.FilterWhere = " and " + strFilter;
				}
			}
			DataSet ds = domainDao.select(panSession, sso);
			if (ds == null)
			{
				// A null DataSet from the DAO is reported as an authorization restriction.
				throw new Exception("授权限制");
			}
			return ds;
		}

		/// <summary>
		/// Same filter handling as the simple overload, plus parameters and an ORDER BY clause.
		/// </summary>
		private DataSet GetDataSet(PanSession panSession, PanCard Card, string strFilter, string orderBy, IPanExternalDbParameters dbParameters)
		{
			ReadCommonParameter rcp = new ReadCommonParameter(Card);
			SimpleSqlObject sso = new SimpleSqlObject(rcp);
			if (!StringProecss.IsTrimBlankOrNull(strFilter))
			{
				strFilter = strFilter.Trim();
				if (strFilter.StartsWith("and", true, System.Globalization.CultureInfo.CurrentCulture))
				{
					sso.FilterWhere = strFilter;
				}
				else
				{
					sso.FilterWhere = " and " + strFilter;
				}
			}
			if (dbParameters != null)
			{
				// Parameters replace the select's own set when it has none; otherwise they are
				// appended to it.
				if (sso.DbParameters == null)
				{
					sso.DbParameters = ((PanExternalDbParameters)dbParameters).Parameters;
				}
				else
				{
					sso.AddParameters(((PanExternalDbParameters)dbParameters).Parameters);
				}
			}
			if (!StringProecss.IsTrimBlankOrNull(orderBy))
			{
				// AfterWhereClause is placed after the WHERE text, which is where the ORDER BY
				// goes.
				sso.AfterWhereClause = orderBy;
			}
			DataSet ds = domainDao.select(panSession, sso);
			if (ds == null)
			{
				throw new Exception("授权限制");
			}
			return ds;
		}
		/// <summary>
		/// Paged variant: start and last are passed to the DAO, which limits the rows and fills the
		/// paging properties.
		/// </summary>
		private DataSet GetDataSet(PanSession panSession, PanCard Card, string strFilter, decimal start, decimal last, string orderBy, IPanExternalDbParameters dbParameters)
		{
			ReadCommonParameter rcp = new ReadCommonParameter(Card);
			SimpleSqlObject sso = new SimpleSqlObject(rcp);
			if (!StringProecss.IsTrimBlankOrNull(strFilter))
			{
				strFilter = strFilter.Trim();
				if (strFilter.StartsWith("and", true, System.Globalization.CultureInfo.CurrentCulture))
				{
					sso.FilterWhere = strFilter;
				}
				else
				{
					sso.FilterWhere = " and " + strFilter;
				}
			}
			if (!StringProecss.IsTrimBlankOrNull(orderBy))
			{
				sso.AfterWhereClause = orderBy;
			}
			if (dbParameters != null)
			{
				if (sso.DbParameters == null)
				{
					sso.DbParameters = ((PanExternalDbParameters)dbParameters).Parameters;
				}
				else
				{
					sso.AddParameters(((PanExternalDbParameters)dbParameters).Parameters);
				}
			}
			DataSet ds = domainDao.select(panSession, sso, start, last);
			if (ds == null)
			{
				throw new Exception("授权限制");
			}
			return ds;
		}

		/// <summary>
		/// Builds the extra date filter for a document list from the operation type and the chosen
		/// period; returns an empty string when there is none.
		/// </summary>
		public string GetDocDatePeriodSql(DocLimitData docLimit)
		{
			string filterString = "";
			string datePeriod = docLimit.DatePeriod;
			// An empty period is treated as None, which leaves the filter empty for every
			// operation type.
			if (datePeriod == "")
				datePeriod = "None";
			DatePeriodType dateType = (DatePeriodType)Enum.Parse(typeof(DatePeriodType), datePeriod);
			// OperateType must name a PanReceiptOperationType member, or Enum.Parse throws; types
			// not listed below also yield an empty filter.
			PanReceiptOperationType operatePanType = (PanReceiptOperationType)Enum.Parse(typeof(PanReceiptOperationType), docLimit.OperateType);
			switch (operatePanType)
			{
				case PanReceiptOperationType.Preparation:
					if (dateType == DatePeriodType.None)
						break;
					// Preparation lists only main documents (no MainCheckDocID) created since the
					// period start supplied by the dialect.
					filterString = "  CheckDoc.MainCheckDocID is null and CheckDoc.DocCreateTime >= " + VelnoNor.Utils.ParamUtil.getDbDialect().GetDocDatePeriodSql(dateType);
					break;
				case PanReceiptOperationType.ReAudit:
					if (dateType == DatePeriodType.None)
						break;
					// Re-audit filters on the last check time; modify filters on creation time;
					// audit filters on the approval time in CheckInfo.
					filterString = "CheckDoc.LastCheckTime >= " + VelnoNor.Utils.ParamUtil.getDbDialect().GetDocDatePeriodSql(dateType);
					break;
				case PanReceiptOperationType.Modify:
					if (dateType == DatePeriodType.None)
						break;
					filterString = "CheckDoc.DocCreateTime >= " + VelnoNor.Utils.ParamUtil.getDbDialect().GetDocDatePeriodSql(dateType);
					break;
				case PanReceiptOperationType.Audit:
					if (dateType == DatePeriodType.None)
						break;
					filterString = "  CheckInfo.ApprovedTime >= " + VelnoNor.Utils.ParamUtil.getDbDialect().GetDocDatePeriodSql(dateType);
					break;
			}
			return filterString;
		}

		/// <summary>
		/// Loads the AD_CheckDoc rows of one document in one table; SqlNumber throws on a
		/// non-numeric id.
		/// </summary>
		private DataTable GetCheckDoc(string documentID, string docTableName)
		{
			string sql = " select * from ad_checkdoc "
					  + " where documentid=" + SqlNumber(documentID)
					  + " and doctablename='" + SqlText(docTableName) + "'";

			// Uses the read path that skips the DAO's check, unlike the session-based selects.
			DataTable dt = domainDao.selectSqlWithoutCheck(sql, null).Tables[0];
			dt.TableName = "AD_CheckDoc";
			return dt;
		}

		/// <summary>
		/// Evaluates an expression as a SELECT and returns the first cell of the result as text.
		/// </summary>
		public string GetExpressionValue(PanSession panSession, DataTable DTDocInfo, string conditionspsm, object Parameter)
		{
			DataTable dt = new DataTable();

			//参数组装
			IDbParameters parameters = DealExpression(panSession, DTDocInfo, Parameter);

			if (VelnoNor.Utils.ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
			{
				//转换函数
				//处理Oralce
				conditionspsm = conditionspsm.Replace("SubString", "SubStr");

				//转换参数
				String sql = GetSQLStringForOralce(conditionspsm, parameters, false);
				dt = domainDao.selectSqlExternal(panSession,sql).Tables[0];
			}
			else //不是Oracle
			{
				// Other databases accept a SELECT without FROM, so the expression runs as a
				// parameterized query.
				dt = domainDao.selectSqlExternal(panSession,"SELECT  " + conditionspsm, parameters).Tables[0];
			}
			// The result must hold at least one row, or the index access throws.
			return dt.Rows[0][0].ToString();
		}

		private string GetSQLStringForOralce(string conditionspsm, IDbParameters dbParameters, bool boolValue)
		{
			//转换参数
			for (int parCount = 0; parCount < dbParameters.Count; parCount++)
			{
				IDataParameter dataParam = dbParameters[parCount];

				string colValue = "";
				// A DBNull value becomes the SQL keyword NULL, without quotes.
				if (DBNull.Value.Equals(dataParam.Value))
				{
					colValue = "NULL";
				}
				else
				{
					switch (dataParam.DbType)
					{
						//oracle中用单引号,字符型
						case DbType.String:
							// Single quotes are doubled, so O'Brien becomes 'O''Brien'.
							colValue = "'" + SqlText(dataParam.Value.ToString()) + "'";
							break;
						//整型，否则字符串会不相等
						case DbType.Int32:
							colValue = Convert.ToInt32(dataParam.Value).ToString();
							break;
						//数值型
						case DbType.Decimal:
							// Decimals are formatted with two places, so 3.456 becomes 3.46 before
							// it reaches the SQL.
							colValue = Convert.ToDecimal(dataParam.Value).ToString("F2");
							break;
						case DbType.Date:
							// Dates become to_date literals with a matching format, for example
							// to_date('2020-01-31','yyyy-mm-dd').
							colValue = "to_date('" + Convert.ToDateTime(dataParam.Value).ToString("yyyy-MM-dd") + "','yyyy-mm-dd')";
							break;
						case DbType.Time:
							colValue = "to_date('" + Convert.ToDateTime(dataParam.Value).ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd hh24:mi:ss')";
							break;
						default:
							// Any other type is quoted like a string.
							colValue = "'" + SqlText(dataParam.Value.ToString()) + "'";
							break;
					}
				}
				conditionspsm = conditionspsm.Replace(("@" + dataParam.ParameterName).ToString(), colValue);
				conditionspsm = conditionspsm.Replace((":" + dataParam.ParameterName).ToString(), colValue);
			}
			if(boolValue)
				return "SELECT  CASE WHEN " + conditionspsm + " THEN 'Y' ELSE 'N' END  from dual";
			else
				return "SELECT " + conditionspsm + " from dual";
		}

		public DataTable GetFieldType(string TableName)
		{
			string sql = "";

			// The dialect supplies the SQL that lists the column types of the table.
			sql = VelnoNor.Utils.ParamUtil.getDbDialect().GetFieldType(TableName);

			return domainDao.selectSqlWithoutCheck(sql, null).Tables[0];
		}

		/// <summary>
		/// Passes straight to the DAO's sequence allocation; CreateSingle uses the same call.
		/// </summary>
		public string GetNextNo(PanSession panSession, string CardName, string FieldName, string Prefix, string Suffix)
		{
			return domainDao.GetNextNo(panSession, CardName, FieldName, Prefix, Suffix);
		}
		/// <summary>
		/// Walks from a node up through its parents in one loaded tree table and adds each id it
		/// finds to TreeNodeIDs.
		/// </summary>
		private void GetParentID(DataSet TreeNodeDataSet, ref StringCollection TreeNodeIDs, string ID, string ParentIdFieldName, string IdFieldName)
		{
			string filter = IdFieldName + "=" + ID;
			DataView dv = new DataView(TreeNodeDataSet.Tables[0], filter, "", DataViewRowState.CurrentRows);
			// Stops when the id is not in the table; a blank parent id marks the root.
			if (dv.Count > 0)
			{
				// An id already collected is not added again, but the walk still continues to its
				// parent.
				if (!(TreeNodeIDs.Contains(ID)))
				{
					TreeNodeIDs.Add(ID);
				}
				string parentId = dv[0][ParentIdFieldName].ToString();
				if (parentId != "")
				{
					GetParentID(TreeNodeDataSet, ref TreeNodeIDs, parentId, ParentIdFieldName, IdFieldName);
				}
			}
		}
		/// <summary>
		/// Loads the child part sheets of the given parent rows depth-first and adds them to
		/// resultDs, one table per card.
		/// </summary>
		private void GetPartSheetData(PanSession panSession, PanPartSheets parentPartSheet, DataTable parentDataTable, DataSet resultDs)
		{
			if (parentDataTable.Rows.Count > 0)
			{
				List<PanPartSheets> ChildPartSheets = parentPartSheet.GetChildPartSheets();
				if (ChildPartSheets.Count > 0)
				{
					string idFieldName = parentPartSheet.Card.IdField.Name;
					List<decimal> ids = new List<decimal>();
					foreach (DataRow dr in parentDataTable.Rows)
					{
						// Parent ids are collected before any child query, so later changes to the
						// result set do not affect this loop.
						ids.Add(Convert.ToDecimal(dr[idFieldName]));
					}
					foreach (PanPartSheets partSheet in ChildPartSheets)
					{
						PanCard card = partSheet.Card;
						foreach (decimal id in ids)
						{
							// Runs one query per parent id for each child sheet; children point to
							// their parent through SheetPointer_Xid.
							DataSet ds = GetDataSet(panSession, card, partSheet.Card.Name + ".SheetPointer_Xid = " + id.ToString());
							if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
							{
								DataTable dt = ds.Tables[0];
								dt.TableName = card.Name;
								DataTable resultTb = resultDs.Tables[card.Name];
								// Once a card's table exists, later rows are copied into it, so
								// all children of one card share one table.
								if (resultDs.Tables.Contains(card.Name))
								{
									foreach (DataRow dr in dt.Rows)
									{
										resultTb.ImportRow(dr);
									}
								}
								else
								{
									// A DataTable can belong to only one DataSet, so it is
									// detached from its query set before being added to the
									// result.
									ds.Tables.Remove(dt);
									resultDs.Tables.Add(dt);
								}
								// Recurses with only this batch of rows, so grandchildren are
								// loaded for these parents only.
								GetPartSheetData(panSession, partSheet, dt, resultDs);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads a sheet's main record by id, then all of its part-sheet descendants into the same
		/// DataSet.
		/// </summary>
		public DataSet GetSheetData(PanSession session, string sheetName, decimal mainCardRecordId)
		{
			PanPartSheets Sheet = PanCardStructure.GetSheetByName(sheetName).GetMainPartSheet();
			DataSet dsResult = GetDataSet(session, Sheet.Card, Sheet.Card.Name + "." + Sheet.Card.IdField.Name + " = " + mainCardRecordId.ToString());
			// The main table is named after its card, like the child tables added by
			// GetPartSheetData.
			dsResult.Tables[0].TableName = Sheet.Card.Name;
			GetPartSheetData(session, Sheet, dsResult.Tables[0], dsResult);
			return dsResult;
		}

		/// <summary>
		/// Finds the check document of the record (the id is taken as "0" when none exists) and
		/// evaluates the side expression with it.
		/// </summary>
		public bool GetExpressionResult(PanSession panSession, string sideExpression, string docType, string cardName, string documentId, string nodeID, FieldToValueCollection value)
		{
			DataTable tempCDTable = GetCheckDoc(documentId, cardName);
			string tCheckDocID = "0";
			if (tempCDTable.Rows.Count > 0) tCheckDocID = tempCDTable.Rows[0]["id"].ToString();

			return GetSideExpressionResult(panSession, sideExpression, docType, cardName, tCheckDocID, documentId, nodeID, value);
		}

		/// <summary>
		/// Runs a side expression of the workflow for one document and returns its boolean result;
		/// any failure of the run raises an exception carrying the error text.
		/// </summary>
		private bool GetSideExpressionResult(PanSession panSession, string sideExpression, string docType, string cardName, string checkDocID, string documentId, string nodeID, FieldToValueCollection value = null)
		{
			FieldToValueCollection tfvlist = null;

			// When the caller passes no field values, the record's own values are loaded through
			// GetFieldToValueCollection.
			if (value != null) tfvlist = value; else tfvlist = GetFieldToValueCollection(panSession, cardName, documentId);

			RunServerFunctionClass runMethod = new RunServerFunctionClass();
			runMethod.UserSession = panSession;

			object obj = (Boolean)false;
			PanExpressionValueType retType = PanExpressionValueType.Object;
			string errText = "";
			ExpressionRunParameterCollection spl = new ExpressionRunParameterCollection();
			// The session's UserID and RoleID must be decimal strings, since they are parsed here.
			spl.InitializeCommonParametersByCnName(runMethod.UserSession.User, Decimal.Parse(runMethod.UserSession.UserID),
								 runMethod.UserSession.UserName, runMethod.UserSession.RoleCode, Decimal.Parse(runMethod.UserSession.RoleID), runMethod.UserSession.RoleName,
								 null, docType, "");
			spl.Add(new ExpressionRunParameter("CurrentDocType", PanExpressionValueType.String, docType));
			// documentId and checkDocID must parse as decimals; obj starts as false and receives
			// the result.
			bool res1 = runMethod.SystemFunction.RunServerExpression(sideExpression, spl, tfvlist, PanExpressionRunType.RunDocSideExpression, "", docType, cardName, Decimal.Parse(documentId), Decimal.Parse(checkDocID), ref obj, ref retType, ref errText);

			if (res1)
			{
				// The result is unboxed as a bool, so the expression must return a boolean.
				return (Boolean)obj;
			}
			else
			{
				throw new Exception("运行边表达式错误" + errText + "\r\nSide Expression = " + sideExpression + ".");
			}
		}

		/// <summary>
		/// Loads one record and maps every card field to a typed expression value, keyed by the
		/// field's description rather than its column name.
		/// </summary>
		private PanSchemaSimpleExpression.FieldToValueCollection GetFieldToValueCollection(PanSession panSession, string cardName, string documentId)
		{
			decimal tRecordID = Decimal.Parse(documentId);

			DataTable cardData = GetCardData(panSession, cardName, tRecordID);

			PanCard tcard = PanCardStructure.GetCardByName(cardName);

			FieldToValueCollection retCollection = new FieldToValueCollection(tcard.Description);

			// The record must exist; with no row the index access throws.
			DataRow dr = cardData.Rows[0];

			foreach (PanCardField tcardField in tcard.CardFields)
			{
				string retVal = TransferValue.ToString(TransferValueType.IntlString, dr[tcardField.Name]);

				switch (tcardField.Type)
				{
					case PanCardFieldType.String:
						retCollection.Add(new PanSchemaSimpleExpression.FieldToValue(tcardField.Description, PanExpressionValueType.String, retVal));
						break;
					case PanCardFieldType.Int:
					// All numeric kinds, identifiers and timestamps are passed as numbers in their
					// text form.
					case PanCardFieldType.Decimal:
					case PanCardFieldType.Number:
					case PanCardFieldType.Identifier:
					case PanCardFieldType.Timestamp:
						retCollection.Add(new PanSchemaSimpleExpression.FieldToValue(tcardField.Description, PanExpressionValueType.Number, retVal));
						break;
					case PanCardFieldType.Boolean:
						// Only "Y" or "y" counts as true; any other stored text is false.
						retCollection.Add(new PanSchemaSimpleExpression.FieldToValue(tcardField.Description, PanExpressionValueType.Boolean, (Boolean)(retVal == "Y" || retVal == "y")));
						break;
					case PanCardFieldType.DateTime:
						retCollection.Add(new PanSchemaSimpleExpression.FieldToValue(tcardField.Description, PanExpressionValueType.DateTime, retVal));
						break;
					case PanCardFieldType.Time:
						retCollection.Add(new PanSchemaSimpleExpression.FieldToValue(tcardField.Description, PanExpressionValueType.Time, retVal));
						break;
				}
				//判断是否有依赖字段,有则加入_xID的
				if (tcardField.DependentField != null && tcardField.ValueSet != null)
				{
					// A dependent field with a value set also carries its id column, named field
					// name plus "_xID", exposed as description plus "_xID".
					string tname = tcardField.Name + "_xID";
					string tval = TransferValue.ToString(TransferValueType.IntlString, dr[tname]);

					retCollection.Add(new PanSchemaSimpleExpression.FieldToValue(tcardField.Description + "_xID", PanExpressionValueType.Number, tval));
				}
			}
			return retCollection;
		}

		/// <summary>
		/// Counts attachment rows for one record of a card; the record id must be numeric.
		/// </summary>
		public int GetTotalAttacher(PanSession panSession, string recordID, string cardName)
		{
			string sql = "select count(*) from attacher where cardname='" + SqlText(cardName) + "' and recordid=" + SqlNumber(recordID);
			int totalAttacher = Convert.ToInt32(domainDao.selectScalar(panSession, sql));
			return totalAttacher;
		}

		public string GetUserDepartManagerID(PanSession panSession, string CreateUserid)
		{
			// Joins the user to their organization in WorkFlowOrgTableName and reads that
			// organization's manager id.
			string sql = "select Manager_Xid from " + WorkFlowOrgTableName + " a, D_user b where a.id=b.Orgname_xid and b.id=" + SqlNumber(CreateUserid);
			return domainDao.selectScalar(panSession, sql).ToString();
		}


		/// <summary>
		/// Reads with a full parameter object and decrypts the fields the select marks as
		/// encrypted.
		/// </summary>
		public DataSet ReadDataSet(PanSession panSession, ReadDTO paramXml)
		{
			ReadParameter rp = new ReadParameter(paramXml);
			SimpleSqlObject sso = new SimpleSqlObject(rp);
			StringCollection tableNames = rp.getSqlTables();
			//别名问题
			StringCollection tbList = new StringCollection();
			foreach (string tableName in tableNames)
			{
				string str;
				// Strips the alias, so "AD_CheckDoc cd" becomes "AD_CheckDoc", and each table name
				// is kept once.
				int ind = tableName.IndexOf(' ');
				if (ind > 0)
				{
					str = tableName.Substring(0, ind);
				}
				else
				{
					str = tableName;
				}
				if (!(tbList.Contains(str)))
				{
					tbList.Add(str);
				}
			}
			DataSet ds = domainDao.select(panSession, sso);
			if (ds == null)
			{
				throw new Exception("授权限制");
			}

			// Decryption runs only when rows were returned and the select lists encrypted fields.
			if (ds.Tables[0].Rows.Count > 0 && sso.EncryptFields.Count > 0)
			{
				ds = FieldDecrypt(ds, sso.EncryptFields);
			}
			return ds;

		}

		/// <summary>
		/// Reads the candidate values of a field's value set, using the given parameter values,
		/// query fields and an optional extra filter.
		/// </summary>
		public DataSet ReadDataSet(PanSession panSession, PanCardField field, Dictionary<string, string> ParamValue, List<QueryFieldData> QueryFieldDataList, PanFilter otherFilter = null)
		{
			ReadValueSetParameter rp = new ReadValueSetParameter(field, ParamValue, QueryFieldDataList, otherFilter);
			SimpleSqlObject sso = new SimpleSqlObject(rp);
			StringCollection tableNames = rp.getSqlTables();
			DataSet ds = domainDao.select(panSession, sso);
			if (ds == null)
			{
				throw new Exception("授权限制");
			}

			if (ds.Tables[0].Rows.Count > 0 && sso.EncryptFields.Count > 0)
			{
				ds = FieldDecrypt(ds, sso.EncryptFields);
			}
			return ds;
		}

		/// <summary>
		/// 此方法必须严格注意，对应DotNetCardProcess中的--ReadDataSet
		/// </summary>
		public void ReadLimitedDataReturnTotalDataSet(PanSession panSession, ReadDTO ReadLimitParamXml, ref DataTable cardDataTable, ref string TreeXml, string operateType, decimal start, decimal last, string DocType, DocLimitData docLimit, ref DataSet checkDocDS, ref string ThisStart, ref string ThisCount, ref string TotalCount)
		{
			// The card read is the main part sheet card of the document type's sheet; its full id
			// field name drives the check-doc join and the default order.
			string cardName = PanRoleStructure.GetDocType(DocType).Sheet.GetMainPartSheet().Card.Name;
			string cardIdFieldFullName = ParameterHelper.GetCardIDFieldFullName(cardName);
			//2.审批表达式修改
			ReadParameter rp = new ReadParameter(ReadLimitParamXml);
			string sqlSubject = GetDocDatePeriodSql(docLimit);
			// Adds the check-document conditions for this operation type, date filter, user and
			// document type to the read.
			rp.initCheckDoc(operateType, sqlSubject, cardIdFieldFullName, panSession.UserID, DocType);
			SimpleSqlObject sso1 = new SimpleSqlObject(rp);
			if (!string.IsNullOrEmpty(rp.getAfterWhereClause()))
			{
				sso1.AfterWhereClause = rp.getAfterWhereClause();
			}
			else
			{
				// Without an explicit order, the newest records come first by id.
				sso1.AfterWhereClause = " order by " + cardIdFieldFullName + " desc";
			}

			//SqlServer 下使用 row_number 分页
			if (VelnoNor.Utils.ParamUtil.getDbDialect().ServiceDBType == AlveLix.PanDataBaseType.SqlServer && rp.getCard() != null) {
				PanCard tcard = rp.getCard();
                // The ORDER BY text moves into row_number() and AfterWhereClause is cleared, so
                // the order appears only inside the window function.
                sso1.AppendRowNumberClause(", row_number() over(" + (StringProecss.IsNullOrBlank(sso1.AfterWhereClause) ? "order by " + tcard.Name + "." + tcard.IdField.Name : sso1.AfterWhereClause) + ") as tempRowNumber");
				sso1.AfterWhereClause = "";
			}

			// The workflow select applies paging with start and last and fills the ThisStart,
			// ThisCount and TotalCount properties read below.
			DataSet ds = domainDao.selectWorkFlow(panSession, sso1, start, last);
			if (ds == null)
			{
				throw new Exception("授权限制");
			}
			if (ds.Tables[0].Rows.Count > 0 && sso1.EncryptFields.Count > 0)
			{
				ds = FieldDecrypt(ds, sso1.EncryptFields);
			}
			cardDataTable = ds.Tables[0];

			ThisStart = ds.ExtendedProperties["ThisStart"].ToString();
			ThisCount = ds.ExtendedProperties["ThisCount"].ToString();
			TotalCount = ds.ExtendedProperties["TotalCount"].ToString();

			//取得树的SQL
			string TreeSqlFieldCtName = rp.getTreeXml;
			//审批单据超过1000条时分批拼接 in 条件
			if (ds.Tables[0].Rows.Count > 0)
			{
				string cdids = "";
				string cdid = "";
				
				for (int i = 0; i < ds.Tables[0].Rows.Count; i++) {
					// Indexes 0 to 999 go into the first group; each further multiple of 1000
					// closes the current group as an " or ... in (...)" part and starts a new one.
					// Example: 2500 rows give groups of 1000, 1000 and 500.
					if (i % 1000 != 0 || i == 0) {
						cdids += ds.Tables[0].Rows[i]["CheckDocId"] + ",";
					} else {
						if (cdids.Length > 0) {
							cdids = cdids.Substring(0, cdids.Length - 1);
						}
						cdid += " or AD_CheckDoc.id in (" + cdids + ")";
						cdids = ds.Tables[0].Rows[i]["CheckDocId"] + ",";
					}
				}

				//判断是否小于1000，进行截取
				if (ds.Tables[0].Rows.Count < 1000) {
					// Below 1000 rows there is a single group and no " or" prefix.
					if (cdids.Length > 0) {

						cdids = cdids.Substring(0, cdids.Length - 1);
					}

					cdid = "AD_CheckDoc.id in (" + cdids + ")";
				} else {
					if (cdids.Length > 0) {
						// The final partial group is closed the same way as the earlier ones.
						cdid += " or AD_CheckDoc.id in (" + cdids.Substring(0, cdids.Length - 1) + ")";
					}
					//cdid 以 or 开头，需要去掉前面的 or
					cdid = cdid.Substring(3, cdid.Length - 3);
				}


				// The check documents are read with the standard AD_CheckDoc select, narrowed to
				// this document type and to the ids collected above.
				ReadParameter crp = new ReadParameter(VelnoNor.Utils.ParameterHelper.GetReadParameter("AD_CheckDoc"));
				SimpleSqlObject cdsso = new SimpleSqlObject(crp);
				string ss = cdsso.FilterWhere;

				//此处的DocType用来进行区分客户化项目不过唯一性的取值问题
				cdsso.FilterWhere = ss + "and  doctype='" + SqlText(DocType) + "'" + " and(" + cdid + ")";

				// checkDocDS is set only when the card read returned rows; otherwise the caller's
				// value stays unchanged.
				checkDocDS = domainDao.select(panSession, cdsso);
				checkDocDS.Tables[0].TableName = "AD_CheckDoc";
			}
		}

		/// <summary>
		/// General paged read that also returns the paging counters; start and last both zero mean
		/// an unpaged read.
		/// </summary>
		public void ReadReturnTotalDataSet(PanSession panSession, ReadDTO paramXml, ref DataTable CardWindowDataSet, ref string TreeXml, decimal start, decimal last, ref string ThisStart, ref string ThisCount, ref string TotalCount)
		{
			DataSet ds;
			ReadParameter rp = new ReadParameter(paramXml);
			SimpleSqlObject sso = new SimpleSqlObject(rp);
			if (VelnoNor.Utils.ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.SqlServer && rp.getCard() != null) {
				PanCard tcard = rp.getCard();
                // As in ReadLimitedDataReturnTotalDataSet, the order is moved into row_number();
                // with no order given, the card's id field is used.
                sso.AppendRowNumberClause(", row_number() over(" + (StringProecss.IsNullOrBlank(sso.AfterWhereClause) ? "order by " + tcard.Name + "." + tcard.IdField.Name : sso.AfterWhereClause) + ") as tempRowNumber");
				sso.AfterWhereClause = "";
			}
			if (start == 0 && last == 0)
			{
				ds = domainDao.select(panSession, sso);
			}
			else
			{
				ds = domainDao.select(panSession, sso, start, last);
			}
			if (ds == null)
			{
				throw new Exception("授权限制");
			}
			// The counters are read for both the paged and the unpaged path, so the DAO must set
			// them in both.
			ThisStart = ds.ExtendedProperties["ThisStart"].ToString();
			ThisCount = ds.ExtendedProperties["ThisCount"].ToString();
			TotalCount = ds.ExtendedProperties["TotalCount"].ToString();
			if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && sso.EncryptFields.Count > 0)
			{
				ds = FieldDecrypt(ds, sso.EncryptFields);
			}
			CardWindowDataSet = ds.Tables[0];
			//取得树的SQL
			string TreeSqlFieldCtName = rp.getTreeXml;
		}

		/// <summary>
		/// Reads one return value as text: null becomes an empty string and a DateTime becomes
		/// yyyy-MM-dd HH:mm:ss.
		/// </summary>
		public string ReadRV(PanSession panSession, ReturnValueDTO rvParamXml)
		{
			ReadRVParameter rv = new ReadRVParameter(rvParamXml);
			SimpleSqlObject sso = new SimpleSqlObject(rv);
			object obj = domainDao.selectScalar(panSession, sso);
			if (obj == null)
			{
				return "";
			}
			else if (obj is DateTime)
			{
				return ((DateTime)obj).ToString("yyyy-MM-dd HH:mm:ss");
			}
			else
				return obj.ToString();
		}

		/// <summary>
		/// Loads a single domain object by card and id through the DAO.
		/// </summary>
		public AbstractDomainObject Select(PanSession panSession, String cardName, decimal recordId)
		{
			Type cardType = VelnoNor.Utils.DomainObjectUtil.GetCardType(cardName);
			if (cardType == null)
			{
				throw new ArgumentException("Not Exist This Card:" + cardName);

			}
			return domainDao.get(panSession, cardType, recordId);
		}

		/// <summary>
		/// Updates each row by id and counts only rows whose record exists and whose DAO update
		/// returns "00".
		/// </summary>
		public int Update(PanSession panSession, string cardname, List<NameValueCollection> dataList)
		{
			if (string.IsNullOrEmpty(cardname))
			{
				return 0;
			}
			PanCard card = PanCardStructure.GetCardByName(cardname);
			if (card == null)
			{
				LOG.Error("DomainObject don't contain the card:" + cardname);
				throw new Exception("错误");
			}
			Type cardType = VelnoNor.Utils.DomainObjectUtil.GetCardType(cardname);
			if (cardType == null)
			{
				throw new ArgumentException("Not Exist This Card:" + cardname);
			}
			int count = 0;
			foreach (NameValueCollection data in dataList)
			{
				AbstractDomainObject domainObject = Spring.Util.ObjectUtils.InstantiateType(cardType) as AbstractDomainObject;
				IObjectWrapper objWrapper = new ObjectWrapper(domainObject);
				// Every row must carry the card's id field with a decimal value, or parsing
				// throws.
				decimal Key = decimal.Parse(data[card.IdField.Name].ToString());
				domainObject = domainDao.get(panSession, domainObject.GetType(), Key);
				// Rows whose record is not found are skipped without an error.
				if (domainObject != null)
				{
					domainObject.setValue(data);
					if (domainDao.update(panSession, domainObject) == "00")
					{
						count++;
					}
				}
			}
			return count;

		}

		/// <summary>
		/// Updates one record and returns its id, or 0 when the card name or data is empty or the
		/// record does not exist.
		/// </summary>
		public decimal UpdateSingle(PanSession panSession, string cardname, NameValueCollection data)
		{
			if (String.IsNullOrEmpty(cardname) || data.Count < 1)
			{
				return 0;
			}
			PanCard card = PanCardStructure.GetCardByName(cardname);
			if (card == null)
			{
				LOG.Error("DomainObject don't contain the card:" + cardname);
				throw new Exception("错误");
			}
			Type cardType = VelnoNor.Utils.DomainObjectUtil.GetCardType(cardname);
			if (cardType == null)
			{
				throw new ArgumentException("Not Exist This Card:" + cardname);
			}
			AbstractDomainObject domainObject = Spring.Util.ObjectUtils.InstantiateType(cardType) as AbstractDomainObject;
			decimal Key = decimal.Parse(data.Get(card.IdField.Name));
			domainObject = domainDao.get(panSession, domainObject.GetType(), Key);
			if (domainObject == null)
			{
				return 0;
			}
			// The loaded object is bound to the card before the new values are applied.
			domainObject.SetCard(card);
			domainObject.setValue(data);
			// The DAO's update result is not checked, so the id is returned whenever the record
			// was found.
			domainDao.update(panSession, domainObject);
			return Key;
		}

		/// <summary>
		/// Defaults to RepeatableRead; the setter accepts the enum member names as text.
		/// </summary>
		private IsolationLevel _DriveWorkFlowTransIsolationLevel = IsolationLevel.RepeatableRead;
		//flow 多个表的时候，此处可用于设置执行sql的隔离级别
		public string DriveWorkFlowTransIsolationLevel {
			get {
				return _DriveWorkFlowTransIsolationLevel.ToString();
			}
			set {
				// An empty string leaves the level unchanged; an unknown name makes Enum.Parse
				// throw.
				if (value != "") {
					_DriveWorkFlowTransIsolationLevel = (IsolationLevel)Enum.Parse(typeof(IsolationLevel), value);
				}
			}
		}

		#endregion

		/// <summary>
		/// Returns two lists for a tree level: TreeIdNodeList with each node's id, card and record,
		/// and TreeShowNodeList with the display text read from each node form's card.
		/// </summary>
		public Dictionary<string, object> GetTreeChildNodes(PanSession panSession, string ParentNodeId, string TreeWindowName)
		{
			Dictionary<string, object> returnDic = new Dictionary<string, object>();
			PanTreeWindow tw = PanOtherWindowStructure.GetTreeWindowByName(TreeWindowName);
			string treeCardName = tw.Tree.Card.Name;
			// A blank parent id asks for the root level, where ParentId is null.
			DataTable treeDT = GetCardData(panSession, treeCardName, StringProecss.IsNullOrBlank(ParentNodeId) ? "ParentId is null" : "ParentId = " + SqlNumber(ParentNodeId));
			List<Dictionary<string, string>> TreeIdNodeList = new List<Dictionary<string, string>>();
			Dictionary<string, string> oneDic = null;
			foreach (DataRow dr in treeDT.Rows) {
				oneDic = new Dictionary<string, string>();
				oneDic.Add("NodeId", dr["Id"].ToString());
				oneDic.Add("CardName", dr["CardName"].ToString());
				oneDic.Add("RecordId", dr["RecordId"].ToString());
				TreeIdNodeList.Add(oneDic);
			}
			returnDic.Add("TreeIdNodeList", TreeIdNodeList);

			List<Dictionary<string, string>> TreeShowNodeList = new List<Dictionary<string, string>>();
			foreach (PanNodeForms nodeForm in tw.NodeForms) {
				PanCardWindow cardWindow = nodeForm.CardWindow;
				PanCard card = cardWindow.Card;
				PanCardField idField = card.IdField;
				PanCardField showField = nodeForm.DispUnit.CardField;
				PanSelect panSelect = nodeForm.Select;
				PanFilter panFilter = nodeForm.Filter;
				ReadParameter rp = new ReadParameter(CreateSelectSqlParamXmlDoc(cardWindow, panSelect, panFilter));
				SimpleSqlObject sso1 = new SimpleSqlObject(rp);
				// Collects the record ids of the tree nodes that belong to this node form's card.
				ArrayList nodeIds = VelnoNor.Utils.CommonHelper.FilterDataReturnList(treeDT, "RecordId", "CardName = '" + card.Name + "'");
				if (nodeIds != null) {
					// Ids are queried in pages of 100; for 250 ids that is 3 pages covering ids
					// 1–100, 101–200 and 201–250, counted from 1.
					int PageCount = (int)Math.Ceiling(nodeIds.Count / (double)100);
					for (int PageIndex = 0; PageIndex < PageCount; PageIndex++) {
						StringBuilder sb = new StringBuilder();
						string idsStr = "";
						for (int j = (PageIndex * 100) + 1; j <= (PageIndex * 100) + 100; j++) {
							if (j > nodeIds.Count) {
								break;
							}
							sb.Append(nodeIds[j - 1].ToString() + ",");
						}
						if (sb.ToString().Length > 0) {
							idsStr = sb.ToString().Substring(0, sb.ToString().Length - 1);
							// Replaces the filter on every page, so each query holds only that
							// page's ids.
							sso1.FilterWhere = "and " + card.Name + "." + card.IdField.Name + " in (" + idsStr + ")";
							DataTable showDT = DomainDao.select(panSession, sso1).Tables[0];
							foreach (DataRow dr in showDT.Rows) {
								oneDic = new Dictionary<string, string>();
								oneDic.Add("RecordId", dr[idField.Name].ToString());
								oneDic.Add("CardName", card.Name);
								oneDic.Add("ShowValue", dr[showField.Name].ToString());
								TreeShowNodeList.Add(oneDic);
							}
						}
					}
				}
			}
			returnDic.Add("TreeShowNodeList", TreeShowNodeList);
			return returnDic;
		}

		/// <summary>
		/// Builds a read request from a card window: its select, the node's filter, the select's
		/// default filter, encrypted fields, the window's order and the fields that need data
		/// permissions.
		/// </summary>
		private ReadDTO CreateSelectSqlParamXmlDoc(PanCardWindow cardWindow, PanSelect select, PanFilter filter)
		{
			ReadDTO paramXml = new ReadDTO();
			PanCard CardOfControl = cardWindow.Card;
			paramXml.Select = new AlveLix.BaseElementDTO(select.ID, select.BelongTo.ToString());
			paramXml.Filter = new ReturnValueDTOList();
			AlveLix.ReturnValueDTO selectFilter = new AlveLix.ReturnValueDTO();
			selectFilter.ID = filter.ID;
			selectFilter.BelongTo = filter.BelongTo.ToString();
			// The node's filter goes in first and the select's default filter second; both are
			// applied.
			paramXml.Filter.Add(selectFilter);
			PanFilter selectDefaultFilter = select.Filter;
			AlveLix.ReturnValueDTO selectDefaultFilterDto = new AlveLix.ReturnValueDTO();
			selectDefaultFilterDto.ID = selectDefaultFilter.ID;
			selectDefaultFilterDto.BelongTo = selectDefaultFilter.BelongTo.ToString();
			paramXml.Filter.Add(selectDefaultFilterDto);
			foreach (PanCardField field in CardOfControl.CardFields) {
				if (field.DoesEncrypt) {
					paramXml.EncryptFields.Add(field.Name);
				}
			}
			// The window's order is referenced by its id with type "CardWindow", and only when it
			// defines order fields.
			if (cardWindow.OrderByField != null && cardWindow.OrderByField.Count > 0) {//自己处理orderby
				OrderByDTO currentOrderBy = new OrderByDTO();
				currentOrderBy.ID = cardWindow.ID;
				currentOrderBy.BelongTo = cardWindow.BelongTo.ToString();
				currentOrderBy.Type = "CardWindow";
				paramXml.OrderBy = currentOrderBy;
			}

			foreach (PanDispUnit disp in cardWindow.DispUnits) {
				PanCardField field = disp.CardField;
				// A field takes part in data permissions if either the field or its display unit
				// asks for it; it is named as Card.Field.
				if (field != null && (field.UseDataPurview || disp.UseDataPurview)) {
					paramXml.DataPurviewFields.Add(CardOfControl.Name + "." + field.Name);
				}
			}
			return paramXml;
		}

		/// <summary>
		/// Setter injection for the authority service stub.
		/// </summary>
		public void setAuthorityService(IAuthorityServiceStub authorityServiceStub)
		{
			this.authorityServiceStub = authorityServiceStub;
		}

		/// <summary>
		/// Setter injection for the pan service stub.
		/// </summary>
		public void setPanService(IPanServiceStub panServiceStub)
		{
			this.panServiceStub = panServiceStub;
		}

		/// <summary>
		/// Doubles single quotes for text pasted into a quoted SQL literal; null stays null.
		/// </summary>
		private static string SqlText(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Parses as an invariant-culture decimal and prints it back, so only a number reaches the
		/// SQL. Example: "1,234.50" becomes "1234.50"; non-numeric text throws FormatException.
		/// </summary>
		private static string SqlNumber(string value)
		{
			return decimal.Parse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
