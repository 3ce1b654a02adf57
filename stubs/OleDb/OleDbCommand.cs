// Stand-in for the Jet OLE DB provider's command (see OleDbConnection.cs). The given SQL stays as
// it is, but for the parts of the Jet dialect that SQLite reads otherwise: "&" joins strings, and a
// bare "Transaction." prefix names a table. "?" parameters bind by position, in the order added.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Date,
        Decimal,
        Integer,
        VarChar
    }

    public sealed class OleDbParameter
    {
        public object Value { get; set; }
    }

    public sealed class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter Add(string name, OleDbType type)
        {
            OleDbParameter parameter = new OleDbParameter();
            Add(parameter);
            return parameter;
        }

        public OleDbParameter Add(string name, OleDbType type, int size)
        {
            return Add(name, type);
        }

        public OleDbParameter AddWithValue(string name, object value)
        {
            OleDbParameter parameter = Add(name, OleDbType.VarChar);
            parameter.Value = value;
            return parameter;
        }
    }

    public sealed class OleDbCommand : IDisposable
    {
        // String literals and bracketed names are kept whole; the other alternatives are rewritten.
        private static readonly Regex JetParts = new Regex(@"'(?:[^']|'')*'|""[^""]*""|\[[^\]]*\]|(?<![\w\].])Transaction\.|&|\?");

        public OleDbCommand()
        {
            Parameters = new OleDbParameterCollection();
        }

        public OleDbConnection Connection { get; set; }

        public string CommandText { get; set; }

        public OleDbParameterCollection Parameters { get; private set; }

        public OleDbDataReader ExecuteReader()
        {
            int position = 0;
            string sql = JetParts.Replace(CommandText, m =>
                m.Value == "&" ? "||" : m.Value == "?" ? "@p" + position++ : m.Value == "Transaction." ? "[Transaction]." : m.Value);
            SqliteCommand command = new SqliteCommand(sql, Connection.Sqlite);
            for (int i = 0; i < Parameters.Count; i++)
            {
                object value = Parameters[i].Value;
                // Dates are stored as text in this one sortable form.
                if (value is DateTime)
                {
                    value = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }

                command.Parameters.AddWithValue("@p" + i, value);
            }

            return new OleDbDataReader(command);
        }

        public void Dispose()
        {
        }
    }
}
