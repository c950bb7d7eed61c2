/*
 * Lists the issue ids stored for one exchange segment. Notify normalizes the segment, selects
 * IssueId from IPOOFSIssues, and returns every id in one response. It sends a FAILURE reply
 * instead when the query throws or finds no rows. The query text and result set live in instance
 * fields, and the finally block empties and releases the result set on both paths.
 */
using System;
using System.Data;

using MultiDBAptr;
using OmneWrapDotNet;

namespace nexus_eipo
{
    public class pg_get_all_company_ofs_issues : IWrpStdPage
    {
        /// <summary>
        /// Holds the query text; it is reassigned on each call.
        /// </summary>
        private string sQry = "";
        private DataSet dst;

        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sLogPrefix = "[" + GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sLogPrefix);

                // // Inputs // //

                string sExchSeg = (oReadMsg.MsgGetDataString(63001, 0) ?? "").Trim();
                if (sExchSeg != "bse_ipo") sExchSeg = "nse_ipo";

                // send qry

                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        // (nolock) lets SQL Server read without taking shared locks. The segment
                        // can only be one of two fixed values, so it is concatenated directly.
                        sQry = "select IssueId from IPOOFSIssues (nolock) where ExchSeg='" + sExchSeg + "' ";
                        break;
                    case MDBType.MySQL:
                        sQry = "select IssueId from IPOOFSIssues where ExchSeg='" + sExchSeg + "' ";
                        break;
                }

                dst = MDBOps.ExecSelect(CommandType.Text, sQry, null);
                int iRecCnt = dst.Tables[0].Rows.Count;

                // An empty result is reported as FAILURE "No data found." rather than as an empty
                // success.
                if (iRecCnt <= 0) throw new Exception("No data found.");

                DataRow oDataRow;
                WrpMsg oWrpMsg = new WrpMsg();
                for (int iRecNo = 0; iRecNo < iRecCnt; iRecNo++)
                {
                    oDataRow = dst.Tables[0].Rows[iRecNo];

                    // Ids are added under the repeated tag 63032 in the order the rows come back;
                    // the query has no order by.
                    oWrpMsg.MsgAddDataString(63032, oDataRow["IssueId"].ToString().Trim());
                }

                oWrpMsg.MsgAddDataString(49166, "SUCCESS");
                // Two status values follow the ids: "SUCCESS" and then "Record 1 of 1.", because
                // the whole list goes in one message.
                oWrpMsg.MsgAddDataString(49166, "Record 1 of 1.");

                CGeneral.SendAndLogResponse(oWrpMsg, oResponseMessage, sLogPrefix);
                return;
    
            }
            catch (Exception ex)
            {
                WrpMsg oReplyMsg = new WrpMsg();
                oReplyMsg.MsgAddDataString(49166, "FAILURE: " + ex.Message);
                CGeneral.SendAndLogResponse(oReplyMsg, oResponseMessage, sLogPrefix);
                return;

            }
            finally
            {
                // Runs after the reply is sent, on success and failure alike. Setting dst to null
                // leaves the field empty for the next call.
                if (dst != null)
                {
                    dst.Clear();
                    dst.Dispose();
                    dst = null;
                }
            }
        }
    }
}
