-- Schema of DataTemplate.qb, the empty database copied to Data.qb on first start.
-- One table per Model entity, named after the class, one column per property.
CREATE TABLE FavoritesModel (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Title TEXT,
    Description TEXT,
    Url TEXT,
    RealmId TEXT,
    UserName TEXT
);
CREATE TABLE NameValue (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserName TEXT,
    RealmId TEXT,
    Name TEXT,
    Value TEXT,
    CreatedTimestamp DATETIME,
    ModifiedTimestamp DATETIME,
    RecordStatus INTEGER
);
CREATE TABLE Company (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserName TEXT,
    RealmId TEXT,
    CompanyName TEXT,
    BaseUri TEXT,
    CompanyStatus TEXT,
    CreatedTimestamp DATETIME,
    ModifiedTimestamp DATETIME,
    RecordStatus INTEGER,
    Sku TEXT
);
