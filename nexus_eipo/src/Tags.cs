/*
 * Maps readable names to the integer tag numbers under which message fields are read and written,
 * as several parallel enums and constant classes. Handlers cast an enum member to int, or use an
 * int constant, as the tag argument to MsgGetDataString or MsgAddDataString. The same number often
 * appears under different names in different dictionaries, and sometimes twice within one, so a
 * tag's meaning comes from the handler using it, not from its name. CConstants adds shared string
 * values.
 */
namespace nexus_eipo
{
    // Tag dictionaries: the message tags the handlers read and write, by name.

    internal enum EIPO_FIX
    {
        /// <summary>
        /// The allotment handlers cast these members to int for message calls, where duplicate
        /// values inside the enum do not matter.
        /// </summary>
        SecondaryIssueID = 63032,
        SenderLocationID = 63001,
        /// <summary>
        /// Status also carries error text: handlers write "FAILURE: " plus the exception message
        /// here, and the report writes a second value under it giving the record position.
        /// </summary>
        Status = 49166,
        /// <summary>
        /// The report handler reads TradeDate twice, index 0 as the from-date and index 1 as the
        /// to-date, both dd/mm/yyyy; on output it holds the row's date.
        /// </summary>
        TradeDate = 49148,
        ClientID = 54001,
        ClientName = 54002,
        /// <summary>
        /// HumanReadableText and OrdStatus below share 10303, so Enum.ToString or Enum.GetName on
        /// that value may return either name.
        /// </summary>
        HumanReadableText = 10303,
        IPOMasterApplicationNumber = 64820,
        OrderID = 49238,
        PartyIDExecutingTraderID = 64056,
        ApplicableSession = 10615,
        ASBA6_LastUpdatedTime = 65015,
        ASBA6_VBD_OutputInDays = 65014,
        ASBA7_DaysInWorkingDays = 65012,
        ASBA7_MinimumPricePublicOffering = 65013,
        ASBA7_QualifiedInstitutionalFlag = 65016,
        ASBA_ReservedAmt = 65003,
        ASBA_StatusReason = 65002,
        ASBARecordVersionNumber = 65011,
        ASBAStatusCode = 65001,
        CPPartyIDExecutingTrader = 64916,
        /// <summary>
        /// The report handler writes allotted quantity under IPOSlaveApplicationNumber and allotted
        /// price under MinimumPublicOfferingPrice; these numbers equal WPKeys.KEY_ALLOTTED_QTY and
        /// KEY_ALLOTTED_PRICE.
        /// </summary>
        IPOSlaveApplicationNumber = 65004,
        MinimumPublicOfferingPrice = 65005,
        OrderQty = 12004,
        OrdStatus = 10303,
        /// <summary>
        /// PartyIDExecutingTrader (64966) is a separate tag from PartyIDExecutingTraderID (64056),
        /// which is the one the report handler uses for Broker.
        /// </summary>
        PartyIDExecutingTrader = 64966,
        PartyIDSource = 64967,
        Price = 10306,
        UTC_BankID = 64953
    }

    /// <summary>
    /// WrpFields names the same kind of tag numbers from the instrument and issue side; several
    /// match EIPO_FIX values, for example Status and IpoIssueId match EIPO_FIX.Status and
    /// SecondaryIssueID.
    /// </summary>
    internal enum WrpFields
    {
        ExchseqmntExchange = 63001,
        InstrumentFaceValue = 13041,
        InstrumentInstType = 10116,
        InstrumentRemarks = 13004,
        InstrumentSymbol = 10100,
        InstrumentTradingSymbol = 3,
        IpoBidLot = 55,
        IpoChequeOrDD = 64836,
        IpoChqBranch = 64929,
        IpoChqPayableTo = 64928,
        IpoCloseTime = 67,
        IpoDiscountPrice = 12019,
        IpoDiscVP = 12020,
        IpoGroup = 10610,
        /// <summary>
        /// IpoIsAssuredCode shares 10303 with EIPO_FIX.HumanReadableText and OrdStatus.
        /// </summary>
        IpoIsAssuredCode = 10303,
        IpoIssueId = 63032,
        IpoIssueType = 63017,
        IpoLowBand = 43433,
        IpoMinBid = 30024,
        IpoMultQty = 10027,
        IpoOpenDate = 107,
        IpoPartialPrice = 66,
        IpoTickSize = 63005,
        IpoTPIssueRef = 63030,
        IpoWebLink = 10046,
        Status = 49166,
        SwpSwpLimit = 54009,
        UamNiRetailLimit = 64211
    }

