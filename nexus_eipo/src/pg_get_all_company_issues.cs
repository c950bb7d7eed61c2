/*
 * Lists the ids of every IPO issue stored for the NSE or BSE IPO segment. All ids are returned in
 * one reply as repeated IpoIssueId values, followed by a SUCCESS status. An empty result, or any
 * error, produces a single FAILURE reply instead.
 */
using OmneWrapDotNet;
using System;
using System.Data;

namespace nexus_eipo
{
    public class pg_get_all_company_issues : IWrpStdPage
    {
        /// <summary>
        /// The query text and result set are held on the instance between statements; the finally
        /// block clears dst after each request.
        /// </summary>
        string sQry = "";
        DataSet dst;

        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMethod = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sMethod);

                string sExchSeg = (oReadMsg.MsgGetDataString((int)WrpFields.ExchseqmntExchange) ?? "").Trim();
                // Anything other than "bse_ipo" selects the NSE segment, so the value placed in
                // the query is always one of two constants.
                if (sExchSeg != "bse_ipo") { sExchSeg = "nse_ipo"; }

                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        // On SQL Server the (nolock) hint reads the table without waiting on locks
                        // held by concurrent writers.
                        sQry = "select IssueId from IPOIssues (nolock) where ExchSeg='" + sExchSeg + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sQry = "select IssueId from IPOIssues where ExchSeg='" + sExchSeg + "' ";
                        break;
                }
                dst = MDBOps.ExecSelect(CommandType.Text, sQry);
                int iCount = dst.Tables[0].Rows.Count;
                // No rows is reported as "FAILURE: No data found." rather than as an empty
                // success.
                if (iCount <= 0) { throw new Exception("No data found."); }

                WrpMsg oMsg = new WrpMsg();
                // Each row adds another value under the same IpoIssueId tag, so for three issues
                // the single message carries three ids in table order.
                for(int i = 0; i < iCount; i++)
                {
                    DataRow dr = dst.Tables[0].Rows[i];
                    oMsg.MsgAddDataString((int)WrpFields.IpoIssueId, dr["IssueId"].ToString().Trim());
                }

                oMsg.MsgAddDataString((int)WrpFields.Status, "SUCCESS");
                // Because everything goes out in one message, the record counter is always "Record
                // 1 of 1."
                oMsg.MsgAddDataString((int)WrpFields.Status, "Record 1 of 1.");

                CGeneral.SendAndLogResponse(oMsg, oResponseMessage, sMethod);
            }
            catch (Exception rr)
            {
                WrpMsg oMsg = new WrpMsg();
                oMsg.MsgAddDataString((int)WrpFields.Status, "FAILURE: " + rr.Message);
                CGeneral.SendAndLogResponse(oMsg, oResponseMessage, sMethod);
            }
            finally
            {
                // Clears and disposes the result set whether the request succeeded or failed, and
                // resets the field so a later call starts from null.
                if (dst != null) { dst.Clear(); dst.Dispose(); dst = null; }
            }
        }
    }
}
