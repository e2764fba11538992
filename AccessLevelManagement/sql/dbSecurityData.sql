-- dbSecurityData: the security database of the Access Level Management product.
-- CSecurity reads it at login (the product's code, the user that the name and password give, its
-- access levels and the product's identity items); CAccessLevel lists and changes users, access
-- levels and identity items through the procedures below.
-- Every row belongs to a product (SoftwareCode, smallint, from tblSoftwareType). An identity
-- item's code carries its product: IdentityCode = SoftwareCode * 100000000 + the code typed in
-- the Identity Items panel, so identity codes are unique over all products.
-- An access level without any identity item is kept as one row of tblAccessLevelIdentity with
-- IdentityCode = -1 (CAccessLevel saves it so).
-- The string parameters come as nchar: they are trimmed before they are stored or compared.
-- The checks the program makes itself from its DataSet (an existing user name, access level or
-- identity item, an access level still assigned to a user, an identity item still used by an
-- access level) are not repeated here: editing a user or an access level deletes and inserts it
-- again through the same procedures.
-- First login: user admin, password admin.
CREATE DATABASE dbSecurityData
GO

USE dbSecurityData
GO

-- The products that keep their security in this database.
CREATE TABLE [dbo].[tblSoftwareType] (
    [SoftwareCode] smallint NOT NULL PRIMARY KEY,
    [SoftwareName] nvarchar(50) NOT NULL,
    [SoftwareDescription] nvarchar(100) NOT NULL DEFAULT (N'')
)
GO

-- One row per user of a product.
CREATE TABLE [dbo].[tblSecurityData] (
    [SoftwareCode] smallint NOT NULL,
    [UserName] nvarchar(60) NOT NULL,
    [Password] nvarchar(60) NOT NULL DEFAULT (N''),
    [IPProtected] bit NOT NULL DEFAULT (0),
    [IP] nvarchar(16) NOT NULL DEFAULT (N''),
    CONSTRAINT PK_tblSecurityData PRIMARY KEY ([SoftwareCode], [UserName])
)
GO

-- The access levels given to each user.
CREATE TABLE [dbo].[tblSecurityAccessLevel] (
    [SoftwareCode] smallint NOT NULL,
    [UserName] nvarchar(60) NOT NULL,
    [AccessLevelCode] int NOT NULL,
    CONSTRAINT PK_tblSecurityAccessLevel PRIMARY KEY ([SoftwareCode], [UserName], [AccessLevelCode])
)
GO

-- One row per access level of a product.
CREATE TABLE [dbo].[tblAccessLevelData] (
    [SoftwareCode] smallint NOT NULL,
    [AccessLevelCode] int NOT NULL,
    [AccessLevelName] nvarchar(50) NOT NULL,
    [AccessLevelDescription] nvarchar(50) NOT NULL DEFAULT (N''),
    CONSTRAINT PK_tblAccessLevelData PRIMARY KEY ([SoftwareCode], [AccessLevelCode])
)
GO

-- The rights an access level grants on each identity item (of its product or of a product it
-- depends on).
CREATE TABLE [dbo].[tblAccessLevelIdentity] (
    [SoftwareCode] smallint NOT NULL,
    [AccessLevelCode] int NOT NULL,
    [IdentityCode] int NOT NULL,
    [CanSelect] bit NOT NULL DEFAULT (0),
    [CanInsert] bit NOT NULL DEFAULT (0),
    [CanDelete] bit NOT NULL DEFAULT (0),
    [CanUpdate] bit NOT NULL DEFAULT (0),
    [CanReport] bit NOT NULL DEFAULT (0),
    [CanPrint] bit NOT NULL DEFAULT (0),
    [CanOpen] bit NOT NULL DEFAULT (0),
    [CanSave] bit NOT NULL DEFAULT (0),
    [CanNew] bit NOT NULL DEFAULT (0),
    [CanImport] bit NOT NULL DEFAULT (0),
    [CanExport] bit NOT NULL DEFAULT (0),
    [CanExit] bit NOT NULL DEFAULT (0),
    [CanExecute] bit NOT NULL DEFAULT (0),
    CONSTRAINT PK_tblAccessLevelIdentity PRIMARY KEY ([SoftwareCode], [AccessLevelCode], [IdentityCode])
)
GO

-- The identity items of a product: the rights each offers (Can...Enabled) and its place in the
-- tree (ParentIdentityCode 0 is the main root).
CREATE TABLE [dbo].[tblIdentityData] (
    [SoftwareCode] smallint NOT NULL,
    [IdentityCode] int NOT NULL,
    [IdentityName] nvarchar(50) NOT NULL,
    [IdentityDescription] nvarchar(50) NOT NULL DEFAULT (N''),
    [CanSelectEnabled] bit NOT NULL DEFAULT (0),
    [CanInsertEnabled] bit NOT NULL DEFAULT (0),
    [CanDeleteEnabled] bit NOT NULL DEFAULT (0),
    [CanUpdateEnabled] bit NOT NULL DEFAULT (0),
    [CanReportEnabled] bit NOT NULL DEFAULT (0),
    [CanPrintEnabled] bit NOT NULL DEFAULT (0),
    [CanOpenEnabled] bit NOT NULL DEFAULT (0),
    [CanSaveEnabled] bit NOT NULL DEFAULT (0),
    [CanNewEnabled] bit NOT NULL DEFAULT (0),
    [CanImportEnabled] bit NOT NULL DEFAULT (0),
    [CanExportEnabled] bit NOT NULL DEFAULT (0),
    [CanExitEnabled] bit NOT NULL DEFAULT (0),
    [CanExecuteEnabled] bit NOT NULL DEFAULT (0),
    [IsParent] bit NOT NULL DEFAULT (0),
    [ParentIdentityCode] int NOT NULL DEFAULT (0),
    CONSTRAINT PK_tblIdentityData PRIMARY KEY ([SoftwareCode], [IdentityCode])
)
GO

-- The products (SoftwareTypeTable).
CREATE PROCEDURE [dbo].[sp_selectSoftwareTypeData];1
AS
SET NOCOUNT ON
SELECT SoftwareCode, SoftwareName, SoftwareDescription
    FROM tblSoftwareType
    ORDER BY SoftwareCode
GO

-- The users of a product, one row for each access level of each user
-- (SecurityDataTable_Management).
CREATE PROCEDURE [dbo].[sp_selectSecurityData];1
    @SoftwareCode smallint
AS
SET NOCOUNT ON
SELECT tblSecurityData.SoftwareCode, tblSecurityData.UserName, tblSecurityData.Password,
    tblSecurityData.IPProtected, tblSecurityData.IP, tblSecurityAccessLevel.AccessLevelCode
    FROM tblSecurityData
    INNER JOIN tblSecurityAccessLevel ON tblSecurityAccessLevel.SoftwareCode = tblSecurityData.SoftwareCode
        AND tblSecurityAccessLevel.UserName = tblSecurityData.UserName
    WHERE tblSecurityData.SoftwareCode = @SoftwareCode
    ORDER BY tblSecurityData.UserName, tblSecurityAccessLevel.AccessLevelCode
GO

-- The access levels of one user, given its name and password, with its IP protection
-- (SecurityDataTable and SecurityAccessLevelTable at login): the password is not returned.
CREATE PROCEDURE [dbo].[sp_selectSecurityData];3
    @SoftwareCode smallint,
    @UserName nvarchar(60),
    @Password nvarchar(60)
AS
SET NOCOUNT ON
SELECT tblSecurityAccessLevel.SoftwareCode, tblSecurityAccessLevel.UserName, tblSecurityAccessLevel.AccessLevelCode,
    tblSecurityData.IPProtected, tblSecurityData.IP
    FROM tblSecurityAccessLevel
    INNER JOIN tblSecurityData ON tblSecurityData.SoftwareCode = tblSecurityAccessLevel.SoftwareCode
        AND tblSecurityData.UserName = tblSecurityAccessLevel.UserName
    WHERE tblSecurityData.SoftwareCode = @SoftwareCode
        AND tblSecurityData.UserName = LTRIM(RTRIM(@UserName))
        AND tblSecurityData.Password = LTRIM(RTRIM(@Password))
    ORDER BY tblSecurityAccessLevel.AccessLevelCode
GO

-- The users of a product, one row each (SecurityDataTable_Management_Distinct).
CREATE PROCEDURE [dbo].[sp_selectSecurityData];4
    @SoftwareCode smallint
AS
SET NOCOUNT ON
SELECT SoftwareCode, UserName, IPProtected, IP
    FROM tblSecurityData
    WHERE SoftwareCode = @SoftwareCode
    ORDER BY UserName
GO

-- Adds a user with one of its access levels: called once for each access level, with the same
-- user fields.
CREATE PROCEDURE [dbo].[sp_insertSecurityData];2
    @SoftwareCode smallint,
    @UserName nchar(60),
    @Password nchar(60),
    @IPProtected bit,
    @IP nchar(16),
    @AccessLevelCode int
AS
SET NOCOUNT ON
IF EXISTS (SELECT UserName FROM tblSecurityData WHERE SoftwareCode = @SoftwareCode AND UserName = LTRIM(RTRIM(@UserName)))
    UPDATE tblSecurityData SET Password = LTRIM(RTRIM(@Password)), IPProtected = @IPProtected, IP = LTRIM(RTRIM(@IP))
        WHERE SoftwareCode = @SoftwareCode AND UserName = LTRIM(RTRIM(@UserName))
ELSE
    INSERT INTO tblSecurityData (SoftwareCode, UserName, Password, IPProtected, IP)
        VALUES (@SoftwareCode, LTRIM(RTRIM(@UserName)), LTRIM(RTRIM(@Password)), @IPProtected, LTRIM(RTRIM(@IP)))
IF NOT EXISTS (SELECT UserName FROM tblSecurityAccessLevel WHERE SoftwareCode = @SoftwareCode
        AND UserName = LTRIM(RTRIM(@UserName)) AND AccessLevelCode = @AccessLevelCode)
    INSERT INTO tblSecurityAccessLevel (SoftwareCode, UserName, AccessLevelCode)
        VALUES (@SoftwareCode, LTRIM(RTRIM(@UserName)), @AccessLevelCode)
GO

-- Sets a user's password.
CREATE PROCEDURE [dbo].[sp_updateSecurityData];1
    @SoftwareCode smallint,
    @UserName nchar(60),
    @Password nchar(60)
AS
SET NOCOUNT ON
UPDATE tblSecurityData SET Password = LTRIM(RTRIM(@Password))
    WHERE SoftwareCode = @SoftwareCode AND UserName = LTRIM(RTRIM(@UserName))
GO

-- Deletes a user and its access levels.
CREATE PROCEDURE [dbo].[sp_deleteSecurityData];1
    @SoftwareCode smallint,
    @UserName nchar(60)
AS
SET NOCOUNT ON
DELETE FROM tblSecurityAccessLevel WHERE SoftwareCode = @SoftwareCode AND UserName = LTRIM(RTRIM(@UserName))
DELETE FROM tblSecurityData WHERE SoftwareCode = @SoftwareCode AND UserName = LTRIM(RTRIM(@UserName))
GO

-- The rights of one access level, one row for each identity item, with the item's name
-- (AccessLevelTable, read by CGeneral.GetAccessLevelIdentity).
CREATE PROCEDURE [dbo].[sp_selectAccessLevelData];1
    @SoftwareCode smallint,
    @AccessLevelCode int
AS
SET NOCOUNT ON
SELECT tblAccessLevelData.SoftwareCode, tblAccessLevelData.AccessLevelCode, tblAccessLevelData.AccessLevelName,
    tblAccessLevelData.AccessLevelDescription, tblAccessLevelIdentity.IdentityCode, tblIdentityData.IdentityName,
    tblAccessLevelIdentity.CanSelect, tblAccessLevelIdentity.CanInsert, tblAccessLevelIdentity.CanDelete,
    tblAccessLevelIdentity.CanUpdate, tblAccessLevelIdentity.CanReport, tblAccessLevelIdentity.CanPrint,
    tblAccessLevelIdentity.CanOpen, tblAccessLevelIdentity.CanSave, tblAccessLevelIdentity.CanNew,
    tblAccessLevelIdentity.CanImport, tblAccessLevelIdentity.CanExport, tblAccessLevelIdentity.CanExit,
    tblAccessLevelIdentity.CanExecute
    FROM tblAccessLevelData
    INNER JOIN tblAccessLevelIdentity ON tblAccessLevelIdentity.SoftwareCode = tblAccessLevelData.SoftwareCode
        AND tblAccessLevelIdentity.AccessLevelCode = tblAccessLevelData.AccessLevelCode
    LEFT JOIN tblIdentityData ON tblIdentityData.IdentityCode = tblAccessLevelIdentity.IdentityCode
    WHERE tblAccessLevelData.SoftwareCode = @SoftwareCode AND tblAccessLevelData.AccessLevelCode = @AccessLevelCode
    ORDER BY tblAccessLevelIdentity.IdentityCode
GO

-- The rights of every access level of a product (AccessLevelTable_Management).
CREATE PROCEDURE [dbo].[sp_selectAccessLevelData];2
    @SoftwareCode smallint
AS
SET NOCOUNT ON
SELECT tblAccessLevelData.SoftwareCode, tblAccessLevelData.AccessLevelCode, tblAccessLevelData.AccessLevelName,
    tblAccessLevelData.AccessLevelDescription, tblAccessLevelIdentity.IdentityCode, tblIdentityData.IdentityName,
    tblAccessLevelIdentity.CanSelect, tblAccessLevelIdentity.CanInsert, tblAccessLevelIdentity.CanDelete,
    tblAccessLevelIdentity.CanUpdate, tblAccessLevelIdentity.CanReport, tblAccessLevelIdentity.CanPrint,
    tblAccessLevelIdentity.CanOpen, tblAccessLevelIdentity.CanSave, tblAccessLevelIdentity.CanNew,
    tblAccessLevelIdentity.CanImport, tblAccessLevelIdentity.CanExport, tblAccessLevelIdentity.CanExit,
    tblAccessLevelIdentity.CanExecute
    FROM tblAccessLevelData
    INNER JOIN tblAccessLevelIdentity ON tblAccessLevelIdentity.SoftwareCode = tblAccessLevelData.SoftwareCode
        AND tblAccessLevelIdentity.AccessLevelCode = tblAccessLevelData.AccessLevelCode
    LEFT JOIN tblIdentityData ON tblIdentityData.IdentityCode = tblAccessLevelIdentity.IdentityCode
    WHERE tblAccessLevelData.SoftwareCode = @SoftwareCode
    ORDER BY tblAccessLevelData.AccessLevelCode, tblAccessLevelIdentity.IdentityCode
GO

-- The access levels of a product, one row each (AccessLevelTable_Management_Distinct).
CREATE PROCEDURE [dbo].[sp_selectAccessLevelData];3
    @SoftwareCode smallint
AS
SET NOCOUNT ON
SELECT SoftwareCode, AccessLevelCode, AccessLevelName, AccessLevelDescription
    FROM tblAccessLevelData
    WHERE SoftwareCode = @SoftwareCode
    ORDER BY AccessLevelCode
GO

-- Adds an access level with its rights on one identity item: called once for each item that
-- gets a right, or once with IdentityCode -1 when none does.
CREATE PROCEDURE [dbo].[sp_insertAccessLevelData];1
    @SoftwareCode smallint,
    @AccessLevelCode int,
    @AccessLevelName nchar(50),
    @AccessLevelDescription nchar(50),
    @IdentityCode int,
    @CanSelect bit,
    @CanInsert bit,
    @CanDelete bit,
    @CanUpdate bit,
    @CanReport bit,
    @CanPrint bit,
    @CanOpen bit,
    @CanSave bit,
    @CanNew bit,
    @CanImport bit,
    @CanExport bit,
    @CanExit bit,
    @CanExecute bit
AS
SET NOCOUNT ON
IF EXISTS (SELECT AccessLevelCode FROM tblAccessLevelData WHERE SoftwareCode = @SoftwareCode AND AccessLevelCode = @AccessLevelCode)
    UPDATE tblAccessLevelData SET AccessLevelName = LTRIM(RTRIM(@AccessLevelName)),
        AccessLevelDescription = LTRIM(RTRIM(ISNULL(@AccessLevelDescription, N'')))
        WHERE SoftwareCode = @SoftwareCode AND AccessLevelCode = @AccessLevelCode
ELSE
    INSERT INTO tblAccessLevelData (SoftwareCode, AccessLevelCode, AccessLevelName, AccessLevelDescription)
        VALUES (@SoftwareCode, @AccessLevelCode, LTRIM(RTRIM(@AccessLevelName)), LTRIM(RTRIM(ISNULL(@AccessLevelDescription, N''))))
DELETE FROM tblAccessLevelIdentity
    WHERE SoftwareCode = @SoftwareCode AND AccessLevelCode = @AccessLevelCode AND IdentityCode = @IdentityCode
INSERT INTO tblAccessLevelIdentity (SoftwareCode, AccessLevelCode, IdentityCode, CanSelect, CanInsert, CanDelete,
    CanUpdate, CanReport, CanPrint, CanOpen, CanSave, CanNew, CanImport, CanExport, CanExit, CanExecute)
    VALUES (@SoftwareCode, @AccessLevelCode, @IdentityCode, @CanSelect, @CanInsert, @CanDelete,
    @CanUpdate, @CanReport, @CanPrint, @CanOpen, @CanSave, @CanNew, @CanImport, @CanExport, @CanExit, @CanExecute)
GO

-- Deletes an access level and its rights. The users keep their link to its code: editing an
-- access level deletes it and inserts it again under the same code.
CREATE PROCEDURE [dbo].[sp_deleteAccessLevelData];1
    @SoftwareCode smallint,
    @AccessLevelCode int
AS
SET NOCOUNT ON
DELETE FROM tblAccessLevelIdentity WHERE SoftwareCode = @SoftwareCode AND AccessLevelCode = @AccessLevelCode
DELETE FROM tblAccessLevelData WHERE SoftwareCode = @SoftwareCode AND AccessLevelCode = @AccessLevelCode
GO

-- The identity items of a product (IdentityTable, IdentityTable_Management).
CREATE PROCEDURE [dbo].[sp_selectIdentityData];1
    @SoftwareCode smallint
AS
SET NOCOUNT ON
SELECT SoftwareCode, IdentityCode, IdentityName, IdentityDescription,
    CanSelectEnabled, CanInsertEnabled, CanDeleteEnabled, CanUpdateEnabled, CanReportEnabled,
    CanPrintEnabled, CanOpenEnabled, CanSaveEnabled, CanNewEnabled, CanImportEnabled,
    CanExportEnabled, CanExitEnabled, CanExecuteEnabled, IsParent, ParentIdentityCode
    FROM tblIdentityData
    WHERE SoftwareCode = @SoftwareCode
    ORDER BY IdentityCode
GO

-- The identity items of a product that can hold other items (IdentityTable_ParentsName).
CREATE PROCEDURE [dbo].[sp_selectIdentityData];2
    @SoftwareCode smallint
AS
SET NOCOUNT ON
SELECT SoftwareCode, IdentityCode, IdentityName, IdentityDescription, ParentIdentityCode
    FROM tblIdentityData
    WHERE SoftwareCode = @SoftwareCode AND IsParent = 1
    ORDER BY IdentityCode
GO

-- The identity items of a product that the logged-in product depends on, added to
-- IdentityTable_Management so its access levels can grant them.
CREATE PROCEDURE [dbo].[sp_selectIdentityData];3
    @SoftwareCode smallint
AS
SET NOCOUNT ON
SELECT SoftwareCode, IdentityCode, IdentityName, IdentityDescription,
    CanSelectEnabled, CanInsertEnabled, CanDeleteEnabled, CanUpdateEnabled, CanReportEnabled,
    CanPrintEnabled, CanOpenEnabled, CanSaveEnabled, CanNewEnabled, CanImportEnabled,
    CanExportEnabled, CanExitEnabled, CanExecuteEnabled, IsParent, ParentIdentityCode
    FROM tblIdentityData
    WHERE SoftwareCode = @SoftwareCode
    ORDER BY IdentityCode
GO

-- Adds an identity item. An item cannot be its own parent: it goes under the main root.
CREATE PROCEDURE [dbo].[sp_insertIdentityData];2
    @SoftwareCode smallint,
    @IdentityCode int,
    @IdentityName nchar(50),
    @IdentityDescription nchar(50),
    @CanSelectEnabled bit,
    @CanInsertEnabled bit,
    @CanDeleteEnabled bit,
    @CanUpdateEnabled bit,
    @CanReportEnabled bit,
    @CanPrintEnabled bit,
    @CanOpenEnabled bit,
    @CanSaveEnabled bit,
    @CanNewEnabled bit,
    @CanImportEnabled bit,
    @CanExportEnabled bit,
    @CanExitEnabled bit,
    @CanExecuteEnabled bit,
    @IsParent bit,
    @ParentIdentityCode int
AS
SET NOCOUNT ON
DECLARE @Parent int
SET @Parent = ISNULL(@ParentIdentityCode, 0)
IF @Parent = @IdentityCode
    SET @Parent = 0
INSERT INTO tblIdentityData (SoftwareCode, IdentityCode, IdentityName, IdentityDescription,
    CanSelectEnabled, CanInsertEnabled, CanDeleteEnabled, CanUpdateEnabled, CanReportEnabled,
    CanPrintEnabled, CanOpenEnabled, CanSaveEnabled, CanNewEnabled, CanImportEnabled,
    CanExportEnabled, CanExitEnabled, CanExecuteEnabled, IsParent, ParentIdentityCode)
    VALUES (@SoftwareCode, @IdentityCode, LTRIM(RTRIM(@IdentityName)), LTRIM(RTRIM(ISNULL(@IdentityDescription, N''))),
    @CanSelectEnabled, @CanInsertEnabled, @CanDeleteEnabled, @CanUpdateEnabled, @CanReportEnabled,
    @CanPrintEnabled, @CanOpenEnabled, @CanSaveEnabled, @CanNewEnabled, @CanImportEnabled,
    @CanExportEnabled, @CanExitEnabled, @CanExecuteEnabled, @IsParent, @Parent)
GO

-- Changes an identity item, found by its old code. A new code is carried to the items under
-- it and to the rights that name it.
CREATE PROCEDURE [dbo].[sp_updateIdentityData];2
    @SoftwareCode smallint,
    @IdentityCodeOld int,
    @IdentityNameOld nchar(50),
    @IdentityCode int,
    @IdentityName nchar(50),
    @IdentityDescription nchar(50),
    @CanSelectEnabled bit,
    @CanInsertEnabled bit,
    @CanDeleteEnabled bit,
    @CanUpdateEnabled bit,
    @CanReportEnabled bit,
    @CanPrintEnabled bit,
    @CanOpenEnabled bit,
    @CanSaveEnabled bit,
    @CanNewEnabled bit,
    @CanImportEnabled bit,
    @CanExportEnabled bit,
    @CanExitEnabled bit,
    @CanExecuteEnabled bit,
    @IsParent bit,
    @ParentIdentityCode int
AS
SET NOCOUNT ON
DECLARE @Parent int
SET @Parent = ISNULL(@ParentIdentityCode, 0)
IF @Parent = @IdentityCode OR @Parent = @IdentityCodeOld
    SET @Parent = 0
UPDATE tblIdentityData SET IdentityCode = @IdentityCode, IdentityName = LTRIM(RTRIM(@IdentityName)),
    IdentityDescription = LTRIM(RTRIM(ISNULL(@IdentityDescription, N''))),
    CanSelectEnabled = @CanSelectEnabled, CanInsertEnabled = @CanInsertEnabled, CanDeleteEnabled = @CanDeleteEnabled,
    CanUpdateEnabled = @CanUpdateEnabled, CanReportEnabled = @CanReportEnabled, CanPrintEnabled = @CanPrintEnabled,
    CanOpenEnabled = @CanOpenEnabled, CanSaveEnabled = @CanSaveEnabled, CanNewEnabled = @CanNewEnabled,
    CanImportEnabled = @CanImportEnabled, CanExportEnabled = @CanExportEnabled, CanExitEnabled = @CanExitEnabled,
    CanExecuteEnabled = @CanExecuteEnabled, IsParent = @IsParent, ParentIdentityCode = @Parent
    WHERE SoftwareCode = @SoftwareCode AND IdentityCode = @IdentityCodeOld
IF @IdentityCode <> @IdentityCodeOld
BEGIN
    UPDATE tblIdentityData SET ParentIdentityCode = @IdentityCode
        WHERE SoftwareCode = @SoftwareCode AND ParentIdentityCode = @IdentityCodeOld
    UPDATE tblAccessLevelIdentity SET IdentityCode = @IdentityCode
        WHERE IdentityCode = @IdentityCodeOld
END
GO

-- Deletes an identity item. The items under it move up to its own parent.
CREATE PROCEDURE [dbo].[sp_deleteIdentityData];1
    @SoftwareCode smallint,
    @IdentityCode int
AS
SET NOCOUNT ON
DECLARE @Parent int
SET @Parent = 0
SELECT @Parent = ParentIdentityCode FROM tblIdentityData
    WHERE SoftwareCode = @SoftwareCode AND IdentityCode = @IdentityCode
UPDATE tblIdentityData SET ParentIdentityCode = ISNULL(@Parent, 0)
    WHERE SoftwareCode = @SoftwareCode AND ParentIdentityCode = @IdentityCode
DELETE FROM tblIdentityData WHERE SoftwareCode = @SoftwareCode AND IdentityCode = @IdentityCode
GO

-- Seed rows: the product, its identity items, the administrator's access level with every
-- right on each of them, and the administrator (user admin, password admin, not IP-protected).
INSERT INTO tblSoftwareType (SoftwareCode, SoftwareName, SoftwareDescription)
    VALUES (1, N'AccessLevelManagement', N'Access Level Management Software')
GO

INSERT INTO tblIdentityData (SoftwareCode, IdentityCode, IdentityName, IdentityDescription,
    CanSelectEnabled, CanInsertEnabled, CanDeleteEnabled, CanUpdateEnabled, CanReportEnabled,
    CanPrintEnabled, CanOpenEnabled, CanSaveEnabled, CanNewEnabled, CanImportEnabled,
    CanExportEnabled, CanExitEnabled, CanExecuteEnabled, IsParent, ParentIdentityCode)
    VALUES (1, 100000001, N'User Management', N'', 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0)
GO

INSERT INTO tblIdentityData (SoftwareCode, IdentityCode, IdentityName, IdentityDescription,
    CanSelectEnabled, CanInsertEnabled, CanDeleteEnabled, CanUpdateEnabled, CanReportEnabled,
    CanPrintEnabled, CanOpenEnabled, CanSaveEnabled, CanNewEnabled, CanImportEnabled,
    CanExportEnabled, CanExitEnabled, CanExecuteEnabled, IsParent, ParentIdentityCode)
    VALUES (1, 100000002, N'Access Level Management', N'', 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0)
GO

INSERT INTO tblIdentityData (SoftwareCode, IdentityCode, IdentityName, IdentityDescription,
    CanSelectEnabled, CanInsertEnabled, CanDeleteEnabled, CanUpdateEnabled, CanReportEnabled,
    CanPrintEnabled, CanOpenEnabled, CanSaveEnabled, CanNewEnabled, CanImportEnabled,
    CanExportEnabled, CanExitEnabled, CanExecuteEnabled, IsParent, ParentIdentityCode)
    VALUES (1, 100000003, N'Identity Items Management', N'', 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0)
GO

INSERT INTO tblAccessLevelData (SoftwareCode, AccessLevelCode, AccessLevelName, AccessLevelDescription)
    VALUES (1, 1, N'Administrator', N'Every right')
GO

INSERT INTO tblAccessLevelIdentity (SoftwareCode, AccessLevelCode, IdentityCode, CanSelect, CanInsert, CanDelete,
    CanUpdate, CanReport, CanPrint, CanOpen, CanSave, CanNew, CanImport, CanExport, CanExit, CanExecute)
    VALUES (1, 1, 100000001, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1)
GO

INSERT INTO tblAccessLevelIdentity (SoftwareCode, AccessLevelCode, IdentityCode, CanSelect, CanInsert, CanDelete,
    CanUpdate, CanReport, CanPrint, CanOpen, CanSave, CanNew, CanImport, CanExport, CanExit, CanExecute)
    VALUES (1, 1, 100000002, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1)
GO

INSERT INTO tblAccessLevelIdentity (SoftwareCode, AccessLevelCode, IdentityCode, CanSelect, CanInsert, CanDelete,
    CanUpdate, CanReport, CanPrint, CanOpen, CanSave, CanNew, CanImport, CanExport, CanExit, CanExecute)
    VALUES (1, 1, 100000003, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1)
GO

INSERT INTO tblSecurityData (SoftwareCode, UserName, Password, IPProtected, IP)
    VALUES (1, N'admin', N'admin', 0, N'')
GO

INSERT INTO tblSecurityAccessLevel (SoftwareCode, UserName, AccessLevelCode)
    VALUES (1, N'admin', 1)
GO
