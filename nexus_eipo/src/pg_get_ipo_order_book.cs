/*
 * Handles an IPO order book request. It reads optional filter values from the incoming message and
 * builds one SELECT over the current orders, joined to their issue and to any allotment. It runs
 * the query and sends each result row back as its own response message. The SQL text is assembled
 * in a switch on MDBOps.oDBType: the SQL Server and MySQL branches use different date formatting,
 * date arithmetic and string escaping but return the same columns in the same order. The dataset
 * lives in the dst field only while Notify runs and is released in the finally block. Any
 * exception, including an empty result, becomes a single response whose log message starts with
 * FAILURE.
 */
using System;
using System.Data;
using System.Globalization;
using MultiDBAptr;
using OmneWrapDotNet;


namespace nexus_eipo
{
    /// <summary>
    /// Request handler plugged in through IWrpStdPage; all work happens in Notify, with SqlStr
    /// escaping every free-text filter value before it is placed in the SQL.
    /// </summary>
    public class pg_get_ipo_order_book : IWrpStdPage
    {
        #region IWrpStdPage Members

        /// <summary>
        /// Result of the select, held as a field so the finally block can release it whether the
        /// query succeeded or threw; it is set back to null there, so a later call cannot see a
        /// stale set.
        /// </summary>
        private DataSet dst;
        /// <summary>
        /// SQL text; each database branch starts with a plain assignment, so a query built for
        /// MSSQL or MySQL carries nothing over from an earlier call.
        /// </summary>
        private string sQry = "";

        /// <summary>
        /// Each call sends at least one response through CGeneral.SendAndLogResponse: one message
        /// per row on success, or a FAILURE message if anything in the try block throws.
        /// </summary>
        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            // Prefix that tags this handler's log lines; it is passed to every logging and send
            // call below.
            string cls = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, cls);

                // reading inputs
                string sFromAppDate = (oReadMsg.MsgGetDataString(WPKeys.KEY_FROM_APP_DATE, 0) ?? "").Trim(); // in dd/mm/yyyy
                // The to-date is read as the second value (index 1) under the same key as the
                // from-date, not from a key of its own.
                string sToAppDate = (oReadMsg.MsgGetDataString(WPKeys.KEY_FROM_APP_DATE, 1) ?? "").Trim();
                string sBroker = (oReadMsg.MsgGetDataString(WPKeys.KEY_EROAD_CODE, 0) ?? "").Trim();
                string sIPOAccountId = (oReadMsg.MsgGetDataString(WPKeys.KEY_IPO_ACCOUNT_ID, 0) ?? "").Trim();
                string sExchUser = (oReadMsg.MsgGetDataString(WPKeys.KEY_EXCH_USER, 0) ?? "").Trim();
                string sIssueId = (oReadMsg.MsgGetDataString(WPKeys.KEY_ISSUE_ID, 0) ?? "").Trim();
                string sAlphaAppNo = (oReadMsg.MsgGetDataString(WPKeys.KEY_ALPHA_APP_NO, 0) ?? "").Trim();
                string sUserId = (oReadMsg.MsgGetDataString(WPKeys.KEY_USER_ID, 0) ?? "").Trim();
                string sExchSeg = (oReadMsg.MsgGetDataString(WPKeys.KEY_EXCH_SEG, 0) ?? "").Trim();

                // Both dates are optional; an empty value skips parsing and leaves the parsed
                // value at MinValue, which is never used because the matching where clause is
                // skipped too.
                DateTime sFromAppDateParsed = DateTime.MinValue;
                // A non-empty date that the parser rejects aborts the request with an Invalid
                // input failure before any SQL is built.
                if (sFromAppDate != "" && !CGeneral.TryParseDateBrit(sFromAppDate, out sFromAppDateParsed))
                    throw new Exception("Invalid input [" + WPKeys.KEY_FROM_APP_DATE + " 1 sFromAppDate(dd/mm/yyyy)] ");
                DateTime sToAppDateParsed = DateTime.MinValue;
                if (sToAppDate != "" && !CGeneral.TryParseDateBrit(sToAppDate, out sToAppDateParsed))
                    throw new Exception("Invalid input [" + WPKeys.KEY_FROM_APP_DATE + " 1 sToAppDate(dd/mm/yyyy)] ");
                // Each parsed date is written out again as two-digit day, two-digit month and
                // four-digit year with the invariant culture, so the literal placed in the SQL is
                // this normalised text rather than the raw input, in the layout that style 103 and
                // %d/%m/%Y expect.
                if (sFromAppDate != "")
                    sFromAppDate = sFromAppDateParsed.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                if (sToAppDate != "")
                    sToAppDate = sToAppDateParsed.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

