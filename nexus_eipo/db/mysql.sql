-- nexus_eipo schema for MariaDB / MySQL. Loading it recreates every table.

DROP TABLE IF EXISTS DBVersion;
CREATE TABLE DBVersion (VersionNo varchar(20) NOT NULL);
INSERT INTO DBVersion (VersionNo) VALUES ('1.0.0');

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
CREATE TABLE IPOOFSIssues LIKE IPOIssues;
ALTER TABLE IPOOFSIssues DROP COLUMN TPIssueRef, ADD COLUMN CutoffAllowed varchar(5) NULL, ADD COLUMN ISIN varchar(20) NULL;

DROP TABLE IF EXISTS BrokerAppNoRanges;
CREATE TABLE BrokerAppNoRanges (
    Broker varchar(50) NOT NULL,
    IssueId varchar(50) NOT NULL,
    ExchSeg varchar(20) NOT NULL,
    AppNoStart bigint NOT NULL,
    AppNoEnd bigint NOT NULL,
    PRIMARY KEY (Broker, IssueId, ExchSeg)
);

DROP TABLE IF EXISTS IPOOrderMrv;
CREATE TABLE IPOOrderMrv (
    DtTime datetime NULL,
    AppNo bigint NOT NULL DEFAULT 0,
    AlphaAppNo varchar(50) NULL,
    AppDate datetime NULL,
    BidNo int NOT NULL DEFAULT 0,
    SeqNo int NOT NULL DEFAULT 0,
    UserId varchar(50) NULL,
    Broker varchar(50) NULL,
    SubBroker varchar(50) NULL,
    IPOAccountId varchar(50) NOT NULL DEFAULT '',
    ClientID varchar(50) NULL,
    ClientName varchar(100) NULL,
    ClientId2 varchar(50) NULL,
    ClientId3 varchar(50) NULL,
    ClientName2 varchar(100) NULL,
    ClientName3 varchar(100) NULL,
    Age1 varchar(10) NULL,
    Age2 varchar(10) NULL,
    Age3 varchar(10) NULL,
    PANNo1 varchar(20) NULL,
    PANNo2 varchar(20) NULL,
    PANNo3 varchar(20) NULL,
    Category varchar(20) NULL,
    LocationId varchar(50) NULL,
    RouteToRMS varchar(20) NULL,
    ExchUser varchar(50) NULL,
    DPType varchar(20) NULL,
    DPId varchar(50) NULL,
    DPName varchar(100) NULL,
    BeneficiaryId varchar(50) NULL,
    BankAccountNo varchar(50) NULL,
    BankName varchar(100) NULL,
    BankBranch varchar(100) NULL,
    BankAddress varchar(255) NULL,
    IssueId varchar(50) NOT NULL DEFAULT '',
    Symbol varchar(50) NULL,
    SymbolName varchar(100) NULL,
    Series varchar(50) NULL,
    BSEScripCode varchar(50) NULL,
    TransactionType varchar(50) NULL,
    QuanToFill double NULL,
    PriceToFill double NULL,
    Amount double NULL,
    OrderType varchar(50) NULL,
    CutOff varchar(5) NULL,
    MarginRate double NULL,
    MinQty double NULL,
    MultQty double NULL,
    LowBand double NULL,
    HighBand double NULL,
    RefundType varchar(100) NULL,
    CustomerFirm varchar(5) NULL,
    OrderDuration varchar(20) NULL,
    ExchSeg varchar(20) NOT NULL DEFAULT '',
    Status varchar(50) NULL,
    PrevAdptrStat varchar(50) NULL,
    Text varchar(500) NULL,
    RTGSCode varchar(20) NULL,
    ChequeOrDD varchar(50) NULL,
    ChequeNo varchar(20) NULL,
    ChequeBranch varchar(100) NULL,
    ChequePayableTo varchar(100) NULL,
    NestOrderNumber bigint NULL,
    IPORMSPrice double NULL,
    IPORMSAmt double NULL,
    RMSAmount double NULL,
    RMSValidated varchar(5) NULL,
    OrderSource varchar(50) NULL,
    OrderGenerationType varchar(20) NULL,
    ExchOrderNo varchar(50) NULL,
    ExchOrderUpdateTime varchar(50) NULL,
    ExchangeTime varchar(50) NULL,
    ExchUsecs varchar(50) NULL,
    ExchAccountId varchar(50) NULL,
    ExchBrokerId varchar(50) NULL,
    ExchBranchId varchar(50) NULL,
    ReportType varchar(50) NULL,
    ReportLevel varchar(50) NULL,
    ReportDate varchar(20) NULL,
    ReportTime varchar(20) NULL,
    ReportSize int NULL,
    LineInfo varchar(100) NULL,
    ASBAStatus varchar(50) NULL,
    ASBARejReason varchar(255) NULL,
    ASBAAmt double NULL
);

