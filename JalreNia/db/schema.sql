-- The station database as far as the updater uses it: the flag by which it asks Egas for
-- permission to update (MD.Sysparams, row UpdatedProgress) and the event table (CHXD.Eventlog).
CREATE SCHEMA MD;
GO
CREATE SCHEMA CHXD;
GO
CREATE TABLE MD.Sysparams (C nvarchar(50) NOT NULL PRIMARY KEY, SysValue nvarchar(50));
INSERT INTO MD.Sysparams (C, SysValue) VALUES ('UpdatedProgress', '99');
CREATE TABLE CHXD.Eventlog (Time datetime, Description nvarchar(500), EventCodeID nvarchar(10), AYDate int, Status int);
GO
