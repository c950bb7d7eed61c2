/*
 * Handles a request for the change history of a single IPO bid. It reads the application number,
 * bid number, account, issue and exchange segment, selects the matching order history rows with
 * any allotment attached, and sends each row back as its own response in SeqNo order. The SQL is
 * built in a switch on MDBOps.oDBType, with SQL Server and MySQL variants that return the same
 * columns. All five keys are always part of the filter, and no issue table is joined, so no issue
 * dates or limits are returned. Any exception, including no matching rows, becomes one FAILURE
 * response, and the dataset field is released in finally.
 */
using System;
using System.Data;
using MultiDBAptr;
using OmneWrapDotNet;


namespace nexus_eipo
{
    /// <summary>
    /// Request handler plugged in through IWrpStdPage; Notify does the work and SqlStr escapes the
    /// free-text filter values.
    /// </summary>
    public class pg_get_ipo_order_hist : IWrpStdPage
    {
        #region IWrpStdPage Members

        /// <summary>
        /// Result of the select, held as a field so finally can release it on both success and
        /// failure, then reset to null.
        /// </summary>
        private DataSet dst;
        private string sQry = "";

        /// <summary>
        /// Each call sends one message per history row, or a single FAILURE message if anything in
        /// the try block throws.
        /// </summary>
        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            // Prefix that tags this handler's log lines and is passed to every logging and send
            // call below.
            string cls = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, cls);

                // reading inputs
                string sAlphaAppNo = (oReadMsg.MsgGetDataString(WPKeys.KEY_ALPHA_APP_NO, 0) ?? "").Trim();
                int iBidNo;
                // BidNo must parse as a 32-bit integer; a missing or non-numeric value aborts with
                // Invalid input before any query, and the parsed number is inlined unquoted.
                if (!int.TryParse((oReadMsg.MsgGetDataString(WPKeys.KEY_BID_NO, 0) ?? "").Trim(), out iBidNo))
                    throw new Exception("Invalid input [" + WPKeys.KEY_BID_NO + " 1 iBidNo]");
                // Account and issue are not checked for emptiness; an absent value trims to '' and
                // is compared literally, so it matches only rows whose column holds an empty
                // string.
                string sIPOAccountId = (oReadMsg.MsgGetDataString(WPKeys.KEY_IPO_ACCOUNT_ID, 0) ?? "").Trim();
                string sIssueId = (oReadMsg.MsgGetDataString(WPKeys.KEY_ISSUE_ID, 0) ?? "").Trim();

                string sExchSeg = (oReadMsg.MsgGetDataString(WPKeys.KEY_EXCH_SEG, 0) ?? "").Trim();
                // Exchange segment is narrowed to two constants: exactly bse_ipo (case-sensitive)
                // is kept, and anything else, including empty or BSE_IPO, becomes nse_ipo. Since
                // it can only be one of these two, it is inlined without SqlStr below.
                if (sExchSeg != "bse_ipo")
                    sExchSeg = "nse_ipo";

                // sIssueCloseSel holds the formatted AppDate select expression in both branches.
                string sDtTimeSel = "";
                string sIssueCloseSel = "";

                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        // Style 103 gives dd/mm/yyyy and style 108 gives hh:mi:ss, joined by a
                        // space into one DtTime text value.
                        sDtTimeSel = "convert(varchar,O.DtTime,103)+' '+convert(varchar,O.DtTime,108) DtTime";
                        sIssueCloseSel = "convert(varchar,O.AppDate,103) AppDate";
                        // Same order columns as the order book; PriceType is 'MKT' when CutOff is
                        // 'Y' and 'L' otherwise.
                        sQry = "select " + sDtTimeSel + "," +
                            "O.AlphaAppNo," + sIssueCloseSel + ",O.BidNo,O.SeqNo,O.UserId," +
                            "O.IPOAccountId,O.ClientName,O.Category,O.LocationId,O.RouteToRMS,O.ExchUser," +
                            "O.DPType,O.DPId,O.DPName,O.BeneficiaryId,O.BankAccountNo,O.BankName,O.BankBranch,O.BankAddress," +
                            "O.IssueId,O.Symbol,O.SymbolName,O.Series,O.TransactionType,O.QuanToFill,O.PriceToFill,O.Amount,O.OrderType," +
                            "O.CutOff,O.MarginRate,O.MinQty,O.MultQty,O.LowBand,O.HighBand,O.RefundType,O.CustomerFirm,O.OrderDuration," +
                            "O.Broker,O.ExchSeg,O.RMSValidated,O.ReportLevel,O.ReportType,O.ReportDate,O.ReportTime,O.ExchOrderNo,O.ExchangeTime,O.ExchOrderUpdateTime,O.Status,O.Text," +
                            "case when O.CutOff='Y' then 'MKT' else 'L' end PriceType," +
                            "O.ExchBrokerId,O.ExchBranchId,O.ChequeNo,O.PANNo1,O.NestOrderNumber,O.IPORMSAmt,O.OrderSource,O.OrderGenerationType,O.ASBAStatus,O.ASBARejReason,O.ASBAAmt";

                        // Because of the left join, the allotment columns are null when no
                        // IPOAllotments row matches, and they are sent as empty strings.
                        sQry += ",A.AllotQty,A.AllotPrice";

