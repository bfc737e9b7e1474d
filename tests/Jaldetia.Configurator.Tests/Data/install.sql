CREATE TABLE [Jaldetia_Core_Setting] (
    [SettingID] int IDENTITY(1,1) NOT NULL,
    [SettingCode] nvarchar(50) NOT NULL,
    [SettingDescription] nvarchar(255) NULL,
    [SettingTypeCode] nvarchar(4) NOT NULL,
    [DataTypeCode] nvarchar(4) NOT NULL,
    [VarcharSetting] nvarchar(4000) NULL,
    [BoolSetting] bit NULL,
    [IntSetting] int NULL,
    [DecimalSetting] decimal(10, 2) NULL,
    [XMLSetting] ntext NULL,
    [ReadOnly] bit NOT NULL,
    [DisplayInEditor] bit NOT NULL,
    [Ordinal] int NOT NULL
)
GO
INSERT INTO Jaldetia_Core_Setting VALUES ('DBSchemaVersion', 'Schema version', 'SYST', 'DECI', NULL, NULL, NULL, 4.3, NULL, 1, 0, 0)
INSERT INTO Jaldetia_Core_Setting VALUES ('ReportVersion', 'Reports version', 'SYST', 'DECI', '1.5', NULL, NULL, 1.5, NULL, 1, 0, 0)
INSERT INTO Jaldetia_Core_Setting VALUES ('LicenseKey', 'Licence key', 'SYST', 'STRI', NULL, NULL, NULL, NULL, NULL, 1, 0, 0)
INSERT INTO Jaldetia_Core_Setting VALUES ('HashSum', 'Licence hash', 'SYST', 'STRI', NULL, NULL, NULL, NULL, NULL, 1, 0, 0)
INSERT INTO Jaldetia_Core_Setting VALUES ('JaldetiaRootDirectory', 'Root folder', 'ASPS', 'STRI', NULL, NULL, NULL, NULL, NULL, 0, 1, 1)
INSERT INTO Jaldetia_Core_Setting VALUES ('WebRoot', 'Web root', 'ASPS', 'STRI', '/kb', NULL, NULL, NULL, NULL, 0, 1, 2)
INSERT INTO Jaldetia_Core_Setting VALUES ('FilesDirectory', 'Files folder', 'ASPS', 'STRI', NULL, NULL, NULL, NULL, NULL, 0, 1, 3)
INSERT INTO Jaldetia_Core_Setting VALUES ('FilesEmailsDirectory', 'Mail folder', 'ASPS', 'STRI', NULL, NULL, NULL, NULL, NULL, 0, 0, 4)
INSERT INTO Jaldetia_Core_Setting VALUES ('ArticleCachingEnabled', 'Cache articles', 'ASPS', 'BOOL', NULL, 1, NULL, NULL, NULL, 0, 1, 5)
INSERT INTO Jaldetia_Core_Setting VALUES ('TempDirectoryExpirationHours', 'Temp expiry (days)', 'ASPS', 'INTE', NULL, NULL, 7, NULL, NULL, 0, 1, 6)
INSERT INTO Jaldetia_Core_Setting VALUES ('ASPConnectionString', 'ASP connection', 'ASPS', 'STRI', NULL, NULL, NULL, NULL, NULL, 1, 0, 7)
INSERT INTO Jaldetia_Core_Setting VALUES ('ASPDatabaseType', 'Database type', 'ASPS', 'STRI', 'DB_MSSql', NULL, NULL, NULL, NULL, 1, 0, 8)
INSERT INTO Jaldetia_Core_Setting VALUES ('AdminHeaderHTML', 'Admin header', 'ASPS', 'XMLD', NULL, NULL, NULL, NULL, '<div>admin</div>', 1, 0, 9)
GO