DROP TABLE IF EXISTS IPOOrderHist;
CREATE TABLE IPOOrderHist LIKE IPOOrderMrv;

DROP TABLE IF EXISTS DealerAddMrv;
CREATE TABLE DealerAddMrv (
    mnmUser varchar(50) NOT NULL PRIMARY KEY,
    mnmBroker varchar(50) NULL,
    mnmUsersExecutingBroker varchar(50) NULL,
    mnmBranchId varchar(50) NULL,
    mnmUserPrivileges varchar(20) NULL
);

DROP TABLE IF EXISTS BGCCodeMapping;
CREATE TABLE BGCCodeMapping (
    Broker varchar(50) NOT NULL,
    BGCCode varchar(50) NULL
);

DROP TABLE IF EXISTS DealerExchMrv;
CREATE TABLE DealerExchMrv (
    mnmUser varchar(50) NOT NULL,
    mnmExchSeg varchar(20) NOT NULL,
    mnmLocationId varchar(50) NULL,
    mnmRouteToRMS varchar(20) NULL,
    mnmExchUser varchar(50) NULL,
    mnmEnabledFlag varchar(1) NULL
);

DROP TABLE IF EXISTS ClientAddMrv;
CREATE TABLE ClientAddMrv (
    mnmAccountId varchar(50) NOT NULL PRIMARY KEY,
    mnmAccountType varchar(20) NULL,
    mnmAddress varchar(255) NULL,
    mnmAddressCity varchar(100) NULL,
    mnmCode varchar(50) NULL,
    mnmNSEIPOPCode varchar(50) NULL,
    mnmExchAccountId varchar(50) NULL,
    mnmAccountName varchar(100) NULL,
    mnmExchEnabled varchar(255) NULL,
    mnmAccountStatus varchar(50) NULL,
    mnmEmailAddr varchar(100) NULL,
    mnmCellAddr varchar(20) NULL
);

DROP TABLE IF EXISTS DPMasterMrv;
CREATE TABLE DPMasterMrv (
    mnmDPAccountNumber varchar(50) NOT NULL,
    mnmBroker varchar(50) NOT NULL,
    mnmDepository varchar(20) NULL,
    mnmDPName varchar(100) NULL,
    mnmAccountId1 varchar(50) NULL,
    mnmAccountId2 varchar(50) NULL,
    mnmAccountId3 varchar(50) NULL,
    mnmAccountName1 varchar(100) NULL,
    mnmAccountName2 varchar(100) NULL,
    mnmAccountName3 varchar(100) NULL,
    mnmPANNo1 varchar(20) NULL,
    mnmPANNo2 varchar(20) NULL,
    mnmPANNo3 varchar(20) NULL
);

DROP TABLE IF EXISTS ClntAsgn;
CREATE TABLE ClntAsgn (
    mnmUser varchar(50) NOT NULL,
    mnmAccountId varchar(50) NOT NULL
);

DROP TABLE IF EXISTS IPOMidDayRecon;
CREATE TABLE IPOMidDayRecon (
    ExchUserId varchar(50) NOT NULL PRIMARY KEY,
    AppNo bigint NULL,
    BidNo int NULL,
    ExchUsecs varchar(50) NULL,
    DtTime datetime NULL
);

DROP TABLE IF EXISTS IPOAllotments;
CREATE TABLE IPOAllotments (
    DtTime datetime NULL,
    ExchSeg varchar(20) NOT NULL,
    IssueId varchar(50) NOT NULL,
    AccountId varchar(50) NULL,
    Broker varchar(50) NULL,
    AppNo bigint NOT NULL,
    AllotQty double NULL,
    AllotPrice double NULL
);

DELIMITER //

-- One row per application of the issue applied for in the date range (dd/mm/yyyy), bids 1 to 3 side by side.
DROP PROCEDURE IF EXISTS IPO_GetAppliedInfo //
CREATE PROCEDURE IPO_GetAppliedInfo(IN sFromDate varchar(50), IN sToDate varchar(50), IN sIssueId varchar(50), IN sExchSeg varchar(50))
BEGIN
    SELECT AppNo, date_format(min(AppDate),'%d/%m/%Y') AppDate, IssueId, max(ClientID) ClientId, max(ClientName) ClientName,
        max(BankAccountNo) BankAccountNo, max(DPType) Depository, max(BeneficiaryId) DPAccountNo, max(PANNo1) PAN,
        max(case when BidNo=1 then QuanToFill end) Bid1Qty, max(case when BidNo=1 then PriceToFill end) Bid1Rate, max(case when BidNo=1 then Status end) Bid1Status,
        max(case when BidNo=2 then QuanToFill end) Bid2Qty, max(case when BidNo=2 then PriceToFill end) Bid2Rate, max(case when BidNo=2 then Status end) Bid2Status,
        max(case when BidNo=3 then QuanToFill end) Bid3Qty, max(case when BidNo=3 then PriceToFill end) Bid3Rate, max(case when BidNo=3 then Status end) Bid3Status
    FROM IPOOrderMrv
    WHERE AppDate >= str_to_date(sFromDate,'%d/%m/%Y') AND AppDate < date_add(str_to_date(sToDate,'%d/%m/%Y'), interval 1 day)
        AND IssueId = sIssueId AND ExchSeg = sExchSeg
    GROUP BY AppNo, IssueId
    ORDER BY AppNo;
