-- The CoSystem database: the companies on this server and their database names, the server's
-- settings, and the licence manager's leases and check-outs.
CREATE TABLE CoCompanies (
  CompanyID nvarchar(50) NOT NULL PRIMARY KEY,
  DBName nvarchar(128) NOT NULL,
  Description nvarchar(255) NOT NULL DEFAULT ''
)
GO
CREATE TABLE Config (
  Name nvarchar(255) NOT NULL PRIMARY KEY,
  Value nvarchar(4000) NULL
)
GO
INSERT INTO Config (Name, Value) VALUES ('ServerVersion', '1.0.0')
GO
CREATE TABLE LMLS (
  LeaseID int IDENTITY(1,1) PRIMARY KEY,
  UserID nvarchar(8) NOT NULL,
  CompanyID nvarchar(50) NOT NULL,
  ExpireTime datetime NOT NULL
)
GO
CREATE TABLE CoCheckOuts (
  CheckOutID int IDENTITY(1,1) PRIMARY KEY,
  LeaseID int NOT NULL,
  Module int NOT NULL,
  RecordID int NOT NULL,
  CreateDate datetime NOT NULL DEFAULT GETDATE()
)
GO