    /// <summary>
    /// eFixTags is a further naming of overlapping numbers; for example TAG_REPLY_TEXT is 49166,
    /// the value EIPO_FIX.Status uses, and TAG_ORDER_NO matches EIPO_FIX.OrderID.
    /// </summary>
    internal enum eFixTags
    {
        TAG_ACCOUNT = 54001,
        TAG_AMOUNT = 10852,
        TAG_APPLICATION_DATE = 54025,
        TAG_BENEFICIARY_ID = 64825,
        TAG_BRANCH_ADDRESS = 64954,
        TAG_BRANCH_NAME = 64969,
        TAG_BROKER_NAME = 64911,
        TAG_CHEQUE_NO = 64930,
        TAG_CLIENT_ID = 10311,
        TAG_COMB_NAME = 64056,
        TAG_CUT_OFF_PRICE = 63059,
        TAG_DEPOSITORY_NAME = 64922,
        TAG_DPID = 64921,
        TAG_DYNAMIC_ACCT_UPDATE_TIME = 64027,
        TAG_ESIGN_ENCRY_SEQ_NO = 64820,
        TAG_ESIGN_SEQ_NO = 64821,
        TAG_EXCH_BROKERID = 64051,
        TAG_EXCH_OR_SORCE_NODE_SPO_END = 64953,
        TAG_EXCH_REPLY_CATEGORY = 30029,
        TAG_EXCH_REPLY_GROUP = 54002,
        TAG_EXCH_RMS_OBJ_TYPE = 63017,
        TAG_EXCHDOMAINCONTEXT = 63152,
        TAG_FROM_QTY = 10027,
        TAG_HIGH_BAND_MIPS = 63023,
        TAG_IPO_BID_NO = 50110,
        TAG_IPO_ORDER_TYPE = 63058,
        TAG_ISSUE_ID = 63032,
        TAG_LAST_CONTROL_NUMBER = 40001,
        TAG_LOW_BAND_MIPS = 63022,
        TAG_MARGIN_RATE = 54103,
        TAG_MBOSATCI = 64966,
        TAG_MIN_MARGIN_AMOUNT = 30024,
        TAG_MIN_QTY = 30035,
        TAG_NEST_ORD_NO = 64001,
        TAG_NO_OF_DECIMALS_IN_PRICE = 107,
        TAG_NSETCMBAPSAUTOUPD = 13034,
        TAG_ORDER_GENERATION_TYPE = 54205,
        TAG_ORDER_MAP_COMMENT = 10615,
        TAG_ORDER_NO = 49238,
        TAG_ORDER_PRICE = 10306,
        TAG_ORDER_QTY = 12004,
        TAG_ORDER_SOURCE = 64756,
        TAG_ORDER_STATUS = 10303,
        TAG_ORIG_ORD_STATUS = 66,
        TAG_ORIG_ORDER_NO = 40002,
        TAG_PAN_NUMBER = 64916,
        TAG_PROGRAM = 55,
        TAG_REPLY_TEXT = 49166,
        TAG_REPORT_DATE = 10310,
        TAG_REPORT_LEVEL = 20002,
        TAG_REPORT_TIME = 10309,
        TAG_REPORT_TYPE = 20001,
        TAG_RET_TKT_QTY_3 = 54009,
        TAG_RMS_VALIDATED = 64026,
        TAG_SECURITY_DESC = 3,
        TAG_SERIES = 10610,
        TAG_SETTLMENTTYPE = 54056,
        TAG_SOURCE_ID = 64968,
        TAG_SOURCE_ROOM = 64211,
        TAG_SPRDORDVAL = 12008,
        TAG_SUCCESS_REPORT_FLAG = 30023,
        TAG_SYMBOL = 10100,
        TAG_TEI_EXT = 63001,
        TAG_TEXT = 20008,
        TAG_TIME_IN_FORCE = 12005,
        TAG_TRADE_USER_ID = 64013,
        TAG_TRANSACTION_TYPE = 12003,
        TAG_TYPE_TAG = 49148,
        TAG_USERID = 31003,
        TAG_USERID_FOR_EXCH = 64025,
        TAG_VALIDITY_TIME = 64750
    }

