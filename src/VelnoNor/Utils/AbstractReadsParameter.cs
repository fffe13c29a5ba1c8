/*
 * Declares what every read-parameter builder must supply: a card, the pieces of a generated SQL
 * query (select, from, where and a trailing clause), its bound parameters, the tables it uses,
 * outer-join conditions kept apart from the from clause, and field lists for encryption and
 * data-purview checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using SelvaNo.Base;
using Common.Logging;
using AlveLix;
using SelvaNo;
using Spring.Context;
using Spring.Data.Common;

namespace VelnoNor.Utils
{
    public abstract class AbstractReadsParameter
    {
        public abstract string getAfterWhereClause();
        public abstract PanCard getCard();
        public abstract List<String> getDataPurviewFields();
        public abstract IDbParameters getDbParameters();
        public abstract List<String> getEncryptFields();
        public abstract string getFromClause();
        public abstract string getSelectClause();
        public abstract string getSqlClause();
        public abstract StringCollection getSqlTables();
        public abstract StringCollection getTableJoint();
        public abstract string getWhereClause();
    }
}