                // Fragments whose syntax differs per database; each branch fills them and splices
                // them into the same column list and filter logic.
                string sDtTimeSel = "";
                string sAppDateSel = "";
                string sCutOffSel = "";
                string sIssueCloseSel = "";
                string sIssueOpenSel = "";
                string sFinalModifDateSel = "";
                string sAppDateF = "";
                string sAppDateT = "";
                string sExpiryCond = "";
                // Only MSSQL and MySQL are handled here; because both branches select identical
                // column names, the row-reading loop below works for either.
                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        // Style 103 gives dd/mm/yyyy and style 108 gives hh:mi:ss, so DtTime comes
                        // back as one text value: the day, month and year, a space, then the
                        // 24-hour time.
                        sDtTimeSel = "convert(varchar,O.DtTime,103)+' '+convert(varchar,O.DtTime,108) DtTime";
                        sAppDateSel = "convert(varchar,O.AppDate,103) AppDate";
                        sIssueOpenSel = "convert(varchar,I.IssueOpen,103) IssueOpen";
                        sIssueCloseSel = "convert(varchar,I.IssueClose,103) IssueClose";
                        sFinalModifDateSel = "convert(varchar,I.FinalModifDate,103) FinalModifDate";
                        // The from-date is inclusive: it keeps rows whose AppDate is at or after
                        // midnight at the start of that day.
                        sAppDateF = "O.AppDate>=convert(datetime,'" + sFromAppDate + "',103)";
                        // The to-date covers its whole day by comparing strictly below midnight of
                        // the following day; with a to-date of day D, a row at D 23:59 passes and
                        // one at D+1 00:00 does not.
                        sAppDateT = "O.AppDate<dateadd(d,1,convert(datetime,'" + sToAppDate + "',103))";
                        // Converting getdate() to style-103 text and back drops the time of day,
                        // so the bound is midnight at the start of yesterday; when closed issues
                        // are hidden, only issues whose IssueClose is later than that are kept.
                        sExpiryCond = "I.IssueClose>dateadd(d,-1,convert(datetime,convert(varchar,getdate(),103),103))";

                        // Column list; CutOff is also folded into PriceType, which is 'MKT' when
                        // CutOff is 'Y' and 'L' for any other value, including null.
                        sQry = "select " + sDtTimeSel + "," +
                            "O.AlphaAppNo," + sAppDateSel + ",O.BidNo,O.SeqNo,O.UserId," +
                            "O.IPOAccountId,O.ClientName,O.Category,O.LocationId,O.RouteToRMS,O.ExchUser," +
                            "O.DPType,O.DPId,O.DPName,O.BeneficiaryId,O.BankAccountNo,O.BankName,O.BankBranch,O.BankAddress," +
                            "O.IssueId,O.Symbol,O.SymbolName,O.Series,O.TransactionType,O.QuanToFill,O.PriceToFill,O.Amount,O.OrderType," +
                            "O.CutOff,O.MarginRate,O.MinQty,O.MultQty,O.LowBand,O.HighBand,O.RefundType,O.CustomerFirm,O.OrderDuration," +
                            "O.Broker,O.ExchSeg,O.RMSValidated,O.ReportLevel,O.ReportType,O.ReportDate,O.ReportTime,O.ExchOrderNo,O.ExchangeTime,O.ExchOrderUpdateTime,O.Status,O.Text," +
                            "case when O.CutOff='Y' then 'MKT' else 'L' end PriceType," +
                            "O.ExchBrokerId,O.ExchBranchId,O.ChequeNo,O.PANNo1,O.NestOrderNumber,O.IPORMSAmt,O.OrderSource,O.OrderGenerationType,O.ASBAStatus,O.ASBARejReason,O.ASBAAmt";

                        // Issue attributes come from the joined IPOIssues row, with its dates
                        // formatted the same way as the order dates.
                        sQry += "," + sIssueOpenSel + "," + sIssueCloseSel + "," + sFinalModifDateSel + ",I.IssueType,I.BidLot,I.RetailLimit,I.NonInstLimit,I.MinBidAmt";

