/*
 * Builds a text docket from a tab's transactions and sends it to the terminal's printer. Both
 * builders share DocketText: the unformatted one sends it as raw UTF-8 bytes and reports errors
 * through pError, while the formatted one prints it line by line and only logs its errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DatabaseHandlers;

namespace POSSlipBuilder.Unformatted
{
    public class DocketSlip
    {
        #region "METHODS"

        public static bool PrintDocket(out string pError, List<SdhTransaction> pTransactions, SdhTerminal pTerminal, string pTabName, bool pIsCopy,
            string pUserName, string pRoomName, int pRoomNumber, long pSiteID)
        {
            pError = string.Empty;
            try
            {
                Printing.Printer.SendRaw(pTerminal.PrinterName, Encoding.UTF8.GetBytes(DocketText(pTransactions, pTabName, pUserName, pRoomName)));
                return true;
            }
            catch (Exception _Ex)
            {
                SBase.Utils.WriteLog(_Ex);
                pError = _Ex.Message;
                return false;
            }
        }

        //THE DOCKET OF BOTH SLIP BUILDERS
        public static string DocketText(List<SdhTransaction> pTransactions, string pTabName, string pUserName, string pRoomName)
        {
            StringBuilder _rText = new StringBuilder();
            _rText.AppendLine(pTabName);
            if (!string.IsNullOrEmpty(pRoomName))
            {
                _rText.AppendLine("Room: " + pRoomName);
            }
            _rText.AppendLine("Served by: " + pUserName);
            foreach (SdhTransaction _Tran in pTransactions)
            {
                // Each line is a left-aligned 28-character label followed by a right-aligned
                // 12-character amount, e.g. Burger padded to 28 characters and then "
                // 70.00"; a label longer than 28 characters pushes the amount right. Empty
                // Comments fall back to the type name, such as Gratuity.
                _rText.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0,-28}{1,12:0.00}", string.IsNullOrEmpty(_Tran.Comments) ? _Tran.TransactionType.ToString() : _Tran.Comments, _Tran.Amount));
            }
            // The balance sums every row passed in, so the caller decides which rows count; an
            // empty list prints 0.00.
            _rText.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0,-28}{1,12:0.00}", "Balance", pTransactions.Sum(t => t.Amount)));
            return _rText.ToString();
        }

        #endregion
    }
}

namespace POSSlipBuilder.Formatted
{
    public class DocketSlip
    {
        public void PrintDocket(List<SdhTransaction> pTransactions, SdhTerminal pTerminal, string pTabName, bool pIsCopy,
            string pUserName, string pRoomName, int pRoomNumber, long pSiteID)
        {
            try
            {
                // TrimEnd drops the final newline so that no empty line is printed; splitting on
                // Environment.NewLine matches what AppendLine wrote.
                Printing.Printer.PrintDocument(pTerminal.PrinterName, Unformatted.DocketSlip.DocketText(pTransactions, pTabName, pUserName, pRoomName).TrimEnd().Split(Environment.NewLine));
            }
            catch (Exception _Ex)
            {
                SBase.Utils.WriteLog(_Ex);
            }
        }
    }
}
