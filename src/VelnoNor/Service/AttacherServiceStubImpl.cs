/*
 * Soft-deletes and inserts rows in the attacher table through a domain DAO taken from the
 * application context. Deletes never remove rows; they set discard to 'Y'. Each insert reads the
 * next id from the ad_sequence row named attacher, inserts the row with discard 'N', then adds one
 * to that counter. A static lock keeps that read, insert and increment sequence from interleaving
 * between threads in this process. SQL text is picked per database dialect (Oracle uses ':'
 * placeholders, others '@'), and timestamps are stored as "yyyy-MM-dd HH:mm:ss" strings.
 */
#region

using System.IO;
using VelnoNor.CA;
using VelnoNor.DAL;
using VelnoNor.Utils;
using Spring.Data.Common;
using System;
using System.Data;
using System.Web.SessionState;
	using AlveLix;

#endregion

namespace VelnoNor.Service
{
	/// <summary>
	/// Every method runs its SQL through the lazily resolved domainDao and, for parameterised
	/// statements, through the dialect from DBDialect.
	/// </summary>
	public class AttacherServiceStubImpl : IAttacherServiceStub
	{
		#region Dao

		/// <summary>
		/// Cache for the domainDao property; null until first use.
		/// </summary>
		IDomainDao _domainDao;

		/// <summary>
		/// Static, so it is shared by every instance and serialises both InsertAttacher overloads
		/// against each other.
		/// </summary>
		private static readonly object _sequenceLock = new object();

	    private VelnoNor.Utils.IDbDialect _DBDialect = null;
        /// <summary>
        /// 不同数据库类型的参数语法定义
        /// </summary>
        private VelnoNor.Utils.IDbDialect DBDialect
        {
            get
            {
                if (_DBDialect == null)
                {
                    // Resolved once per instance and reused, so later calls skip the ParamUtil
                    // lookup.
                    _DBDialect = VelnoNor.Utils.ParamUtil.getDbDialect();
                }
                return _DBDialect;
            }
        }

		private VelnoNor.DAL.IDomainDao domainDao
		{
			get
			{
				if (null == _domainDao)
				{
					// Looks up the object registered as "DomainDao"; because of the 'as' cast, an
					// object of another type leaves the field null.
					_domainDao = ServiceObjectFactory.ApplicationContext.GetObject("DomainDao") as VelnoNor.DAL.IDomainDao;
				}
				return _domainDao;
			}
		}

		#endregion

		#region 附件管理

		/// <summary>
		/// 删除附件的记录
		/// </summary>
		/// <param name="panSession"></param>
		/// <param name="accessoryID"></param>
		public int DeleteAccessory(AlveLix.PanSession panSession, decimal accessoryID)
		{
			// Marks the row as discarded instead of deleting it, and returns whatever count
			// exec_sql reports.
			string strSql = "update attacher set discard ='Y' where id=" + accessoryID.ToString();
			return domainDao.exec_sql(panSession, strSql);
		}


		public int DeleteFromAttacher(AlveLix.PanSession panSession,
			string CardName, string DateMark, string FileName)
		{
			string dbparam;
			// Parses and re-formats with the same pattern, so DateMark must match "yyyy-MM-dd
			// HH:mm:ss" exactly or ParseExact throws FormatException before any SQL runs.
			string DateMarkFileNameString =
				DateTime.ParseExact(DateMark, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture).
					ToString("yyyy-MM-dd HH:mm:ss");
			// Only the placeholder prefix differs between the two statements; the parameter names
			// below must match them.
			if ((DBDialect.ServiceDBType) == PanDataBaseType.Oracle)
			{
				dbparam = "update attacher set discard='Y' where lower(cardname)=:CardName and lower(docname)=:FileName and datemark=:DateMark";
			}
			else
			{
				dbparam = "update attacher set discard='Y' where lower(cardname)=@CardName and lower(docname)=@FileName and datemark=@DateMark";
			}

			IDbParameters Parms = ParamUtil.getDbParameters();
			// Values are lower-cased to match lower(column) in the WHERE clause, so "Report.PDF"
			// finds a row stored as "report.pdf".
			Parms.Add("CardName", DbType.String).Value = CardName.ToLower();
			Parms.Add("FileName", DbType.String).Value = FileName.ToLower();
			Parms.Add("DateMark", DbType.String).Value = DateMarkFileNameString;

			return domainDao.exec_sqlwithParam(panSession, dbparam, Parms);
		}


