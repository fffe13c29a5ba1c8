// Stand-in for ODP.NET (Oracle.ManagedDataAccess) over Npgsql: runs SQL text (translated by OracleSql) and stored
// procedures. A procedure is a PostgreSQL function called with its IN parameters in order; its OUT parameters come back
// as the columns of the row it returns (by name, else by position), and each refcursor in that row (an OUT parameter or an
// implicit result) is fetched as one result set.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection _parameters = new OracleParameterCollection();

        public OracleCommand()
        {
            // ODP.NET starts CommandTimeout at 0, meaning no limit. This stub starts it at 30
            // seconds and passes it to every Npgsql command it creates.
            CommandTimeout = 30;
            CommandType = CommandType.Text;
        }

        public OracleCommand(string cmdText, OracleConnection conn) : this()
        {
            CommandText = cmdText;
            Connection = conn;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new OracleConnection Connection { get; set; }
        public new OracleTransaction Transaction { get; set; }
        public new OracleParameterCollection Parameters { get { return _parameters; } }

        protected override DbConnection DbConnection { get { return Connection; } set { Connection = (OracleConnection)value; } }
        protected override DbTransaction DbTransaction { get { return Transaction; } set { Transaction = (OracleTransaction)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }
        protected override DbParameter CreateDbParameter() { return new OracleParameter(); }
        /// <summary>
        /// Cancel does nothing in this stub, whereas in ODP.NET it tries to stop the running
        /// command.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }

        public new OracleDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }
        public new OracleDataReader ExecuteReader(CommandBehavior behavior) { return (OracleDataReader)ExecuteDbDataReader(behavior); }

        public override int ExecuteNonQuery()
        {
            if (CommandType == CommandType.StoredProcedure)
            {
                using (ExecuteDbDataReader(CommandBehavior.Default)) return -1;
            }
            try { return NewCommand(OracleSql.Translate(CommandText), true).ExecuteNonQuery(); }
            catch (NpgsqlException e) { throw new OracleException(e); }
        }

        public override object ExecuteScalar()
        {
            using (DbDataReader r = ExecuteDbDataReader(CommandBehavior.Default))
                return r.Read() ? r.GetValue(0) : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            try
            {
                if (CommandType != CommandType.StoredProcedure)
                    return new OracleDataReader(NewCommand(OracleSql.Translate(CommandText), true).ExecuteReader(behavior), null);
                return ExecuteProcedure(behavior);
            }
            catch (NpgsqlException e) { throw new OracleException(e); }
        }

        private NpgsqlCommand NewCommand(string sql, bool withParameters)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, Connection.Inner, Transaction == null ? null : Transaction.Inner);
            cmd.CommandTimeout = CommandTimeout;
            // Text commands bind by name (BareName) and send only Input and InputOutput
            // parameters. ODP.NET binds by position by default and fills the OUT parameters of an
            // anonymous block, but here the output parameters of a text command get no value.
            if (withParameters)
                foreach (OracleParameter p in _parameters)
                    if (p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput)
                        cmd.Parameters.Add(p.ToNpgsql(p.BareName));
            return cmd;
        }

        private DbDataReader ExecuteProcedure(CommandBehavior behavior)
        {
            NpgsqlCommand cmd = NewCommand(null, false);
            StringBuilder call = new StringBuilder("select * from ").Append(CommandText).Append('(');
            List<OracleParameter> outs = new List<OracleParameter>();
            foreach (OracleParameter p in _parameters)
            {
                if (p.Direction != ParameterDirection.Input)
                    outs.Add(p);
                if (p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput)
                {
                    string name = "p" + cmd.Parameters.Count;
                    call.Append(cmd.Parameters.Count == 0 ? ":" : ",:").Append(name);
                    cmd.Parameters.Add(p.ToNpgsql(name));
                }
            }
            cmd.CommandText = call.Append(')').ToString();
            if (outs.Count == 0)
                return new OracleDataReader(cmd.ExecuteReader(behavior), null);

            // 游标只在事务内有效
            NpgsqlTransaction local = Transaction == null ? Connection.Inner.BeginTransaction() : null;
            try
            {
                List<string> cursors = new List<string>();
                using (NpgsqlDataReader r = cmd.ExecuteReader())
                {
                    if (r.Read())
                    {
                        for (int i = 0; i < outs.Count; i++)
                        {
                            int k = i;
                            for (int j = 0; j < r.FieldCount; j++)
                                if (string.Equals(r.GetName(j), outs[i].BareName, StringComparison.OrdinalIgnoreCase)) k = j;
                            outs[i].Value = k < r.FieldCount ? r.GetValue(k) : DBNull.Value;
                        }
                        // 游标：OUT 参数的，以及过程隐式返回的结果集（行中其它游标列）
                        for (int j = 0; j < r.FieldCount; j++)
                            if (r.GetDataTypeName(j) == "refcursor" && !r.IsDBNull(j))
                                cursors.Add(r.GetString(j));
                    }
                }
                DataSet ds = new DataSet();
                foreach (string cursor in cursors)
                {
                    NpgsqlCommand fetch = NewCommand("fetch all in \"" + cursor.Replace("\"", "\"\"") + "\"", false);
                    using (NpgsqlDataReader r = fetch.ExecuteReader())
                    {
                        DataTable t = ds.Tables.Add();
                        for (int j = 0; j < r.FieldCount; j++)
                            t.Columns.Add(t.Columns.Contains(r.GetName(j)) ? r.GetName(j) + j : r.GetName(j), r.GetFieldType(j));
                        object[] values = new object[r.FieldCount];
                        while (r.Read())
                        {
                            r.GetValues(values);
                            t.Rows.Add(values);
                        }
                    }
                }
                if (local != null) local.Commit();
                if (ds.Tables.Count == 0) ds.Tables.Add();
                // The procedure path buffers every fetched row into a DataSet before returning, so
                // the whole result is held in memory, where ODP.NET fetches from the cursor as it
                // reads.
                return new OracleDataReader(ds.CreateDataReader(),
                    (behavior & CommandBehavior.CloseConnection) != 0 ? Connection : null);
            }
            catch
            {
                if (local != null) local.Rollback();
                throw;
            }
        }
    }
}
