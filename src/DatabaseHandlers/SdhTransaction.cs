/*
 * Represents one SdTransactions row and books new ones. SaveNew stores the given IDs on the
 * object, inserts every property except TransactionID through SQLValue and reads the generated key
 * back with SQLLoad. AddGratuity copies the tab, contact and dates of an existing transaction into
 * a Gratuity row and saves it the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SdlUtils;

namespace DatabaseHandlers
{
    public class SdhTransaction
    {
        #region "PROPERTIES"

        public int TransactionID { get; set; }
        /// <summary>
        /// Stored as its enum number by SQLValue and read back through the enum converter.
        /// </summary>
        public Enums.TransactionTypes TransactionType { get; set; }
        public int PosTabID { get; set; }
        public int AccountID { get; set; }
        public int ContactID { get; set; }
        public int ReservationID { get; set; }
        public int ProductID { get; set; }
        public int PaymentTypeID { get; set; }
        public int LevyID { get; set; }
        public int ExpenseTypeID { get; set; }
        public int RateNameID { get; set; }
        public int UserID { get; set; }
        public int Tip_UserID { get; set; }
        public string ZapperID { get; set; }
        public string Comments { get; set; }
        public decimal Amount { get; set; }
        public decimal AmountInclLevies { get; set; }
        public decimal Quantity { get; set; }
        public int Tax1ID { get; set; }
        public decimal Tax1 { get; set; }
        public decimal Tax1Perc { get; set; }
        public string TaxLabel { get; set; }
        public bool IsLongStay { get; set; }
        public bool IsCashSale { get; set; }
        public bool IsPOSPrinted { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime BankDate { get; set; }
        public DateTime DateEffective { get; set; }

        #endregion

        #region "CONSTRUCTORS"

        public SdhTransaction()
        {
        }

        public SdhTransaction(Enums.TransactionTypes pTransactionType)
        {
            TransactionType = pTransactionType;
        }

        #endregion

        #region "METHODS"

        public bool SaveNew(int pAccountID, int pReservationID, int pProductID, int pPaymentTypeID, bool pIsCashSale, int pUserID)
        {
            AccountID = pAccountID;
            ReservationID = pReservationID;
            ProductID = pProductID;
            PaymentTypeID = pPaymentTypeID;
            IsCashSale = pIsCashSale;
            UserID = pUserID;
            try
            {
                // TransactionID is left out so that the database assigns it; every other property
                // must exist as a column.
                PropertyInfo[] _Properties = GetType().GetProperties().Where(p => p.Name != "TransactionID").ToArray();
                // Unset fields are still inserted: IDs of 0 become NULL, an unset DateTime is
                // written as DateTime.MinValue in text, and a null string becomes NULL.
                string _SQL = "INSERT INTO SdTransactions (" + string.Join(",", _Properties.Select(p => p.Name)) + ") VALUES (" +
                    string.Join(",", _Properties.Select(p => DatabaseHandler.SQLValue(p.Name, p.GetValue(this)))) + ") RETURNING TransactionID";
                // RETURNING makes the insert yield one row, whose TransactionID SQLLoad copies
                // into a fresh object. On any failure TransactionID keeps its old value and the
                // error is logged.
                TransactionID = DatabaseHandler.SQLLoad<SdhTransaction>(_SQL, null)[0].TransactionID;
                return true;
            }
            catch (Exception _Ex)
            {
                SBase.Utils.WriteLog(_Ex);
                return false;
            }
        }

        public List<SdhTransaction> LoadTransactions(string pWhereClause)
        {
            // pWhereClause follows the table name after a space, so pass a whole clause such as
            // "WHERE PosTabID=1", or an empty string to get every row.
            return DatabaseHandler.SQLLoad<SdhTransaction>("SELECT * FROM SdTransactions " + pWhereClause, null);
        }

        public static bool AddGratuity(SdhTransaction pTran, decimal pAmount)
        {
            SdhTransaction _Gratuity = new SdhTransaction(Enums.TransactionTypes.Gratuity)
            {
                PosTabID = pTran.PosTabID,
                ContactID = pTran.ContactID,
                Amount = pAmount,
                Quantity = 1,
                Tip_UserID = pTran.UserID,
                IsPOSPrinted = pTran.IsPOSPrinted,
                DateCreated = pTran.DateCreated,
                BankDate = pTran.BankDate,
                DateEffective = pTran.DateEffective
            };
            // Product and payment type are passed as -1, which SQLValue writes as NULL; UserID and
            // Tip_UserID both take the original transaction's user.
            return _Gratuity.SaveNew(pTran.AccountID, pTran.ReservationID, -1, -1, pTran.IsCashSale, pTran.UserID);
        }

        #endregion
    }
}
