/*
 * Updates one existing IPO issue row for the NSE or BSE IPO segment from the values in an incoming
 * request and answers with a single status message. The request is validated field by field in a
 * fixed order, and the first missing or unparsable value aborts with a "FAILURE:" reply naming the
 * expected field. The issue is identified by its trading symbol and must already exist before any
 * update runs. An UPDATE statement in MSSQL or MySQL syntax is then built with text values escaped
 * by SqlEscape and run through MDBOps.
 */
using OmneWrapDotNet;
using System;
using System.Data;

namespace nexus_eipo
{
    public class pg_edit_company_issues : IWrpStdPage
    {
        /// <summary>
        /// Makes a text value fit inside a single-quoted SQL literal by doubling each quote, so
        /// O'Neil becomes O''Neil; null is treated as an empty string.
        /// </summary>
        static string SqlEscape(string sValue)
        {
            sValue = (sValue ?? "").Replace("'", "''");
            // MySQL also treats backslash as an escape character inside string literals, so each
            // backslash is doubled there as well, turning a\b into a\\b; MSSQL leaves backslashes
            // as they are.
            if (MDBOps.oDBType == MultiDBAptr.MDBType.MySQL) { sValue = sValue.Replace("\\", "\\\\"); }
            return sValue;
        }

        /// <summary>
        /// Handles one edit request: it reads and checks every field, confirms the issue exists,
        /// writes the row, and sends exactly one reply, either SUCCESS with the issue id or FAILURE
        /// with the exception text.
        /// </summary>
        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMethod = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sMethod);

                string sExchSeg = "", iid = "", sid = "", atoken = "", sIssueCode = "";
                sExchSeg = (oReadMsg.MsgGetDataString((int)WrpFields.ExchseqmntExchange) ?? "").Trim();
                // Any value other than "bse_ipo", including an empty or missing field, is treated
                // as "nse_ipo", so sExchSeg is always one of two fixed values and one of the
                // switch cases below always runs.
                if (sExchSeg != "bse_ipo") { sExchSeg = "nse_ipo"; }

                // Both segments follow the same steps here: the trading symbol is required and
                // becomes the issue id used in the WHERE clause.
                switch (sExchSeg)
                {
                    case "nse_ipo":
                        sIssueCode = (oReadMsg.MsgGetDataString((int)WrpFields.InstrumentTradingSymbol) ?? "").Trim();
                        if (String.IsNullOrEmpty(sIssueCode))
                        {
                            throw new Exception("Expected [" + ((int)WrpFields.InstrumentTradingSymbol).ToString()
                                                + " 1 SymbolName].");
                        }

                        // iid is still empty at this point, so sid ends up empty and iid takes the
                        // trading symbol; atoken stays empty and is later written to the Token
                        // column.
                        sid = iid;
                        atoken = "";
                        iid = sIssueCode;
                        break;
                    case "bse_ipo":
                        sIssueCode = (oReadMsg.MsgGetDataString((int)WrpFields.InstrumentTradingSymbol) ?? "").Trim();
                        if (String.IsNullOrEmpty(sIssueCode))
                        {
                            throw new Exception("Expected [" + ((int)WrpFields.InstrumentTradingSymbol).ToString()
                                                + " 1 SymbolName].");
                        }

                        sid = iid;
                        atoken = "";
                        iid = sIssueCode;
                        break;
                }

                // The update only goes ahead when CIPO.IsDupIPOIssueId reports this segment and id
                // pair as already present; otherwise the request fails with "IssueId not found".
                if (!CIPO.IsDupIPOIssueId(iid, sExchSeg)) { throw new Exception("IssueId not found (" + sExchSeg + ", " + iid + ")"); }

                string sIssueType = (oReadMsg.MsgGetDataString((int)WrpFields.IpoIssueType) ?? "").Trim();
                string sInstType = (oReadMsg.MsgGetDataString((int)WrpFields.InstrumentInstType) ?? "").Trim();
                
                // FaceValue, typed double
                double dFaceValue = 0;
                // Face value is required and must parse as a double; an empty field fails the
                // parse and aborts the request.
                if(!double.TryParse((oReadMsg.MsgGetDataString((int)WrpFields.InstrumentFaceValue) ?? "").Trim(),
                    out dFaceValue)) 
                {
                    throw new Exception("Invalid input [" + ((int)WrpFields.InstrumentFaceValue).ToString()
                                        + " 1 FaceValue].");
                }

