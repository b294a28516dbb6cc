// Stand-in for Microsoft SQL Server Compact's System.Data.SqlServerCe, which no package registry
// serves and which runs only on Windows. It keeps only the members that PS_DB_SQLCE2 calls and
// hands the work to SQLite through Microsoft.Data.Sqlite.
using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine : IDisposable
    {
        private readonly string connection_string;

        public SqlCeEngine(string connection_string)
        {
            this.connection_string = connection_string;
        }

        // SQLite creates the file when a connection first opens it.
        public void CreateDatabase()
        {
            // SQL Server Compact's CreateDatabase throws when the file already exists, but here
            // opening the connection succeeds on an existing file as well.
            using (SqlCeConnection connection = new SqlCeConnection(connection_string))
            {
                connection.Open();
            }
        }

        /// <summary>
        /// This is empty here, while the SQL Server Compact engine releases its resources on
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection connection;

        static SqlCeConnection()
        {
            SQLitePCL.Batteries_V2.Init();
        }

        public SqlCeConnection(string connection_string)
        {
            connection = new SqliteConnection(connection_string);
        }

        public void Open()
        {
            connection.Open();
        }

        public SqlCeTransaction BeginTransaction()
        {
            return new SqlCeTransaction(connection.BeginTransaction());
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }

    public class SqlCeTransaction : IDisposable
    {
        internal readonly SqliteTransaction transaction;

        internal SqlCeTransaction(SqliteTransaction transaction)
        {
            this.transaction = transaction;
        }

        public void Commit()
        {
            transaction.Commit();
        }

        public void Dispose()
        {
            transaction.Dispose();
        }
    }

    public class SqlCeCommand : IDisposable
    {
        private readonly SqliteCommand command;

        public SqlCeCommand(string command_text, SqlCeConnection connection)
        {
            command = new SqliteCommand(command_text, connection.connection);
            Parameters = new SqlCeParameterCollection(command.Parameters);
        }

        public SqlCeCommand(string command_text, SqlCeConnection connection, SqlCeTransaction transaction)
            : this(command_text, connection)
        {
            command.Transaction = transaction.transaction;
        }

        public SqlCeParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return command.ExecuteScalar();
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(command.ExecuteReader());
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }

    public class SqlCeParameterCollection
    {
        private readonly SqliteParameterCollection parameters;

        internal SqlCeParameterCollection(SqliteParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        // SQLite stores every text alike, so the SQL Server Compact type is not needed here.
        public SqlCeParameter Add(string name, SqlDbType type)
        {
            // The SqlDbType argument is ignored and every parameter made here is typed Text, while
            // SQL Server Compact gives the parameter the requested type.
            return new SqlCeParameter(parameters.Add(name, SqliteType.Text));
        }

        public SqlCeParameter AddWithValue(string name, object value)
        {
            return new SqlCeParameter(parameters.AddWithValue(name, value));
        }
    }

    public class SqlCeParameter
    {
        private readonly SqliteParameter parameter;

        internal SqlCeParameter(SqliteParameter parameter)
        {
            this.parameter = parameter;
        }

        public object Value
        {
            get { return parameter.Value; }
            set { parameter.Value = value; }
        }
    }

    public class SqlCeDataReader : IDisposable
    {
        private readonly SqliteDataReader reader;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public int GetInt32(int ordinal)
        {
            return reader.GetInt32(ordinal);
        }

        public long GetInt64(int ordinal)
        {
            return reader.GetInt64(ordinal);
        }

        public float GetFloat(int ordinal)
        {
            return reader.GetFloat(ordinal);
        }

        public string GetString(int ordinal)
        {
            return reader.GetString(ordinal);
        }

        public DateTime GetDateTime(int ordinal)
        {
            return reader.GetDateTime(ordinal);
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
