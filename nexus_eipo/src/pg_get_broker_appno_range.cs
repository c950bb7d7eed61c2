/*
 * Looks up the application-number ranges stored for one broker, issue and exchange segment, and
 * sends each matching row back as its own response message. Notify reads three request fields,
 * builds a select for the active database dialect, runs it through MDBOps and sends AppNoStart and
 * AppNoEnd for each row. Any exception, including an empty result, becomes a single FAILURE
 * message instead.
 */
using System;
using System.Linq;
using OmneWrapDotNet;
using System.Data;

namespace nexus_eipo
{
    public class pg_get_broker_appno_range : IWrpStdPage
    {
        /// <summary>
        /// Holds the query result for one Notify call only; the finally block clears, disposes and
        /// nulls it.
        /// </summary>
        private DataSet dst;
        private string sQry = "";

        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sAppName = "[" + GetType().Name + ".Notify]: ";
            try
            {
                CGeneral.LogReqReceived(oReadMsg, sAppName);

                // The ?? "" guard keeps a missing field from reaching Trim and EscapeSql as null.
                string sBroker = (oReadMsg.MsgGetDataString(64056, 0) ?? "").Trim();
                string sIssueId = (oReadMsg.MsgGetDataString(63032, 0) ?? "").Trim();
                string sExchSeg = (oReadMsg.MsgGetDataString(63001, 0) ?? "").Trim();
                // The comparison is case-sensitive, so anything other than exactly bse_ipo,
                // including an empty value or BSE_IPO, is queried as nse_ipo.
                if (sExchSeg != "bse_ipo")
                    sExchSeg = "nse_ipo";

                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        {
                            // The (nolock) hint lets SQL Server read without taking shared locks;
                            // the MySQL text below is otherwise identical.
                            sQry = "select AppNoStart,AppNoEnd from BrokerAppNoRanges (nolock) where Broker='" + EscapeSql(sBroker) + "' and IssueId='" + EscapeSql(sIssueId) + "' and ExchSeg='" + EscapeSql(sExchSeg) + "' ";
                            break;
                        }
                    case MultiDBAptr.MDBType.MySQL:
                        {
                            sQry = "select AppNoStart,AppNoEnd from BrokerAppNoRanges where Broker='" + EscapeSql(sBroker) + "' and IssueId='" + EscapeSql(sIssueId) + "' and ExchSeg='" + EscapeSql(sExchSeg) + "' ";
                            break;
                        }
                }
                dst = MDBOps.ExecSelect(CommandType.Text, sQry, null);

                int iCount = dst.Tables[0].Rows.Count;
                if (iCount <= 0)
                    throw (new Exception("No data found."));

                for (int i = 0; i < iCount; i++)
                {
                    DataRow dr = dst.Tables[0].Rows[i];

                    WrpMsg oResponseMsg = new WrpMsg();
                    oResponseMsg.MsgAddDataString(40001, dr["AppNoStart"].ToString().Trim());
                    oResponseMsg.MsgAddDataString(40002, dr["AppNoEnd"].ToString().Trim());
                    oResponseMsg.MsgAddDataString(49166, "SUCCESS");
                    // The second status entry numbers the row, so three rows yield Record 1 of 3.
                    // through Record 3 of 3.
                    oResponseMsg.MsgAddDataString(49166, "Record " + (i + 1).ToString() + " of " + iCount.ToString() + ".");
                    CGeneral.SendAndLogResponse(oResponseMsg, oResponseMessage, sAppName);
                }

            }
            catch (Exception Ex)
            {
                WrpMsg oResponseMsg = new WrpMsg();
                oResponseMsg.MsgAddDataString(49166, "FAILURE: " + Ex.Message);
                CGeneral.SendAndLogResponse(oResponseMsg, oResponseMessage, sAppName);
            }
            finally
            {
                // dst is still null when ExecSelect throws, which is why it is checked here.
                if (dst != null)
                {
                    dst.Clear();
                    dst.Dispose();
                    dst = null;
                }
            }
        }

        /// <summary>
        /// Doubles single quotes, so AB'C becomes AB''C inside the quoted literal; on MySQL it also
        /// doubles backslashes, which MySQL would otherwise read as escape characters.
        /// </summary>
        private static string EscapeSql(string sValue)
        {
            string sEscaped = sValue.Replace("'", "''");
            if (MDBOps.oDBType == MultiDBAptr.MDBType.MySQL)
                sEscaped = sEscaped.Replace("\\", "\\\\");
            return sEscaped;
        }
    }
}
