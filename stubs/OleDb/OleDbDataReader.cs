// Stand-in for the Jet OLE DB provider's data reader (see OleDbConnection.cs). As Jet does, each
// getter reads only a column of its own type, here the type that the SQLite table declares; a
// computed column, which declares none, is converted.
using System;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    /// <summary>
    /// Unlike the OleDb reader, disposing this one also disposes the SqliteCommand it ran, so that
    /// command cannot be used again once its reader is closed.
    /// </summary>
    public sealed class OleDbDataReader : IDisposable
    {
        private readonly SqliteCommand _command;
        private readonly SqliteDataReader _reader;

        internal OleDbDataReader(SqliteCommand command)
        {
            _command = command;
            _reader = command.ExecuteReader();
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public bool IsDBNull(int index)
        {
            return _reader.IsDBNull(index);
        }

        public string GetString(int index)
        {
            return (string)Get(index, typeof(string), "TEXT", "VARCHAR", "MEMO");
        }

        public decimal GetDecimal(int index)
        {
            return (decimal)Get(index, typeof(decimal), "CURRENCY", "DECIMAL");
        }

        public int GetInt32(int index)
        {
            return (int)Get(index, typeof(int), "INTEGER", "LONG");
        }

        public short GetInt16(int index)
        {
            return (short)Get(index, typeof(short), "SMALLINT", "SHORT");
        }

        public bool GetBoolean(int index)
        {
            return (bool)Get(index, typeof(bool), "BIT", "YESNO");
        }

        public DateTime GetDateTime(int index)
        {
            return (DateTime)Get(index, typeof(DateTime), "DATETIME");
        }

        public void Dispose()
        {
            _reader.Dispose();
            _command.Dispose();
        }

        private object Get(int index, Type type, params string[] declaredTypes)
        {
            string declared = _reader.GetDataTypeName(index) ?? string.Empty;
            if (declared.Length > 0 && !declaredTypes.Contains(declared.ToUpperInvariant()))
            {
                throw new InvalidCastException(string.Format("Column {0} ({1}) cannot be read as {2}.", _reader.GetName(index), declared, type.Name));
            }

            return Convert.ChangeType(_reader.GetValue(index), type, CultureInfo.InvariantCulture);
        }
    }
}