                string szLBand = (oReadMsg.MsgGetDataString((int)WrpFields.IpoLowBand) ?? "").Trim();
                // High band is the second value (index 1) under the same IpoLowBand tag, so a
                // client sends low then high under one field number; both must parse as doubles.
                string szHBand = (oReadMsg.MsgGetDataString((int)WrpFields.IpoLowBand, 1) ?? "").Trim();
                // LowBand, typed double
                double dLowBand = 0;
                double dHighBand = 0;
                if(!double.TryParse(szLBand, out dLowBand)
                    || !double.TryParse(szHBand, out dHighBand))
                {
                    throw new Exception("Invalid input [" + ((int)WrpFields.IpoLowBand).ToString()
                                        + " 1 LBand " + ((int)WrpFields.IpoLowBand).ToString()
                                        + " 1 HBand].");
                }

                string szDtOpen = (oReadMsg.MsgGetDataString((int)WrpFields.IpoOpenDate) ?? "").Trim();
                // Open, close and final modification dates are three values under the IpoOpenDate
                // tag at indexes 0, 1 and 2, in that order.
                string szDtClose = (oReadMsg.MsgGetDataString((int)WrpFields.IpoOpenDate, 1) ?? "").Trim();
                string szDtFinlMod = (oReadMsg.MsgGetDataString((int)WrpFields.IpoOpenDate, 2) ?? "").Trim();

                DateTime dtOpen;
                DateTime dtClose;
                DateTime dtFinlMod;
                // All three dates must pass CGeneral.TryParseDateBrit. The parsed DateTime values
                // are used only as a check: the original strings are embedded in the SQL and
                // converted by the database as dd/mm/yyyy.
                if(!CGeneral.TryParseDateBrit(szDtOpen, out dtOpen)
                    || !CGeneral.TryParseDateBrit(szDtClose, out dtClose)
                        || !CGeneral.TryParseDateBrit(szDtFinlMod, out dtFinlMod))
                {
                    throw new Exception("Invalid input [" + ((int)WrpFields.IpoOpenDate).ToString()
                                        + " 1 OpenDate(dd/mm/yyyy) " + ((int)WrpFields.IpoOpenDate)
                                        + " 1 CloseDate(dd/mm/yyyy) " + ((int)WrpFields.IpoOpenDate)
                                        + " 1 FinalModDate(dd/mm/yyyy)].");
                }

                string szBidLot = (oReadMsg.MsgGetDataString((int)WrpFields.IpoBidLot) ?? "").Trim();
                // Issue size is the second value under the IpoBidLot tag. Bid lot must parse as an
                // int and issue size as a double, or both are rejected with one combined error.
                string szIssueSize = (oReadMsg.MsgGetDataString((int)WrpFields.IpoBidLot, 1) ?? "").Trim();

                // BidLot, typed int; IssueSize, typed double
                int iBidLot = 0;
                double dIssueSize = 0;
                if(!int.TryParse(szBidLot, out iBidLot)
                    || !double.TryParse(szIssueSize, out dIssueSize))
                {
                    throw new Exception("Invalid input [" + ((int)WrpFields.IpoBidLot).ToString()
                                        + " 1 BidLot " + ((int)WrpFields.IpoBidLot).ToString()
                                        + " 1 IssueSize].");
                }

                // MinBid, typed double
                double dMinBid = 0;
                if(!double.TryParse((oReadMsg.MsgGetDataString((int)WrpFields.IpoMinBid) ?? "").Trim(),
                    out dMinBid))
                {
                    throw new Exception("Invalid input [" + ((int)WrpFields.IpoMinBid).ToString()
                                        + " 1 MinBidAmt].");
                }

                // MultQty, typed int
                int iMultQty = 0;
                if(!int.TryParse((oReadMsg.MsgGetDataString((int)WrpFields.IpoMultQty) ?? "").Trim(),
                    out iMultQty))
                {
                    throw new Exception("Invalid input [" + ((int)WrpFields.IpoMultQty).ToString()
                                        + " 1 MultQty].");
                }
                string szIsAssured = (oReadMsg.MsgGetDataString((int)WrpFields.IpoIsAssuredCode) ?? "").Trim();
                string szRemarks = (oReadMsg.MsgGetDataString((int)WrpFields.InstrumentRemarks) ?? "").Trim();
                string szWebSite = (oReadMsg.MsgGetDataString((int)WrpFields.IpoWebLink) ?? "").Trim();

                // Default values for new fields
                long iAppNoStart = 0;
                long iAppNoEnd = 0;

                // This value comes from the IpoCloseTime field and is written to the CloseTime
                // column; it may be empty.
                string szGroup = (oReadMsg.MsgGetDataString((int)WrpFields.IpoCloseTime)??"").Trim();

