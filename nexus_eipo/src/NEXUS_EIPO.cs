using System;
using OmneWrapDotNet;
using System.Data;
using System.Globalization;
using MultiDBAptr;

namespace nexus_eipo
{
    /// <summary>
    /// Escapes text that is pasted straight into a single-quoted SQL literal. Every free-text value
    /// going into a built query in this file must pass through Quote.
    /// </summary>
    internal static partial class CSqlText
    {
        public static string Quote(string sValue)
        {
            // Null becomes an empty string, and each single quote is doubled so the value stays
            // inside a quoted SQL literal. For example, O'Neil becomes O''Neil. MySQL also treats
            // a backslash inside a string literal as an escape, so on MySQL a\b becomes a\\b as
            // well.
            string s = (sValue ?? "").Replace("'", "''");
            if (MDBOps.oDBType == MDBType.MySQL) { s = s.Replace("\\", "\\\\"); }
            return s;
        }
    }

    /// <summary>
    /// Lists allotments for one exchange segment and issue, optionally narrowed by date range,
    /// account and broker. Each row is sent as a separate response.
    /// </summary>
    public class pg_get_ipo_allotment_report : IWrpStdPage
    {
        string sQry = "";
        DataSet dst = null;
        public void Notify(WrpMsg oReadMsg, string sAdminSocket,
            string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMthdName_Rep = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sMthdName_Rep);