                        // Because of the left join, the allotment columns are null for orders with
                        // no IPOAllotments match; the DBNull values become empty strings when the
                        // rows are sent.
                        sQry += ",A.AllotQty,A.AllotPrice";

                        // The inner join drops any order whose IssueId and ExchSeg pair has no
                        // IPOIssues row; the nolock hints read without taking shared locks, so
                        // rows from uncommitted transactions can appear.
                        sQry += " from IPOOrderMrv O (nolock) inner join IPOIssues I (nolock) on O.IssueId=I.IssueId and O.ExchSeg=I.ExchSeg" +
                            " left join IPOAllotments A (nolock) on O.ExchSeg=A.ExchSeg and O.IssueId=A.IssueId and O.IPOAccountId=A.AccountId and O.AppNo=A.AppNo ";

                        // A where clause is opened only if at least one filter was supplied; each
                        // supplied filter appends a clause ending in ' and ', so the where keyword
                        // always has a condition after it.
                        if (sFromAppDate != "" || sToAppDate != "" || sBroker != "" || sIPOAccountId != "" || sExchUser != "" || sIssueId != "" || sAlphaAppNo != "" || sUserId != "" || sExchSeg != "")
                        {
                            sQry += "where ";
                            if (sFromAppDate != "") sQry += sAppDateF + " and ";
                            if (sToAppDate != "") sQry += sAppDateT + " and ";
                            // Free-text filters go through SqlStr with false, which only doubles
                            // single quotes, as SQL Server string literals need.
                            if (sBroker != "") sQry += "O.Broker='" + SqlStr(sBroker, false) + "' and ";
                            if (sUserId != "")
                            {
                                // A case-insensitive WALKIN: prefix switches to a UserId match on
                                // the piece that CGeneral.GetCol returns for index 2 of the
                                // colon-separated value, and additionally requires ClientId to
                                // equal PANNo1.
                                if (sUserId.ToUpper().StartsWith("WALKIN:"))
                                {
                                    sQry += "UserId='" + SqlStr(CGeneral.GetCol(sUserId, ":", 2), false) + "' and ";
                                    sQry += "ClientId=PANNo1 and ";
                                }
                                else
                                {
                                    // Any other user id limits the book to accounts mapped to that
                                    // user through mnmUser in ClntAsgn.
                                    sQry += "IPOAccountId in (select distinct mnmAccountId from ClntAsgn where mnmUser='" + SqlStr(sUserId, false) + "') and ";
                                }
                            }
                            if (sIPOAccountId != "") sQry += "O.IPOAccountId='" + SqlStr(sIPOAccountId, false) + "' and ";
                            if (sExchUser != "") sQry += "O.ExchUser='" + SqlStr(sExchUser, false) + "' and ";
                            if (sIssueId != "") sQry += "O.IssueId='" + SqlStr(sIssueId, false) + "' and ";
                            if (sAlphaAppNo != "") sQry += "O.AlphaAppNo='" + SqlStr(sAlphaAppNo, false) + "' and ";
                            if (sExchSeg != "") sQry += "O.ExchSeg='" + SqlStr(sExchSeg, false) + "' and ";
                            // Hiding closed issues is a global setting, applied on top of whatever
                            // filters the request supplied.
                            if (!CGeneral.bShowClosedIPOInOB)
                                sQry += sExpiryCond + " and ";
                            // Strips the trailing ' and ' but keeps its leading space: for "where
                            // O.Broker='X' and " the last four characters 'and ' are cut, leaving
                            // "where O.Broker='X' " ready for the order by.
                            if (sQry.EndsWith(" and "))
                                sQry = sQry.Substring(0, sQry.Length - 4);
                        }
                        else if (!CGeneral.bShowClosedIPOInOB)
                        {
                            // With no filters at all, the expiry condition alone forms the where
                            // clause when closed issues are hidden; otherwise the whole book is
                            // returned.
                            sQry += "where " + sExpiryCond + " ";
                        }
                        // Rows come back in order-time order, which fixes the record numbering
                        // sent to the client.
                        sQry += "order by O.DtTime ";
                        break;
                    // MySQL counterpart of the branch above, with the same columns and filters but
                    // MySQL date functions and no lock hints.
                    case MDBType.MySQL:
                        // %T is the 24-hour hh:mm:ss time, matching style 108 in the SQL Server
                        // branch.
                        sDtTimeSel = "date_format(O.DtTime,'%d/%m/%Y %T') DtTime";
                        sAppDateSel = "date_format(O.AppDate,'%d/%m/%Y') AppDate";
                        sIssueOpenSel = "date_format(I.IssueOpen,'%d/%m/%Y') IssueOpen";
                        sIssueCloseSel = "date_format(I.IssueClose,'%d/%m/%Y') IssueClose";
                        sFinalModifDateSel = "date_format(I.FinalModifDate,'%d/%m/%Y') FinalModifDate";
                        sAppDateF = "O.AppDate>=str_to_date('" + sFromAppDate + "','%d/%m/%Y')";
                        // Same whole-day upper bound as the SQL Server branch: strictly before
                        // midnight of the day after the to-date, via date_add of one day.
                        sAppDateT = "O.AppDate<date_add(str_to_date('" + sToAppDate + "','%d/%m/%Y'),interval 1 day)";
                        // Formatting now() as day text and parsing it back drops the time of day,
                        // giving midnight at the start of yesterday as the exclusive lower bound
                        // for IssueClose.
                        sExpiryCond = "I.IssueClose>date_add(str_to_date(date_format(now(),'%d/%m/%Y'),'%d/%m/%Y'),interval -1 day)";