    internal enum eOmneChannelTag
    {
        /// <summary>
        /// ixChnl_accountid and ixChnl_ipo_clientid are both 54001, so casting either gives the
        /// same tag and a name lookup of 54001 is ambiguous.
        /// </summary>
        ixChnl_accountid = 54001,
        ixChnl_alph_appno = 64820,
        ixChnl_bidno = 50110,
        ixChnl_filler30 = 10311,
        ixChnl_ipo_exchseg = 63001,
        ixChnl_ipo_issueid = 63032,
        ixChnl_msg = 49148,
        ixChnl_orderseq = 64001,
        ixChnl_text = 49166,
        ixChnl_date = 10615,
        ixChnl_ipo_accountnumber = 64953,
        ixChnl_ipo_benefacctno = 64825,
        ixChnl_ipo_bid1qty = 12004,
        ixChnl_ipo_bid1rate = 10306,
        /// <summary>
        /// The second and third bid quantity and rate tags reuse numbers that EIPO_FIX gives to
        /// ASBA fields, such as 65011 for ASBARecordVersionNumber.
        /// </summary>
        ixChnl_ipo_bid2qty = 65011,
        ixChnl_ipo_bid2rate = 65012,
        ixChnl_ipo_bid3qty = 65014,
        ixChnl_ipo_bid3rate = 65015,
        ixChnl_ipo_clientid = 54001,
        ixChnl_ipo_clname = 54002,
        ixChnl_ipo_depository = 64967,
        ixChnl_ipo_dpid = 64921,
        ixChnl_ipo_order_auth_status = 65008,
        ixChnl_ipo_pan = 64916,
        ixChnl_ipo_subcategory = 13034,
        ixChnl_reccount = 65009
    }

    /// <summary>
    /// WPKeys holds the same kind of numbers as int constants, usable without a cast; constants may
    /// share a value, as KEY_LOG_MSG and KEY_OUT_MSG both do with 49166.
    /// </summary>
    internal static class WPKeys
    {
        internal const int KEY_ALPHA_APP_NO = 64820;
        internal const int KEY_AMOUNT = 66;
        internal const int KEY_APP_DATE = 30029;
        internal const int KEY_BANK_ACCOUNT = 64953;
        internal const int KEY_BANK_ADDRESS = 64954;
        internal const int KEY_BANK_BRANCH = 64969;
        internal const int KEY_BANK_NAME = 64911;
        internal const int KEY_BENEFICIARY_ID = 64825;
        internal const int KEY_BID_LOT = 55;
        internal const int KEY_BID_NO = 50110;
        internal const int KEY_CATEGORY = 13034;
        internal const int KEY_CHEQUE_NUMBER = 64930;
        internal const int KEY_CLIENT_NAME = 54002;
        internal const int KEY_CUST_FIRM = 54056;
        internal const int KEY_CUTOFF = 63059;
        internal const int KEY_DEBIT_ACCOUNT = 64966;
        internal const int KEY_DP_ID = 64921;
        internal const int KEY_DP_NAME = 64922;
        internal const int KEY_DP_TYPE = 64968;
        internal const int KEY_DT_TIME = 10615;
        internal const int KEY_EROAD_CODE = 64056;
        internal const int KEY_EXCH_BRANCH = 63152;
        internal const int KEY_EXCH_BROKER = 64051;
        internal const int KEY_EXCH_ORDER_IND = 64001;
        internal const int KEY_EXCH_ORDER_NO = 49238;
        internal const int KEY_EXCH_SEG = 63001;
        internal const int KEY_EXCH_TIME = 54025;
        internal const int KEY_EXCH_UPD_TIME = 64750;
        internal const int KEY_EXCH_USER = 64013;
        internal const int KEY_FINAL_MODIF_DATE = 107;
        internal const int KEY_FROM_APP_DATE = 49148;
        internal const int KEY_HIGH_BAND = 63023;
        internal const int KEY_IPO_ACCOUNT_ID = 54001;
        internal const int KEY_ISSUE_CLOSE = 40002;
        internal const int KEY_ISSUE_ID = 63032;
        internal const int KEY_ISSUE_OPEN = 40001;
        internal const int KEY_ISSUE_TYPE = 63017;
        internal const int KEY_LOCATION_ID = 64027;
        internal const int KEY_LOG_MSG = 49166;
        internal const int KEY_LOW_BAND = 63022;
        internal const int KEY_MARGIN_RATE = 54103;
        internal const int KEY_MIN_BID_AMT = 30024;
        internal const int KEY_MIN_QTY = 30035;
        internal const int KEY_MULT_QTY = 10027;
        internal const int KEY_NON_INST_LIMIT = 64211;
        internal const int KEY_ORDER_DURATION = 12005;
        internal const int KEY_ORDER_GEN_TYPE = 54205;
        /// <summary>
        /// KEY_ORDER_NO is 10311, the number eFixTags calls TAG_CLIENT_ID; the exchange order
        /// number is KEY_EXCH_ORDER_NO.
        /// </summary>
        internal const int KEY_ORDER_NO = 10311;
        internal const int KEY_ORDER_SOURCE = 64756;
        internal const int KEY_ORDER_STATUS = 10303;
        internal const int KEY_ORDER_TYPE = 63058;
        internal const int KEY_OUT_MSG = 49166;
        internal const int KEY_PAN_NO = 64916;
        internal const int KEY_PRICE = 10306;
        internal const int KEY_PRICE_TYPE = 12008;
        internal const int KEY_QTY = 12004;
        internal const int KEY_REFUND_TYPE = 30023;
        internal const int KEY_REPORT_DATE = 10310;
        internal const int KEY_REPORT_LEVEL = 20002;
        internal const int KEY_REPORT_TIME = 10309;
        internal const int KEY_REPORT_TYPE = 20001;
        internal const int KEY_RETAIL_LIMIT = 54009;
        internal const int KEY_RMS_FLAG = 64026;
        internal const int KEY_ROUTE_TO_RMS = 64025;
        internal const int KEY_SEQ_NO = 64821;
        internal const int KEY_SERIES = 10610;
        internal const int KEY_SYMBOL = 10100;
        internal const int KEY_SYMBOL_NAME = 3;
        internal const int KEY_TEXT = 20008;
        internal const int KEY_TOTAL_AMT = 10852;
        internal const int KEY_TRADE_TYPE = 12003;
        internal const int KEY_USER_ID = 31003;
        /// <summary>
        /// The last five keys, 65001 to 65005, match the ASBA and allotment members of EIPO_FIX.
        /// </summary>
        internal const int KEY_ALLOTTED_PRICE = 65005;
        internal const int KEY_ALLOTTED_QTY = 65004;
        internal const int KEY_ASBA_AMT = 65003;
        internal const int KEY_ASBA_REJ_REASON = 65002;
        internal const int KEY_ASBA_STATUS = 65001;
    }

