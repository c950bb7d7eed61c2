/*
 * Places or replaces one IPO bid for the BSE or NSE IPO segment from a single request message. It
 * reads and checks the message fields and fills in the rest from "~"-delimited user, client, DP
 * and issue records. It then enforces the retail and non-institutional amount limits and picks the
 * application number and nest order number from the bid number and whether that bid already
 * exists. Inside one transaction it removes any existing bid row, inserts the new IPOOrderMrv row
 * and writes history. After the success reply it parks the bid for the payment gateway, leaves it
 * for AMO, or sends it to the adapter. Any exception rolls the transaction back and sends a
 * failure reply, unless the success reply had already been sent.
 */
using System;
using System.Data;

using OmneWrapDotNet;
using MultiDBAptr;

namespace nexus_eipo
{
    /// <summary>
    /// Request handler page; all of its work is done in Notify, which keeps no state between calls.
    /// </summary>
    public class pg_set_ipo_order : IWrpStdPage
    {
        /// <summary>
        /// Builds the reply in oResponseMessage itself; neither sAdminSocket nor sSrvc is read
        /// here.
        /// </summary>
        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sLog = "[" + this.GetType().Name + ".Notify]: ";

            // Set to true only once the success reply has gone out, so the catch block knows not
            // to send a second, failure reply.
            bool bLogResponse = false;

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sLog);

                // The comparison below is exact and case-sensitive, so an empty value, "BSE_IPO"
                // or any other text becomes "nse_ipo"; from here on sExchSeg is always one of
                // those two values.
                string sExchSeg = (oReadMsg.MsgGetDataString(63001, 0) ?? "").Trim();

                if (sExchSeg != "bse_ipo")
                {
                    sExchSeg = "nse_ipo";
                }

                string sUserId = (oReadMsg.MsgGetDataString(31003, 0) ?? "").Trim();

                if (sUserId == "")
                {
                    throw new Exception("Expected [" + (31003).ToString() + " 1 sUserId]."); 
                }

                // The user record is parsed by column position: column 1 becomes the broker, 2 the
                // sub-broker and 4 the privilege level.
                string sDealerAddMrvRec = CIPO.GetUserDetails(sUserId);
                
                string sBroker = CGeneral.GetCol(sDealerAddMrvRec, "~", 1);
                string sSubBroker = CGeneral.GetCol(sDealerAddMrvRec, "~", 2);
                string sUserPrivileges = CGeneral.GetCol(sDealerAddMrvRec, "~", 4);

                // Lower-cased before comparing, so "View" and "VIEW" are rejected too; any other
                // privilege value, including an empty one, is allowed through.
                if (sUserPrivileges.ToLower() == "view")
	            {
                    throw new Exception("Order not allowed because UserPrivileges is view in DealerAddMrv.");
                }


                // Column 1 of the exchange details becomes the location and column 3 the exchange
                // user, both for this user in the chosen segment.
                string sUserExchDetails = CIPO.GetUserExchDetails(sUserId, sExchSeg);

                string sLocationId = CGeneral.GetCol(sUserExchDetails, "~", 1);
                string sExchUser = CGeneral.GetCol(sUserExchDetails, "~", 3);

                // Defaults to ASBA. The flag is upper-cased, so "y" also switches to PAY_GATE. The
                // same flag later decides whether the bid is parked instead of being routed.
                string sTranType = "ASBA";

                string sPayGateFlag = (oReadMsg.MsgGetDataString(63076, 0) ?? "").Trim().ToUpper();

                if (sPayGateFlag == "Y")
                {
                    sTranType = "PAY_GATE";  
                }

                string sASBABankAccountNo = (oReadMsg.MsgGetDataString(64953, 0) ?? "").Trim();

                if (sASBABankAccountNo == "")
                {
                    throw new Exception("Expected [" + (64953).ToString() + " 1 sASBABankAccountNo]."); 
                }

                string sASBABankName = (oReadMsg.MsgGetDataString(64911, 0) ?? "").Trim();

                if (sASBABankName == "")
                {
                    throw new Exception("Expected [" + (64911).ToString() + " 1 sASBABankName]."); 
                }
                
                string sASBABankBranch = (oReadMsg.MsgGetDataString(64969, 0) ?? "").Trim();

                if (sASBABankBranch == "")
                {
                    throw new Exception("Expected [" + (64969).ToString() + " 1 sASBABankBranch]."); 
                }
                
                // Unlike the other bank fields, the bank address is optional and may stay empty.
                string sASBABankAddress = (oReadMsg.MsgGetDataString(64954, 0) ?? "").Trim();


                string sAccountId =  (oReadMsg.MsgGetDataString(54001, 0) ?? "").Trim();

