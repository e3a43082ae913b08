-- Url map names (a national's or a group's) and the client id each stands for.
CREATE TABLE IF NOT EXISTS UrlMappings (
    MapName TEXT NOT NULL PRIMARY KEY COLLATE NOCASE,
    ClientID INTEGER NOT NULL
);

-- The signup form template of each national.
CREATE TABLE IF NOT EXISTS FormTemplateMappings (
    NationalID INTEGER NOT NULL PRIMARY KEY,
    FormTemplateID INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS RuntimeErrors (
    RTEID INTEGER PRIMARY KEY AUTOINCREMENT,
    Logged TEXT NOT NULL DEFAULT CURRENT_TIMESTAMP,
    Exception TEXT,
    Comment TEXT,
    Method TEXT,
    Path TEXT,
    UserID INTEGER NOT NULL
);