                string szChequeDD = (oReadMsg.MsgGetDataString((int)WrpFields.IpoChequeOrDD)??"").Trim();
                string szChequeBranch = (oReadMsg.MsgGetDataString((int)WrpFields.IpoChqBranch)??"").Trim();
                string szPayableTo = (oReadMsg.MsgGetDataString((int)WrpFields.IpoChqPayableTo)??"").Trim();
                string szRetailLimit = (oReadMsg.MsgGetDataString((int)WrpFields.SwpSwpLimit)??"").Trim();
                // Retail and non-institutional limits must be non-empty but are not parsed; they
                // are stored as quoted text.
                if(String.IsNullOrEmpty(szRetailLimit)) { throw new Exception("Expected [" + ((int)WrpFields.SwpSwpLimit).ToString()
                                                                                + " 1 RetailLimit]."); }
                string szNonInstLimit = (oReadMsg.MsgGetDataString((int)WrpFields.UamNiRetailLimit)??"").Trim();
                if(String.IsNullOrEmpty(szNonInstLimit)) { throw new Exception("Expected [" + ((int)WrpFields.UamNiRetailLimit).ToString()
                                                                                + " 1 NonInstLimit]."); }
                string szIPOPartialPrice = (oReadMsg.MsgGetDataString((int)WrpFields.IpoPartialPrice)??"").Trim();
                // An empty partial price becomes "0" so it still parses; any other non-numeric
                // text fails the request.
                if(szIPOPartialPrice == "") { szIPOPartialPrice = "0"; }

                double dIPOPartialPrice = 0;
                if(!double.TryParse(szIPOPartialPrice, out dIPOPartialPrice))
                {
                    throw new Exception("Invalid input [" + ((int)WrpFields.IpoPartialPrice).ToString() + " 1 IPOPartialPrice].");
                }

                string szIPODiscountPerc = (oReadMsg.MsgGetDataString((int)WrpFields.IpoDiscountPrice)??"").Trim();
                // An empty discount defaults to "0" the same way before parsing.
                if(szIPODiscountPerc == "") { szIPODiscountPerc = "0"; }

                double dIPODiscountPerc = 0;
                if(!double.TryParse(szIPODiscountPerc, out dIPODiscountPerc))
                {
                    throw new Exception("Invalid input [" + ((int)WrpFields.IpoDiscountPrice).ToString() + " 1 IPODiscountPerc].");
                }

                string szDiscVP = (oReadMsg.MsgGetDataString((int)WrpFields.IpoDiscVP)??"").Trim().ToUpper();
                // After upper-casing, only "V" is kept; "v" becomes "V", and any other value,
                // including empty, is stored as "P".
                if(szDiscVP != "V") { szDiscVP = "P"; }

                // Cheque number range is also always written as 0.
                long iChqNoStart = 0;
                long iChqNoEnd = 0;

                string szTickSize = (oReadMsg.MsgGetDataString((int)WrpFields.IpoTickSize)??"").Trim();
                // Tick size is required and stored as text without numeric parsing.
                if(String.IsNullOrEmpty(szTickSize)) { throw new Exception("Expected [" + ((int)WrpFields.IpoTickSize).ToString()
                                                                            + " 1 TickSize]."); }

                string szTPIssueRef = (oReadMsg.MsgGetDataString((int)WrpFields.IpoTPIssueRef)??"").Trim();

                sExchSeg = sExchSeg.Trim();