                if (sAccountId == "")
                {
                    throw new Exception("Expected [" + (54001).ToString() + " 1 sAccountId]."); 
                }

                // Whatever category this record gives is replaced in every path below. sExchSeg is
                // always one of the two segments, and sOrderType is always Retail or
                // Non-institutional once it has been checked.
                string sClientAddMrvRec = CIPO.GetClientDetails(sAccountId, sExchSeg);

                string sCategory = CGeneral.GetCol(sClientAddMrvRec, "~", 1);
                string sClientName = CGeneral.GetCol(sClientAddMrvRec, "~", 2);
                string sOldClntCd = CGeneral.GetCol(sClientAddMrvRec, "~", 3);
                string sNseAccess = CGeneral.GetCol(sClientAddMrvRec, "~", 4);
                string sExchAccess = CGeneral.GetCol(sClientAddMrvRec, "~", 8);
                string sAccountStatus = CGeneral.GetCol(sClientAddMrvRec, "~", 9);
                
                // A configuration switch: when it is off, the client's segment access flag (column
                // 8) is not checked at all.
                if (CGeneral.bValidateAcctExchMap)
                {
                    if (sExchAccess != "Y")
                    {
                        throw new Exception("Account (" + sAccountId + ") not enabled for Segment (" + sExchSeg + ") in ClientAddMrv.");
                    }
                }

                // The account status must appear in the configured allowed-status collection; an
                // empty status passes only if that collection contains an empty string.
                if (CGeneral.sltAllowAcctStats.Contains(sAccountStatus) == false)
                {
                    throw new Exception("AccountStatus in ClientAddMrv is neither \"Activated\" nor any other allowed status.");
                }

                string sDPAccountNumber = (oReadMsg.MsgGetDataString(64966, 0) ?? "").Trim();

                if (sDPAccountNumber == "")
                {
                    throw new Exception("Expected [" + (64966).ToString() + " 1 sDPAccountNumber]."); 
                }

                // The beneficiary id is the DP account number itself; both values go into the
                // record and the insert.
                string sBeneficiaryId = sDPAccountNumber;

                // Looked up by DP account number and broker. Columns 1 and 2 give the DP type and
                // name, 3–5 up to three holder ids, 6–8 their names and 9–11 their PANs.
                string sDPMasterRec = CIPO.GetDPMasterInfo(sDPAccountNumber, sBroker);

                string sDPType = CGeneral.GetCol(sDPMasterRec, "~", 1);
                string sDPName = CGeneral.GetCol(sDPMasterRec, "~", 2);
                string sClientId1 = CGeneral.GetCol(sDPMasterRec, "~", 3);
                string sClientId2 = CGeneral.GetCol(sDPMasterRec, "~", 4);
                string sClientId3 =  CGeneral.GetCol(sDPMasterRec, "~", 5);
                string sClientName1 = CGeneral.GetCol(sDPMasterRec, "~", 6);
                string sClientName2 = CGeneral.GetCol(sDPMasterRec, "~", 7);
                string sClientName3 = CGeneral.GetCol(sDPMasterRec, "~", 8);

                string sPANNo1 = CGeneral.GetCol(sDPMasterRec, "~", 9);
                string sPANNo2 = CGeneral.GetCol(sDPMasterRec, "~", 10);
                string sPANNo3 = CGeneral.GetCol(sDPMasterRec, "~", 11);


                // The issue id is not checked for emptiness here; it is only used as the key for
                // the issue lookup in this segment.
                string sIssueId = (oReadMsg.MsgGetDataString(63032, 0) ?? "").Trim();
                

                string sIssueDetails = CIPO.GetIssueDetails(sIssueId, sExchSeg);

                string sSymbol = CGeneral.GetCol(sIssueDetails, "~", 1);
                string sSymbolName = CGeneral.GetCol(sIssueDetails, "~", 2);
                string sSeries = CGeneral.GetCol(sIssueDetails, "~", 3);
                string sIssueStatus = CGeneral.GetCol(sIssueDetails, "~", 4);
                string sRefundType = CGeneral.GetCol(sIssueDetails, "~", 5);
                string sTickSize = CGeneral.GetCol(sIssueDetails, "~", 6);
                string sBSEScripCode = CGeneral.GetCol(sIssueDetails, "~", 7);
                // Double.Parse throws on a non-numeric limit column; the catch block turns that
                // into a FAILURE reply like any other validation error.
                double dRetailLimit = Double.Parse(CGeneral.GetCol(sIssueDetails, "~", 8));
                double dHNILimit = Double.Parse(CGeneral.GetCol(sIssueDetails, "~", 9));


                string sDPId_ClientId = (oReadMsg.MsgGetDataString(12003, 0) ?? "").Trim();

