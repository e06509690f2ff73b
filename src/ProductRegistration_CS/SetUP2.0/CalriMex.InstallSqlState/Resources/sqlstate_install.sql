USE [CalriMex]
GO
CREATE TABLE dbo.ASPStateTempApplications (AppId int PRIMARY KEY, AppName char(280))
GO
CREATE TABLE dbo.ASPStateTempSessions (
    SessionId nvarchar(88) PRIMARY KEY,
    Created datetime DEFAULT GETUTCDATE(),
    Expires datetime,
    LockDate datetime,
    LockDateLocal datetime,
    LockCookie int,
    Timeout int,
    Locked bit,
    SessionItemShort varbinary(7000) NULL,
    SessionItemLong image NULL,
    Flags int DEFAULT 0
)
GO
