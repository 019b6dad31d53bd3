// Stand-in for the maker's SLib.TDData.Core data wrapper (not available here). It hands every
// call on to Npgsql: a command runs its procedure as a PostgreSQL function,
// SELECT * FROM <procedure>(<name> => @<name>, ...), over the input parameters the caller added;
// output and return-value parameters are filled from the first row's columns of the same name.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Npgsql;
using NpgsqlTypes;
using SLib.Logger;

namespace SLib.TDData.Core
{
    public enum DBType
    {
        Int64, String, AnsiString, Decimal, Double, Boolean, Int32, Int16, Byte, Date, DateTime
    }

    public interface IDBSettings
    {
        string DatabaseHost { get; }
        int DatabasePort { get; }
        string DatabaseName { get; }
        string DatabaseLogin { get; }
        string DatabasePassword { get; }
        /// <summary>The login whose user id the data provider works as.</summary>
        string DatabaseUser { get; }
    }

    public interface ITDTransaction
    {
        void Commit();
        void Rollback();
    }

    public interface ITDCommand : IDisposable
    {
        TDDBCore DB { get; }
        TDParameterCollection Parameters { get; }
        int ExecuteNonQuery();
        IDataReader ExecuteReader();
        object ExecuteScalar();
    }

    public class TDDBException : Exception
    {
        public TDDBException(string message, Exception inner) : base(message, inner) { }
    }

    public class TDParameterCollection : List<NpgsqlParameter>
    {
        public IDbDataParameter Add(string name, DBType type) => Add(name, ParameterDirection.Input);

        internal IDbDataParameter Add(string name, ParameterDirection direction)
        {
            var parameter = new NpgsqlParameter { ParameterName = name.TrimStart('@'), Direction = direction };
            Add(parameter);
            return parameter;
        }
    }

    public static class DBManager
    {
        public static void LogCommandError(string operation, Exception ex, ITDCommand command, ILogWrapper log)
        {
            log.Error($"{operation} failed{(command == null ? "" : " running " + command)}", ex);
        }
    }

    public class TDDBCore
    {
        public enum TDDBCoreStatusEnum { NotReady, Ready, Failed }

        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(typeof(TDDBCore));
        private readonly string m_ConnectionString;

        public TDDBCoreStatusEnum Status { get; private set; }

        public TDDBCore(IDBSettings settings)
        {
            m_ConnectionString = new NpgsqlConnectionStringBuilder
            {
                Host = settings.DatabaseHost, Port = settings.DatabasePort, Database = settings.DatabaseName,
                Username = settings.DatabaseLogin, Password = settings.DatabasePassword
            }.ConnectionString;
            try
            {
                GetSystemTimeStamp();
                Status = TDDBCoreStatusEnum.Ready;
            }
            catch (Exception e)
            {
                m_Log.Error("Could not connect to the database", e);
                Status = TDDBCoreStatusEnum.Failed;
            }
        }