                double dQuanToFill;

                // Quantity and price are required and must parse as numbers; a missing value
                // parses as "" and is rejected.
                if (!double.TryParse((oReadMsg.MsgGetDataString(54260, 0) ?? "").Trim(), out dQuanToFill))
                {
                    throw new Exception("Invalid input [" + (54260).ToString() + " 1 dQuanToFill]."); 
                }

                double dPriceToFill;

                if (!double.TryParse((oReadMsg.MsgGetDataString(10852, 0) ?? "").Trim(), out dPriceToFill))
                {
                    throw new Exception("Invalid input [" + (10852).ToString() + " 1 dPriceToFill]."); 
                }

                // Gross amount at the entered price, for example 15 × 100 = 1500; it is stored as
                // Amount, but the limit checks use dAmount2.
                double dAmount = dQuanToFill * dPriceToFill;

                string sDiscountPrice = (oReadMsg.MsgGetDataString(66, 0) ?? "").Trim();

                double dDiscountPrice;

                // With no discount price, the entered price is used, so dAmount2 equals dAmount; a
                // non-empty value that isn't numeric is rejected.
                if (sDiscountPrice == "")
                {
                    dDiscountPrice = dPriceToFill;
                }
                else if (!double.TryParse(sDiscountPrice, out dDiscountPrice))
                {
                    throw new Exception("Invalid input [" + (66).ToString() + " 1 dDiscountPrice]."); 
                }

                // For example, quantity 15 at discount price 95 gives 1425, and that is the value
                // compared against the issue limits below.
                double dAmount2 = dQuanToFill * dDiscountPrice;

                string sOrderType = (oReadMsg.MsgGetDataString(63058, 0) ?? "").Trim();

                // Exact, case-sensitive match; "retail" or "Non-Institutional" is rejected.
                if (sOrderType != "Retail" && sOrderType != "Non-institutional")
                {
                    throw new Exception("Expected [" + (63058).ToString() + " 1 sOrderType(Retail/Non-institutional)]."); 
                }

                // Retail allows dAmount2 up to and including the retail limit, while
                // Non-institutional needs strictly more than the HNI limit. With an HNI limit of
                // 200000, an amount of exactly 200000 is rejected and 200001 passes. On NSE the
                // category is then forced to IND or OTH.
                if (sExchSeg == "nse_ipo")
                {
                    if (sOrderType == "Retail")
                    {
                        if (dAmount2 > dRetailLimit)
                        {
                            throw new Exception("Value of OrderType Retail should not exceed Retail Limit for Issue " + dRetailLimit.ToString());
                        }

                        sCategory = "IND";
                    }

                    if (sOrderType == "Non-institutional")
                    {
                        if (dAmount2 <= dHNILimit)
                        {
                            throw new Exception("Value of OrderType Non-institutional should exceed HNI Limit for Issue " + dHNILimit.ToString());
                        }

                        sCategory = "OTH";
                    }
                }
                
                // BSE applies the same two limit checks, but takes the category straight from the
                // message, unchecked and possibly empty.
                if (sExchSeg == "bse_ipo")
                {
                    sCategory = (oReadMsg.MsgGetDataString(10332, 0) ?? "").Trim();

                    if (sOrderType == "Retail")
                    {
                        if (dAmount2 > dRetailLimit)
                        {
                            throw new Exception("Value of OrderType Retail should not exceed Retail Limit for Issue " + dRetailLimit.ToString());
                        }
                    }

                    if (sOrderType == "Non-institutional")
                    {
                        if (dAmount2 <= dHNILimit)
                        {
                            throw new Exception("Value of OrderType Non-institutional should exceed HNI Limit for Issue " + dHNILimit.ToString());
                        }
                    }
                }

                // "Y", in either case, gives price code MKT, and anything else gives L. The raw
                // text is also stored in the CutOff column of the insert.
                string sCustomerFirmTxt = (oReadMsg.MsgGetDataString(63059, 0) ?? "").Trim().ToUpper();
                string sOrderPriceCode;

                if (sCustomerFirmTxt == "Y")
                {
                    sOrderPriceCode = "MKT";
                }
                else
                {
                    sOrderPriceCode = "L";
                }

                int iBidNo;

                // Any integer is accepted. Every value other than 1, including 0 or a negative
                // number, takes the branch that requires bid 1 to exist.
                if (!int.TryParse((oReadMsg.MsgGetDataString(50110, 0) ?? "").Trim(), out iBidNo))
                {
                    throw new Exception("Invalid input [" + (50110).ToString() + " 1 iBidNo]."); 
                }

                string sOrderSource = (oReadMsg.MsgGetDataString(64756, 0) ?? "").Trim();

