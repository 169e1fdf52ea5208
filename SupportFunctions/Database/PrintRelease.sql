-- Print Release database (SQL Server). Run once on an empty database named PrintRelease;
-- the connection string PrintReleaseConnectionString points at it.

CREATE TABLE Params (
    Name nvarchar(255) NOT NULL,
    Value nvarchar(4000) NULL,
    Description nvarchar(255) NULL
)
GO

CREATE TABLE InputQueues (
    InputQueueID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    InputQueue nvarchar(255) NOT NULL,
    DeleteAtTime bit NOT NULL DEFAULT 0,
    DeleteAfterPeriod bit NOT NULL DEFAULT 0,
    DeleteAtTimeValue nvarchar(5) NULL,
    DeleteAfterPeriodValue int NOT NULL DEFAULT 0,
    NextRunAtTime datetime NULL,
    Comments nvarchar(255) NULL
)
GO

CREATE TABLE CardReaders (
    CardReaderID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Description nvarchar(255) NULL,
    IPAddress nvarchar(50) NULL,
    MACAddress nvarchar(50) NULL,
    CurrentCardSerialNumber nvarchar(50) NULL DEFAULT ''
)
GO

CREATE TABLE Devices (
    DeviceID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name nvarchar(255) NULL,
    IPAddress nvarchar(50) NULL,
    MACAddress nvarchar(50) NULL,
    Licensed bit NOT NULL DEFAULT 0,
    ReleaseALL bit NOT NULL DEFAULT 0,
    AllowPinEntry bit NOT NULL DEFAULT 0,
    DeviceLock bit NOT NULL DEFAULT 0,
    InputQueueID int NOT NULL DEFAULT 0,
    CardReaderID int NOT NULL DEFAULT 0,
    Comments nvarchar(255) NULL,
    EmbeddedPlatform int NOT NULL DEFAULT 0,
    ServerIPAddress nvarchar(50) NULL,
    LastCardNumber nvarchar(50) NULL
)
GO

CREATE TABLE Users (
    UserID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserName nvarchar(255) NOT NULL,
    FullName nvarchar(255) NULL,
    PIN nvarchar(50) NULL,
    CardSerialNumber nvarchar(50) NULL,
    IsGroup bit NOT NULL DEFAULT 0,
    Hidden bit NOT NULL DEFAULT 0,
    PagesPrinted int NOT NULL DEFAULT 0,
    JobsPrinted int NOT NULL DEFAULT 0,
    LastPrintDate datetime NULL
)
GO

CREATE TABLE Counters (
    UserID int NOT NULL,
    CounterType int NOT NULL,
    Count int NOT NULL DEFAULT 0,
    ActionDate datetime NOT NULL,
    DeviceName nvarchar(255) NULL
)
GO

CREATE TABLE ActionTypes (
    ActionType int NOT NULL PRIMARY KEY,
    ActionName nvarchar(50) NOT NULL
)
GO

CREATE TABLE Jobs (
    JobID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    UserID int NOT NULL,
    JobName nvarchar(255) NULL,
    Printer nvarchar(255) NULL,
    Port nvarchar(255) NULL,
    Machine nvarchar(255) NULL,
    Pages int NOT NULL DEFAULT 0,
    Size int NOT NULL DEFAULT 0,
    ActionType int NOT NULL,
    ActionDate datetime NOT NULL,
    DeviceName nvarchar(255) NULL,
    DeviceMACAddress nvarchar(50) NULL
)
GO

CREATE VIEW JobsWithAction AS
SELECT Jobs.*, ActionTypes.ActionName
FROM Jobs LEFT OUTER JOIN ActionTypes ON Jobs.ActionType = ActionTypes.ActionType
GO
