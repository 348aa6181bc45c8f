/*
 * Polls a Zapper merchant API for payments made against open POS tabs and books each new payment
 * as a deposit transaction on that tab. The constructor starts one background thread per site, and
 * that thread runs GetZapperPayments in an endless loop that waits a minute before each pass. In
 * each pass, getZapperReferences lists the open tabs and each tab name becomes the external
 * reference passed to getPaymentsByReference. Payments not yet booked are saved as SdhTransaction
 * rows, with gratuity and voucher rows added after them. When a tab's balance reaches zero,
 * CloseTable closes it and CloseBasket deletes the invoice on the Zapper side, and a docket is
 * printed after every booked POS payment.
 */
using System;
using SdlUtils;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Threading;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Newtonsoft.Json.Linq;
using Zapper.QRCode.Enums;

namespace ZapperInterface
{
    /// <summary>
    /// Holds static polling and booking routines. Creating an instance matters only for the
    /// constructor, which starts the poller for a site.
    /// </summary>
    public class SuhZapperInterFace
    {
        #region "STRUCTURES"

        /// <summary>
        /// Identifies what a payment is looked up against: ID is a POS tab ID when ReferenceType is
        /// POS, otherwise a reservation ID.
        /// </summary>
        struct ZapperReference
        {
            public int ID;
            public ReferenceType ReferenceType;
        }

        /// <summary>
        /// The value decides both the external reference string built in GetZapperPayments and
        /// which record is loaded before booking.
        /// </summary>
        enum ReferenceType
        {
            POS = 1,
            RES = 2
        }

        struct Customer
        {
            public string FirstName;
            public string LastName;
        }

        struct Voucher
        {
            public bool MerchantLiable;
            public decimal Amount;
        }

        /// <summary>
        /// One payment as parsed by getPaymentsByReference. ZapperID comes from the JSON
        /// paymentReference field and is the key used to skip payments already booked.
        /// invoiceExternalReference is the value CloseBasket sends back to delete the invoice.
        /// </summary>
        struct Payment
        {
            public string siteReference;
            public string ZapperID;
            public string MerchantOrderID;
            public string invoiceExternalReference;
            public DateTime PaymentDate;
            /// <summary>
            /// PaidAmount, InvoicedAmount and TipAmount hold the API's numbers divided by 100, so
            /// 1250 becomes 12.50.
            /// </summary>
            public decimal PaidAmount;
            public decimal InvoicedAmount;
            public decimal TipAmount;
            public string CurrencyIso;
            public string PaymentStatus;
            public List<Voucher> Vouchers;
            public Customer customer;
        }

        #endregion

        #region "CONSTRUCTORS"

        /// <summary>
        /// Starts at most one poller per site ID in the process. The ID is added to the shared
        /// cache list right after the thread starts, so later instances for the same site do
        /// nothing. The list is created first when it is null or empty.
        /// </summary>
        public SuhZapperInterFace(long pSiteID)
        {
            if (SdlCache.ListIsNullOrEmpty(SdlCache.ActiveZapperSites))
            {
                SdlCache.ActiveZapperSites = new List<long>();
            }

            if (!SdlCache.ActiveZapperSites.Contains(pSiteID))
            {
                // The thread is a background thread, so it does not keep the process alive. It
                // calls GetZapperPayments with the default tab ID of -1, which makes it loop until
                // the process ends.
                new Thread(() =>
                {
                    GetZapperPayments(pSiteID);
                })
                {
                    Priority = ThreadPriority.BelowNormal,
                    IsBackground = true
                }.Start();

                SdlCache.ActiveZapperSites.Add(pSiteID);
            }
        }

        #endregion

        #region "METHODS"