                string sSource = (oReadMsg.MsgGetDataString(54205, 0) ?? "").Trim();

                double dMarginRate;

                // The optional numeric fields below fall back to 0 when they are missing or not
                // numeric, instead of failing the request.
                if (!double.TryParse((oReadMsg.MsgGetDataString(54103, 0) ?? "").Trim(), out dMarginRate))
                {
                    dMarginRate = 0;
                }

                double dMinQty;

                if (!double.TryParse((oReadMsg.MsgGetDataString(49246, 0) ?? "").Trim(), out dMinQty))
                {
                    dMinQty = 0;
                }

                double dMultQty;

                if (!double.TryParse((oReadMsg.MsgGetDataString(10027, 0) ?? "").Trim(), out dMultQty))
                {
                    dMultQty = 0;
                }

                double dLowBand;

                // The low and high bands come from the same message field, at value indexes 0 and
                // 1.
                if (!double.TryParse((oReadMsg.MsgGetDataString(43433, 0) ?? "").Trim(), out dLowBand))
                {
                    dLowBand = 0;
                }

                double dHighBand;

                if (!double.TryParse((oReadMsg.MsgGetDataString(43433, 1) ?? "").Trim(), out dHighBand))
                {
                    dHighBand = 0;
                }

                string sOrderDuration = (oReadMsg.MsgGetDataString(30023, 0) ?? "").Trim();

                long lBrokerAppNo;
                long lNestOrderNo;

                // A new bid 1 gets a fresh application number and nest order number. A repeated
                // bid 1 reuses its own numbers, but only if the existing bid is replaceable. Any
                // zero or negative number from these calls is treated as an error.
                if (iBidNo == 1)
                {
                    if (CIPO.IsDupIPOBid(sAccountId, sIssueId, iBidNo, sExchSeg) == false)
                    {
                        lBrokerAppNo = CIPO.GenNewBrokerAppNo(sBroker, sIssueId, sExchSeg);

                        if (lBrokerAppNo <= 0)
                        {
                            throw new Exception("Error generating AppNo for the order.");
                        }

                        lNestOrderNo = CGeneral.GenNewNestOrderNo();
                    }
                    else
                    {
                        lBrokerAppNo = CIPO.GetBidBrokerAppNo(sBroker, sAccountId, sIssueId, iBidNo, sExchSeg);

                        if (lBrokerAppNo <= 0)
                        {
                            throw new Exception("Error fetching existing AppNo for the order.");
                        }

                        if (CIPO.IsBidReplaceable(sAccountId, sIssueId, iBidNo, lBrokerAppNo, sExchSeg) == false)
                        {
                            throw new Exception("BidNo: " + iBidNo.ToString() + " of AppNo: " + lBrokerAppNo.ToString() + " is not in a replaceable status.");
                        }

                        lNestOrderNo = CIPO.GetBidNestOrderNo(sAccountId, sIssueId, iBidNo, sExchSeg);

                        if (lNestOrderNo <= 0)
                        {
                            throw new Exception("Error fetching existing NestOrderNo for the order.");
                        }
                    }
                }
                else
                {
                    // Other bid numbers need bid 1 to exist already. A new bid borrows bid 1's
                    // application and nest order numbers, so every bid of one application shares
                    // them, while an existing bid reuses its own numbers after the replaceable
                    // check.
                    if (CIPO.IsDupIPOBid(sAccountId, sIssueId, 1, sExchSeg) == false)
                    {
                        throw new Exception("BidNo: " + iBidNo.ToString() + " cannot be placed because Bid 1 was not found for Issue: " + sIssueId + ", Account: " + sAccountId + ".");
                    }

                    if (CIPO.IsDupIPOBid(sAccountId, sIssueId, iBidNo, sExchSeg) == false)
                    {
                        lBrokerAppNo = CIPO.GetBidBrokerAppNo(sBroker, sAccountId, sIssueId, 1, sExchSeg);

                        if (lBrokerAppNo <= 0)
                        {
                            throw new Exception("Error fetching existing AppNo for the order.");
                        }

                        lNestOrderNo = CIPO.GetBidNestOrderNo(sAccountId, sIssueId, 1, sExchSeg);

                        if (lNestOrderNo <= 0)
                        {
                            throw new Exception("Error fetching existing NestOrderNo for the order.");
                        }
                    }
                    else
                    {
                        lBrokerAppNo = CIPO.GetBidBrokerAppNo(sBroker, sAccountId, sIssueId, iBidNo, sExchSeg);

                        if (lBrokerAppNo <= 0)
                        {
                            throw new Exception("Error fetching existing AppNo for the order.");
                        }

                        if (CIPO.IsBidReplaceable(sAccountId, sIssueId, iBidNo, lBrokerAppNo, sExchSeg) == false)
                        {
                            throw new Exception("BidNo: " + iBidNo.ToString() + " of AppNo: " + lBrokerAppNo.ToString() + " is not in a replaceable status.");
                        }

                        lNestOrderNo = CIPO.GetBidNestOrderNo(sAccountId, sIssueId, iBidNo, sExchSeg);

                        if (lNestOrderNo <= 0)
                        {
                            throw new Exception("Error fetching existing NestOrderNo for the order.");
                        }
                    }
                }
                