                string sExchSeg = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SenderLocationID, 0) ?? "").Trim();
                if (sExchSeg == "") { throw new Exception("Expected [" + (int)EIPO_FIX.SenderLocationID + " 1 sExchSeg] "); }

                string sIssueId = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SecondaryIssueID, 0) ?? "").Trim();
                if (sIssueId == "") { throw new Exception("Expected [" + (int)EIPO_FIX.SecondaryIssueID + " 1 sIssueId] "); }

                string sFromDate = (oReadMsg.MsgGetDataString((int)EIPO_FIX.TradeDate, 0) ?? "").Trim();
                DateTime dtFromDate;
                // An empty from-date is allowed and just drops that filter. A non-empty one must
                // parse as a British date.
                if (sFromDate != "" && !CGeneral.TryParseDateBrit(sFromDate, out dtFromDate)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.TradeDate + " 1 sFromDate(dd/mm/yyyy)] "); }

                string sToDate = (oReadMsg.MsgGetDataString((int)EIPO_FIX.TradeDate, 1) ?? "").Trim();
                DateTime dtToDate;
                if (sToDate != "" && !CGeneral.TryParseDateBrit(sToDate, out dtToDate)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.TradeDate + " 1 sToDate(dd/mm/yyyy)] "); }

                string sBroker = (oReadMsg.MsgGetDataString((int)EIPO_FIX.PartyIDExecutingTraderID, 0) ?? "").Trim();
                string sAccountId = (oReadMsg.MsgGetDataString((int)EIPO_FIX.ClientID, 0) ?? "").Trim();

                string sDtTimeSelectClause = "";
                string sDtTimeFromClause = ""; // Required for both SQL Server and MySQL
                string sDtTimeToClause = ""; // Required for both SQL Server and MySQL
                // Only SQL Server and MySQL are handled. The two branches differ in date functions
                // and in the (nolock) hint.
                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        sDtTimeSelectClause = "convert(varchar,A.DtTime,103) DtTime";
                        // Style 103 reads the text as dd/mm/yyyy, the same format TryParseDateBrit
                        // accepted above. The date text itself goes into the query, not the parsed
                        // value.
                        sDtTimeFromClause = "A.DtTime>=convert(datetime,'" + sFromDate + "',103)";
                        // The upper bound is exclusive and set to midnight after the to-date, so
                        // rows at any time on the to-date are included.
                        sDtTimeToClause = "A.DtTime<dateadd(d,1,convert(datetime,'" + sToDate + "',103))";

                        sQry = "select " + sDtTimeSelectClause + ",A.ExchSeg,A.IssueId,A.AccountId,A.Broker,A.AppNo,A.AllotQty,A.AllotPrice,O.ClientName " +
                            "from IPOAllotments A (nolock) left join IPOOrderMrv O (nolock) on " +
                            "A.ExchSeg=O.ExchSeg and A.IssueId=O.IssueId and A.AccountId=O.IPOAccountId and A.AppNo=O.AppNo ";
                        // Exchange segment and issue id are required above, so this test is always
                        // true and a where clause is always built.
                        if (sFromDate != "" || sToDate != "" || sExchSeg != "" || sIssueId != "" || sAccountId != "" || sBroker != "")
                        {
                            sQry += "where ";
                            if (sFromDate != "") { sQry += sDtTimeFromClause + " and "; }
                            if (sToDate != "") { sQry += sDtTimeToClause + " and "; }
                            if (sExchSeg != "") { sQry += "A.ExchSeg='" + CSqlText.Quote(sExchSeg) + "' and "; }
                            if (sIssueId != "") { sQry += "A.IssueId='" + CSqlText.Quote(sIssueId) + "' and "; }
                            if (sAccountId != "") { sQry += "A.AccountId='" + CSqlText.Quote(sAccountId) + "' and "; }
                            if (sBroker != "") { sQry += "A.Broker='" + CSqlText.Quote(sBroker) + "' and "; }
                            // Cuts the trailing "and " but keeps its leading space, so "order by"
                            // joins cleanly. For example, "where A.IssueId='X' and " becomes
                            // "where A.IssueId='X' ".
                            if (sQry.EndsWith(" and ")) { sQry = sQry.Substring(0, sQry.Length - 4); }
                        }
                        sQry += "order by A.DtTime ";
                        break;
                    case MDBType.MySQL:
                        sDtTimeSelectClause = "date_format(A.DtTime,'%d/%m/%Y') DtTime";
                        sDtTimeFromClause = "A.DtTime>=str_to_date('" + sFromDate + "','%d/%m/%Y')";
                        // Same exclusive next-day bound as the SQL Server branch, so both
                        // databases return the same rows.
                        sDtTimeToClause = "A.DtTime<date_add(str_to_date('" + sToDate + "','%d/%m/%Y'),interval 1 day)";

                        sQry = "select " + sDtTimeSelectClause + ",A.ExchSeg,A.IssueId,A.AccountId,A.Broker,A.AppNo,A.AllotQty,A.AllotPrice,O.ClientName " +
                            "from IPOAllotments A left join IPOOrderMrv O on " +
                            "A.ExchSeg=O.ExchSeg and A.IssueId=O.IssueId and A.AccountId=O.IPOAccountId and A.AppNo=O.AppNo ";
                        if (sFromDate != "" || sToDate != "" || sExchSeg != "" || sIssueId != "" || sAccountId != "" || sBroker != "")
                        {
                            sQry += "where ";
                            if (sFromDate != "") { sQry += sDtTimeFromClause + " and "; }
                            if (sToDate != "") { sQry += sDtTimeToClause + " and "; }
                            if (sExchSeg != "") { sQry += "A.ExchSeg='" + CSqlText.Quote(sExchSeg) + "' and "; }
                            if (sIssueId != "") { sQry += "A.IssueId='" + CSqlText.Quote(sIssueId) + "' and "; }
                            if (sAccountId != "") { sQry += "A.AccountId='" + CSqlText.Quote(sAccountId) + "' and "; }
                            if (sBroker != "") { sQry += "A.Broker='" + CSqlText.Quote(sBroker) + "' and "; }
                            if (sQry.EndsWith(" and ")) { sQry = sQry.Substring(0, sQry.Length - 4); }
                        }
                        sQry += "order by A.DtTime ";
                        break;
                }

                dst = MDBOps.ExecSelect(CommandType.Text, sQry);

                int iNoRecs = dst.Tables[0].Rows.Count;
                // An empty result is reported to the client as a FAILURE carrying "No data found."
                // rather than as zero records.
                if (iNoRecs <= 0) { throw new Exception("No data found."); }

                for (int i = 0; i < iNoRecs; i++)
                {
                    DataRow dr = dst.Tables[0].Rows[i];
                    WrpMsg oLoginRespMsg = new WrpMsg();
                    oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.TradeDate, dr["DtTime"].ToString().Trim());
                    oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.SenderLocationID, dr["ExchSeg"].ToString().Trim());
                    oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.SecondaryIssueID, dr["IssueId"].ToString().Trim());
                    oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.ClientID, dr["AccountId"].ToString().Trim());
                    oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.PartyIDExecutingTraderID, dr["Broker"].ToString().Trim());
                    oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.IPOMasterApplicationNumber, dr["AppNo"].ToString().Trim());
                    // The allotted quantity and price are sent on these tags, and the update
                    // handler reads them from the same tags.
                    oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.IPOSlaveApplicationNumber, dr["AllotQty"].ToString().Trim());
                    oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.MinimumPublicOfferingPrice, dr["AllotPrice"].ToString().Trim());
                    oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.ClientName, dr["ClientName"].ToString().Trim());

                    // Each row goes out as its own message with two Status values: first SUCCESS,
                    // then a counter such as "Record 2 of 5."
                    oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "SUCCESS");
                    oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "Record " + (i + 1) + " of " + iNoRecs + ".");

                    CGeneral.SendAndLogResponse(oLoginRespMsg, oResponseMessage, sMthdName_Rep);
                }
            }
            catch (Exception ex)
            {
                WrpMsg oLoginRespMsg = new WrpMsg();
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "FAILURE: " + ex.Message);
                CGeneral.SendAndLogResponse(oLoginRespMsg, oResponseMessage, sMthdName_Rep);
            }
            finally
            {
                // The field is reset to null because it outlives this call; without the reset a
                // later call could clear an already disposed DataSet.
                if (dst != null) { dst.Clear(); dst.Dispose(); dst = null; }
            }
        }
    }

    /// <summary>
    /// Deletes all recorded allotments of one issue and exchange segment.
    /// </summary>
    public class pg_clear_ipo_allotment : IWrpStdPage
    {
        string sQry = "";
        DataSet dst = null;
        public void Notify(WrpMsg oReadMsg, string sAdminSocket,
            string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMthdName_Rep = "[" + this.GetType().Name + ".Notify]: ";
            bool bPostOKFlag = false;

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sMthdName_Rep);

                string sExchSeg = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SenderLocationID, 0) ?? "").Trim();
                // Only these two literal values pass, which is why sExchSeg is placed in the SQL
                // below without Quote.
                if (sExchSeg != "nse_ipo" && sExchSeg != "bse_ipo") { throw new Exception("Expected [" + (int)EIPO_FIX.SenderLocationID + " 1 sExchSeg(nse_ipo/bse_ipo)]."); }

                string sIssueId = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SecondaryIssueID, 0) ?? "").Trim();
                if (sIssueId == "") { throw new Exception("Expected [" + (int)EIPO_FIX.SecondaryIssueID + " 1 sIssueId]."); }

                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        // Removes every allotment row for the issue in that segment. Nothing is
                        // deleted when none match, and the response is still SUCCESS.
                        sQry = "delete from IPOAllotments where ExchSeg='" + sExchSeg + "' and IssueId='" + CSqlText.Quote(sIssueId) + "' ";
                        break;
                    case MDBType.MySQL:
                        sQry = "delete from IPOAllotments where ExchSeg='" + sExchSeg + "' and IssueId='" + CSqlText.Quote(sIssueId) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sQry);

                WrpMsg oLoginRespMsg = new WrpMsg();
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.SenderLocationID, sExchSeg);
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.SecondaryIssueID, sIssueId);
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.HumanReadableText, "clear_ipo_allotment req received.");
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "SUCCESS");
                CGeneral.SendAndLogResponse(oLoginRespMsg, oResponseMessage, sMthdName_Rep);
                bPostOKFlag = true;
            }
            catch (Exception ex)
            {
                // Once SUCCESS has been sent, a later error is only logged so the client never
                // receives a FAILURE after a SUCCESS for the same request.
                if (bPostOKFlag) {
                    CGeneral.LogToFile(sMthdName_Rep + "[PostOKResp Exception]: " + ex.Message);
                } else {
                    WrpMsg oLoginRespMsg = new WrpMsg();
                    oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "FAILURE: " + ex.Message);
                    CGeneral.SendAndLogResponse(oLoginRespMsg, oResponseMessage, sMthdName_Rep);
                }
            }
            finally
            {
                if (dst != null) { dst.Clear(); dst.Dispose(); }
            }
        }
    }
    /// <summary>
    /// Records one allotment against an application, taking its account and broker from the
    /// application's first bid.
    /// </summary>
    public class pg_update_ipo_allotment : IWrpStdPage
    {
        string sQry = "";
        DataSet dst = null;
        public void Notify(WrpMsg oReadMsg, string sAdminSocket,
            string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMthdName_Rep = "[" + this.GetType().Name + ".Notify]: ";
            bool bPostOKFlag = false;

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sMthdName_Rep);

                //--- Validate inputs
                string sExchSeg = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SenderLocationID, 0) ?? "").Trim();
                if (sExchSeg != "nse_ipo" && sExchSeg != "bse_ipo") { throw new Exception("Expected [" + (int)EIPO_FIX.SenderLocationID + " 1 sExchSeg(nse_ipo/bse_ipo)]."); }

                string sIssueId = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SecondaryIssueID, 0) ?? "").Trim();
                if (sIssueId == "") { throw new Exception("Expected [" + (int)EIPO_FIX.SecondaryIssueID + " 1 sIssueId]."); }
                long lAppNo = 0;
                // An NSE request carries the application number directly.
                if (sExchSeg == "nse_ipo") {
                    string sAppNo = (oReadMsg.MsgGetDataString((int)EIPO_FIX.IPOMasterApplicationNumber, 0) ?? "").Trim();
                    if (sAppNo == "") { throw new Exception("Expected [" + (int)EIPO_FIX.IPOMasterApplicationNumber + " 1 lAppNo(reqd. for nse_ipo)]."); }
                    if (!long.TryParse(sAppNo, out lAppNo)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.IPOMasterApplicationNumber + " 1 lAppNo]."); }
                }

                string sExchOrderNo = "";
                // A BSE request identifies the application by exchange order number instead, and
                // the application number is looked up from it.
                if (sExchSeg == "bse_ipo")
                {
                    sExchOrderNo = (oReadMsg.MsgGetDataString((int)EIPO_FIX.OrderID, 0) ?? "").Trim();
                    if (sExchOrderNo == "") { throw new Exception("Expected [" + (int)EIPO_FIX.OrderID + " 1 sExchOrderNo(reqd. for bse_ipo)]."); }
                    try
                    {
                        lAppNo = CIPO.GetIPOAppNoFromExchOrdNo(sExchOrderNo, sExchSeg);
                    }
                    catch (Exception ex) {
                        // The lookup error is wrapped so the FAILURE text shows which step failed.
                        throw new Exception("Could not fetch AppNo for ExchOrderNo: " + ex.Message);
                    }
                }

                string sAllotQty = (oReadMsg.MsgGetDataString((int)EIPO_FIX.IPOSlaveApplicationNumber, 0) ?? "").Trim();
                if (sAllotQty == "") { throw new Exception("Expected [" + (int)EIPO_FIX.IPOSlaveApplicationNumber + " 1 dAllotQty]."); }
                double dAllotQty;
                if (!double.TryParse(sAllotQty, out dAllotQty)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.IPOSlaveApplicationNumber + " 1 dAllotQty]."); }

                string sAllotPrice = (oReadMsg.MsgGetDataString((int)EIPO_FIX.MinimumPublicOfferingPrice, 0) ?? "").Trim();
                if (sAllotPrice == "") { throw new Exception("Expected [" + (int)EIPO_FIX.MinimumPublicOfferingPrice + " 1 dAllotPrice]."); }
                double dAllotPrice;
                if (!double.TryParse(sAllotPrice, out dAllotPrice)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.MinimumPublicOfferingPrice + " 1 dAllotPrice]."); }

                //--- Get appliedinfo - IPOOrderMrv - acct_id, broker
                string sAccId = "", sBroker = "";
                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        // The BidNo=1 row supplies the account and broker for the whole
                        // application. Without that row nothing is inserted.
                        sQry = "select IPOAccountId,Broker from IPOOrderMrv (nolock) where AppNo=" +
                            lAppNo + " and BidNo=1 and IssueId='" + CSqlText.Quote(sIssueId) + "' and ExchSeg='" + sExchSeg + "' ";
                        break;
                    case MDBType.MySQL:
                        sQry = "select IPOAccountId,Broker from IPOOrderMrv where AppNo=" +
                            lAppNo + " and BidNo=1 and IssueId='" + CSqlText.Quote(sIssueId) + "' and ExchSeg='" + sExchSeg + "' ";
                        break;
                }

                dst = MDBOps.ExecSelect(CommandType.Text, sQry);
                DataTable dtIPOBids = dst.Tables[0];
                if (dtIPOBids.Rows.Count <= 0) { throw new Exception("Bid not found (AppNo: " + lAppNo + ", IssueId: " + sIssueId + ", ExchSeg: " + sExchSeg + ")"); }
                DataRow drIPOBids = dtIPOBids.Rows[0];
                sAccId = drIPOBids["IPOAccountId"].ToString();
                sBroker = drIPOBids["Broker"].ToString();


                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        // The timestamp is the database server's clock, not the caller's. The
                        // report handler filters and sorts on it.
                        sQry = "insert into IPOAllotments (DtTime,ExchSeg,IssueId,AccountId,Broker,AppNo,AllotQty,AllotPrice) values(getdate()," +
                            "'" + sExchSeg + "','" + CSqlText.Quote(sIssueId) + "','" + CSqlText.Quote(sAccId) + "','" + CSqlText.Quote(sBroker) + "'," + lAppNo + "," + dAllotQty.ToString(CultureInfo.InvariantCulture) + "," + dAllotPrice.ToString(CultureInfo.InvariantCulture) + ")";
                        break;
                    case MDBType.MySQL:
                        sQry = "insert into IPOAllotments (DtTime,ExchSeg,IssueId,AccountId,Broker,AppNo,AllotQty,AllotPrice) values(now()," +
                            "'" + sExchSeg + "','" + CSqlText.Quote(sIssueId) + "','" + CSqlText.Quote(sAccId) + "','" + CSqlText.Quote(sBroker) + "'," + lAppNo + "," + dAllotQty.ToString(CultureInfo.InvariantCulture) + "," + dAllotPrice.ToString(CultureInfo.InvariantCulture) + ")";
                        break;
                }
                // Each call adds a new row, so repeated requests for the same application give
                // duplicate allotment rows.
                MDBOps.ExecNonSelect(CommandType.Text, sQry);

                WrpMsg oLoginRespMsg = new WrpMsg();
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.SenderLocationID, sExchSeg);
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.SecondaryIssueID, sIssueId);
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.IPOMasterApplicationNumber, lAppNo.ToString());
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.IPOSlaveApplicationNumber, dAllotQty.ToString());
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.MinimumPublicOfferingPrice, dAllotPrice.ToString());
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.HumanReadableText, "update_ipo_allotment req received.");
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "SUCCESS");
                CGeneral.SendAndLogResponse(oLoginRespMsg, oResponseMessage, sMthdName_Rep);
                bPostOKFlag = true;
            }
            catch (Exception ex)
            {
                if (bPostOKFlag)
                {
                    CGeneral.LogToFile(sMthdName_Rep + "[PostOKResp Exception]: " + ex.Message);
                }
                else
                {
                    WrpMsg oLoginRespMsg = new WrpMsg();
                    oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "FAILURE: " + ex.Message);
                    CGeneral.SendAndLogResponse(oLoginRespMsg, oResponseMessage, sMthdName_Rep);
                }
            }
            finally
            {
                if (dst != null) { dst.Clear(); dst.Dispose(); }
            }
        }
    }
    /// <summary>
    /// Stores the bank blocking (ASBA) result for one application, replies to the caller, then
    /// broadcasts the change.
    /// </summary>
    public class pg_update_ipo_asba_status : IWrpStdPage
    {
        public void Notify(WrpMsg oReadMsg, string sAdminSocket,
            string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMthdName_Rep = "[" + this.GetType().Name + ".Notify]: ";
            bool bPostOKFlag = false;

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sMthdName_Rep);

                string sExchSeg = (oReadMsg.MsgGetDataString((int) EIPO_FIX.SenderLocationID, 0) ?? "").Trim();
                if (sExchSeg == "") { throw new Exception("Expected [" + (int) EIPO_FIX.SenderLocationID + " 1 sExchSeg]."); }

                string sIssueId = (oReadMsg.MsgGetDataString((int) EIPO_FIX.SecondaryIssueID, 0) ?? "").Trim();
                if (sIssueId == "") { throw new Exception("Expected [" + (int)EIPO_FIX.SecondaryIssueID + " 1 sIssueId]."); }

                string sAppNo = (oReadMsg.MsgGetDataString((int) EIPO_FIX.IPOMasterApplicationNumber, 0) ?? "").Trim();
                if (sAppNo == "") { throw new Exception("Expected [" + (int)EIPO_FIX.IPOMasterApplicationNumber + " 1 lAppNo]."); }
                long lAppNo;
                if (!long.TryParse(sAppNo, out lAppNo)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.IPOMasterApplicationNumber + " 1 lAppNo]."); }

                string sASBAStatus = (oReadMsg.MsgGetDataString((int) EIPO_FIX.ASBAStatusCode, 0) ?? "").Trim();
                // Only the exact, case-sensitive values OK and NOT_OK are accepted.
                if (sASBAStatus != "OK" && sASBAStatus != "NOT_OK") { throw new Exception("Invalid input [" + (int)EIPO_FIX.ASBAStatusCode + " 1 sASBAStatus(OK/NOT_OK)]."); }

                string sASBAStatusReason = (oReadMsg.MsgGetDataString((int)EIPO_FIX.ASBA_StatusReason, 0) ?? "").Trim();
                // The reason is cut to its first 150 characters. The truncated text is what gets
                // stored, returned and broadcast.
                if (sASBAStatusReason.Length > 150) { sASBAStatusReason = sASBAStatusReason.Substring(0, 150); }

                string sASBAAmt = (oReadMsg.MsgGetDataString((int)EIPO_FIX.ASBA_ReservedAmt, 0) ?? "").Trim();
                // A missing reserved amount is treated as zero rather than rejected.
                if (sASBAAmt == "") { sASBAAmt = "0"; }
                double dASBAAmt;
                if (!double.TryParse(sASBAAmt, out dASBAAmt)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.ASBA_ReservedAmt + " 1 dASBAAmt]."); }

                //--- Get AccId, ClientName
                string sAccId = "";
                string sClientName = "";
                string sQry = "";
                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        sQry = "select IPOAccountId,ClientName from IPOOrderMrv (nolock) where AppNo=" +
                            lAppNo + " and BidNo=1 and IssueId='" + CSqlText.Quote(sIssueId) + "' and ExchSeg='" + CSqlText.Quote(sExchSeg) + "' ";
                        break;
                    case MDBType.MySQL:
                        sQry = "select IPOAccountId,ClientName from IPOOrderMrv where AppNo=" +
                            lAppNo + " and BidNo=1 and IssueId='" + CSqlText.Quote(sIssueId) + "' and ExchSeg='" + CSqlText.Quote(sExchSeg) + "' ";
                        break;
                }

                // Account id and client name are read only to fill the broadcast. A missing first
                // bid fails the request before any status is stored.
                DataTable dtIPOBids = MDBOps.ExecSelect(CommandType.Text, sQry).Tables[0];
                if (dtIPOBids.Rows.Count <= 0) { throw new Exception("Bid not found (AppNo: " + lAppNo + ", IssueId: " + sIssueId + ", ExchSeg: " + sExchSeg + ")"); }
                DataRow drIPOBids = dtIPOBids.Rows[0];
                sAccId = drIPOBids["IPOAccountId"].ToString();
                sClientName = drIPOBids["ClientName"].ToString();

                // The status is stored before the response, so a SUCCESS reply always means the
                // update call returned.
                CIPO.UpdateIPOASBAStatus(sExchSeg, sIssueId, lAppNo, sASBAStatus, sASBAStatusReason, dASBAAmt);

                //--- Return Success response
                WrpMsg oLoginRespMsg = new WrpMsg();
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.SenderLocationID, sExchSeg);
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.SecondaryIssueID, sIssueId);
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.IPOMasterApplicationNumber, lAppNo.ToString());
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.ASBAStatusCode, sASBAStatus);
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.ASBA_ReservedAmt, dASBAAmt.ToString());
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.ASBA_StatusReason, sASBAStatusReason);
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.HumanReadableText, "update_ipo_asba_status req received.");
                oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "SUCCESS");
                CGeneral.SendAndLogResponse(oLoginRespMsg, oResponseMessage, sMthdName_Rep);
                // The flag is set before the broadcast, so a broadcast error is only logged and
                // does not undo the SUCCESS already sent.
                bPostOKFlag = true;

                //--- Send bcast ---
                WrpMsg obReqMsg = new WrpMsg();
                // The first field names the broadcast type; receivers of this broadcast get the
                // segment, issue, application, status, amount, reason, account id and client name.
                obReqMsg.MsgAddDataString(54211, "ipo_asba_status");
                obReqMsg.MsgAddDataString((int)EIPO_FIX.SenderLocationID, sExchSeg);
                obReqMsg.MsgAddDataString((int)EIPO_FIX.SecondaryIssueID, sIssueId);
                obReqMsg.MsgAddDataString((int)EIPO_FIX.IPOMasterApplicationNumber, lAppNo.ToString());
                obReqMsg.MsgAddDataString((int)EIPO_FIX.ASBAStatusCode, sASBAStatus);
                obReqMsg.MsgAddDataString((int)EIPO_FIX.ASBA_ReservedAmt, dASBAAmt.ToString());
                obReqMsg.MsgAddDataString((int)EIPO_FIX.ASBA_StatusReason, sASBAStatusReason);
                obReqMsg.MsgAddDataString((int)EIPO_FIX.ClientID, sAccId);
                obReqMsg.MsgAddDataString((int)EIPO_FIX.ClientName, sClientName);
                CGeneral.SendAndLogBcast(obReqMsg, EngREQ.oEngine, EngREQ.sDevice, sMthdName_Rep);
            }
            catch (Exception ex)
            {
                if (bPostOKFlag)
                {
                    CGeneral.LogToFile(sMthdName_Rep + "[PostOKResp Exception]: " + ex.Message);
                }
                else
                {
                    WrpMsg oLoginRespMsg = new WrpMsg();
                    oLoginRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "FAILURE: " + ex.Message);
                    CGeneral.SendAndLogResponse(oLoginRespMsg, oResponseMessage, sMthdName_Rep);
                }
            }
        }
    }

    /// <summary>
    /// Lists applications and their up to three bids for an issue and segment within a date range,
    /// using a stored procedure.
    /// </summary>
    public class pg_get_ipo_applied_info : IWrpStdPage
    {
        DataSet dst = null;
        public void Notify(WrpMsg oReadMsg, string sAdminSocket,
            string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMthdName_Rep = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sMthdName_Rep);

                string sFromDate = (oReadMsg.MsgGetDataString((int)EIPO_FIX.TradeDate, 0) ?? "").Trim();
                // Both dates are required here, unlike the allotment report where each is
                // optional.
                if (sFromDate == "") { throw new Exception("Expected [" + (int)EIPO_FIX.TradeDate + " 1 sFromDate(dd/mm/yyyy) " + (int)EIPO_FIX.TradeDate + " 1 sToDate(dd/mm/yyyy)] "); }
                DateTime dtFromDate;
                if (!CGeneral.TryParseDateBrit(sFromDate, out dtFromDate)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.TradeDate + " 1 sFromDate(dd/mm/yyyy)] "); }

                string sToDate = (oReadMsg.MsgGetDataString((int)EIPO_FIX.TradeDate, 1) ?? "").Trim();
                if (sToDate == "") { throw new Exception("Expected [" + (int)EIPO_FIX.TradeDate + " 1 sFromDate(dd/mm/yyyy) " + (int)EIPO_FIX.TradeDate + " 1 sToDate(dd/mm/yyyy)] "); }
                DateTime dtToDate;
                if (!CGeneral.TryParseDateBrit(sToDate, out dtToDate)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.TradeDate + " 1 sToDate(dd/mm/yyyy)] "); }

                string sIssueId = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SecondaryIssueID, 0) ?? "").Trim();
                if (sIssueId == "") { throw new Exception("Expected [" + (int)EIPO_FIX.SecondaryIssueID + " 1 sIssueId] "); }
                string sExchSeg = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SenderLocationID, 0) ?? "").Trim();
                if (sExchSeg == "") { throw new Exception("Expected [" + (int)EIPO_FIX.SenderLocationID + " 1 sExchSeg] "); }

                // The date text is passed to the procedure as entered (dd/mm/yyyy), so the
                // procedure must read that format.
                MDBOps.Proc oProc = new MDBOps.Proc("IPO_GetAppliedInfo");
                oProc.AddParam("sFromDate", MDBParamType.VarChar, ParameterDirection.Input, 50, sFromDate);
                oProc.AddParam("sToDate", MDBParamType.VarChar, ParameterDirection.Input, 50, sToDate);
                oProc.AddParam("sIssueId", MDBParamType.VarChar, ParameterDirection.Input, 50, sIssueId);
                oProc.AddParam("sExchSeg", MDBParamType.VarChar, ParameterDirection.Input, 50, sExchSeg);
                dst = oProc.ExecSelect();

                int iNoRecs = dst.Tables[0].Rows.Count;
                // No matching rows produces a FAILURE reply, not an empty list.
                if (iNoRecs <= 0) { throw new Exception("No data found."); }

                for (int i = 0; i < iNoRecs; i++)
                {
                    DataRow dr = dst.Tables[0].Rows[i];
                    WrpMsg oRespWrpMsg = new WrpMsg();
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.IPOMasterApplicationNumber, dr["AppNo"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ApplicableSession, dr["AppDate"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.SecondaryIssueID, dr["IssueId"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ClientID, dr["ClientId"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ClientName, dr["ClientName"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.UTC_BankID, dr["BankAccountNo"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.PartyIDSource, dr["Depository"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.PartyIDExecutingTrader, dr["DPAccountNo"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.CPPartyIDExecutingTrader, dr["PAN"].ToString().Trim());
                    // Bid 1 quantity, rate and status use the order tags. Bids 2 and 3 ride on
                    // tags whose names do not describe them. This fixed tag-to-column pairing is
                    // what the response carries.
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.OrderQty, dr["Bid1Qty"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.Price, dr["Bid1Rate"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.OrdStatus, dr["Bid1Status"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ASBARecordVersionNumber, dr["Bid2Qty"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ASBA7_DaysInWorkingDays, dr["Bid2Rate"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ASBA7_MinimumPricePublicOffering, dr["Bid2Status"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ASBA6_VBD_OutputInDays, dr["Bid3Qty"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ASBA6_LastUpdatedTime, dr["Bid3Rate"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ASBA7_QualifiedInstitutionalFlag, dr["Bid3Status"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.Status, "SUCCESS");
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.Status, "Record " + (i + 1) + " of " + iNoRecs + ".");
                    CGeneral.SendAndLogResponse(oRespWrpMsg, oResponseMessage, sMthdName_Rep);
                }
            }
            catch (Exception ex)
            {
                WrpMsg oRespWrpMsg = new WrpMsg();
                oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.Status, "FAILURE: " + ex.Message);
                CGeneral.SendAndLogResponse(oRespWrpMsg, oResponseMessage, sMthdName_Rep);
            }
            finally
            {
                // Resetting the field to null keeps a reused instance from disposing the same
                // DataSet twice.
                if (dst != null) { dst.Clear(); dst.Dispose(); dst = null; }
            }
        }
    }
}
