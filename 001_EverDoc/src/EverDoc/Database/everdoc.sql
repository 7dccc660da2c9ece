-- Schema of the empty database that EverDoc copies to <LocalApplicationData>/Obrotia/EverDoc/database
-- on first start (embedded resource EverDoc.Database.everdoc.s3db). Build the file from this one:
--     (echo "PRAGMA page_size=1024;"; cat everdoc.sql) | sqlite3 everdoc.s3db
-- One table per model class (DapperExtensions: table = class name, key = Guid, every public property
-- without [DapperIgnore] is a column). DbHelper.PerformDbCheck adds the rest on start: the
-- DataSourceTags table and the unique indices.

CREATE TABLE DataSource (
    Guid VARCHAR NOT NULL PRIMARY KEY,
    Folder VARCHAR,
    SourceType INTEGER NOT NULL,
    Enabled INTEGER NOT NULL DEFAULT 1,
    InitialScan BOOLEAN DEFAULT false NOT NULL
);

CREATE TABLE Document (
    Guid VARCHAR NOT NULL PRIMARY KEY,
    Name VARCHAR NOT NULL,
    Path VARCHAR NOT NULL,
    DataSourceID VARCHAR NOT NULL,
    Type INTEGER NOT NULL,
    Pages INTEGER NOT NULL DEFAULT 0,
    PasswordSecured BOOLEAN DEFAULT false NOT NULL,
    Rescan BOOLEAN DEFAULT false NOT NULL
);

CREATE TABLE Tag (
    Guid VARCHAR NOT NULL PRIMARY KEY,
    Name VARCHAR NOT NULL,
    Color VARCHAR
);

CREATE TABLE DocumentTags (
    Guid VARCHAR NOT NULL PRIMARY KEY,
    DocumentID VARCHAR NOT NULL,
    TagID VARCHAR NOT NULL
);