                // The string form of the application number is reused for the data-string lookup,
                // the AlphaAppNo column and the reply.
                string sBrokerAppNo = lBrokerAppNo.ToString().Trim();

                // Built as dd/MM/yyyy from the local clock, so day 5 of month 3 gives "05/03/"
                // followed by the year. That layout matches SQL Server style 103 and MySQL's
                // '%d/%m/%Y' used in the insert.
                string sAppDate = DateTime.Now.Day.ToString().PadLeft(2, '0') + "/" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "/" + DateTime.Now.Year.ToString();

                // Fixed values written into both the record and the insert; no cheque, RTGS or age
                // data comes from the request.
                string sRTGSCode = "0";
                string sChequeNo = "0";

                double dRTCBCode = 0;

                string sAge1 = "";
                string sAge2 = "";
                string sAge3 = "";

                string sChequeOrDD = "";
                string sChequeBranch = "";
                string sChequePayableTo = "";

                string sCustomerFirm = "C";
                string sOrderValidity = "GTC";

                long lSeqNoByAppNoBidNo;

                // If a data string already exists for this application, bid, account and issue,
                // column 43 holds its sequence number. The new row uses that plus one, so 2
                // becomes 3 and "no record" becomes 1. Int64.Parse throws if that column isn't
                // numeric.
                string sKRecord = CIPO.GetIPODataString(sBrokerAppNo, iBidNo, sAccountId, sIssueId, sExchSeg);

                if (sKRecord != "")
                {
                    lSeqNoByAppNoBidNo = Int64.Parse(CGeneral.GetCol(sKRecord, "~", 43));
                }
                else
                {
                    lSeqNoByAppNoBidNo = 0;
                }

                string sIPOOrderMrvRec;

                // Positional "~"-joined record passed to the adapter. Empty fields and the literal
                // "~~NO~~~~" run keep their slots, so adding or removing any field shifts every
                // later column for whatever reads this string.
                sIPOOrderMrvRec = sUserId + "~" +
                    sBroker + "~" +
                    sClientId1 + "~" +
                    sClientName1 + "~" +
                    sCategory + "~" +
                    sLocationId + "~" +
                    sTranType + "~" +
                    sExchUser + "~" +
                    sDPType + "~" +
                    sBeneficiaryId + "~" +
                    sDPName + "~" +
                    sDPAccountNumber + "~" +
                    sASBABankAccountNo + "~" +
                    sASBABankName + "~" +
                    sASBABankBranch + "~" +
                    sASBABankAddress + "~" +
                    sIssueId + "~" +
                    sSymbol + "~" +
                    sSymbolName + "~" +
                    sSeries + "~" +
                    sDPId_ClientId + "~" +
                    dQuanToFill.ToString() + "~" +
                    dPriceToFill.ToString() + "~" +
                    dAmount.ToString() + "~" +
                    sOrderType + "~" +
                    sCustomerFirmTxt + "~" +
                    dMarginRate.ToString() + "~" +
                    dMinQty.ToString() + "~" +
                    dMultQty.ToString() + "~" +
                    dLowBand.ToString() + "~" +
                    dHighBand.ToString() + "~" +
                    sOrderDuration + "~" +
                    sChequeOrDD + "~" +
                    sChequeBranch + "~" +
                    sChequePayableTo + "~" +
                    "~" +
                    sCustomerFirm + "~" +
                    sOrderPriceCode + "~" +
                    sExchSeg + "~" +
                    lBrokerAppNo.ToString() + "~" +
                    sAppDate + "~" +
                    iBidNo.ToString() + "~" +
                    (lSeqNoByAppNoBidNo + 1).ToString() + "~" +
                    "SET" + "~" +
                    dRTCBCode.ToString() + "~" +
                    sPANNo1 + "~" +
                    sRTGSCode + "~" +
                    sClientId2 + "~" +
                    sClientId3 + "~" +
                    sClientName2 + "~" +
                    sClientName3 + "~" +
                    sPANNo2 + "~" +
                    sPANNo3 + "~" +
                    sSubBroker + "~" +
                    sAge1 + "~" +
                    sAge2 + "~" +
                    sAge3 + "~" +
                    sIssueStatus + "~" +
                    sChequeNo + "~" +
                    sRefundType + "~" +
                    sTickSize + "~" +
                    lNestOrderNo.ToString() + "~" +
                    "~" +
                    dDiscountPrice.ToString() + "~" +
                    dAmount2.ToString() + "~" +
                    sAccountId + "~" +
                    sBrokerAppNo + "~~NO~~~~" +
                    sBSEScripCode + "~" +
                    sSource + "~" +
                    sOrderValidity;
                
