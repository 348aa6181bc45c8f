/*
 * Maps SdPosTabs rows onto a tab object through DatabaseHandler's reflection helpers and adds
 * small lookups for reservations and terminals. Load fills the object itself from its row, Save
 * writes every public property back by PosTabID, and the static helpers build throw-away objects
 * to fetch a single value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseHandlers.DatabaseInterface;

namespace DatabaseHandlers
{
    public class SdhPosTab
    {
        #region "PROPERTIES"

        public int PosTabID { get; set; }
        public string Name { get; set; }
        public int AccountID { get; set; }
        public int ContactID { get; set; }
        /// <summary>
        /// Stored as comma-separated IDs: a loaded '3' gives [3], and a null or empty list is saved
        /// as NULL.
        /// </summary>
        public List<int> Rooms { get; set; }
        public int ExternalReservationID { get; set; }
        public int OpenTerminalID { get; set; }
        public bool Closed { get; set; }
        public int Closed_UserID { get; set; }
        public DateTime Closed_Date { get; set; }
        public bool IsDeleted { get; set; }
        public int HeldByUserID { get; set; }

        #endregion

        #region "METHODS"

        public bool Load(int pPosTabID)
        {
            // Returns false when no row matches, and the object is then left unchanged.
            return DatabaseHandler.SQLLoad("SELECT * FROM SdPosTabs WHERE PosTabID=" + pPosTabID, this).Count > 0;
        }

        public List<object> Save()
        {
            List<object> _rResult = new List<object>();
            try
            {
                using (IDatabase _DBH = DatabaseHandler.GetDatabaseHandler())
                {
                    // Every public property becomes an assignment, PosTabID included, so each one
                    // needs a column of the same name, or the statement fails and Save reports
                    // false. For example, HeldByUserID 0 is written as NULL and Closed true as 1.
                    _DBH.CreateCommand("UPDATE SdPosTabs SET " + string.Join(",", GetType().GetProperties().Select(p => p.Name + "=" + DatabaseHandler.SQLValue(p.Name, p.GetValue(this)))) +
                        " WHERE PosTabID=" + PosTabID);
                    // The list holds one bool, which is true only when a row was updated.
                    _rResult.Add(_DBH.ExecuteNonQuery() > 0);
                }
            }
            catch (Exception _Ex)
            {
                SBase.Utils.WriteLog(_Ex);
                _rResult.Add(false);
            }
            return _rResult;
        }

        public static string GetName(int pPosTabID)
        {
            SdhPosTab _PosTab = new SdhPosTab();
            return _PosTab.Load(pPosTabID) ? _PosTab.Name : null;
        }

        public static List<int> GetOpenPostabIDs()
        {
            return DatabaseHandler.SQLLoad<SdhPosTab>("SELECT PosTabID FROM SdPosTabs WHERE Closed=0 AND IsDeleted=0", null).Select(p => p.PosTabID).ToList();
        }

        #endregion
    }

    public class SdhReservation
    {
        public int AgentID { get; set; }
        public int ContactID { get; set; }

        public bool Load(int pReservationID)
        {
            return DatabaseHandler.SQLLoad("SELECT * FROM SdReservations WHERE ReservationID=" + pReservationID, this).Count > 0;
        }

        public static string GetRoomName(int pReservationID)
        {
            // No row or a NULL name gives an empty string, not null.
            return Convert.ToString(DatabaseHandler.SQLGetValue("SELECT RoomName FROM SdReservations WHERE ReservationID=" + pReservationID));
        }
    }

    public class SdhTerminal
    {
        public bool PrintRaw { get; set; }
        public string PrinterName { get; set; }
    }

    public class SdhTerminals
    {
        public static SdhTerminal Load(int pTerminalID)
        {
            SdhTerminal _rTerminal = new SdhTerminal();
            // With no matching row, the terminal keeps PrintRaw false and PrinterName null.
            DatabaseHandler.SQLLoad("SELECT * FROM SdTerminals WHERE TerminalID=" + pTerminalID, _rTerminal);
            return _rTerminal;
        }
    }
}
