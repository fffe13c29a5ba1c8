/*
 * Loads model definitions stored as XML in database tables into the in-memory model structures.
 * Each public entry point picks a table and a structure loader. LoadModel then runs one query,
 * parses each row's ModelXml into an XmlDocument and hands it to that loader. The DomainDao is
 * fetched from the Spring application context on first use and kept in _domainDao. The result is
 * true only when at least one row came back and every loader call returned true.
 */
using System;
using System.Data;
using System.Xml;
using SelvaNo;
using VelnoNor.DAL;
using VelnoNor.Service;

namespace VelnoNor.Server
{
    /// <summary>
    /// 从数据库加载模型：AD_CardWindow / AD_SheetWindow / AD_DocType 每行一个模型，ModelXml 为其元素（格式同 PanCardWindow.xml、PanOtherWindow.xml、PanRole.xml）
    /// </summary>
    public class ModelService : IModelService
    {
        private IDomainDao _domainDao;
        private IDomainDao domainDao
        {
            get
            {
                if (_domainDao == null)
                {
                    _domainDao = ServiceObjectFactory.ApplicationContext.GetObject("DomainDao") as IDomainDao;
                }
                return _domainDao;
            }
        }

        public bool initCardWindowFromDB()
        {
            // A null name leaves out the where clause, so every row of AD_CardWindow is loaded.
            return initCardWindowFromDB(null);
        }

        public bool initCardWindowFromDB(string cardWindowName)
        {
            return LoadModel("AD_CardWindow", cardWindowName, PanCardWindowStructure.LoadPanCardWindow);
        }

        public bool initSheetWindowFromDB(string sheetWindowName)
        {
            return LoadModel("AD_SheetWindow", sheetWindowName, PanOtherWindowStructure.LoadPanOtherWindow);
        }

        public bool LoadDocTypeFormDB()
        {
            return LoadModel("AD_DocType", null, PanRoleStructure.LoadPanRole);
        }

        /// <summary>
        /// 读取模型表中的行（name 为空时全部），逐行把模型XML交给结构的加载；无行时返回 false
        /// </summary>
        private bool LoadModel(string tableName, string name, Func<XmlDocument, bool> load)
        {
            // Name is trimmed and its single quotes are doubled before it goes into the SQL
            // literal, so a'b becomes where Name='a''b'.
            string sql = "select ModelXml from " + tableName + (name == null ? "" : " where Name='" + name.Trim().Replace("'", "''") + "'");
            DataTable dt = domainDao.selectSqlWithoutCheck(sql).Tables[0];
            bool loaded = dt.Rows.Count > 0;
            foreach (DataRow row in dt.Rows)
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external entities and DTDs named in the stored XML are not
                // fetched while parsing.
                doc.XmlResolver = null;
                doc.LoadXml(row[0].ToString());
                // load(doc) is evaluated before && so every row still reaches its loader after an
                // earlier failure; swapping the operands would skip loading once the result turned
                // false.
                loaded = load(doc) && loaded;
            }
            return loaded;
        }
    }
}