                // Holds the same previous sequence number; lSeqNo + 1 is the value written in the
                // insert and returned in the reply, matching the record.
                long lSeqNo = lSeqNoByAppNoBidNo;
                
                // The old bid is deleted and the new one inserted in one transaction.
                MDBOps.BeginTran();
                // Clears the existing row for the same application, bid, account, issue and
                // segment. Because it runs inside the transaction, a failed insert below rolls
                // this deletion back too.
                CIPO.DeleteIPOExistingBid(lBrokerAppNo, iBidNo, sAccountId, sIssueId, sExchSeg);


                string sQry = "";
                string sSysDateFunc = "";
                string sAppDateConvert = "";

                // The two database branches differ only in the current-time function and in how
                // the dd/MM/yyyy application date is converted.
                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:

                        sSysDateFunc = "getdate()";
                        sAppDateConvert = "convert(datetime,'" + sAppDate + "',103)";

                        sQry = "Insert Into IPOOrderMrv (DtTime,AppNo,AppDate,BidNo,SeqNo,UserId,ClientID,ClientName,Category,LocationId,RouteToRMS,ExchUser,DPType,DPId,DPName,BeneficiaryId,BankAccountNo,BankName,BankBranch,BankAddress,IssueId,Symbol,SymbolName,Series,TransactionType,QuanToFill,PriceToFill,Amount,OrderType,CutOff,MarginRate,MinQty,MultQty,LowBand,HighBand,RefundType,CustomerFirm,OrderDuration,Broker,ExchSeg,Status,RTGSCode,SubBroker,ClientId2,ClientId3,ClientName2,ClientName3,Age1,Age2,Age3,PANNo1,PANNo2,PANNo3,ChequeOrDD,ChequeNo,ChequeBranch,ChequePayableTo,NestOrderNumber,IPORMSPrice,IPORMSAmt,IPOAccountId,AlphaAppNo,OrderSource,BSEScripCode,OrderGenerationType) ";
                        // Text from the request and the lookups goes through CSqlText.Esc. The
                        // unescaped text values are constants, sTranType, the validated
                        // sOrderType, the two-valued sExchSeg and the numeric sBrokerAppNo. The
                        // new row's status starts as 'put order req received'.
                        sQry += "Values (" + sSysDateFunc + "," + lBrokerAppNo.ToString() + "," + sAppDateConvert + "," + iBidNo.ToString() + "," + Convert.ToString(lSeqNo + 1) + ",'" + CSqlText.Esc(sUserId) + "','" + CSqlText.Esc(sClientId1) + "','" + CSqlText.Esc(sClientName1) + "','" + CSqlText.Esc(sCategory) + "','" + CSqlText.Esc(sLocationId) + "','" + sTranType + "','" + CSqlText.Esc(sExchUser) + "','" + CSqlText.Esc(sDPType) + "','" + CSqlText.Esc(sBeneficiaryId) + "','" + CSqlText.Esc(sDPName) + "','" + CSqlText.Esc(sDPAccountNumber) + "','" + CSqlText.Esc(sASBABankAccountNo) + "','" + CSqlText.Esc(sASBABankName) + "','" + CSqlText.Esc(sASBABankBranch) + "','" + CSqlText.Esc(sASBABankAddress) + "','" + CSqlText.Esc(sIssueId) + "','" + CSqlText.Esc(sSymbol) + "','" + CSqlText.Esc(sSymbolName) + "','" + CSqlText.Esc(sSeries) + "','" + CSqlText.Esc(sDPId_ClientId) + "'," + dQuanToFill.ToString() + "," + dPriceToFill.ToString() + "," + dAmount.ToString() + ",'" + sOrderType + "','" + CSqlText.Esc(sCustomerFirmTxt) + "'," + dMarginRate.ToString() + "," + dMinQty.ToString() + "," + dMultQty.ToString() + "," + dLowBand.ToString() + "," + dHighBand.ToString() + ",'" + CSqlText.Esc(sOrderDuration) + "','" + sCustomerFirm + "','" + sOrderValidity + "','" + CSqlText.Esc(sBroker) + "','" + sExchSeg + "','put order req received','" + sRTGSCode + "','" + CSqlText.Esc(sSubBroker) + "','" + CSqlText.Esc(sClientId2) + "','" + CSqlText.Esc(sClientId3) + "','" + CSqlText.Esc(sClientName2) + "','" + CSqlText.Esc(sClientName3) + "','" + sAge1 + "','" + sAge2 + "','" + sAge3 + "','" + CSqlText.Esc(sPANNo1) + "','" + CSqlText.Esc(sPANNo2) + "','" + CSqlText.Esc(sPANNo3) + "','" + CSqlText.Esc(sIssueStatus) + "','" + sChequeNo + "','" + CSqlText.Esc(sRefundType) + "','" + CSqlText.Esc(sTickSize) + "'," + lNestOrderNo.ToString() + "," + dDiscountPrice.ToString() + "," + dAmount2.ToString() + ",'" + CSqlText.Esc(sAccountId) + "','" + sBrokerAppNo + "','" + CSqlText.Esc(sOrderSource) + "','" + CSqlText.Esc(sBSEScripCode) + "','" + CSqlText.Esc(sSource) + "') ";

