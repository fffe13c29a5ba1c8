/*
 * Builds a parameterised SQL query that computes one configured return value described by a
 * ReturnValueDTO. init resolves the return-value element and selects its expression. It binds the
 * element's own parameters and then its filter's parameters into one shared builder, and builds
 * the from and where clauses from the filter. The class reports no card and no encrypted fields.
 * The parameterless constructor builds nothing, leaving every clause and the parameters null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using SelvaNo.Base;
using Common.Logging;
using SelvaNo;
using Spring.Context;
using Spring.Data.Common;
using AlveLix;

namespace VelnoNor.Utils
{
    public class ReadRVParameter : AbstractReadsParameter
    {
        private List<String> _DataPurviewFields;
        private IDbDialect dbDialect;
        private IDbParameters dbParameters;
        private string fromClause;
        private string selectClause;
        private StringCollection sqlTables;
        private StringCollection TableJoint;
        private string whereClause;
        private ReturnValueDTO returnValueDTO;
        private readonly static ILog LOG = LogManager.GetLogger(typeof(ReadRVParameter));

        public ReadRVParameter()
        {
            sqlTables = new StringCollection();
            TableJoint = new StringCollection();
            dbDialect = ParamUtil.getDbDialect();
            _DataPurviewFields = new List<string>();
        }

        public ReadRVParameter(ReturnValueDTO returnValueDTO)
        {

            sqlTables = new StringCollection();
            TableJoint = new StringCollection();
            dbDialect = ParamUtil.getDbDialect();
            _DataPurviewFields = new List<string>();
            this.returnValueDTO = returnValueDTO;
            // init depends on the DTO and dialect set just above.
            init();
        }


        public override string getAfterWhereClause()
        {
            return "";
        }

        public override PanCard getCard()
        {
            // A return value is not tied to a card, so this always returns null.
            return null;
        }

        public override List<string> getDataPurviewFields()
        {
            return _DataPurviewFields;
        }

        public override IDbParameters getDbParameters()
        {
            return dbParameters;
        }

        public override List<string> getEncryptFields()
        {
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

        private void init()
        {
            string returnValueID = returnValueDTO.ID;
            string returnValueBelongTo = returnValueDTO.BelongTo;
            StringBuilder select = new StringBuilder(dbDialect.Select);

            var returnValueSql = (PanReturnValue)(ParamUtil.getPanElement(returnValueBelongTo, returnValueID));
            // If the element is missing, the error is logged and init returns without throwing,
            // leaving the clauses and dbParameters null.
            if (returnValueSql == null)
            {
                ReadRVParameter.LOG.Error((object)"模型中没有此ID的元素",
                    new Exception("模型中没有此ID的元素"));
                return;
            }
            selectClause = dbDialect.Select;
            if (String.IsNullOrEmpty(returnValueSql.Expression))
            {
                // An empty expression selects an empty string literal, so the query still returns
                // one column.
                selectClause += "''";
            }
            else
            {
                selectClause += returnValueSql.Expression;
            }
            selectClause = ParamUtil.replaceParams(new StringBuilder(selectClause), 0);
            IDbParametersBuilder paramsBuilder = ParamUtil.getDbParametersBuilder();
            // The return value's own parameters are bound before the filter's, both into the same
            // paramsBuilder.
            ParamUtil.setParams(returnValueSql.Params, returnValueDTO.ParameId2Value, paramsBuilder);
            PanFilter filters = returnValueSql.Filter;
            if (filters.FromTables.Count == 0)
            {
                // fromClause is still null here. C# concatenation treats null as empty, so the
                // result is just the dialect's NullFromClause. The dialect's placeholder table, if
                // it has one, is also recorded in sqlTables.
                fromClause += dbDialect.NullFromClause;
                if (dbDialect.NullFromTable != null)
                {
                    sqlTables.Add(dbDialect.NullFromTable);
                }
            }
            else
            {
                fromClause = " from ";
                foreach (string fromTable in filters.FromTables)
                {
                    fromClause += CommonHelper.MoveString(fromTable) + ",";
                    sqlTables.Add(fromTable);
                    // The join loop runs once per table, but the Contains check adds each join
                    // only once.
                    foreach (string item in filters.LeftOuterJoins)
                    {
                        if (!TableJoint.Contains(item))
                        {
                            TableJoint.Add(item);
                        }
                    }
                }

                fromClause = fromClause.Remove(fromClause.Length - 1, 1);

            }

            StringBuilder Where = new StringBuilder();
            // The filter's values come from returnValueDTO.Filter, separate from the DTO's own
            // ParameId2Value used for the expression parameters.
            ParamUtil.setWhereAndParams(filters, returnValueDTO.Filter.ParameId2Value, paramsBuilder, Where);
            whereClause = Where.ToString();
            dbParameters = paramsBuilder.GetParameters();
        }
    }
}
