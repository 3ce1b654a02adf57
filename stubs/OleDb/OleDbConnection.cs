// Stand-in for the Jet OLE DB provider (System.Data.OleDb), which does not run off Windows. It is
// compiled into the program only there, and hands the given SQL on to SQLite through
// Mono.Data.Sqlite: the Data Source of the connection string is opened as a SQLite database.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        internal SqliteConnection Sqlite { get; private set; }

        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return Sqlite == null ? ConnectionState.Closed : Sqlite.State; }
        }

        public void Open()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            Sqlite = new SqliteConnection("Data Source=" + builder["Data Source"] + ";FailIfMissing=True");
            Sqlite.Open();
            try
            {
                // SQLite reads the file only at the first statement: a file that is no database
                // fails here, as Jet fails to open it.
                using (SqliteCommand check = new SqliteCommand("SELECT count(*) FROM sqlite_master", Sqlite))
                {
                    check.ExecuteScalar();
                }
            }
            catch
            {
                Close();
                throw;
            }
        }

        public void Close()
        {
            if (Sqlite != null)
            {
                Sqlite.Dispose();
                Sqlite = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
