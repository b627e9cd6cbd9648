-- The module's tables (SQLite), one for each class that Entities maps.
CREATE TABLE Projects (ProjectID INTEGER PRIMARY KEY, ProjectShort TEXT, IsDeleted BIT NOT NULL DEFAULT 0);
CREATE TABLE UserRightsProjects (UserRightsProjectID INTEGER PRIMARY KEY, ProjectID INTEGER NOT NULL);
CREATE TABLE Folders (FolderID INTEGER PRIMARY KEY, ProjectID INTEGER NOT NULL);
CREATE TABLE ReportCollections (ReportCollectionID INTEGER PRIMARY KEY, FolderID INTEGER NOT NULL, CollectionShort TEXT,
  CollectionDocumentPath TEXT, DefaultDocumentNumber TEXT, DefaultEMailSubject TEXT, DefaultAgendaEMailSubject TEXT);
CREATE TABLE ReportCollectionSettings (ReportCollectionID INTEGER PRIMARY KEY, PrintAttachments INTEGER NOT NULL DEFAULT 0);
CREATE TABLE Reports (ReportID INTEGER PRIMARY KEY, ReportCode TEXT, ReportSubject TEXT, MeetingDate DATETIME,
  ReportCollectionID INTEGER NOT NULL, PredecessorID INTEGER);
CREATE TABLE ReportItems (ReportItemID INTEGER PRIMARY KEY, ReportID INTEGER NOT NULL, IsRoot BIT NOT NULL DEFAULT 0, RootID INTEGER,
  NotPrintWholeItem BIT NOT NULL DEFAULT 0, ChangesWereMade BIT NOT NULL DEFAULT 0, HistoricItemIdsNotToBePrinted TEXT);
CREATE TABLE ReportItemDocuments (ReportItemDocumentID INTEGER PRIMARY KEY, ReportItemID INTEGER NOT NULL, BinaryDocumentID INTEGER,
  AttachmentType INTEGER NOT NULL DEFAULT 0, StoredInDatabase BIT NOT NULL DEFAULT 0, DocumentFullPath TEXT,
  DocumentNameWithExtension TEXT, Code TEXT, IsDeleted BIT NOT NULL DEFAULT 0, ReportItemCommentID INTEGER);
CREATE TABLE BinaryDocuments (BinaryDocumentID INTEGER PRIMARY KEY, OriginalDocument BLOB);
CREATE TABLE SearchValues (Guid UNIQUEIDENTIFIER NOT NULL, IntValue INTEGER NOT NULL, PRIMARY KEY (Guid, IntValue));
CREATE TABLE TextBlockTemplates (TextBlockTemplateID INTEGER PRIMARY KEY, ProjectID INTEGER NOT NULL,
  TextBlockTemplateType INTEGER NOT NULL DEFAULT 0, ContentRTF TEXT);
CREATE TABLE ReportCollectionDefaultMailTextblocks (ReportCollectionDefaultMailTextblockID INTEGER PRIMARY KEY,
  ReportCollectionID INTEGER NOT NULL, EmailTextBlockType INTEGER NOT NULL, SortingNumber INTEGER NOT NULL, TextBlockTemplateID INTEGER NOT NULL);
CREATE TABLE Companies (CompanyID INTEGER PRIMARY KEY);
CREATE TABLE Employees (EmployeeID INTEGER PRIMARY KEY, CompanyID INTEGER);
CREATE TABLE EmployeeMailAddresses (EmployeeMailAddressID INTEGER PRIMARY KEY, EmployeeID INTEGER NOT NULL, Address TEXT,
  IsDefault BIT NOT NULL DEFAULT 0);
CREATE TABLE CompanyProjectDatas (CompanyProjectDataID INTEGER PRIMARY KEY, CompanyShort TEXT);
CREATE TABLE EmployeeProjectDatas (EmployeeProjectDataID INTEGER PRIMARY KEY, EmployeeID INTEGER, CompanyProjectDataID INTEGER,
  EmployeeLongName TEXT);
CREATE TABLE EmployeeProjectDataMailAddresses (EmployeeProjectDataMailAddressID INTEGER PRIMARY KEY, EmployeeProjectDataID INTEGER NOT NULL,
  Address TEXT, IsDefault BIT NOT NULL DEFAULT 0);
CREATE TABLE ParticipantMailingItems (ParticipantMailingItemID INTEGER PRIMARY KEY, ReportID INTEGER NOT NULL,
  ReceivesMail BIT NOT NULL DEFAULT 0, IsDeleted BIT NOT NULL DEFAULT 0, EmployeeProjectDataID INTEGER NOT NULL);
CREATE TABLE Agenda (AgendaID INTEGER PRIMARY KEY, InvitationType INTEGER NOT NULL DEFAULT 0, ReportCollectionID INTEGER NOT NULL,
  ReportID INTEGER);
CREATE TABLE AgendaProjectDatas (AgendaProjectDataID INTEGER PRIMARY KEY, AgendaID INTEGER NOT NULL, IsDeleted BIT NOT NULL DEFAULT 0,
  EmployeeProjectDataID INTEGER NOT NULL);
CREATE TABLE WorkLogs (WorkLogID INTEGER PRIMARY KEY, Module INTEGER NOT NULL, Method INTEGER NOT NULL, Text TEXT);
CREATE TABLE PrintDocuments (PrintDocumentID INTEGER PRIMARY KEY, DocumentType INTEGER NOT NULL, FileName TEXT, Description TEXT,
  ReportID INTEGER, ReportCollectionID INTEGER, ProjectID INTEGER NOT NULL, BinaryDocumentID INTEGER NOT NULL);
