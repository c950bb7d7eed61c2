-- nexus_eipo schema for MariaDB / MySQL. Loading it recreates every table.

DROP TABLE IF EXISTS DBVersion;
CREATE TABLE DBVersion (VersionNo varchar(20) NOT NULL);
INSERT INTO DBVersion (VersionNo) VALUES ('1.0.0');

DROP TABLE IF EXISTS IPOOrderMrv;
CREATE TABLE IPOOrderMrv (
    AppNo bigint NOT NULL DEFAULT 0,
    BidNo int NOT NULL DEFAULT 0,
    IPOAccountId varchar(50) NOT NULL DEFAULT '',
    IssueId varchar(50) NOT NULL DEFAULT '',
    ExchSeg varchar(20) NOT NULL DEFAULT '',
    AppDate datetime NULL,
    NestOrderNumber bigint NULL,
    Status varchar(50) NULL
);

DROP TABLE IF EXISTS IPOOFSOrderMrv;
CREATE TABLE IPOOFSOrderMrv (
    NestOrderNumber bigint NULL
);