END //

-- The ASBA file rows: one per application of the issue applied for in the date range (dd/mm/yyyy).
DROP PROCEDURE IF EXISTS IPO_GetAsbaFileData //
CREATE PROCEDURE IPO_GetAsbaFileData(IN sOpenDate varchar(50), IN sCloseDate varchar(50), IN sIssueId varchar(50), IN sExchSeg varchar(50))
BEGIN
    SELECT max(Symbol) SecuritySymbol, max(BankAccountNo) AccountNumber, AlphaAppNo ApplicationNo, date_format(min(AppDate),'%d/%m/%Y') ApplicationDate,
        max(IPOAccountId) ClientID, max(BeneficiaryId) BenefAcctNo, max(ClientName) ClientName, max(Category) SubCategory,
        max(DPType) Depository, max(DPId) DPId, max(PANNo1) PAN,
        max(case when BidNo=1 then QuanToFill end) Bid1Qty, max(case when BidNo=1 then PriceToFill end) Bid1Rate,
        max(case when BidNo=2 then QuanToFill end) Bid2Qty, max(case when BidNo=2 then PriceToFill end) Bid2Rate,
        max(case when BidNo=3 then QuanToFill end) Bid3Qty, max(case when BidNo=3 then PriceToFill end) Bid3Rate
    FROM IPOOrderMrv
    WHERE AppDate >= str_to_date(sOpenDate,'%d/%m/%Y') AND AppDate < date_add(str_to_date(sCloseDate,'%d/%m/%Y'), interval 1 day)
        AND IssueId = sIssueId AND ExchSeg = sExchSeg
    GROUP BY AlphaAppNo
    ORDER BY AlphaAppNo;
END //

-- The issue's open (or already exported) bids, one row per application with the amount and bid
-- quantities as numbers in the ...Wrds columns (the export window writes them in words); the bids are
-- then marked exported.
DROP PROCEDURE IF EXISTS IPOPrintData_Export //
CREATE PROCEDURE IPOPrintData_Export(IN vchIssueId varchar(50))
BEGIN
    SELECT ExchSeg, AlphaAppNo AppNo, date_format(min(AppDate),'%d/%m/%Y') AppDate, IssueId, max(Symbol) Symbol,
        max(ClientName) ClientName, max(PANNo1) PAN, max(DPType) Depository, max(DPId) DPId, max(BeneficiaryId) BeneficiaryId,
        max(BankName) BankName, max(BankBranch) BankBranch, max(BankAccountNo) BankAccountNo,
        max(case when BidNo=1 then QuanToFill else 0 end) Bid1Qty, cast(max(case when BidNo=1 then QuanToFill else 0 end) as char) Bid1QtyWrds, max(case when BidNo=1 then PriceToFill else 0 end) Bid1Rate,
        max(case when BidNo=2 then QuanToFill else 0 end) Bid2Qty, cast(max(case when BidNo=2 then QuanToFill else 0 end) as char) Bid2QtyWrds, max(case when BidNo=2 then PriceToFill else 0 end) Bid2Rate,
        max(case when BidNo=3 then QuanToFill else 0 end) Bid3Qty, cast(max(case when BidNo=3 then QuanToFill else 0 end) as char) Bid3QtyWrds, max(case when BidNo=3 then PriceToFill else 0 end) Bid3Rate,
        max(Amount) OrderAmt, cast(max(Amount) as char) OrderAmtWrds
    FROM IPOOrderMrv
    WHERE IssueId = vchIssueId AND Status IN ('open','exported')
    GROUP BY ExchSeg, AlphaAppNo, IssueId
    ORDER BY ExchSeg, AlphaAppNo;

    UPDATE IPOOrderMrv SET Status='exported', SeqNo=SeqNo+1, DtTime=now() WHERE IssueId = vchIssueId AND Status = 'open';
END //

DELIMITER ;
