/*
 * Shared helpers: a row count by table and condition, and an exception log that one lock
 * serializes, so concurrent writers do not interleave their entries.
 */
using System;
using System.IO;
using DatabaseHandlers;

namespace SBase
{
    public class Utils
    {
        public enum LogType
        {
            General,
            Zapper
        }

        static readonly object _LogLock = new object();

        #region "METHODS"

        public static int CountRows(string pTable, string pWhere)
        {
            // pWhere is appended without a space, so it must start with one, e.g. " WHERE
            // Closed=0"; an empty string counts the whole table.
            return Convert.ToInt32(DatabaseHandler.SQLGetValue("SELECT COUNT(*) FROM " + pTable + pWhere));
        }

        //ONE LOG FILE PER LOG TYPE, e.g. Zapper.log, IN THE CURRENT FOLDER
        public static void WriteLog(Exception pEx, LogType pLogType = LogType.General)
        {
            lock (_LogLock)
            {
                File.AppendAllText(pLogType + ".log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + pEx + Environment.NewLine);
            }
        }

        #endregion
    }
}
