/*
 * Builds the SQL pieces for reading a card through its own select definition, with no bound
 * parameters. The constructor checks the card, builds the select list, then builds the from and
 * where clauses from that select's tables and filter. The order matters because the select step
 * stores the table list that the second step reads. Joins from the card's filter go into
 * TableJoint rather than the from clause, and getSqlClause joins select, from and where with
 * spaces.
 */
using System;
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
    public class ReadCommonParameter : AbstractReadsParameter
    {
        private List<String> _DataPurviewFields;
        private List<String> _EncryptFields;
        private string _SumXml;
        private PanCard CurrentCard;
        private IDbDialect dbDialect;
        private string fromClause;
        private string selectClause;
        private StringCollection selectFromTables;
        private StringCollection sqlTables;
        private StringCollection TableJoint;
        private string TreeXml;
        private string whereClause;


        public ReadCommonParameter(PanCard panCard)
        {
            selectClause = String.Empty;
            fromClause = " from ";
            whereClause = String.Empty;
            TableJoint = new StringCollection();
            _EncryptFields = new List<string>();
            dbDialect = ParamUtil.getDbDialect();
            _DataPurviewFields = new List<string>();
            // A null card throws here, before either init step touches CurrentCard.
            if (panCard == null)
                throw new Exception("PanCard is null");
            CurrentCard = panCard;
            sqlTables = new StringCollection();
            // initSelectClause must run first: it sets selectFromTables, which
            // initFromAndWhereClause reads.
            initSelectClause();
            initFromAndWhereClause();
        }

        public override string getAfterWhereClause()
        {
            return "";
        }

        public override PanCard getCard()
        {
            return CurrentCard;
        }

        public override List<string> getDataPurviewFields()
        {
            return _DataPurviewFields;
        }

        public override IDbParameters getDbParameters()
        {
            // Returns null because this builder adds no parameters, so callers must handle a null
            // collection.
            return null;
        }

        public override List<string> getEncryptFields()
        {
            // Returns a new empty list on every call; _EncryptFields is not what is returned.
            return new List<string>();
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
            // TableJoint is not part of this string; callers get the join conditions through
            // getTableJoint.
            return this.getSelectClause() + " " + this.getFromClause() + " " + this.getWhereClause();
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

        /// <summary>
        /// 根据字段中的加密属性设置加密字段,上下文中currentCard，encryptFields都有值
        /// </summary>
        void initEncryptFields()
        {
            List<string> encryptFields = new List<string>();
            // Collects the names of fields flagged DoesEncrypt, but only when the card reports
            // HasEncryptField.
            if (CurrentCard.HasEncryptField)
            {
                foreach (PanCardField field in CurrentCard.CardFields)
                {
                    if (field.DoesEncrypt)
                    {
                        encryptFields.Add(field.Name);
                    }
                }

            }
            this._EncryptFields = encryptFields;
        }

        /// <summary>
        /// 装载From和Where子Sql，上下文中selectFromTables存放待装载的所有表，currentCard是分析的上下文相关的Card
        /// </summary>
        private void initFromAndWhereClause()
        {
            // With no select filter the table list is null and is treated as empty.
            foreach (string fromTable in selectFromTables ?? new StringCollection())
            {
                sqlTables.Add(fromTable);
                // Each table is followed by a comma, and the Remove below drops the last
                // character, so " from A,B," becomes " from A,B".
                fromClause += CommonHelper.MoveString(fromTable) + ",";
            }

            fromClause = fromClause.Remove(fromClause.Length - 1, 1);

            //别忘记了窗口本身也可能配有过滤条件
            if (CurrentCard.Select != null && CurrentCard.Select.Filter != null)
            {
                foreach (string item in CurrentCard.Select.Filter.LeftOuterJoins)
                {
                    if (!TableJoint.Contains(item))
                    {
                        TableJoint.Add(item);
                    }
                }

                string cardFilter = CurrentCard.Select.Filter.Filter;
                // " where 1=1" lets the card filter be appended with " and " whether or not it is
                // empty. A card without a select filter keeps an empty where clause.
                whereClause = " where 1=1" + (cardFilter == "" ? "" : " and " + cardFilter);
            }
        }

        /// <summary>
        /// 装载Select子Sql，上下文中currentCard是分析的上下文相关的Card
        /// </summary>
        private void initSelectClause()
        {
            StringBuilder select = new StringBuilder(dbDialect.Select);
            PanSelect selectSql = CurrentCard.Select;
            if (selectSql != null)
            {
                foreach (string fieldSelect in selectSql.SelectField)
                {
                    select.Append(fieldSelect).Append(",");
                }
                // Drops the trailing comma, so fields a.ID and a.Name give the dialect's select
                // prefix followed by "a.ID,a.Name".
                selectClause = select.ToString(0, select.Length - 1);
                if (selectSql.Filter != null)
                    selectFromTables = selectSql.Filter.FromTables;
            }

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