                string sSvr = "";
                // The statement text depends on the configured database; apart from the date
                // conversion, the MSSQL and MySQL cases build the same column list.
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        // Style 103 makes SQL Server read the string as dd/mm/yyyy, matching the
                        // format checked above.
                        szDtOpen = "convert(datetime,'" + SqlEscape(szDtOpen) + "',103)";
                        szDtClose = "convert(datetime,'" + SqlEscape(szDtClose) + "',103)";
                        szDtFinlMod = "convert(datetime,'" + SqlEscape(szDtFinlMod) + "',103)";
                        // Numbers are added with ToString, text goes through SqlEscape, and
                        // DiscVP, Token and ExchSeg are added directly because they can only hold
                        // the fixed values set earlier. The WHERE clause limits the update to the
                        // row with this segment and issue id.
                        sSvr = "update IPOIssues set IssueType='" + SqlEscape(sIssueType) + "',InstrumentType='" + SqlEscape(sInstType) + "',FaceValue=" + dFaceValue.ToString() + ",LowBand=" + dLowBand.ToString() + ",HighBand=" + dHighBand.ToString()
                                + ",IssueOpen=" + szDtOpen + ",IssueClose=" + szDtClose + ",FinalModifDate=" + szDtFinlMod + ",BidLot=" + iBidLot.ToString() + ",MinBidAmt=" + dMinBid.ToString() + ",MultQty=" + iMultQty.ToString() + ",IssueSize=" + dIssueSize.ToString()
                                + ",IsENAMCert='" + SqlEscape(szIsAssured) + "',RHProspectusURL='" + SqlEscape(szWebSite) + "',Notes='" + SqlEscape(szRemarks) + "',SymbolName='" + SqlEscape(sIssueCode) + "',CloseTime='" + SqlEscape(szGroup)
                                + "',AppNoStart=" + iAppNoStart.ToString() + ",AppNoEnd=" + iAppNoEnd.ToString()
                                + ",ChequeOrDD='" + SqlEscape(szChequeDD) + "',ChequeBranch='" + SqlEscape(szChequeBranch) + "',ChequePayableTo='" + SqlEscape(szPayableTo) + "'"
                                + ",RetailLimit='" + SqlEscape(szRetailLimit) + "',NonInstLimit='" + SqlEscape(szNonInstLimit) + "'"
                                + ",IPOPartialPrice=" + dIPOPartialPrice.ToString() + ",IPODiscountPerc=" + dIPODiscountPerc.ToString()
                                + ",ChqNoStart=" + iChqNoStart.ToString() + ",ChqNoEnd=" + iChqNoEnd.ToString()
                                + ",TickSize='" + SqlEscape(szTickSize) + "',DiscVP='" + szDiscVP + "',Token='" + atoken + "'"
                                + ",TPIssueRef='" + SqlEscape(szTPIssueRef) + "'"
                                + " where ExchSeg='" + sExchSeg + "' and IssueId='" + SqlEscape(iid) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        // str_to_date with %d/%m/%Y is the MySQL equivalent of style 103, so both
                        // databases read the same dd/mm/yyyy input.
                        szDtOpen = "str_to_date('" + SqlEscape(szDtOpen) + "','%d/%m/%Y')";
                        szDtClose = "str_to_date('" + SqlEscape(szDtClose) + "','%d/%m/%Y')";
                        szDtFinlMod = "str_to_date('" + SqlEscape(szDtFinlMod) + "','%d/%m/%Y')";
                        sSvr = "update IPOIssues set IssueType='" + SqlEscape(sIssueType) + "',InstrumentType='" + SqlEscape(sInstType) + "',FaceValue=" + dFaceValue.ToString() + ",LowBand=" + dLowBand.ToString() + ",HighBand=" + dHighBand.ToString()
                                + ",IssueOpen=" + szDtOpen + ",IssueClose=" + szDtClose + ",FinalModifDate=" + szDtFinlMod + ",BidLot=" + iBidLot.ToString() + ",MinBidAmt=" + dMinBid.ToString() + ",MultQty=" + iMultQty.ToString() + ",IssueSize=" + dIssueSize.ToString()
                                + ",IsENAMCert='" + SqlEscape(szIsAssured) + "',RHProspectusURL='" + SqlEscape(szWebSite) + "',Notes='" + SqlEscape(szRemarks) + "',SymbolName='" + SqlEscape(sIssueCode) + "',CloseTime='" + SqlEscape(szGroup)
                                + "',AppNoStart=" + iAppNoStart.ToString() + ",AppNoEnd=" + iAppNoEnd.ToString()
                                + ",ChequeOrDD='" + SqlEscape(szChequeDD) + "',ChequeBranch='" + SqlEscape(szChequeBranch) + "',ChequePayableTo='" + SqlEscape(szPayableTo) + "'"
                                + ",RetailLimit='" + SqlEscape(szRetailLimit) + "',NonInstLimit='" + SqlEscape(szNonInstLimit) + "'"
                                + ",IPOPartialPrice=" + dIPOPartialPrice.ToString() + ",IPODiscountPerc=" + dIPODiscountPerc.ToString()
                                + ",ChqNoStart=" + iChqNoStart.ToString() + ",ChqNoEnd=" + iChqNoEnd.ToString()
                                + ",TickSize='" + SqlEscape(szTickSize) + "',DiscVP='" + szDiscVP + "',Token='" + atoken + "'"
                                + ",TPIssueRef='" + SqlEscape(szTPIssueRef) + "'"
                                + " where ExchSeg='" + sExchSeg + "' and IssueId='" + SqlEscape(iid) + "' ";
                        break;
                }
                // Any database error thrown here reaches the catch block and is returned as a
                // FAILURE reply.
                MDBOps.ExecNonSelect(CommandType.Text, sSvr);

                // On success the reply carries the issue id (the trading symbol) and Status
                // "SUCCESS".
                WrpMsg oMsg = new WrpMsg();
                oMsg.MsgAddDataString((int)WrpFields.IpoIssueId, iid);
                oMsg.MsgAddDataString((int)WrpFields.Status, "SUCCESS");

                CGeneral.SendAndLogResponse(oMsg, oResponseMessage, sMethod);
            }
            catch (Exception rr)
            {
                // Every exception, from validation or from the database, ends here, so the caller
                // always receives one reply whose status starts with "FAILURE: ".
                WrpMsg oMsg = new WrpMsg();
                oMsg.MsgAddDataString((int)WrpFields.Status, "FAILURE: " + rr.Message);
                CGeneral.SendAndLogResponse(oMsg, oResponseMessage, sMethod);
            }
        }
    }
}
