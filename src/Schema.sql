CREATE TABLE SdVenues (SiteID INTEGER PRIMARY KEY, InterfaceUserID INTEGER, ZapperMerchantID INTEGER, ZapperSiteID INTEGER, ZapperKey TEXT, ZapperURL TEXT DEFAULT 'https://api.zapper.com');
CREATE TABLE SdUsers (UserID INTEGER PRIMARY KEY, DisplayName TEXT);
CREATE TABLE SdTaxes (TaxID INTEGER PRIMARY KEY, Label TEXT, Percentage NUMERIC, IsActive INTEGER);
CREATE TABLE SdExpenseTypeTaxes (ExpenseTypeID INTEGER, TaxID INTEGER);
CREATE TABLE SdAccounts (AccountID INTEGER PRIMARY KEY, ContactID INTEGER);
CREATE TABLE SdReservations (ReservationID INTEGER PRIMARY KEY, AgentID INTEGER, ContactID INTEGER, RoomName TEXT);
CREATE TABLE SdTerminals (TerminalID INTEGER PRIMARY KEY, PrintRaw INTEGER, PrinterName TEXT);
CREATE TABLE SdPosTabs (PosTabID INTEGER PRIMARY KEY, Name TEXT, AccountID INTEGER, ContactID INTEGER, Rooms TEXT, ExternalReservationID INTEGER,
    OpenTerminalID INTEGER, Closed INTEGER DEFAULT 0, Closed_UserID INTEGER, Closed_Date TEXT, IsDeleted INTEGER DEFAULT 0, HeldByUserID INTEGER);
CREATE TABLE SdTransactions (TransactionID INTEGER PRIMARY KEY, TransactionType INTEGER, PosTabID INTEGER, AccountID INTEGER, ContactID INTEGER,
    ReservationID INTEGER, ProductID INTEGER, PaymentTypeID INTEGER, LevyID INTEGER, ExpenseTypeID INTEGER, RateNameID INTEGER, UserID INTEGER,
    Tip_UserID INTEGER, Originator_UserID INTEGER, Cancel_TransactionID INTEGER, ZapperID TEXT, Comments TEXT, Amount NUMERIC, AmountInclLevies NUMERIC,
    Quantity NUMERIC, Tax1ID INTEGER, Tax1 NUMERIC, Tax1Perc NUMERIC, TaxLabel TEXT, IsLongStay INTEGER, IsCashSale INTEGER, IsPOSPrinted INTEGER,
    DateCreated TEXT, BankDate TEXT, DateEffective TEXT);
