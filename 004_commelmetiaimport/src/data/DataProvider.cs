/*
 * Wraps one ODBC connection for running SQL. GetInstance creates the connection unopened, each
 * query method opens it on first use, and Dispose closes and releases it, so callers hold the
 * instance in a using block. Execute fills a DataSet and returns its first table.
 * ExecuteWithParameters binds positional parameters and runs a non-query. Failures in either path
 * are logged with their SQL text and rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using com.melmetia.import.extension;
using NLog;

namespace com.melmetia.import.data {
    
    sealed class DataProvider : IDisposable {

        private DataProvider() { }

        internal static DataProvider GetInstance(string connection) {
            return new DataProvider {
                Connection = new OdbcConnection(connection)
            };
        }

        public void Dispose() {
            if (Connection.ValidObject()) {
                if (Connection.State.Equals(ConnectionState.Open)) {
                    Connection.Close();
                }
                Connection.Dispose();
            }
        }

        // Executed SELECT queries return only a data table
        internal DataTable Execute(string sql) {
            var dataSet = new DataSet();
            OpenConnection();
            FillDataSet(dataSet, sql);
            // Only the first result set's table is returned; any further result sets are dropped.
            return dataSet.Tables[0];
        }

        // Executed INSERT, UPDATE, DELETE queries
        internal void ExecuteWithParameters(string sql, List<KeyValuePair<string, object>> fields = null) {
            string query = sql;
            OpenConnection();
            using (var command = MakeCommand(sql)) {
                try {
                    if (fields.ValidObject()) {
                        command.Parameters.AddRange(MakeParameters(fields).ToArray());
                    }
                    // Built before execution so that a failing command is logged with its values
                    // filled in. If building the parameters throws first, the raw SQL is logged
                    // instead.
                    query = GetGeneratedSql(command);
                    command.ExecuteNonQuery();
                } catch (Exception ex) {
                    HandleException(ex, query);
                    // throw; keeps the original stack trace for the caller.
                    throw;
                }
            }
        }

        private static string GetGeneratedSql(DbCommand command) {
            StringBuilder builder = new StringBuilder("Command text: ");
            string formattedCommand = command.CommandText;
            foreach (DbParameter parameter in command.Parameters) {
                // Each value replaces the next ? in order. For example, values (?, ?) with 5 and
                // abc logs values (5, abc). This text is only logged; the command still sends real
                // parameters.
                formattedCommand = formattedCommand.ReplaceFirst("?", parameter.Value.ToString());
            }
            builder.Append(formattedCommand);
            return builder.ToString();
        }

        private void OpenConnection() {
            // Skips opening when the connection is already open, so repeated calls on one instance
            // reuse it.
            if (Connection.State != ConnectionState.Open) {
                Connection.Open();
            }
        }

        private void FillDataSet(DataSet dataSet, string sql) {
            using (var command = MakeCommand(sql)) {
                using (var adapter = MakeAdapter(command)) {
                    try {
                        adapter.Fill(dataSet);
                    } catch (Exception ex) {
                        HandleException(ex, sql);
                        throw;
                    }
                }
            }
        }

        private OdbcCommand MakeCommand(string sql) {
            return new OdbcCommand(sql, Connection);
        }

        private static OdbcDataAdapter MakeAdapter(DbCommand command) {
            return new OdbcDataAdapter(command as OdbcCommand);
        }

        private static IEnumerable<DbParameter> MakeParameters(List<KeyValuePair<string, object>> fields) {
            return fields.Select(t => MakeOdbcParameter(t.Key, t.Value));
        }

        private static OdbcParameter MakeOdbcParameter(string typeName, object columnValue) {
            // The type name must be string, int, double or datetime. Any other name makes the
            // dictionary indexer throw KeyNotFoundException, which ExecuteWithParameters logs and
            // rethrows.
            return new OdbcParameter(null, OdbcMap[typeName]) { // ParameterName is unsupported by OdbcParameter class, so must be null
                Value = columnValue
            };
        }

        private static Dictionary<string, OdbcType> OdbcMap => new Dictionary<string, OdbcType> {
            {"string", OdbcType.VarChar },
            {"int", OdbcType.Int },
            {"double", OdbcType.Double },
            {"datetime", OdbcType.DateTime }
        };

        private static void HandleException(Exception ex, string sql) {
            Log.Error(ex, sql);
        }

        private OdbcConnection Connection { get; set; }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    }

}