                        break;

                    case MDBType.MySQL:

                        sSysDateFunc = "now()";
                        sAppDateConvert = "str_to_date('" + sAppDate + "','%d/%m/%Y')";

                        sQry = "Insert Into IPOOrderMrv (DtTime,AppNo,AppDate,BidNo,SeqNo,UserId,ClientID,ClientName,Category,LocationId,RouteToRMS,ExchUser,DPType,DPId,DPName,BeneficiaryId,BankAccountNo,BankName,BankBranch,BankAddress,IssueId,Symbol,SymbolName,Series,TransactionType,QuanToFill,PriceToFill,Amount,OrderType,CutOff,MarginRate,MinQty,MultQty,LowBand,HighBand,RefundType,CustomerFirm,OrderDuration,Broker,ExchSeg,Status,RTGSCode,SubBroker,ClientId2,ClientId3,ClientName2,ClientName3,Age1,Age2,Age3,PANNo1,PANNo2,PANNo3,ChequeOrDD,ChequeNo,ChequeBranch,ChequePayableTo,NestOrderNumber,IPORMSPrice,IPORMSAmt,IPOAccountId,AlphaAppNo,OrderSource,BSEScripCode,OrderGenerationType) ";
                        // Same statement as the SQL Server branch; only now() and str_to_date
                        // replace getdate() and convert.
                        sQry += "Values (" + sSysDateFunc + "," + lBrokerAppNo.ToString() + "," + sAppDateConvert + "," + iBidNo.ToString() + "," + Convert.ToString(lSeqNo + 1) + ",'" + CSqlText.Esc(sUserId) + "','" + CSqlText.Esc(sClientId1) + "','" + CSqlText.Esc(sClientName1) + "','" + CSqlText.Esc(sCategory) + "','" + CSqlText.Esc(sLocationId) + "','" + sTranType + "','" + CSqlText.Esc(sExchUser) + "','" + CSqlText.Esc(sDPType) + "','" + CSqlText.Esc(sBeneficiaryId) + "','" + CSqlText.Esc(sDPName) + "','" + CSqlText.Esc(sDPAccountNumber) + "','" + CSqlText.Esc(sASBABankAccountNo) + "','" + CSqlText.Esc(sASBABankName) + "','" + CSqlText.Esc(sASBABankBranch) + "','" + CSqlText.Esc(sASBABankAddress) + "','" + CSqlText.Esc(sIssueId) + "','" + CSqlText.Esc(sSymbol) + "','" + CSqlText.Esc(sSymbolName) + "','" + CSqlText.Esc(sSeries) + "','" + CSqlText.Esc(sDPId_ClientId) + "'," + dQuanToFill.ToString() + "," + dPriceToFill.ToString() + "," + dAmount.ToString() + ",'" + sOrderType + "','" + CSqlText.Esc(sCustomerFirmTxt) + "'," + dMarginRate.ToString() + "," + dMinQty.ToString() + "," + dMultQty.ToString() + "," + dLowBand.ToString() + "," + dHighBand.ToString() + ",'" + CSqlText.Esc(sOrderDuration) + "','" + sCustomerFirm + "','" + sOrderValidity + "','" + CSqlText.Esc(sBroker) + "','" + sExchSeg + "','put order req received','" + sRTGSCode + "','" + CSqlText.Esc(sSubBroker) + "','" + CSqlText.Esc(sClientId2) + "','" + CSqlText.Esc(sClientId3) + "','" + CSqlText.Esc(sClientName2) + "','" + CSqlText.Esc(sClientName3) + "','" + sAge1 + "','" + sAge2 + "','" + sAge3 + "','" + CSqlText.Esc(sPANNo1) + "','" + CSqlText.Esc(sPANNo2) + "','" + CSqlText.Esc(sPANNo3) + "','" + CSqlText.Esc(sIssueStatus) + "','" + sChequeNo + "','" + CSqlText.Esc(sRefundType) + "','" + CSqlText.Esc(sTickSize) + "'," + lNestOrderNo.ToString() + "," + dDiscountPrice.ToString() + "," + dAmount2.ToString() + ",'" + CSqlText.Esc(sAccountId) + "','" + sBrokerAppNo + "','" + CSqlText.Esc(sOrderSource) + "','" + CSqlText.Esc(sBSEScripCode) + "','" + CSqlText.Esc(sSource) + "') ";

