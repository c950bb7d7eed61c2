/*
 * Answers a request with every distinct IssueId in IPOOrderMrv and reads no inputs from the
 * request. The two query texts differ only by the MSSQL nolock hint. All ids go into one response
 * as repeated values of tag 63032, followed by SUCCESS and a fixed "Record 1 of 1." under tag
 * 49166. An empty table or any error produces a single FAILURE message instead.
 */
using System;
using System.Data;

using OmneWrapDotNet;
using MultiDBAptr;

namespace nexus_eipo
{
    public class pg_get_ipo_issue_ids : IWrpStdPage
    {
        private string sQry = "";
        private DataSet dst;

        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sLog = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sLog);
                
                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:

                        sQry = "select distinct IssueId from IPOOrderMrv (nolock) ";

                        break;

                    case MDBType.MySQL:

                        sQry = "select distinct IssueId from IPOOrderMrv ";

                        break;
                }

                dst = MDBOps.ExecSelect(CommandType.Text, sQry, null);

                int iRec;

                if ((iRec = dst.Tables[0].Rows.Count) <= 0)
                {
                    throw new Exception("No data found.");
                }


                DataRow thisrow;

                // One message collects every id, so the client gets a single record whatever the
                // row count; 40 ids become 40 values of tag 63032 in one message.
                WrpMsg oSendMsg = new WrpMsg();

                for (int i = 0; i < iRec; i++)
                {
                    thisrow = dst.Tables[0].Rows[i];

                    oSendMsg.MsgAddDataString(63032, thisrow["IssueId"].ToString().Trim());
                }

                oSendMsg.MsgAddDataString(49166, "SUCCESS");
                oSendMsg.MsgAddDataString(49166, "Record 1 of 1.");

                CGeneral.SendAndLogResponse(oSendMsg, oResponseMessage, sLog);
            }
            catch (Exception ex)
            {
                WrpMsg oSendMsg = new WrpMsg();

                oSendMsg.MsgAddDataString(49166, "FAILURE: " + ex.Message);

                CGeneral.SendAndLogResponse(oSendMsg, oResponseMessage, sLog);
            }
            finally
            {
                // Released and reset in finally, so the instance keeps no DataSet after either
                // outcome.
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
