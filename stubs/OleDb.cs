// Stand-in for System.Data.OleDb with the Jet provider, a Windows component: the setup database
// is a SQLite file here, reached through Microsoft.Data.Sqlite. Only the members the tool calls.
using System;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Connection to the database file named by the connection string's Data Source.
    /// </summary>
    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection Connection { get; }

        /// <summary>
        /// Takes an OLE DB connection string; the file is opened read-write and never created.
        /// </summary>
        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            Connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = (string)builder["Data Source"],
                Mode = SqliteOpenMode.ReadWrite
            }.ToString());
        }

        /// <summary>
        /// Opens the database; a missing file fails.
        /// </summary>
        public void Open()
        {
            Connection.Open();
        }

        /// <summary>
        /// Closes the database.
        /// </summary>
        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    /// <summary>
    /// SQL command with positional "?" placeholders, bound in the order their parameters were added.
    /// </summary>
    public class OleDbCommand : IDisposable
    {
        private readonly SqliteCommand command;

        /// <summary>
        /// Parameters, in the order of the placeholders; their names are not used for matching.
        /// </summary>
        public SqliteParameterCollection Parameters => command.Parameters;

        /// <summary>
        /// Command for the SQL on that connection.
        /// </summary>
        public OleDbCommand(string sql, OleDbConnection connection)
        {
            command = new SqliteCommand(sql, connection.Connection);
        }

        /// <summary>
        /// Names each "?" and its parameter by position, then runs the command.
        /// </summary>
        public int ExecuteNonQuery()
        {
            int index = 0;
            command.CommandText = Regex.Replace(command.CommandText, @"\?", match => "@p" + index++);
            for (int i = 0; i < command.Parameters.Count; i++)
            {
                command.Parameters[i].ParameterName = "@p" + i;
            }
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Releases the command.
        /// </summary>
        public void Dispose()
        {
            command.Dispose();
        }
    }
}