		public int InsertAttacher(AlveLix.PanSession panSession,
			string DirectoryID, string FileName, string FilterValue, string FilterType)
		{
		    string dbparam;
		    // Stamped with the current local time, taken before the lock is entered.
		    String DateMarkFileNameString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

			lock (_sequenceLock)
			{
			string strSql = "select currentnext from ad_sequence where lower(name)='attacher'";
			// The current counter value becomes the new row's id; the counter is only advanced
			// after the insert.
			object objCurrentNext = domainDao.selectScalar(panSession, strSql);
			
			// Includes the leading dot, so "plan.docx" gives ".docx"; a name with no extension
			// gives an empty string.
			string doctype = Path.GetExtension(FileName);

		    if ((DBDialect.ServiceDBType)== PanDataBaseType.Oracle)
		    {
		        dbparam = "insert into attacher(id,docname,doctype,datemark,uploadusercode_xid,filtervalue,filtertype,discard,directoryName_xid) values(:currentNext,:FileName ,:doctype ,:DateMarkFileNameString ,:UserID ,:FilterValue ,:FilterType,:Discard,:Directory_xID)";
		    }
		    else
		    {
		        dbparam = "insert into attacher(id,docname,doctype,datemark,uploadusercode_xid,filtervalue,filtertype,discard,directoryName_xid) values(@currentNext,@FileName ,@doctype ,@DateMarkFileNameString ,@UserID ,@FilterValue ,@FilterType,@Discard,@Directory_xID)";
		    }

            IDbParameters Parms = ParamUtil.getDbParameters();


            Parms.Add("currentNext", DbType.Decimal).Value = objCurrentNext;
            Parms.Add("FileName", DbType.String).Value = FileName;
            Parms.Add("doctype", DbType.String).Value = doctype;
            Parms.Add("DateMarkFileNameString", DbType.String).Value = DateMarkFileNameString;
            Parms.Add("UserID", DbType.String).Value = panSession.UserID;
            Parms.Add("FilterValue", DbType.String).Value = FilterValue;
            Parms.Add("FilterType", DbType.String).Value = FilterType;
            Parms.Add("Discard", DbType.String).Value = "N";
            // This overload fills directoryName_xid and leaves cardname and recordid out of the
            // insert.
            Parms.Add("Directory_xID", DbType.String).Value = DirectoryID;

			int result = domainDao.exec_sqlwithParam(panSession, dbparam, Parms);
			// Runs only after the insert returns; if the insert throws, the counter stays
			// unchanged and the same id is read next time.
			strSql = "update ad_sequence set currentnext=currentnext+1 where lower(name)='attacher'";
			domainDao.exec_sql(panSession, strSql);

			return result;
			}
		}

		/// <summary>
		/// Ties the attachment to a card and record instead of a directory, using a caller-supplied
		/// timestamp.
		/// </summary>
		public int InsertAttacher(
			AlveLix.PanSession panSession, string CardName, string RecordID, string DateMark, string FileName,
			string FilterValue, string FilterType)
		{
		    string dbparam;
		    // Same strict round-trip as in DeleteFromAttacher, so both methods store and compare
		    // identically formatted strings.
		    string DateMarkFileNameString =
				DateTime.ParseExact(DateMark, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture).
					ToString("yyyy-MM-dd HH:mm:ss");

		    lock (_sequenceLock)
		    {
		    string strSql = "select currentnext from ad_sequence where lower(name)='attacher'";
			object objCurrentNext = domainDao.selectScalar(panSession, strSql);


			string doctype = Path.GetExtension(FileName);

		    if ((DBDialect.ServiceDBType) == PanDataBaseType.Oracle)
		    {
                dbparam = "insert into attacher(id,cardname,recordid,docname,doctype,datemark,uploadusercode_xid,filtervalue,filtertype,discard) values(:currentNext,:CardName,:RecordID ,:FileName ,:doctype ,:DateMarkFileNameString ,:UserID ,:FilterValue ,:FilterType,:Discard)"; 
		    }
		    else
		    {
                dbparam = "insert into attacher(id,cardname,recordid,docname,doctype,datemark,uploadusercode_xid,filtervalue,filtertype,discard) values(@currentNext,@CardName,@RecordID ,@FileName ,@doctype ,@DateMarkFileNameString ,@UserID ,@FilterValue ,@FilterType,@Discard)";
		    }

            IDbParameters Parms = ParamUtil.getDbParameters();


            Parms.Add("currentNext", DbType.Decimal).Value = objCurrentNext;
            Parms.Add("CardName", DbType.String).Value = CardName;
            Parms.Add("RecordID", DbType.String).Value = RecordID;
            Parms.Add("FileName", DbType.String).Value = FileName;
            Parms.Add("doctype", DbType.String).Value = doctype;
            Parms.Add("DateMarkFileNameString", DbType.String).Value = DateMarkFileNameString;
            Parms.Add("UserID", DbType.String).Value = panSession.UserID;
            Parms.Add("FilterValue", DbType.String).Value = FilterValue;
            Parms.Add("FilterType", DbType.String).Value = FilterType;
            Parms.Add("Discard", DbType.String).Value = "N";

			// Insert and counter update follow the same order and reasons as in the directory
			// overload.
			int result = domainDao.exec_sqlwithParam(panSession, dbparam, Parms);
			strSql = "update ad_sequence set currentnext=currentnext+1 where lower(name)='attacher'";
			domainDao.exec_sql(panSession, strSql);

			return result;
		    }
		}

		#endregion
	}
}