    /// <summary>
    /// ITags is another int-constant set; some numbers differ from the other dictionaries' use of a
    /// similar name, for example iPrice is 10852 while EIPO_FIX.Price is 10306.
    /// </summary>
    internal static class ITags
    {
        internal const int iAccountGroup = 10332;
        internal const int iAccountId = 54001;
        internal const int iAllOrNone = 63059;
        internal const int iAlphaAppNo = 64820;
        internal const int iASBABankAccountNo = 64953;
        internal const int iASBABankAddress = 64954;
        internal const int iASBABankBranch = 64969;
        internal const int iASBABankName = 64911;
        internal const int iBidNo = 50110;
        /// <summary>
        /// iCustomerFirm is 30023, which WPKeys uses for KEY_REFUND_TYPE, while KEY_CUST_FIRM is
        /// 54056; similar names need not share a number across dictionaries.
        /// </summary>
        internal const int iCustomerFirm = 30023;
        internal const int iDisclosedQty = 10027;
        internal const int iDiscountPrice = 66;
        internal const int iDPAccountNumber = 64966;
        internal const int iExchSeg = 63001;
        internal const int iIpoMinQty = 43433;
        internal const int iIssueId = 63032;
        internal const int iMinFillAon = 49246;
        internal const int iNestOrderNo = 64001;
        internal const int iOrderRefNo = 10311;
        internal const int iOrderType = 63058;
        internal const int iPrice = 10852;
        internal const int iQuantity = 54260;
        internal const int iRRNNo = 64756;
        internal const int iServerSentText = 10303;
        internal const int iStatusInText = 49166;
        internal const int iTransType = 12003;
        internal const int iTriggerPrice = 54103;
        internal const int iUserId = 31003;
    }

    /// <summary>
    /// Shared string values: a column separator and the two status words; the allotment handlers
    /// write matching text into Status as literals.
    /// </summary>
    internal static class CConstants
    {
        internal const string COL_SEP = "~";
        internal const string STATUS_MESSAGE_FAILURE = "FAILURE";
        internal const string STATUS_MESSAGE_SUCCESS = "SUCCESS";
    }
}
