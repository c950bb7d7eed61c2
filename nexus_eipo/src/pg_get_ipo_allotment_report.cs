/*
 * Answers an allotment report request: it validates segment and issue, optional from/to dates in
 * dd/mm/yyyy and optional broker and account filters, builds a SELECT for the configured database
 * type, and joins order rows to pick up the client name. Each result row goes back as its own
 * message ending in SUCCESS and a "Record i of n." line; no rows, bad input or a query error
 * yields one FAILURE message. The DataSet is a field so the finally block can release it.
 */
using System;
using OmneWrapDotNet;
using System.Data;
using MultiDBAptr;

namespace nexus_eipo
{
    public class pg_get_ipo_allotment_report : IWrpStdPage
    {
        string sQry = "";
        DataSet dst = null;
        public void Notify(WrpMsg oReadMsg, string sAdminSocket,
            string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sLogPrefix = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sLogPrefix);

                string sExchSeg = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SenderLocationID, 0) ?? "").Trim();
                // Any non-empty segment is accepted here, unlike the clear handler's fixed pair.
                if (sExchSeg == "") { throw new Exception("Expected [" + (int)EIPO_FIX.SenderLocationID + " 1 sExchSeg] "); }

                string sIssueId = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SecondaryIssueID, 0) ?? "").Trim();
                if (sIssueId == "") { throw new Exception("Expected [" + (int)EIPO_FIX.SecondaryIssueID + " 1 sIssueId] "); }

                string sFromDate = (oReadMsg.MsgGetDataString((int)EIPO_FIX.TradeDate, 0) ?? "").Trim();
                DateTime dtFromDate;
                // TryParseDateBrit only validates; the original string, not dtFromDate, is what
                // goes into the SQL, where the database parses it as dd/mm/yyyy again.
                if (sFromDate != "" && !CGeneral.TryParseDateBrit(sFromDate, out dtFromDate)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.TradeDate + " 1 sFromDate(dd/mm/yyyy)] "); }

                // The to-date is the second value, index 1, under the same TradeDate tag.
                string sToDate = (oReadMsg.MsgGetDataString((int)EIPO_FIX.TradeDate, 1) ?? "").Trim();
                DateTime dtToDate;
                if (sToDate != "" && !CGeneral.TryParseDateBrit(sToDate, out dtToDate)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.TradeDate + " 1 sToDate(dd/mm/yyyy)] "); }

                string sBroker = (oReadMsg.MsgGetDataString((int)EIPO_FIX.PartyIDExecutingTraderID, 0) ?? "").Trim();
                string sAccountId = (oReadMsg.MsgGetDataString((int)EIPO_FIX.ClientID, 0) ?? "").Trim();

                string sDtTimeSelectClause = "";
                string sDtTimeFromClause = ""; // Required for both SQL Server and MySQL
                string sDtTimeToClause = ""; // Required for both SQL Server and MySQL
                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        sDtTimeSelectClause = "convert(varchar,A.DtTime,103) DtTime";
                        // Style 103 is dd/mm/yyyy, matching the input check.
                        sDtTimeFromClause = "A.DtTime>=convert(datetime,'" + sFromDate + "',103)";
                        // The upper bound is the day after the to-date, exclusive, so rows at any
                        // time on the to-date itself are included; equal from and to dates select
                        // that whole day.
                        sDtTimeToClause = "A.DtTime<dateadd(d,1,convert(datetime,'" + sToDate + "',103))";

                        // The left join keeps allotments with no matching order row; their
                        // ClientName is null and DBNull.ToString gives an empty string in the
                        // reply. The nolock hints let the read skip row locks and may see
                        // uncommitted rows.
                        sQry = "select " + sDtTimeSelectClause + ",A.ExchSeg,A.IssueId,A.AccountId,A.Broker,A.AppNo,A.AllotQty,A.AllotPrice,O.ClientName " +
                            "from IPOAllotments A (nolock) left join IPOOrderMrv O (nolock) on " +
                            "A.ExchSeg=O.ExchSeg and A.IssueId=O.IssueId and A.AccountId=O.IPOAccountId and A.AppNo=O.AppNo ";
                        // Segment and issue are already required non-empty, so this branch always
                        // runs and at least two conditions follow.
                        if (sFromDate != "" || sToDate != "" || sExchSeg != "" || sIssueId != "" || sAccountId != "" || sBroker != "")
                        {
                            sQry += "where ";
                            if (sFromDate != "") { sQry += sDtTimeFromClause + " and "; }
                            if (sToDate != "") { sQry += sDtTimeToClause + " and "; }
                            if (sExchSeg != "") { sQry += "A.ExchSeg='" + CSqlText.Quote(sExchSeg) + "' and "; }
                            if (sIssueId != "") { sQry += "A.IssueId='" + CSqlText.Quote(sIssueId) + "' and "; }
                            if (sAccountId != "") { sQry += "A.AccountId='" + CSqlText.Quote(sAccountId) + "' and "; }
                            if (sBroker != "") { sQry += "A.Broker='" + CSqlText.Quote(sBroker) + "' and "; }
                            // Cutting four characters drops "and " but keeps the space:
                            // "...IssueId='X' and " becomes "...IssueId='X' ", ready for the order
                            // by.
                            if (sQry.EndsWith(" and ")) { sQry = sQry.Substring(0, sQry.Length - 4); }
                        }
                        sQry += "order by A.DtTime ";
                        break;
                    case MDBType.MySQL:
                        // %d/%m/%Y gives the same dd/mm/yyyy shape as the SQL Server branch, so
                        // the reply format does not depend on the database.
                        sDtTimeSelectClause = "date_format(A.DtTime,'%d/%m/%Y') DtTime";
                        sDtTimeFromClause = "A.DtTime>=str_to_date('" + sFromDate + "','%d/%m/%Y')";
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
                // Zero rows is turned into an exception so the caller gets a FAILURE reply rather
                // than no reply.
                if (iNoRecs <= 0) { throw new Exception("No data found."); }

                for (int i = 0; i < iNoRecs; i++)
                {
                    DataRow dr = dst.Tables[0].Rows[i];
                    WrpMsg oRespMsg = new WrpMsg();
                    oRespMsg.MsgAddDataString((int)EIPO_FIX.TradeDate, dr["DtTime"].ToString().Trim());
                    oRespMsg.MsgAddDataString((int)EIPO_FIX.SenderLocationID, dr["ExchSeg"].ToString().Trim());
                    oRespMsg.MsgAddDataString((int)EIPO_FIX.SecondaryIssueID, dr["IssueId"].ToString().Trim());
                    oRespMsg.MsgAddDataString((int)EIPO_FIX.ClientID, dr["AccountId"].ToString().Trim());
                    oRespMsg.MsgAddDataString((int)EIPO_FIX.PartyIDExecutingTraderID, dr["Broker"].ToString().Trim());
                    oRespMsg.MsgAddDataString((int)EIPO_FIX.IPOMasterApplicationNumber, dr["AppNo"].ToString().Trim());
                    // Allotted quantity and price travel under the IPOSlaveApplicationNumber and
                    // MinimumPublicOfferingPrice tags.
                    oRespMsg.MsgAddDataString((int)EIPO_FIX.IPOSlaveApplicationNumber, dr["AllotQty"].ToString().Trim());
                    oRespMsg.MsgAddDataString((int)EIPO_FIX.MinimumPublicOfferingPrice, dr["AllotPrice"].ToString().Trim());
                    oRespMsg.MsgAddDataString((int)EIPO_FIX.ClientName, dr["ClientName"].ToString().Trim());

                    oRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "SUCCESS");
                    // Status is written twice, so index 0 holds SUCCESS and index 1 the position,
                    // e.g. "Record 2 of 5." for the second of five rows.
                    oRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "Record " + (i + 1) + " of " + iNoRecs + ".");

                    CGeneral.SendAndLogResponse(oRespMsg, oResponseMessage, sLogPrefix);
                }
            }
            catch (Exception ex)
            {
                // If sending a row fails after earlier rows went out, this still sends a FAILURE
                // message after them.
                WrpMsg oRespMsg = new WrpMsg();
                oRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "FAILURE: " + ex.Message);
                CGeneral.SendAndLogResponse(oRespMsg, oResponseMessage, sLogPrefix);
            }
            finally
            {
                // Setting dst to null matters because the field outlives the call; a later call
                // that fails before its query then sees null here rather than an already disposed
                // set.
                if (dst != null) { dst.Clear(); dst.Dispose(); dst = null; }
            }
        }
    }
}
