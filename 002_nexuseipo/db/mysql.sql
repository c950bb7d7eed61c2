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

DROP TABLE IF EXISTS IPOIssues;
CREATE TABLE IPOIssues (
    IssueId varchar(50) NOT NULL,
    IssueType varchar(50) NULL,
    InstrumentType varchar(50) NULL,
    FaceValue double NULL,
    LowBand double NULL,
    HighBand double NULL,
    IssueOpen datetime NULL,
    IssueClose datetime NULL,
    FinalModifDate datetime NULL,
    BidLot int NULL,
    MinBidAmt double NULL,
    MultQty int NULL,
    IssueSize double NULL,
    IsENAMCert varchar(50) NULL,
    RHProspectusURL varchar(255) NULL,
    Notes varchar(255) NULL,
    Symbol varchar(50) NULL,
    SymbolName varchar(100) NULL,
    `Group` varchar(50) NULL,
    AppNoStart bigint NULL,
    AppNoEnd bigint NULL,
    CloseTime varchar(20) NULL,
    ChequeOrDD varchar(50) NULL,
    ChequeBranch varchar(100) NULL,
    ChequePayableTo varchar(100) NULL,
    RetailLimit varchar(50) NULL,
    NonInstLimit varchar(50) NULL,
    IPOPartialPrice double NULL,
    IPODiscountPerc double NULL,
    ChqNoStart bigint NULL,
    ChqNoEnd bigint NULL,
    TickSize varchar(20) NULL,
    DiscVP varchar(5) NULL,
    Token varchar(50) NULL,
    ExchSeg varchar(20) NOT NULL,
    TPIssueRef varchar(50) NULL,
    PRIMARY KEY (ExchSeg, IssueId)
);

DROP TABLE IF EXISTS IPOOFSIssues;
CREATE TABLE IPOOFSIssues (
    IssueId varchar(50) NOT NULL,
    IssueType varchar(50) NULL,
    InstrumentType varchar(50) NULL,
    FaceValue double NULL,
    LowBand double NULL,
    HighBand double NULL,
    IssueOpen datetime NULL,
    IssueClose datetime NULL,
    FinalModifDate datetime NULL,
    BidLot int NULL,
    MinBidAmt double NULL,
    MultQty int NULL,
    IssueSize double NULL,
    IsENAMCert varchar(50) NULL,
    RHProspectusURL varchar(255) NULL,
    Notes varchar(255) NULL,
    Symbol varchar(50) NULL,
    SymbolName varchar(100) NULL,
    `Group` varchar(50) NULL,
    AppNoStart bigint NULL,
    AppNoEnd bigint NULL,
    CloseTime varchar(20) NULL,
    ChequeOrDD varchar(50) NULL,
    ChequeBranch varchar(100) NULL,
    ChequePayableTo varchar(100) NULL,
    RetailLimit varchar(50) NULL,
    NonInstLimit varchar(50) NULL,
    IPOPartialPrice double NULL,
    IPODiscountPerc double NULL,
    ChqNoStart bigint NULL,
    ChqNoEnd bigint NULL,
    TickSize varchar(20) NULL,
    DiscVP varchar(5) NULL,
    Token varchar(50) NULL,
    ExchSeg varchar(20) NOT NULL,
    CutoffAllowed varchar(5) NULL,
    ISIN varchar(20) NULL,
    PRIMARY KEY (ExchSeg, IssueId)
);

DROP TABLE IF EXISTS BrokerAppNoRanges;
CREATE TABLE BrokerAppNoRanges (
    Broker varchar(50) NOT NULL,
    IssueId varchar(50) NOT NULL,
    ExchSeg varchar(20) NOT NULL,
    AppNoStart bigint NOT NULL,
    AppNoEnd bigint NOT NULL,
    PRIMARY KEY (Broker, IssueId, ExchSeg)
);
