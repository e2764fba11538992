-- dbDataCenter: the data-center database of MivaBex.
-- CImportData fills tblInOutData and tblElectronicPurseData through the insert procedures,
-- CExportData reads them and marks the exported rows through the update procedures, and
-- CSQLConsole adds its lines to tblConsole through sp_Console_Write;1.
-- A card's date is kept as YYMMDD (Gregorian, e.g. 230515) and its time as HHMMSS (e.g. 143005),
-- both int: the export adds 20000000 to the date to get the four-digit year back.
CREATE DATABASE dbDataCenter
GO

USE dbDataCenter
GO

-- One row per card read on an entrance/exit device. ReadCounter holds the flags of the exports
-- that have already taken the row.
CREATE TABLE [dbo].[tblInOutData] (
    [CardID] bigint NOT NULL,
    [Date] int NOT NULL,
    [Time] int NOT NULL,
    [InOutType] tinyint NOT NULL DEFAULT (0),
    [ReaderType] tinyint NOT NULL DEFAULT (0),
    [DeviceName] nchar(50) NOT NULL DEFAULT (N''),
    [ReadCounter] tinyint NOT NULL DEFAULT (0),
    CONSTRAINT PK_tblInOutData PRIMARY KEY ([CardID], [Date], [Time])
)
GO

-- One row per electronic-purse transaction: Change and Decimal are the integer and hundredths
-- parts of the amount (12.50 is 12 and 50, -3.25 is -3 and -25).
CREATE TABLE [dbo].[tblElectronicPurseData] (
    [CardID] bigint NOT NULL,
    [Date] int NOT NULL,
    [Time] int NOT NULL,
    [Change] bigint NOT NULL DEFAULT (0),
    [Decimal] smallint NOT NULL DEFAULT (0),
    [ReaderType] tinyint NOT NULL DEFAULT (0),
    [DeviceName] nchar(50) NOT NULL DEFAULT (N''),
    [ReadCounter] tinyint NOT NULL DEFAULT (0),
    CONSTRAINT PK_tblElectronicPurseData PRIMARY KEY ([CardID], [Date], [Time])
)
GO

-- The credit of each electronic-purse card, in the same integer and hundredths parts.
CREATE TABLE [dbo].[tblElectronicPurseCredit] (
    [CardID] bigint NOT NULL PRIMARY KEY,
    [Credit] bigint NOT NULL DEFAULT (0),
    [CreditDecimal] smallint NOT NULL DEFAULT (0),
    [PasswordNeeded] bit NOT NULL DEFAULT (0),
    [FingerPrintNeeded] bit NOT NULL DEFAULT (0)
)
GO

-- The lines written by CSQLConsole.
CREATE TABLE [dbo].[tblConsole] (
    [ConsoleID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LogTime] datetime NOT NULL,
    [Source] nvarchar(4000) NULL,
    [Message] nvarchar(4000) NULL
)
GO

-- Stores one entrance/exit card read and returns 1. A read already stored for the same card,
-- date and time breaks the primary key, which the caller reports as an existing record.
CREATE PROCEDURE [dbo].[sp_InsertInOutCardData];1
    @CardID bigint,
    @Year tinyint,
    @Month tinyint,
    @Day tinyint,
    @Hour tinyint,
    @Minute tinyint,
    @Second tinyint,
    @InOutType tinyint,
    @ReaderType tinyint,
    @DeviceName nchar(50)
AS
SET NOCOUNT ON
INSERT INTO tblInOutData ([CardID], [Date], [Time], [InOutType], [ReaderType], [DeviceName], [ReadCounter])
    VALUES (@CardID, @Year * 10000 + @Month * 100 + @Day, @Hour * 10000 + @Minute * 100 + @Second,
    @InOutType, @ReaderType, RTRIM(@DeviceName), 0)
RETURN 1
GO