                        sQry = "select " + sDtTimeSel + "," +
                            "O.AlphaAppNo," + sAppDateSel + ",O.BidNo,O.SeqNo,O.UserId," +
                            "O.IPOAccountId,O.ClientName,O.Category,O.LocationId,O.RouteToRMS,O.ExchUser," +
                            "O.DPType,O.DPId,O.DPName,O.BeneficiaryId,O.BankAccountNo,O.BankName,O.BankBranch,O.BankAddress," +
                            "O.IssueId,O.Symbol,O.SymbolName,O.Series,O.TransactionType,O.QuanToFill,O.PriceToFill,O.Amount,O.OrderType," +
                            "O.CutOff,O.MarginRate,O.MinQty,O.MultQty,O.LowBand,O.HighBand,O.RefundType,O.CustomerFirm,O.OrderDuration," +
                            "O.Broker,O.ExchSeg,O.RMSValidated,O.ReportLevel,O.ReportType,O.ReportDate,O.ReportTime,O.ExchOrderNo,O.ExchangeTime,O.ExchOrderUpdateTime,O.Status,O.Text," +
                            "case when O.CutOff='Y' then 'MKT' else 'L' end PriceType," +
                            "O.ExchBrokerId,O.ExchBranchId,O.ChequeNo,O.PANNo1,O.NestOrderNumber,O.IPORMSAmt,O.OrderSource,O.OrderGenerationType,O.ASBAStatus,O.ASBARejReason,O.ASBAAmt";

                        sQry += "," + sIssueOpenSel + "," + sIssueCloseSel + "," + sFinalModifDateSel + ",I.IssueType,I.BidLot,I.RetailLimit,I.NonInstLimit,I.MinBidAmt";

                        sQry += ",A.AllotQty,A.AllotPrice";

                        sQry += " from IPOOrderMrv O inner join IPOIssues I on O.IssueId=I.IssueId and O.ExchSeg=I.ExchSeg" +
                            " left join IPOAllotments A on O.ExchSeg=A.ExchSeg and O.IssueId=A.IssueId and O.IPOAccountId=A.AccountId and O.AppNo=A.AppNo ";