        /// <summary>
        /// With pPosTabID at or below zero it loops forever over all open tabs. With a positive ID
        /// it makes one pass over that tab and returns as soon as a transaction is saved; otherwise
        /// it returns whatever _rSuhTransaction holds after that pass, which is null when nothing
        /// was created. Errors are logged at three levels: per reference, which moves on to the
        /// next reference, and per pass, which moves on to the next pass.
        /// </summary>
        public static SdhTransaction GetZapperPayments(long pSiteID, int pPosTabID = -1)
        {
            SdhTransaction _rSuhTransaction = null;
            try
            {
                while (true)
                {
                    try
                    {

                        // Waits a minute before every pass, including the single pass for one tab,
                        // so a caller passing pPosTabID blocks at least that long.
                        Thread.Sleep(60 * 1000);
                        List<ZapperReference> _ZapperReferences = getZapperReferences(pPosTabID);

                        if (!SdlCache.ListIsNullOrEmpty(_ZapperReferences))
                        {   //LOOP ALL REFS
                            foreach (var _Reference in _ZapperReferences)
                            {
                                _rSuhTransaction = null;

                                try
                                {
                                    string _ZapperReference = string.Empty;

                                    switch (_Reference.ReferenceType)
                                    {
                                        case ReferenceType.POS:

                                            // The tab name is the external reference the payments
                                            // carry. Spaces become underscores, so a tab named
                                            // "Table 4" is queried as Table_4.
                                            _ZapperReference = SdhPosTab.GetName(_Reference.ID);

                                            if (string.IsNullOrEmpty(_ZapperReference))
                                            {
                                                // This continue applies to the enclosing foreach, so
                                                // a tab whose name is null or empty is skipped.
                                                continue;
                                            }

                                            _ZapperReference = _ZapperReference.Replace(' ', '_');
                                            break;

                                        default:
                                            // RES references are queried as RES_ followed by the
                                            // ID, e.g. RES_512. getZapperReferences builds only
                                            // POS references.
                                            _ZapperReference = "RES_" + _Reference.ID;
                                            break;
                                    }

                                    // Pauses one second between API calls for consecutive
                                    // references.
                                    Thread.Sleep(1 * 1000);

                                    List<Payment> _Payments = getPaymentsByReference(_ZapperReference);

                                    if (!SdlCache.ListIsNullOrEmpty(_Payments))
                                    {   //LOOP ALL PAYMENTS
                                        foreach (var _Payment in _Payments)
                                        {   //MAKE SURE THIS IS NOT ALREADY PROCESSED

                                            // Apostrophes are doubled because the ID is pasted
                                            // into the SQL filter text below.
                                            string _SafeZapperID = _Payment.ZapperID == null ? null : _Payment.ZapperID.Replace("'", "''");

                                            // A payment is booked only when its status text is
                                            // exactly "1" and no uncancelled transaction already
                                            // carries its ZapperID. This check is what stops the
                                            // repeated polling from booking the same payment
                                            // twice.
                                            if (_Payment.PaymentStatus == "1" && SBase.Utils.CountRows("SdTransactions", " WHERE Cancel_TransactionID IS NULL AND ZapperID='" + _SafeZapperID + "'") <= 0)
                                            {
                                                SdhPosTab _PosTab = new SdhPosTab();
                                                SdhReservation _Reservation = new SdhReservation();

                                                // The tab or reservation is loaded again for each
                                                // payment. If loading fails, the payment is skipped
                                                // and nothing is saved, so the next pass tries it
                                                // again.
                                                if ((_Reference.ReferenceType == ReferenceType.POS && _PosTab.Load(_Reference.ID))
                                                || (_Reference.ReferenceType == ReferenceType.RES && _Reservation.Load(_Reference.ID)))
                                                {
                                                    _rSuhTransaction = new SdhTransaction(Enums.TransactionTypes.DepositPayment);
                                                    _rSuhTransaction.PaymentTypeID = 22;
                                                    // The amount is stored negative and includes the
                                                    // tip: a paid amount of 100 with a tip of 10 gives
                                                    // -110. The tip is then also booked on its own
                                                    // through AddGratuity after the save.
                                                    _rSuhTransaction.Amount = _Payment.PaidAmount * -1;

                                                    if (_Payment.TipAmount > 0)
                                                    {
                                                        _rSuhTransaction.Amount -= _Payment.TipAmount;
                                                    }

                                                    _rSuhTransaction.DateCreated = _Payment.PaymentDate;
                                                    _rSuhTransaction.BankDate = _Payment.PaymentDate;
                                                    _rSuhTransaction.DateEffective = _Payment.PaymentDate;
                                                    _rSuhTransaction.IsPOSPrinted = true;

                                                    switch (_Reference.ReferenceType)
                                                    {
                                                        case ReferenceType.POS:
                                                            _rSuhTransaction.PosTabID = _PosTab.PosTabID;
                                                            _rSuhTransaction.AccountID = _PosTab.AccountID;
                                                            _rSuhTransaction.ContactID = _PosTab.ContactID;

                                                            // The first linked room is used as the reservation,
                                                            // but a positive ExternalReservationID overrides it
                                                            // because it is assigned afterwards.
                                                            if (!SdlCache.ListIsNullOrEmpty(_PosTab.Rooms))
                                                            {
                                                                _rSuhTransaction.ReservationID = _PosTab.Rooms[0];
                                                            }

                                                            if (_PosTab.ExternalReservationID > 0)
                                                            {
                                                                _rSuhTransaction.ReservationID = _PosTab.ExternalReservationID;
                                                            }
                                                            break;

                                                        case ReferenceType.RES:
                                                            _rSuhTransaction.AccountID = _Reservation.AgentID;
                                                            // For a reservation with an agent, the contact is
                                                            // the agent account's main contact; otherwise it is
                                                            // the reservation's own contact.
                                                            if (_Reservation.AgentID > 0)
                                                            {
                                                                SdlContact _AccountContact = SdlAccount.GetMainContact(_Reservation.AgentID);
                                                                _rSuhTransaction.ContactID = _AccountContact.ContactID;
                                                            }
                                                            else
                                                            {
                                                                _rSuhTransaction.ContactID = _Reservation.ContactID;
                                                            }
                                                            _rSuhTransaction.ReservationID = _Reference.ID;
                                                            break;
                                                    }

                                                    _rSuhTransaction.ZapperID = _Payment.ZapperID;

                                                    // The fifth argument is true only when the
                                                    // transaction has neither an account nor a
                                                    // reservation. Gratuity, vouchers, closing and
                                                    // printing all run only after this save succeeds.
                                                    if (_rSuhTransaction.SaveNew(_rSuhTransaction.AccountID, _rSuhTransaction.ReservationID, -1, _rSuhTransaction.PaymentTypeID, (_rSuhTransaction.AccountID <= 0 && _rSuhTransaction.ReservationID <= 0), SdlCache.ActiveVenue.InterfaceUserID))
                                                    {
                                                        //ADD GRATUITY
                                                        if (_Payment.TipAmount > 0)
                                                        {
                                                            SdhTransaction.AddGratuity(_rSuhTransaction, _Payment.TipAmount);
                                                        }

                                                        if (!SdlCache.ListIsNullOrEmpty(_Payment.Vouchers))
                                                        {
                                                            // Each voucher is given the same transaction object,
                                                            // which addZapperVoucher rewrites as a voucher row
                                                            // and saves. After this loop, _rSuhTransaction holds
                                                            // the last voucher's values rather than the
                                                            // payment's.
                                                            for (int i = 0; i < _Payment.Vouchers.Count; i++)
                                                            {
                                                                addZapperVoucher(_rSuhTransaction, _Payment.Vouchers[i].Amount);
                                                            }
                                                        }

                                                        if (_Reference.ReferenceType == ReferenceType.POS)
                                                        {
                                                            // The balance is truncated to two decimals, so any
                                                            // balance strictly between -0.01 and 0.01, such as
                                                            // 0.004, counts as zero. Only then is the tab
                                                            // closed, and the Zapper invoice is deleted only
                                                            // when that close saved.
                                                            if ((Math.Truncate(GetTabBalanceFromDatabase(_Reference.ID) * 100) / 100) == 0 && CloseTable(ref _PosTab))
                                                            {
                                                                CloseBasket(_Payment);
                                                            }

                                                            // A docket is printed after every booked POS
                                                            // payment, whether or not the tab was closed.
                                                            PrintDocket(_PosTab, SdlCache.ActiveVenue.InterfaceUserID, pSiteID);

                                                            // In single-tab mode, the first booked payment ends
                                                            // the call. Any remaining payments for that tab wait
                                                            // for a later call or for the background poller.
                                                            if (pPosTabID > 0)
                                                            {
                                                                return _rSuhTransaction;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception _exIN)
                                {
                                    SBase.Utils.WriteLog(_exIN, SBase.Utils.LogType.Zapper);
                                }
                            }
                        }

                        // A positive tab ID means a one-off check, so the endless loop stops after
                        // one pass.
                        if (pPosTabID > 0)
                        {
                            break;
                        }
                    }
                    catch (Exception _exTH)
                    {
                        // An error anywhere in a pass is logged, and the loop goes on to the next
                        // pass after the usual wait.
                        SBase.Utils.WriteLog(_exTH, SBase.Utils.LogType.Zapper);
                    }
                }

            }
            catch (Exception _ex)
            {
                SBase.Utils.WriteLog(_ex, SBase.Utils.LogType.Zapper);
                throw _ex;
            }
            return _rSuhTransaction;
        }

        /// <summary>
        /// Prints a docket for all uncancelled transactions on the tab, at the terminal that opened
        /// it. The room label is the first linked room's name when the tab has rooms. Otherwise it
        /// is "Reservation #" plus the external reservation ID, and otherwise it is empty;
        /// _RoomNumber stays -1 when there are no rooms. The terminal's PrintRaw flag picks the
        /// unformatted or the formatted slip builder, and the method returns true in both cases.
        /// </summary>
        public static bool PrintDocket(SdhPosTab pPostab, int pActiveUserID, long pSiteID)
        {
            List<SdhTransaction> _TransactionList = new SdhTransaction().LoadTransactions("WHERE PostabID = " + pPostab.PosTabID + " AND Cancel_TransactionID IS NULL");
            SdhTerminal _Terminal = SdhTerminals.Load(pPostab.OpenTerminalID);

            int _RoomNumber = -1;
            string _PostabRoomName = string.Empty;
            if (!SdlCache.ListIsNullOrEmpty(pPostab.Rooms))
            {
                _RoomNumber = pPostab.Rooms[0];
            }
            else if (pPostab.ExternalReservationID > 0)
            {
                _PostabRoomName = "Reservation #" + pPostab.ExternalReservationID.ToString();
            }
            if (_RoomNumber > 0)
            {
                _PostabRoomName = SdhReservation.GetRoomName(_RoomNumber);
            }

            string _FullErrorMessage = string.Empty;
            if (_Terminal.PrintRaw)
            {
                POSSlipBuilder.Unformatted.DocketSlip.PrintDocket(out _FullErrorMessage, _TransactionList, _Terminal, pPostab.Name, false,
                    SdlCache.UserDisplayName(pActiveUserID), _PostabRoomName, _RoomNumber, pSiteID);
            }
            else
            {
                POSSlipBuilder.Formatted.DocketSlip _Docket = new POSSlipBuilder.Formatted.DocketSlip();
                _Docket.PrintDocket(_TransactionList, _Terminal, pPostab.Name, false, SdlCache.UserDisplayName(pActiveUserID), _PostabRoomName, _RoomNumber, pSiteID);
            }
            return true;
        }

        /// <summary>
        /// Rewrites pTran as a voucher row and saves it. The transaction ID is reset to -1 and the
        /// product, payment type and levy IDs to -1, with expense type 5 and the effective date set
        /// to now. The amount is the negated voucher value, so a voucher of 20 gives -20. pTran is
        /// the caller's object, so these changes stay visible to the caller.
        /// </summary>
        static bool addZapperVoucher(SdhTransaction pTran, decimal pAmount)
        {
            pTran.TransactionType = Enums.TransactionTypes.Voucher;
            pTran.Comments = "Zapper Voucher";
            pTran.TransactionID = -1;
            pTran.ProductID = pTran.PaymentTypeID = pTran.LevyID = -1;
            pTran.ExpenseTypeID = 5;
            pTran.AmountInclLevies = 0;
            pTran.Amount = -1 * pAmount;
            pTran.Quantity = 1;
            pTran.DateEffective = DateTime.Now;
            pTran.Tip_UserID = pTran.UserID;
            pTran.IsPOSPrinted = true;

            // Only the first tax of the expense type is applied, and only when it is active. Tax1
            // is calculated on the negated amount using today's date.
            List<Structs.TaxInfo> _Taxes = SdlCache.GetExpenseTaxInfos(pTran.ExpenseTypeID);
            if (_Taxes != null)
            {
                for (int i = 0; i < _Taxes.Count; i++)
                {
                    if (i == 0 && _Taxes[i].mIsActive)
                    {
                        pTran.Tax1ID = _Taxes[i].mTaxID;

                        bool _IsLongStay;
                        string _TaxLabel = pTran.TaxLabel;
                        pTran.Tax1 = SdlCache.CalculateTax(out _IsLongStay, pTran.Amount, _Taxes[i].mTaxID,
                            pTran.ProductID, DateTime.Now.Date, ref _TaxLabel, pTran.Quantity, false, pTran.RateNameID);
                        pTran.TaxLabel = _TaxLabel;
                        pTran.Tax1Perc = _Taxes[i].mPercentage;
                        pTran.IsLongStay = _IsLongStay;
                    }
                }
            }

            // The cash-sale flag and the user passed here come from pTran's existing IsCashSale
            // and UserID, which this method does not set.
            return pTran.SaveNew(pTran.AccountID, pTran.ReservationID, pTran.ProductID,
                pTran.PaymentTypeID, pTran.IsCashSale, pTran.UserID);
        }

        /// <summary>
        /// Builds the list of references to poll. It uses every open tab ID from
        /// SdhPosTab.GetOpenPostabIDs when pPosTabID is zero or negative, and otherwise only the
        /// given tab. Every entry is a POS reference. On error it logs and returns whatever was
        /// gathered, which may be empty, so the poller simply has nothing to do in that pass.
        /// </summary>
        private static List<ZapperReference> getZapperReferences(int pPosTabID)
        {
            List<ZapperReference> _rZapperReferences = new List<ZapperReference>();
            try
            {
                //POS REFERENCES
                List<int> _OpenPostabIDs;

                if (pPosTabID <= 0)
                {
                    _OpenPostabIDs = SdhPosTab.GetOpenPostabIDs();
                }
                else
                {//ALREADY HAS POSTABID (this is payment made on a table)
                    _OpenPostabIDs = new List<int>();
                    _OpenPostabIDs.Add(pPosTabID);
                }

                if (!SdlCache.ListIsNullOrEmpty(_OpenPostabIDs))
                {
                    foreach (var _ID in _OpenPostabIDs)
                    {
                        _rZapperReferences.Add(new ZapperReference() { ID = _ID, ReferenceType = ReferenceType.POS });
                    }
                }
            }
            catch (Exception _Ex)
            {
                SBase.Utils.WriteLog(_Ex, SBase.Utils.LogType.Zapper);
            }

            return _rZapperReferences;
        }

        /// <summary>
        /// Sums the amounts of uncancelled transactions on the tab that have neither a reservation
        /// nor an account. For example, a tab with charges of 110 and a payment of -110, none
        /// linked to a room or account, gives 0. It returns 0 for an ID at or below zero and on any
        /// error, and GetZapperPayments treats 0 as a settled tab.
        /// </summary>
        public static decimal GetTabBalanceFromDatabase(int pPosTabID)
        {
            decimal _SuhTabAmount = new decimal();
            try
            {
                if (pPosTabID > 0)
                {
                    string _SQLTab = "SELECT SUM(Amount) FROM SdTransactions WHERE PosTabID=" + pPosTabID + " AND Cancel_TransactionID IS NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL";

                    using (IDatabase _GetDBHTab = DatabaseHandler.GetDatabaseHandler())
                    {
                        _GetDBHTab.CreateCommand(_SQLTab);

                        using (DbDataReader _Reader = _GetDBHTab.ExecuteReader())
                        {
                            if (_Reader.Read())
                            {
                                _SuhTabAmount = _GetDBHTab.SQLGetDecimal(_Reader, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception _Ex)
            {
                SBase.Utils.WriteLog(_Ex);
                _SuhTabAmount = 0;
            }
            return _SuhTabAmount;
        }

        /// <summary>
        /// Marks the tab closed by the interface user as of now, clears HeldByUserID to -1, and
        /// sets IsDeleted from pIsDeleted before saving. Only when the first element of the save
        /// result is true does it stamp Originator_UserID with the interface user on every
        /// uncancelled transaction of the tab and return true.
        /// </summary>
        public static bool CloseTable(ref SdhPosTab pPosTab, bool pIsDeleted = false)
        {
            pPosTab.Closed_UserID = SdlCache.ActiveVenue.InterfaceUserID;
            pPosTab.Closed_Date = DateTime.Now;
            pPosTab.Closed = true;
            pPosTab.IsDeleted = pIsDeleted;
            pPosTab.HeldByUserID = -1;

            if ((bool)pPosTab.Save()[0])
            {
                using (IDatabase _DBH = DatabaseHandler.GetDatabaseHandler())
                {
                    string _SQL = "UPDATE SdTransactions SET Originator_UserID=" + SdlCache.ActiveVenue.InterfaceUserID +
                        " WHERE PosTabID=" + pPosTab.PosTabID + " AND Cancel_TransactionID IS NULL";
                    _DBH.CreateCommand(_SQL);
                    _DBH.SetCommandTimeout(0);
                    _DBH.ExecuteNonQuery();
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends a DELETE to the site's invoices endpoint, filtered by the payment's
        /// invoiceExternalReference. It authenticates with an x-api-key header made from ZapperKey
        /// with the hyphens removed. The response is not examined.
        /// </summary>
        private static bool CloseBasket(Payment pPayment)
        {
            SBase.WebRequests.DoWebRequest(new SBase.WebRequests.RequestStruct()
            {
                AuthorizeHeader = false,
                ContentType = "application/json",
                Method = "DELETE",
                LogType = SBase.Utils.LogType.Zapper,
                URL = string.Format(SdlCache.ActiveVenue.ZapperURL + "/business/api/v1/merchants/{0}/sites/{1}/invoices?externalReference={2}",
                    SdlCache.ActiveVenue.ZapperMerchantID, SdlCache.ActiveVenue.ZapperSiteID, pPayment.invoiceExternalReference),
                ExtraHeaders = new List<SBase.WebRequests.ExtraHeader>() { new SBase.WebRequests.ExtraHeader() { Name = "x-api-key", Value = SdlCache.ActiveVenue.ZapperKey.ToString().Replace("-", "") } }
            });

            return false;
        }

        /// <summary>
        /// Fetches the payments for one external reference with a GET to the site's payments
        /// endpoint and maps each element of the returned JSON array into a Payment. A response
        /// that is null, empty or does not begin with "[" gives an empty list, and so does any
        /// exception, so a failed call looks the same as no payments. Missing fields fall back to
        /// an empty string, zero, false or the smallest SQL Server datetime.
        /// </summary>
        private static List<Payment> getPaymentsByReference(string reference)
        {
            List<Payment> _Payments = new List<Payment>();

            // One struct serves as a buffer for every element. Add copies it, so each list entry
            // is a separate value.
            Payment _payment = new Payment() { PaymentStatus = string.Empty };

            try
            {
                object _ReturnObject = SBase.WebRequests.DoWebRequest(new SBase.WebRequests.RequestStruct()
                {
                    AuthorizeHeader = false,
                    Accept = "application/json",
                    Method = "GET",
                    LogType = SBase.Utils.LogType.Zapper,
                    URL = string.Format(SdlCache.ActiveVenue.ZapperURL + "/business/api/v1/merchants/{0}/sites/{1}/payments?externalReference={2}",
                    SdlCache.ActiveVenue.ZapperMerchantID, SdlCache.ActiveVenue.ZapperSiteID, reference),
                    ExtraHeaders = new List<SBase.WebRequests.ExtraHeader>() { 
                                new SBase.WebRequests.ExtraHeader() 
                                { 
                                    Name = "x-api-key", 
                                    Value = SdlCache.ActiveVenue.ZapperKey.ToString().Replace("-", "") 
                                } 
                            }
                });

                if (_ReturnObject != null && !string.IsNullOrEmpty(_ReturnObject.ToString()) && _ReturnObject.ToString().StartsWith("["))
                {
                    foreach (JToken _token in JArray.Parse(_ReturnObject.ToString()))
                    {
                        JObject _Data = (JObject)_token;

                        _payment.siteReference = _Data["siteReference"] == null ? string.Empty : _Data["siteReference"].ToString();
                        _payment.ZapperID = _Data["paymentReference"] == null ? string.Empty : _Data["paymentReference"].ToString();
                        _payment.MerchantOrderID = _Data["invoiceReference"] == null ? string.Empty : _Data["invoiceReference"].ToString();
                        _payment.invoiceExternalReference = _Data["invoiceExternalReference"] == null ? string.Empty : _Data["invoiceExternalReference"].ToString();
                        // paymentUTCDate is parsed with DateTime.Parse in the current culture. It
                        // later becomes the transaction's created, bank and effective dates.
                        _payment.PaymentDate = _Data["paymentUTCDate"] == null ? SqlDateTime.MinValue.Value : DateTime.Parse(_Data["paymentUTCDate"].ToString());
                        // Money fields are read with the "en" culture and divided by 100, so a
                        // tenderedAmount of 4550 becomes 45.50.
                        _payment.PaidAmount = _Data["tenderedAmount"] == null ? 0 : Convert.ToDecimal(_Data["tenderedAmount"], CultureInfo.GetCultureInfo("en")) / 100;

                        // A new list is needed for each element because the struct copy in the
                        // result keeps the list reference; reusing one list would share vouchers
                        // across payments.
                        _payment.Vouchers = new List<Voucher>();

                        if (_Data["vouchers"] != null)
                        {
                            foreach (JObject _jVoucher in _Data["vouchers"])
                            {
                                Voucher _voucher = new Voucher();
                                _voucher.Amount = _jVoucher["amount"] == null ? 0 : Convert.ToDecimal(_jVoucher["amount"], CultureInfo.GetCultureInfo("en")) / 100;
                                _voucher.MerchantLiable = _jVoucher["merchantLiable"] == null ? false : Convert.ToBoolean(_jVoucher["merchantLiable"]);

                                _payment.Vouchers.Add(_voucher);
                            }
                        }

                        if (_Data["customer"] != null)
                        {
                            JObject _jCustomer = (JObject)_Data["customer"];

                            _payment.customer = new Customer();

                            _payment.customer.FirstName = _jCustomer["firstName"] == null ? string.Empty : _jCustomer["firstName"].ToString();
                            _payment.customer.LastName = _jCustomer["lastName"] == null ? string.Empty : _jCustomer["lastName"].ToString();
                        }

                        _payment.InvoicedAmount = _Data["invoicedAmount"] == null ? 0 : Convert.ToDecimal(_Data["invoicedAmount"], CultureInfo.GetCultureInfo("en")) / 100;
                        _payment.TipAmount = _Data["tipAmount"] == null ? 0 : Convert.ToDecimal(_Data["tipAmount"], CultureInfo.GetCultureInfo("en")) / 100;
                        _payment.CurrencyIso = _Data["currencyISOCode"] == null ? string.Empty : _Data["currencyISOCode"].ToString();
                        // status is kept as text; GetZapperPayments books only the value "1".
                        _payment.PaymentStatus = _Data["status"] == null ? string.Empty : _Data["status"].ToString();

                        _Payments.Add(_payment);
                    }
                }
            }
            catch (Exception _Ex)
            {
                SBase.Utils.WriteLog(_Ex, SBase.Utils.LogType.Zapper);
                return new List<Payment>();
            }
            return _Payments;
        }

        /// <summary>
        /// Delegates to Zapper.Setup.Uninitialize. This method itself does not remove any site from
        /// ActiveZapperSites.
        /// </summary>
        public static void StopListener()
        {
            Zapper.Setup.Uninitialize();
        }

        /// <summary>
        /// Lists every value of the Zapper QR code Currency enum as a combo item, with the enum
        /// name as Text and its integer value as ID. The items follow the order Enum.GetValues
        /// returns, which is sorted by underlying value.
        /// </summary>
        public static List<Structs.ComboStruct> getZapperCurrencies()
        {
            Currency[] _Zcurrencies = Enum.GetValues(typeof(Currency)).Cast<Currency>().ToArray();
            List<Structs.ComboStruct> _CurrencyList = new List<Structs.ComboStruct>();
            for (int i = 0; i < _Zcurrencies.Length; i++)
            {
                _CurrencyList.Add(new Structs.ComboStruct() { Text = _Zcurrencies[i].ToString(), ID = (int)_Zcurrencies[i] });
            }
            return _CurrencyList;
        }

        #endregion
    }
}
