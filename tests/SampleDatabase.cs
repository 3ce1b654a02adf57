using System;
using System.IO;
using Mono.Data.Sqlite;

namespace EvveVex.Tests
{
    /// <summary>
    /// The sample database of stubs/sample-data.sql, built once in a temporary file.
    /// </summary>
    public static class SampleDatabase
    {
        private static readonly Lazy<string> Database = new Lazy<string>(Build);

        public static string Path
        {
            get { return Database.Value; }
        }

        /// <summary>
        /// The arguments as the host passes them, split at spaces, after the sample's datapath.
        /// </summary>
        public static string[] Arguments(string arguments)
        {
            return ("datapath " + Path + " company Acme " + arguments).Split(' ');
        }

        private static string Build()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(System.IO.Path.Combine(directory, "stubs", "sample-data.sql")))
            {
                directory = System.IO.Path.GetDirectoryName(directory);
            }

            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "EvveVex.Tests." + Guid.NewGuid() + ".db");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
            using (SqliteCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = File.ReadAllText(System.IO.Path.Combine(directory, "stubs", "sample-data.sql"));
                command.ExecuteNonQuery();
            }

            return path;
        }
    }
}
