/*
 * Opens one SQLite connection per use and maps rows to objects and values to SQL text. Each static
 * helper builds its own handler from the static ConnectionString, runs one command and disposes
 * it. Instance callers must call CreateCommand before ExecuteReader, ExecuteNonQuery or
 * SetCommandTimeout, because those act on the last command created. SQLLoad copies columns into
 * public properties by name, and SQLValue writes values as SQL literals, so objects read by one
 * can be written back through the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DatabaseHandlers.DatabaseInterface;
using Microsoft.Data.Sqlite;

namespace DatabaseHandlers.DatabaseInterface
{
    public interface IDatabase : IDisposable
    {
        void CreateCommand(string pSQL);
        DbDataReader ExecuteReader();
        int ExecuteNonQuery();
        void SetCommandTimeout(int pSeconds);
        decimal SQLGetDecimal(DbDataReader pReader, int pIndex);
    }
}

namespace DatabaseHandlers
{
    public class DatabaseHandler : IDatabase
    {
        /// <summary>
        /// Read on every GetDatabaseHandler call, so setting it, as the entry point and tests do,
        /// redirects all later connections; the default is a file relative to the working folder.
        /// </summary>
        public static string ConnectionString = "Data Source=pos.db";

        SqliteConnection _Connection;
        SqliteCommand _Command;

        #region "METHODS"

        public static IDatabase GetDatabaseHandler()
        {
            // The connection is already open on return, and the caller must dispose the handler to
            // close it.
            DatabaseHandler _rHandler = new DatabaseHandler() { _Connection = new SqliteConnection(ConnectionString) };
            _rHandler._Connection.Open();
            return _rHandler;
        }

        public void CreateCommand(string pSQL)
        {
            // Each call replaces the command the handler keeps, so execute one command before
            // creating the next.
            _Command = _Connection.CreateCommand();
            _Command.CommandText = pSQL;
        }

        public DbDataReader ExecuteReader()
        {
            return _Command.ExecuteReader();
        }

        public int ExecuteNonQuery()
        {
            return _Command.ExecuteNonQuery();
        }

        public void SetCommandTimeout(int pSeconds)
        {
            _Command.CommandTimeout = pSeconds;
        }

        public decimal SQLGetDecimal(DbDataReader pReader, int pIndex)
        {
            // NULL becomes 0 instead of reaching GetDecimal.
            return pReader.IsDBNull(pIndex) ? 0 : pReader.GetDecimal(pIndex);
        }

        public void Dispose()
        {
            // The null check covers a handler that is disposed before any CreateCommand.
            _Command?.Dispose();
            _Connection.Dispose();
        }

        public static object SQLGetValue(string pSQL)
        {
            using (IDatabase _DBH = GetDatabaseHandler())
            {
                _DBH.CreateCommand(pSQL);
                using (DbDataReader _Reader = _DBH.ExecuteReader())
                {
                    // No row gives null, but a NULL in the first column gives DBNull.Value;
                    // Convert.ToString turns either into an empty string for the callers that wrap
                    // it.
                    return _Reader.Read() ? _Reader.GetValue(0) : null;
                }
            }
        }

        //FILLS pFirst (WHEN GIVEN) FROM THE FIRST ROW AND A NEW T FROM EACH OTHER ROW, BY COLUMN NAME
        public static List<T> SQLLoad<T>(string pSQL, T pFirst) where T : class, new()
        {
            List<T> _rRows = new List<T>();
            using (IDatabase _DBH = GetDatabaseHandler())
            {
                _DBH.CreateCommand(pSQL);
                using (DbDataReader _Reader = _DBH.ExecuteReader())
                {
                    while (_Reader.Read())
                    {
                        // Only the first row may reuse pFirst; with pFirst null every row is a new
                        // T. A NULL column or one with no matching property leaves the target's
                        // existing value, so a reused object keeps what it held.
                        T _Row = _rRows.Count == 0 && pFirst != null ? pFirst : new T();
                        for (int i = 0; i < _Reader.FieldCount; i++)
                        {
                            PropertyInfo _Property = typeof(T).GetProperty(_Reader.GetName(i));
                            if (_Property == null || _Reader.IsDBNull(i))
                            {
                                continue;
                            }

                            object _Value = _Reader.GetValue(i);
                            Type _Type = _Property.PropertyType;
                            // Comma text such as '1,2' becomes List<int> {1,2}; SQLite's integer 0
                            // or 1 becomes bool; every other type goes through its TypeConverter
                            // from invariant text, e.g. REAL 30.5 becomes "30.5" and then decimal
                            // 30.5, and a stored 1 becomes enum member 1.
                            _Property.SetValue(_Row, _Type == typeof(List<int>) ? _Value.ToString().Split(',').Select(int.Parse).ToList()
                                : _Type == typeof(bool) ? Convert.ToBoolean(_Value)
                                : TypeDescriptor.GetConverter(_Type).ConvertFromInvariantString(Convert.ToString(_Value, CultureInfo.InvariantCulture)));
                        }
                        _rRows.Add(_Row);
                    }
                }
            }
            return _rRows;
        }

        //IDS OF 0 OR LESS GO IN AS NULL
        public static string SQLValue(string pName, object pValue)
        {
            // The ID rule holds only for int values whose name ends in "ID": Quantity 0 gives "0",
            // while AccountID 0 or -1 gives NULL. An empty list also gives NULL.
            if (pValue == null || (pValue is int _ID && pName.EndsWith("ID") && _ID <= 0) || (pValue is List<int> _Empty && _Empty.Count == 0))
            {
                return "NULL";
            }

            // Enum comes before default so that a member is written as its number, e.g. Gratuity
            // as 2; strings have their quotes doubled, so it's becomes 'it''s'.
            switch (pValue)
            {
                case bool _Bool:
                    return _Bool ? "1" : "0";
                case Enum _Enum:
                    return Convert.ToInt32(_Enum).ToString();
                case DateTime _Date:
                    return "'" + _Date.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                case List<int> _List:
                    return "'" + string.Join(",", _List) + "'";
                case string _String:
                    return "'" + _String.Replace("'", "''") + "'";
                default:
                    return Convert.ToString(pValue, CultureInfo.InvariantCulture);
            }
        }

        #endregion
    }
}
