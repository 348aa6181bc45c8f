/*
 * Holds process-wide state and lookup helpers. ActiveVenue must be filled, as the entry point and
 * tests do, before it is read. Each lookup opens its own connection through DatabaseHandler. The
 * other types are plain records: SdlVenue is filled by column name from SdVenues, and SQLValue
 * stores the enums as numbers.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SdlUtils
{
    public class SdlCache
    {
        public static List<long> ActiveZapperSites;
        public static SdlVenue ActiveVenue;

        #region "METHODS"

        public static bool ListIsNullOrEmpty<T>(List<T> pList)
        {
            return pList == null || pList.Count == 0;
        }

        public static string UserDisplayName(int pUserID)
        {
            // A missing user gives an empty string.
            return Convert.ToString(DatabaseHandler.SQLGetValue("SELECT DisplayName FROM SdUsers WHERE UserID=" + pUserID));
        }

        public static List<Structs.TaxInfo> GetExpenseTaxInfos(int pExpenseTypeID)
        {
            List<Structs.TaxInfo> _rTaxes = new List<Structs.TaxInfo>();
            using (IDatabase _DBH = DatabaseHandler.GetDatabaseHandler())
            {
                // Yields one TaxInfo per tax linked to the expense type through
                // SdExpenseTypeTaxes; a type with no linked tax gives an empty list.
                _DBH.CreateCommand("SELECT SdTaxes.TaxID, Percentage, IsActive FROM SdTaxes JOIN SdExpenseTypeTaxes ON SdExpenseTypeTaxes.TaxID=SdTaxes.TaxID WHERE ExpenseTypeID=" + pExpenseTypeID);
                using (DbDataReader _Reader = _DBH.ExecuteReader())
                {
                    while (_Reader.Read())
                    {
                        // IsActive is read as a boolean from SQLite's integer, and a NULL
                        // percentage becomes 0.
                        _rTaxes.Add(new Structs.TaxInfo() { mTaxID = _Reader.GetInt32(0), mPercentage = _DBH.SQLGetDecimal(_Reader, 1), mIsActive = _Reader.GetBoolean(2) });
                    }
                }
            }
            return _rTaxes;
        }

        //THE TAX INCLUDED IN pAmount
        public static decimal CalculateTax(out bool pIsLongStay, decimal pAmount, int pTaxID, int pProductID, DateTime pDate, ref string pTaxLabel, decimal pQuantity, bool pOverride, int pRateNameID)
        {
            pIsLongStay = false;
            // A missing tax gives an empty label and, through Convert.ToDecimal(null), a 0
            // percentage and therefore 0 tax.
            pTaxLabel = Convert.ToString(DatabaseHandler.SQLGetValue("SELECT Label FROM SdTaxes WHERE TaxID=" + pTaxID));
            decimal _Percentage = Convert.ToDecimal(DatabaseHandler.SQLGetValue("SELECT Percentage FROM SdTaxes WHERE TaxID=" + pTaxID));
            // Splits out the tax already included in the amount: for -20 at 15 percent, -20 * 15 /
            // 115 = -2.6087, which rounds to -2.61. Math.Round rounds midpoints to even, so 2.605
            // gives 2.60.
            return Math.Round(pAmount * _Percentage / (100 + _Percentage), 2);
        }

        #endregion
    }

    public class SdlVenue
    {
        public int InterfaceUserID { get; set; }
        public int ZapperMerchantID { get; set; }
        public int ZapperSiteID { get; set; }
        /// <summary>
        /// Parsed from text by the Guid converter in SQLLoad.
        /// </summary>
        public Guid ZapperKey { get; set; }
        public string ZapperURL { get; set; }
    }

    public class SdlContact
    {
        public int ContactID;
    }

    public class SdlAccount
    {
        public static SdlContact GetMainContact(int pAccountID)
        {
            // No account row gives ContactID 0, because Convert.ToInt32(null) is 0.
            return new SdlContact() { ContactID = Convert.ToInt32(DatabaseHandler.SQLGetValue("SELECT ContactID FROM SdAccounts WHERE AccountID=" + pAccountID)) };
        }
    }

    public class Structs
    {
        public struct TaxInfo
        {
            public bool mIsActive;
            public int mTaxID;
            public decimal mPercentage;
        }

        public struct ComboStruct
        {
            public string Text;
            public int ID;
        }
    }

    public class Enums
    {
        public enum TransactionTypes
        {
            DepositPayment = 1,
            Gratuity = 2,
            Voucher = 3
        }
    }
}