                        // Only the history table and allotments are read; the nolock hints read
                        // without shared locks, so rows from uncommitted transactions can appear.
                        sQry += " from IPOOrderHist O (nolock)" +
                            " left join IPOAllotments A (nolock) on O.ExchSeg=A.ExchSeg and O.IssueId=A.IssueId and O.IPOAccountId=A.AccountId and O.AppNo=A.AppNo";
                        // All five conditions are always present, so the result is the history of
                        // exactly one application, bid, account, issue and segment combination.
                        sQry += " where O.AlphaAppNo='" + SqlStr(sAlphaAppNo, false) + "' and O.BidNo=" + iBidNo + " and O.IPOAccountId='" + SqlStr(sIPOAccountId, false) + "' and O.IssueId='" + SqlStr(sIssueId, false) + "' and O.ExchSeg='" + sExchSeg + "' ";

                        // SeqNo ordering lists the versions of the bid in sequence, which fixes
                        // the Record i of n numbering sent back.
                        sQry += "order by O.SeqNo ";
                        break;
                    // MySQL counterpart, with date_format for the two dates and no lock hints.
                    case MDBType.MySQL:
                        sDtTimeSel = "date_format(O.DtTime,'%d/%m/%Y %T') DtTime";
                        sIssueCloseSel = "date_format(O.AppDate,'%d/%m/%Y') AppDate";
                        sQry = "select " + sDtTimeSel + "," +
                            "O.AlphaAppNo," + sIssueCloseSel + ",O.BidNo,O.SeqNo,O.UserId," +
                            "O.IPOAccountId,O.ClientName,O.Category,O.LocationId,O.RouteToRMS,O.ExchUser," +
                            "O.DPType,O.DPId,O.DPName,O.BeneficiaryId,O.BankAccountNo,O.BankName,O.BankBranch,O.BankAddress," +
                            "O.IssueId,O.Symbol,O.SymbolName,O.Series,O.TransactionType,O.QuanToFill,O.PriceToFill,O.Amount,O.OrderType," +
                            "O.CutOff,O.MarginRate,O.MinQty,O.MultQty,O.LowBand,O.HighBand,O.RefundType,O.CustomerFirm,O.OrderDuration," +
                            "O.Broker,O.ExchSeg,O.RMSValidated,O.ReportLevel,O.ReportType,O.ReportDate,O.ReportTime,O.ExchOrderNo,O.ExchangeTime,O.ExchOrderUpdateTime,O.Status,O.Text," +
                            "case when O.CutOff='Y' then 'MKT' else 'L' end PriceType," +
                            "O.ExchBrokerId,O.ExchBranchId,O.ChequeNo,O.PANNo1,O.NestOrderNumber,O.IPORMSAmt,O.OrderSource,O.OrderGenerationType,O.ASBAStatus,O.ASBARejReason,O.ASBAAmt";

                        sQry += ",A.AllotQty,A.AllotPrice";

                        // SqlStr with true doubles backslashes as well as quotes, because MySQL
                        // treats a backslash in a string literal as an escape by default.
                        sQry += " from IPOOrderHist O left join IPOAllotments A on O.ExchSeg=A.ExchSeg and O.IssueId=A.IssueId and O.IPOAccountId=A.AccountId and O.AppNo=A.AppNo" +
                            " where O.AlphaAppNo='" + SqlStr(sAlphaAppNo, true) + "' and O.BidNo=" + iBidNo + " and O.IPOAccountId='" + SqlStr(sIPOAccountId, true) + "' and O.IssueId='" + SqlStr(sIssueId, true) + "' and O.ExchSeg='" + sExchSeg + "' ";

                        sQry += "order by O.SeqNo ";
                        break;
                }

                // Runs the inlined SQL text as a plain command with no parameters.
                dst = MDBOps.ExecSelect(CommandType.Text, sQry, null);

                int iRowCount = dst.Tables[0].Rows.Count; // send individual record for each row

                // No matching history is reported through the catch block as "FAILURE: No data
                // found.".
                if (iRowCount <= 0)
                    throw new Exception("No data found.");

                // Rows are sent one by one; if a send throws midway, the earlier rows are already
                // out and a FAILURE message follows them.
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
                    // SeqNo fills both the sequence number and the order number key.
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
                    // DPId is sent under both the DP id key and the debit account key.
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
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_EXCH_ORDER_IND, drRow["NestOrderNumber"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_AMOUNT, drRow["IPORMSAmt"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ORDER_SOURCE, drRow["OrderSource"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ORDER_GEN_TYPE, drRow["OrderGenerationType"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ASBA_STATUS, drRow["ASBAStatus"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ASBA_REJ_REASON, drRow["ASBARejReason"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ASBA_AMT, drRow["ASBAAmt"].ToString().Trim());
                    // Empty when no allotment row exists for this bid.
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ALLOTTED_QTY, drRow["AllotQty"].ToString().Trim());
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_ALLOTTED_PRICE, drRow["AllotPrice"].ToString().Trim());
                    
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_LOG_MSG, "SUCCESS");

                    // Progress text numbers the rows from one; two history rows give "Record 1 of
                    // 2." then "Record 2 of 2.".
                    oWriteMsg.MsgAddDataString(WPKeys.KEY_OUT_MSG, "Record " + (i + 1).ToString() + " of " + iRowCount.ToString() + ".");

                    CGeneral.SendAndLogResponse(oWriteMsg, oResponseMessage, cls);
                }
            }
            catch (Exception ex)
            {
                // Single failure reply carrying the exception text, whether the cause is a bad bid
                // number, no data, or a database or send error.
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
            // For MySQL, each backslash is also doubled, so one backslash reaches the literal as
            // two and is read back as one.
            return bMySql ? s.Replace("\\", "\\\\") : s;
        }
    }
}
