/*
 * Integration tests that run the payments interface against a temporary SQLite database and a
 * local HTTP server that serves a JSON file. Pos builds both fixtures with matching merchant, site
 * and key, and reads results back with raw SQL. PollerTests runs the built program as a child
 * process, while ZapperInterfaceTests calls the interface directly after pointing DatabaseHandler
 * and the printer folder at per-test locations.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DatabaseHandlers;
using Microsoft.Data.Sqlite;
using SdlUtils;
using Xunit;
using ZapperInterface;

namespace Tests
{
    public class Pos
    {
        public const string Key = "0f8fad5bd9cb469fa16570867728950e";

        //A VENUE ON THE STAND-IN AT pPort; TAB 1 (100.00) AND TAB 2 (50.00) OPEN ON A RAW TERMINAL; Z0 BOOKED BEFORE
        public static string NewDatabase(int pPort)
        {
            string _File = Path.GetTempFileName();
            // Schema.sql is read from the working folder. Tab 1 comes to 70 + 30.5 - 0.5 = 100,
            // because Wine carries a Cancel_TransactionID.
            Sql(_File, File.ReadAllText("Schema.sql") +
                "INSERT INTO SdVenues VALUES (1, 7, 11, 22, '" + Key + "', 'http://127.0.0.1:" + pPort + "');" +
                "INSERT INTO SdUsers VALUES (7, 'Zapper Interface'); INSERT INTO SdTaxes VALUES (1, 'VAT', 15, 1); INSERT INTO SdExpenseTypeTaxes VALUES (5, 1);" +
                "INSERT INTO SdReservations VALUES (3, NULL, NULL, 'Room 12'); INSERT INTO SdTerminals VALUES (1, 1, 'Bar'), (2, 0, 'Kitchen');" +
                "INSERT INTO SdPosTabs (PosTabID, Name, OpenTerminalID) VALUES (1, 'Table 1', 1), (2, 'Table 2', 1), (9, 'Table 9', 1);" +
                "INSERT INTO SdTransactions (PosTabID, Comments, Amount, Cancel_TransactionID) VALUES (1, 'Burger', 70, NULL), (1, 'Beer', 30.5, NULL), (1, 'Beer', -0.5, NULL), (1, 'Wine', 40, 99), (2, 'Tea', 50, NULL);" +
                "INSERT INTO SdTransactions (PosTabID, AccountID, Amount, ZapperID) VALUES (9, 4, -10, 'Z0');");
            return _File;
        }

        //THE STAND-IN'S FILE: FOR TABLE_1 A BOOKED, AN UNPAID AND A PAID PAYMENT (80 + 10 TIP + 20 VOUCHER); FOR TABLE_2 A PART PAYMENT
        public static string NewPayments()
        {
            string _File = Path.GetTempFileName();
            // Amounts are in hundredths, so tenderedAmount 8000 is 80.00. Json.NET accepts the
            // unquoted names and the single quotes.
            File.WriteAllText(_File, "{ merchantId: 11, siteId: 22, apiKey: '" + Key + "', payments: [" +
                "{ paymentReference: 'Z0', invoiceExternalReference: 'Table_1', status: 1, tenderedAmount: 10000 }," +
                "{ paymentReference: 'Z1', invoiceExternalReference: 'Table_1', status: 2, tenderedAmount: 10000 }," +
                "{ paymentReference: 'Z2', invoiceExternalReference: 'Table_1', status: 1, tenderedAmount: 8000, tipAmount: 1000, paymentUTCDate: '2026-12-11T10:00:00', vouchers: [ { amount: 2000 } ] }," +
                "{ paymentReference: 'Z3', invoiceExternalReference: 'Table_2', status: 1, tenderedAmount: 2000 } ] }");
            return _File;
        }

        public static object Sql(string pFile, string pSQL)
        {
            using (SqliteConnection _Connection = new SqliteConnection("Data Source=" + pFile))
            {
                _Connection.Open();
                SqliteCommand _Command = _Connection.CreateCommand();
                _Command.CommandText = pSQL;
                // ExecuteScalar returns the first column of the first row: SQLite integers arrive
                // as long, hence the 1L and 0L assertions, and text arrives as string.
                return _Command.ExecuteScalar();
            }
        }
    }

    public class PollerTests
    {
        //THE START PROGRAM POLLS THE SITE AND ENDS ON ENTER
        [Fact]
        public void StartProgramBooksAPaymentAndStopsOnEnter()
        {
            string _Database = Pos.NewDatabase(18931);
            // Port 18931 keeps this server apart from the one that ZapperInterfaceTests shares on
            // 18930.
            Zapper.ZapperApi _Api = new Zapper.ZapperApi(Pos.NewPayments(), 18931);
            string _Folder = Directory.CreateTempSubdirectory().FullName;
            Process _Program = Process.Start(new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "ZapperInterface.dll"), _Database, "1" })
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = _Folder
            });
            // Waits up to 180 one-second steps for the invoice delete; if none arrives, the
            // assertions below fail.
            for (int i = 0; i < 180 && !_Api.DeletedInvoices.Contains("Table_1"); i++)
            {
                Thread.Sleep(1000);
            }
            Thread.Sleep(3000);
            _Program.StandardInput.WriteLine();

            Assert.True(_Program.WaitForExit(10000));
            Assert.Contains("Polling Zapper for site 1", _Program.StandardOutput.ReadToEnd());
            Assert.Equal(1L, Pos.Sql(_Database, "SELECT Closed FROM SdPosTabs WHERE PosTabID=1"));
            Assert.Equal(0L, Pos.Sql(_Database, "SELECT Closed FROM SdPosTabs WHERE PosTabID=2"));
            Assert.Contains("Table 1", File.ReadAllText(Path.Combine(_Folder, "Bar.txt")));
        }
    }

    public class ZapperInterfaceTests
    {
        /// <summary>
        /// Static, so one listener on port 18930 serves every test. xUnit makes a new instance for
        /// each test, so the field initializer below gives each test a fresh database, while ??=
        /// creates the server only once.
        /// </summary>
        static Zapper.ZapperApi _Api;

        string _Database = Pos.NewDatabase(18930);

        public ZapperInterfaceTests()
        {
            _Api ??= new Zapper.ZapperApi(Pos.NewPayments(), 18930);
            DatabaseHandler.ConnectionString = "Data Source=" + _Database;
            // Both values are static, so each test overwrites what the previous one set; xUnit
            // runs the tests of one class one at a time.
            DatabaseHandler.SQLLoad("SELECT * FROM SdVenues WHERE SiteID=1", SdlCache.ActiveVenue = new SdlVenue());
            Printing.Printer.Folder = Directory.CreateTempSubdirectory().FullName;
        }

        [Fact]
        public void SettlesAPaidTabAndSkipsUnpaidAndBookedPayments()
        {
            Assert.NotNull(SuhZapperInterFace.GetZapperPayments(1, 1));

            // Z2 books 80 plus the 10 tip as -90 against tab 1 under user 7.
            Assert.Equal(-90m, Convert.ToDecimal(Pos.Sql(_Database, "SELECT Amount FROM SdTransactions WHERE TransactionType=1 AND ZapperID='Z2' AND PosTabID=1 AND UserID=7")));
            Assert.Equal(10L, Pos.Sql(_Database, "SELECT Amount FROM SdTransactions WHERE TransactionType=2 AND PosTabID=1"));
            // The voucher is -20, with tax -20 * 15 / 115 = -2.61 at the seeded 15 percent.
            Assert.Equal("-20|-2.61|15", Pos.Sql(_Database, "SELECT Amount || '|' || Tax1 || '|' || Tax1Perc FROM SdTransactions WHERE TransactionType=3 AND PosTabID=1"));
            // Neither the unpaid Z1 nor Z0, which is already booked on tab 9, is booked on tab 1.
            Assert.Equal(0L, Pos.Sql(_Database, "SELECT COUNT(*) FROM SdTransactions WHERE ZapperID='Z1' OR (ZapperID='Z0' AND PosTabID=1)"));
            // The 80 paid plus the 20 voucher equals the balance of 100, so the tab is closed.
            Assert.Equal(1L, Pos.Sql(_Database, "SELECT Closed FROM SdPosTabs WHERE PosTabID=1"));
            Assert.Contains("Table_1", _Api.DeletedInvoices);
            Assert.Contains("Zapper Voucher", File.ReadAllText(Path.Combine(Printing.Printer.Folder, "Bar.txt")));
        }

        [Fact]
        public void APartPaymentLeavesTheTabAndItsInvoiceOpen()
        {
            SuhZapperInterFace.GetZapperPayments(1, 2);

            // Z3 pays 20.00 of the 50.00 balance, so a -20 row is booked but the tab stays open.
            Assert.Equal(-20L, Pos.Sql(_Database, "SELECT Amount FROM SdTransactions WHERE ZapperID='Z3' AND PosTabID=2"));
            Assert.Equal(0L, Pos.Sql(_Database, "SELECT Closed FROM SdPosTabs WHERE PosTabID=2"));
            Assert.DoesNotContain("Table_2", _Api.DeletedInvoices);
        }

        [Fact]
        public void AWrongApiKeyBooksNothing()
        {
            SdlCache.ActiveVenue.ZapperKey = Guid.NewGuid();

            // A random key makes the server answer 401, so the call returns null and only the
            // seeded Z0 row has a ZapperID.
            Assert.Null(SuhZapperInterFace.GetZapperPayments(1, 1));
            Assert.Equal(1L, Pos.Sql(_Database, "SELECT COUNT(*) FROM SdTransactions WHERE ZapperID IS NOT NULL"));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void PrintsTheDocketOnTheTerminalsPrinter(int pTerminalID)
        {
            // Rooms '3' refers to reservation 3, so its room name Room 12 must appear. Terminal 1
            // is Bar with PrintRaw 1 and terminal 2 is Kitchen with PrintRaw 0, so both print
            // paths are covered.
            Pos.Sql(_Database, "UPDATE SdPosTabs SET Rooms='3', OpenTerminalID=" + pTerminalID + " WHERE PosTabID=1");
            SdhPosTab _PosTab = new SdhPosTab();
            _PosTab.Load(1);

            SuhZapperInterFace.PrintDocket(_PosTab, 7, 1);

            string _Docket = File.ReadAllText(Path.Combine(Printing.Printer.Folder, pTerminalID == 1 ? "Bar.txt" : "Kitchen.txt"));
            foreach (string _Text in new[] { "Table 1", "Room 12", "Zapper Interface", "Burger", "70.00", "Beer", "30.50" })
            {
                Assert.Contains(_Text, _Docket);
            }
            Assert.DoesNotContain("Wine", _Docket);
        }

        [Fact]
        public void TheBalanceCountsOnlyTheTabsUncancelledRowsWithoutAccountOrReservation()
        {
            // Rows with an account (5) or a reservation (6) must not count, so the balance stays
            // 100.
            Pos.Sql(_Database, "INSERT INTO SdTransactions (PosTabID, AccountID, ReservationID, Amount) VALUES (1, 4, NULL, 5), (1, NULL, 3, 6)");

            Assert.Equal(100m, SuhZapperInterFace.GetTabBalanceFromDatabase(1));
        }

        [Fact]
        public void ClosingATabMarksItAndItsUncancelledRows()
        {
            SdhPosTab _PosTab = new SdhPosTab();
            _PosTab.Load(1);

            Assert.True(SuhZapperInterFace.CloseTable(ref _PosTab));
            // The date part is a text comparison, which yields 1 once Closed_Date sorts after the
            // literal.
            Assert.Equal("1|7|1", Pos.Sql(_Database, "SELECT Closed || '|' || Closed_UserID || '|' || (Closed_Date > '2026') FROM SdPosTabs WHERE PosTabID=1"));
            // Tab 1 has four rows: the three uncancelled ones get user 7, and the cancelled Wine
            // stays NULL, which shows as the trailing empty entry.
            Assert.Equal("7,7,7,", Pos.Sql(_Database, "SELECT group_concat(IFNULL(Originator_UserID, ''), ',') FROM SdTransactions WHERE PosTabID=1"));
        }

        [Fact]
        public void ListsZappersCurrenciesWithTheirCodes()
        {
            // The expected order follows the numeric codes 710, 826, 840 and 978, not the
            // declaration order ZAR, USD, GBP, EUR.
            Assert.Equal("ZAR 710,GBP 826,USD 840,EUR 978", string.Join(",", SuhZapperInterFace.getZapperCurrencies().ConvertAll(c => c.Text + " " + c.ID)));
        }
    }
}