        public DateTime GetSystemTimeStamp()
        {
            using (var connection = new NpgsqlConnection(m_ConnectionString))
            using (var command = new NpgsqlCommand("SELECT localtimestamp", connection))
            {
                connection.Open();
                return (DateTime)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The flag does not stop an explicit Commit: callers write under BeginTransaction(true)
        /// and then commit.
        /// </summary>
        public ITDTransaction BeginTransaction(bool doNotCommit = false) => new TDTransaction(m_ConnectionString);

        public ITDCommand CreateCommand(string procedureName, string resultColumns, ITDTransaction transaction)
            => new TDCommand(this, procedureName, (TDTransaction)transaction);

        public IDbDataParameter AddParameter(ITDCommand cmd, string name, DBType type) => cmd.Parameters.Add(name, type);

        public IDbDataParameter AddParameter(ITDCommand cmd, string name, DBType type, ParameterDirection direction)
            => cmd.Parameters.Add(name, direction);

        public void AddParameterWithValue(ITDCommand cmd, string name, object value) => cmd.Parameters.Add(name, DBType.String).Value = value;

        public void AddParameterWithValue(ITDCommand cmd, string name, DBType type, object value) => cmd.Parameters.Add(name, type).Value = value;

        /// <summary>Sets the value of a parameter already added, or adds it.</summary>
        public void SetParameter(ITDCommand cmd, string name, object value)
        {
            var parameter = cmd.Parameters.FirstOrDefault(p => string.Equals(p.ParameterName, name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
            if (parameter == null) AddParameterWithValue(cmd, name, value);
            else parameter.Value = value;
        }

        /// <summary>Runs the action on the command (the action executes it), then disposes it.</summary>
        public void ExecuteTDCommand(ITDCommand cmd, Action<ITDCommand> body)
        {
            try
            {
                body(cmd);
            }
            catch (Exception e)
            {
                DBManager.LogCommandError("ExecuteTDCommand", e, cmd, m_Log);
                throw;
            }
            finally
            {
                cmd.Dispose();
            }
        }

        public List<T> DbGetList<T>(ITDCommand cmd) where T : new()
        {
            var result = new List<T>();
            using (var reader = cmd.ExecuteReader())
            {
                var properties = Enumerable.Range(0, reader.FieldCount)
                    .Select(i => typeof(T).GetProperties().OrderBy(p => p.Name != reader.GetName(i))
                        .FirstOrDefault(p => string.Equals(p.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase)))
                    .ToArray();
                while (reader.Read())
                {
                    var item = new T();
                    for (var i = 0; i < properties.Length; i++)
                    {
                        var property = properties[i];
                        if (property?.GetSetMethod() == null || reader.IsDBNull(i)) continue;
                        var target = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        var value = reader.GetValue(i);
                        property.SetValue(item, target.IsEnum ? Enum.ToObject(target, value) : Convert.ChangeType(value, target, CultureInfo.InvariantCulture));
                    }
                    result.Add(item);
                }
            }
            return result;
        }

        public T DbGetObject<T>(ITDCommand cmd) where T : new() => DbGetList<T>(cmd).FirstOrDefault();

        private class TDTransaction : ITDTransaction
        {
            public NpgsqlConnection Connection { get; }
            public NpgsqlTransaction Transaction { get; private set; }

            public TDTransaction(string connectionString)
            {
                Connection = new NpgsqlConnection(connectionString);
                Connection.Open();
                Transaction = Connection.BeginTransaction();
            }

            // Commit or Rollback on a finished transaction does nothing: several callers end it
            // again in finally.
            public void Commit() => End(t => t.Commit());
            public void Rollback() => End(t => t.Rollback());

            private void End(Action<NpgsqlTransaction> end)
            {
                if (Transaction == null) return;
                try
                {
                    if (!Transaction.IsCompleted) end(Transaction);
                }
                finally
                {
                    Transaction = null;
                    Connection.Dispose();
                }
            }
        }

        private class TDCommand : ITDCommand
        {
            private readonly string m_ProcedureName;
            private readonly TDTransaction m_Transaction;

            public TDDBCore DB { get; }
            public TDParameterCollection Parameters { get; } = new TDParameterCollection();

            public TDCommand(TDDBCore db, string procedureName, TDTransaction transaction)
            {
                DB = db;
                m_ProcedureName = procedureName;
                m_Transaction = transaction;
            }

            public int ExecuteNonQuery()
            {
                using (var reader = ExecuteReader())
                {
                    if (!reader.Read()) return 0;
                    foreach (var output in Parameters.Where(p => p.Direction != ParameterDirection.Input))
                    {
                        var i = reader.GetOrdinal(output.ParameterName);
                        output.Value = reader.GetValue(i);
                    }
                    return 1;
                }
            }

            public IDataReader ExecuteReader() => Run(c => c.ExecuteReader());

            public object ExecuteScalar() => Run(c => c.ExecuteScalar());

            public void Dispose() { }

            public override string ToString() => m_ProcedureName + "(" + string.Join(", ", Parameters.Select(p => p.ParameterName + "=" + p.Value)) + ")";

            // Values go as text of unknown type, so PostgreSQL casts each one to the type the
            // function declares for that parameter.
            private T Run<T>(Func<NpgsqlCommand, T> execute)
            {
                var inputs = Parameters.Where(p => p.Direction == ParameterDirection.Input).ToList();
                var command = new NpgsqlCommand(
                    $"SELECT * FROM {m_ProcedureName}({string.Join(", ", inputs.Select(p => p.ParameterName + " => @" + p.ParameterName))})",
                    m_Transaction.Connection, m_Transaction.Transaction);
                foreach (var p in inputs)
                    command.Parameters.Add(new NpgsqlParameter(p.ParameterName, NpgsqlDbType.Unknown) { Value = ToText(p.Value) });
                try
                {
                    return execute(command);
                }
                catch (PostgresException e)
                {
                    throw new TDDBException(e.MessageText, e);
                }
            }

            private static object ToText(object value)
            {
                switch (value)
                {
                    case null: return DBNull.Value;
                    case DBNull _: return value;
                    case bool b: return b ? "1" : "0";
                    case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
                    case Enum e: return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                    case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                    default: return value.ToString();
                }
            }
        }
    }
}