-- Stores one electronic-purse transaction and applies its amount to the card's credit.
-- @Response: 0 stored, 1 card not in tblElectronicPurseCredit, 8 the credit cannot take the
-- amount (it would fall below zero), 10 the transaction is already stored.
-- @JustStore is always 1 (CImportData passes nothing else): the transaction is stored.
CREATE PROCEDURE [dbo].[sp_InsertElectronicPurseCardData];1
    @CardID bigint,
    @Year tinyint,
    @Month tinyint,
    @Day tinyint,
    @Hour tinyint,
    @Minute tinyint,
    @Second tinyint,
    @Change bigint,
    @Decimal smallint,
    @ReaderType tinyint,
    @JustStore bit,
    @DeviceName nchar(50),
    @ExistCredit bigint OUTPUT,
    @ExistCreditDecimal smallint OUTPUT,
    @PasswordNeeded bit OUTPUT,
    @FingerPrintNeeded bit OUTPUT,
    @Response tinyint OUTPUT
AS
SET NOCOUNT ON
DECLARE @Date int
DECLARE @Time int
DECLARE @Total bigint
SET @Date = @Year * 10000 + @Month * 100 + @Day
SET @Time = @Hour * 10000 + @Minute * 100 + @Second
SET @ExistCredit = 0
SET @ExistCreditDecimal = 0
SET @PasswordNeeded = 0
SET @FingerPrintNeeded = 0
IF EXISTS (SELECT [CardID] FROM tblElectronicPurseData WHERE [CardID] = @CardID AND [Date] = @Date AND [Time] = @Time)
BEGIN
    SET @Response = 10
    RETURN 10
END
IF NOT EXISTS (SELECT [CardID] FROM tblElectronicPurseCredit WHERE [CardID] = @CardID)
BEGIN
    SET @Response = 1
    RETURN 1
END
SELECT @Total = [Credit] * 100 + [CreditDecimal], @PasswordNeeded = [PasswordNeeded],
    @FingerPrintNeeded = [FingerPrintNeeded]
    FROM tblElectronicPurseCredit WHERE [CardID] = @CardID
SET @Total = @Total + @Change * 100 + @Decimal
IF @Total < 0
BEGIN
    SET @Response = 8
    RETURN 8
END
SET @ExistCredit = @Total / 100
SET @ExistCreditDecimal = @Total - @ExistCredit * 100
UPDATE tblElectronicPurseCredit SET [Credit] = @ExistCredit, [CreditDecimal] = @ExistCreditDecimal
    WHERE [CardID] = @CardID
INSERT INTO tblElectronicPurseData ([CardID], [Date], [Time], [Change], [Decimal], [ReaderType], [DeviceName], [ReadCounter])
    VALUES (@CardID, @Date, @Time, @Change, @Decimal, @ReaderType, RTRIM(@DeviceName), 0)
SET @Response = 0
RETURN 0
GO

-- Sets the ReadCounter of one stored read (the caller passes the old value with the export's
-- flag mask added); returns 1 when the row was found, 0 otherwise.
CREATE PROCEDURE [dbo].[sp_UpdateInOutCardData];1
    @CardID bigint,
    @Date int,
    @Time int,
    @ReadCounter tinyint
AS
SET NOCOUNT ON
UPDATE tblInOutData SET [ReadCounter] = @ReadCounter
    WHERE [CardID] = @CardID AND [Date] = @Date AND [Time] = @Time
IF @@ROWCOUNT = 0
    RETURN 0
RETURN 1
GO

-- The same for one stored electronic-purse transaction.
CREATE PROCEDURE [dbo].[sp_UpdateElectronicPurseCardData];1
    @CardID bigint,
    @Date int,
    @Time int,
    @ReadCounter tinyint
AS
SET NOCOUNT ON
UPDATE tblElectronicPurseData SET [ReadCounter] = @ReadCounter
    WHERE [CardID] = @CardID AND [Date] = @Date AND [Time] = @Time
IF @@ROWCOUNT = 0
    RETURN 0
RETURN 1
GO

-- Adds one console line.
CREATE PROCEDURE [dbo].[sp_Console_Write];1
    @Source nvarchar(4000),
    @Message nvarchar(4000)
AS
SET NOCOUNT ON
INSERT INTO tblConsole ([LogTime], [Source], [Message]) VALUES (GETDATE(), @Source, @Message)
GO