                        if (sFromAppDate != "" || sToAppDate != "" || sBroker != "" || sIPOAccountId != "" || sExchUser != "" || sIssueId != "" || sAlphaAppNo != "" || sUserId != "" || sExchSeg != "")
                        {
                            sQry += "where ";
                            if (sFromAppDate != "") sQry += sAppDateF + " and ";
                            if (sToAppDate != "") sQry += sAppDateT + " and ";
                            // MySQL escaping: SqlStr with true doubles backslashes as well as
                            // single quotes, because by default MySQL treats a backslash inside a
                            // string literal as an escape character.
                            if (sBroker != "") sQry += "O.Broker='" + SqlStr(sBroker, true) + "' and ";
                            if (sUserId != "")
                            {
                                if (sUserId.ToUpper().StartsWith("WALKIN:"))
                                {
                                    sQry += "UserId='" + SqlStr(CGeneral.GetCol(sUserId, ":", 2), true) + "' and ";
                                    sQry += "ClientId=PANNo1 and ";
                                }
                                else
                                {
                                    sQry += "IPOAccountId in (select distinct mnmAccountId from ClntAsgn where mnmUser='" + SqlStr(sUserId, true) + "') and ";
                                }
                            }
                            if (sIPOAccountId != "") sQry += "O.IPOAccountId='" + SqlStr(sIPOAccountId, true) + "' and ";
                            if (sExchUser != "") sQry += "O.ExchUser='" + SqlStr(sExchUser, true) + "' and ";
                            if (sIssueId != "") sQry += "O.IssueId='" + SqlStr(sIssueId, true) + "' and ";
                            if (sAlphaAppNo != "") sQry += "O.AlphaAppNo='" + SqlStr(sAlphaAppNo, true) + "' and ";
                            if (sExchSeg != "") sQry += "O.ExchSeg='" + SqlStr(sExchSeg, true) + "' and ";
                            if (!CGeneral.bShowClosedIPOInOB)
                                sQry += sExpiryCond + " and ";
                            // Same trailing ' and ' trimming as in the SQL Server branch.
                            if (sQry.EndsWith(" and "))
                                sQry = sQry.Substring(0, sQry.Length - 4);
                        }
                        else if (!CGeneral.bShowClosedIPOInOB)
                        {
                            sQry += "where " + sExpiryCond + " ";
                        }
                        sQry += "order by O.DtTime ";
                        break;
                }

                // Runs the text as a plain command with no parameters, since every value is
                // already inlined in the SQL.
                dst = MDBOps.ExecSelect(CommandType.Text, sQry, null);

                int iRowCount = dst.Tables[0].Rows.Count; // send individual record for each row

                // An empty result is sent to the catch block, so the client gets one "FAILURE: No
                // data found." message instead of zero records.
                if (iRowCount <= 0)
                    throw new Exception("No data found.");

                // Each row is sent as soon as it is built; if a send throws partway through, the
                // rows already sent stay sent and the catch adds a FAILURE message after them.
                for (int i = 0; i < iRowCount; i++)
                {
                    DataRow drRow = dst.Tables[0].Rows[i];
                    WrpMsg oWriteMsg = new WrpMsg();

                    // req columns
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_DT_TIME, drRow["DtTime"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ALPHA_APP_NO, drRow["AlphaAppNo"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_APP_DATE, drRow["AppDate"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_BID_NO, drRow["BidNo"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_SEQ_NO, drRow["SeqNo"].ToString().Trim());
                    // SeqNo fills both the sequence number key and the order number key.
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ORDER_NO, drRow["SeqNo"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_USER_ID, drRow["UserId"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_IPO_ACCOUNT_ID, drRow["IPOAccountId"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_CLIENT_NAME, drRow["ClientName"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_CATEGORY, drRow["Category"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_LOCATION_ID, drRow["LocationId"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ROUTE_TO_RMS, drRow["RouteToRMS"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_EXCH_USER, drRow["ExchUser"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_DP_TYPE, drRow["DPType"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_DP_ID, drRow["DPId"].ToString().Trim());
                    // DPId is sent twice, under the DP id key and under the debit account key.
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_DEBIT_ACCOUNT, drRow["DPId"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_DP_NAME, drRow["DPName"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_BENEFICIARY_ID, drRow["BeneficiaryId"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_BANK_ACCOUNT, drRow["BankAccountNo"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_BANK_NAME, drRow["BankName"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_BANK_BRANCH, drRow["BankBranch"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_BANK_ADDRESS, drRow["BankAddress"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ISSUE_ID, drRow["IssueId"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_SYMBOL, drRow["Symbol"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_SYMBOL_NAME, drRow["SymbolName"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_SERIES, drRow["Series"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_TRADE_TYPE, drRow["TransactionType"].ToString().Trim());
                    // Quantity, price and amount go out as the ToString text of QuanToFill,
                    // PriceToFill and Amount; no number formatting is applied here.
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_QTY, drRow["QuanToFill"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_PRICE, drRow["PriceToFill"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_TOTAL_AMT, drRow["Amount"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ORDER_TYPE, drRow["OrderType"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_CUTOFF, drRow["CutOff"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_MARGIN_RATE, drRow["MarginRate"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_MIN_QTY, drRow["MinQty"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_MULT_QTY, drRow["MultQty"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_LOW_BAND, drRow["LowBand"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_HIGH_BAND, drRow["HighBand"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_REFUND_TYPE, drRow["RefundType"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_CUST_FIRM, drRow["CustomerFirm"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ORDER_DURATION, drRow["OrderDuration"].ToString().Trim());
                    // The Broker column goes back under the same key the request used for the
                    // broker filter.
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_EROAD_CODE, drRow["Broker"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_EXCH_SEG, drRow["ExchSeg"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_RMS_FLAG, drRow["RMSValidated"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_REPORT_LEVEL, drRow["ReportLevel"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_REPORT_TYPE, drRow["ReportType"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_REPORT_DATE, drRow["ReportDate"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_REPORT_TIME, drRow["ReportTime"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_EXCH_ORDER_NO, drRow["ExchOrderNo"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_EXCH_TIME, drRow["ExchangeTime"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_EXCH_UPD_TIME, drRow["ExchOrderUpdateTime"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ORDER_STATUS, drRow["Status"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_TEXT, drRow["Text"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_PRICE_TYPE, drRow["PriceType"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_EXCH_BROKER, drRow["ExchBrokerId"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_EXCH_BRANCH, drRow["ExchBranchId"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_CHEQUE_NUMBER, drRow["ChequeNo"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_PAN_NO, drRow["PANNo1"].ToString().Trim());
                    // NestOrderNumber is sent under the exchange order indicator key, and
                    // IPORMSAmt under the generic amount key.
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_EXCH_ORDER_IND, drRow["NestOrderNumber"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_AMOUNT, drRow["IPORMSAmt"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ORDER_SOURCE, drRow["OrderSource"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ORDER_GEN_TYPE, drRow["OrderGenerationType"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ASBA_STATUS, drRow["ASBAStatus"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ASBA_REJ_REASON, drRow["ASBARejReason"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ASBA_AMT, drRow["ASBAAmt"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ISSUE_OPEN, drRow["IssueOpen"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ISSUE_CLOSE, drRow["IssueClose"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_FINAL_MODIF_DATE, drRow["FinalModifDate"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ISSUE_TYPE, drRow["IssueType"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_BID_LOT, drRow["BidLot"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_RETAIL_LIMIT, drRow["RetailLimit"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_NON_INST_LIMIT, drRow["NonInstLimit"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_MIN_BID_AMT, drRow["MinBidAmt"].ToString().Trim());
                    // Empty for orders that have no allotment row yet.
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ALLOTTED_QTY, drRow["AllotQty"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ALLOTTED_PRICE, drRow["AllotPrice"].ToString().Trim());

                    oWriteMsg.MsgAddDataString(WPKeys.KEY_LOG_MSG, "SUCCESS");
                    // Progress text numbers the rows from one: with three rows the messages read
                    // "Record 1 of 3.", "Record 2 of 3." and "Record 3 of 3."
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_OUT_MSG, "Record " + (i + 1).ToString() + " of " + iRowCount.ToString() + ".");

                    CGeneral.SendAndLogResponse(oWriteMsg, oResponseMessage, cls);
                }
            }
            catch (Exception ex)
            {
                // Single failure reply carrying the exception text, whether the cause is a bad
                // date, an empty result, or a database or send error.
                WrpMsg oWriteMsg = new WrpMsg();
                oWriteMsg.MsgAddDataString(WPKeys.KEY_LOG_MSG, "FAILURE: " + ex.Message);
                CGeneral.SendAndLogResponse(oWriteMsg, oResponseMessage, cls);
            }
            finally
            {
                // release the data set
                if (null != dst)
                {
                    // Runs on every path, so the set is released after a failure as well as after
                    // success.
                    dst.Clear();
                    dst.Dispose();
                    dst = null;
                }
            }

        }

        #endregion

        // escapes a value for use inside a SQL string literal
        private static string SqlStr(string sVal, bool bMySql)
        {
            // A null value becomes empty, and each single quote is doubled so the value stays
            // inside one literal: it's becomes it''s.
            string s = (sVal ?? "").Replace("'", "''");
            // For MySQL, each backslash is also doubled, so one backslash in the input reaches the
            // literal as two and is read back as one.
            return bMySql ? s.Replace("\\", "\\\\") : s;
        }
    }
}