                        break;
                }

                // No affected row counts as failure; the throw reaches the catch, which rolls back
                // the deletion as well.
                if (MDBOps.ExecNonSelect(CommandType.Text, sQry, null) <= 0)
                    throw new Exception("Bid could not be saved in IPOOrderMrv.");

                // History is written inside the same transaction, after the insert, and
                // EndTran(true) then commits the deletion, insert and history together.
                CIPO.InsertIPOOrderHist(lBrokerAppNo, iBidNo, sAccountId, sIssueId, sExchSeg);
                MDBOps.EndTran(true);


                // The success reply carries the segment, application number, bid number, nest
                // order number, new sequence number, status text and SUCCESS.
                WrpMsg oSendMsg = new WrpMsg();

                oSendMsg.MsgAddDataString(63001, sExchSeg);
                oSendMsg.MsgAddDataString(64820, sBrokerAppNo);
                oSendMsg.MsgAddDataString(50110, iBidNo.ToString());
                oSendMsg.MsgAddDataString(64001, lNestOrderNo.ToString());
                oSendMsg.MsgAddDataString(10311, (lSeqNo + 1).ToString());
                oSendMsg.MsgAddDataString(10303, "put order req received.");
                oSendMsg.MsgAddDataString(49166, "SUCCESS");

                // The reply is sent before routing, so a routing failure below can only be logged
                // and cannot change what the requester has already received.
                CGeneral.SendAndLogResponse(oSendMsg, oResponseMessage, sLog);

                bLogResponse = true;


                // The gateway flag wins over AMO. Gateway bids get the "pay gate pending" status
                // and are not sent on, and bids whose source is exactly "amo" are only logged. All
                // other bids are sent to the adapter as a SET, with the positional record and the
                // client's name, old code and NSE access.
                if (sPayGateFlag == "Y")
                {
                    CIPO.UpdateIPOAdHocStatus(lBrokerAppNo, iBidNo, sAccountId, sIssueId, sExchSeg, "pay gate pending");

                    CGeneral.LogToFile(sLog + "Bid Parked for PayGate authorization" +
                        " (AppNo: " + lBrokerAppNo.ToString() +
                        ", BidNo: " + iBidNo.ToString() +
                        ", AccountId: " + sAccountId + 
                        ", IssueId: " + sIssueId + 
                        ", ExchSeg: " + sExchSeg + 
                        ", NestOrderNo: " + lNestOrderNo.ToString() + ")");
                }
                else if (sSource == "amo")
                {
                    CGeneral.LogToFile(sLog + "Bid Parked for AMO Trigger" +
                        " (AppNo: " + lBrokerAppNo.ToString() +
                        ", BidNo: " + iBidNo.ToString() + 
                        ", AccountId: " + sAccountId + 
                        ", IssueId: " + sIssueId + 
                        ", ExchSeg: " + sExchSeg + 
                        ", NestOrderNo: " + lNestOrderNo.ToString() + ")");
                }
                else
                {
                    CIPO.SendIPOOrderToAdptr("SET", lBrokerAppNo, iBidNo, sAccountId, sIssueId, sExchSeg, sIPOOrderMrvRec, sClientName, sOldClntCd, sNseAccess, "", sLog);
                }
            }
            catch(Exception ex)
            {
                // EndTran(false) is called for every exception, including ones raised after the
                // commit or during the post-reply routing.
                MDBOps.EndTran(false);
                // After a success reply the error is only logged, so the requester never receives
                // two replies for one failure raised after the reply.
                if (bLogResponse)
                {
                    CGeneral.LogToFile(sLog + "[PostOKResp Exception]: " + ex.Message);
                }
                else
                {
                    WrpMsg oSendMsg = new WrpMsg();
                    oSendMsg.MsgAddDataString(49166, "FAILURE: " + ex.Message);

                    CGeneral.SendAndLogResponse(oSendMsg, oResponseMessage, sLog);
                }
            }
        }
    }
}
