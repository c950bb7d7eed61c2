/*
 * Creates or replaces one broker's application-number range for an issue and exchange segment in
 * BrokerAppNoRanges. It reads the broker, issue id, segment and start/end numbers from the
 * request, asks CIPO for any overlapping existing range, and rejects the request if one is found.
 * It then updates the row if the broker already has a range for that issue and segment, and
 * inserts a new one otherwise. The response echoes the issue id, broker and segment with SUCCESS,
 * or carries FAILURE with the error text.
 */
using System;
using System.Data;

using OmneWrapDotNet;
using MultiDBAptr;

namespace nexus_eipo
{
    public class pg_set_broker_appno_range : IWrpStdPage
    {
        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sLog = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sLog);

                string sBroker = (oReadMsg.MsgGetDataString(64056, 0) ?? "").Trim();

                if (sBroker == "")
                {
                    throw new Exception("Expected [" + (64056).ToString() + " 1 sBroker]."); 
                }

                string sIssueId = (oReadMsg.MsgGetDataString(63032, 0) ?? "").Trim();

                if (sIssueId == "")
                {
                    throw new Exception("Expected [" + (63032).ToString() + " 1 sIssueId]."); 
                }

                string sExchSeg = (oReadMsg.MsgGetDataString(63001, 0) ?? "").Trim();

                // Any value other than bse_ipo, including an empty or missing one, is treated as
                // nse_ipo, so only these two strings reach the database.
                if (sExchSeg != "bse_ipo")
                {
                    sExchSeg = "nse_ipo";
                }

                long lAppNoStart;

                // Both bounds must parse as long. TryParse fails on empty text, so a missing tag
                // is reported as invalid input rather than as expected input. Start and end are
                // not compared with each other here.
                if (!long.TryParse((oReadMsg.MsgGetDataString(40001, 0) ?? "").Trim(), out lAppNoStart))
                {
                    throw new Exception("Invalid input [" + (40001).ToString() + " 1 lAppNoStart]."); 
                }

                long lAppNoEnd;

                if (!long.TryParse((oReadMsg.MsgGetDataString(40002, 0) ?? "").Trim(), out lAppNoEnd))
                {
                    throw new Exception("Invalid input [" + (40002).ToString() + " 1 lAppNoEnd]."); 
                }

                // A non-empty result describes the conflicting record and is embedded in the
                // error; "" means no overlap. This check runs before the duplicate check, so a
                // conflict blocks both the update and the insert.
                string sOverlapRec = CIPO.GetBrokerAppNoRangeOverlap(sBroker, sIssueId, sExchSeg, lAppNoStart, lAppNoEnd);

                if (sOverlapRec != "")
                {
                    throw new Exception("Given range overlaps with an existing broker range (" + sExchSeg + ", " + sOverlapRec + ") ");
                }

                string sQry = "";

                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:

                        // The duplicate test uses only broker, issue and segment. An existing row
                        // for that triple has its bounds replaced instead of gaining a second row.
                        if (CIPO.IsDupBrokerAppNoRange(sBroker, sIssueId, sExchSeg))
                        {
                            // Broker and issue id pass through CSqlText.Esc, while sExchSeg goes
                            // in as is because by now it can only be bse_ipo or nse_ipo. The
                            // bounds are embedded through long.ToString.
                            sQry = "update BrokerAppNoRanges set AppNoStart=" + lAppNoStart.ToString() + ",AppNoEnd=" + lAppNoEnd.ToString() + " where Broker='" + CSqlText.Esc(sBroker) + "' and IssueId='" + CSqlText.Esc(sIssueId) + "' and ExchSeg='" + sExchSeg + "' ";
                        }
                        else
                        {
                            sQry = "insert into BrokerAppNoRanges (Broker,IssueId,AppNoStart,AppNoEnd,ExchSeg) ";
                            sQry += "values ('" + CSqlText.Esc(sBroker) + "','" + CSqlText.Esc(sIssueId) + "'," + lAppNoStart.ToString() + "," + lAppNoEnd.ToString() + ",'" + sExchSeg + "') ";
                        }

                        break;

                    case MDBType.MySQL:

                        // Builds the same text as the MSSQL branch.
                        if (CIPO.IsDupBrokerAppNoRange(sBroker, sIssueId, sExchSeg))
                        {
                            sQry = "update BrokerAppNoRanges set AppNoStart=" + lAppNoStart.ToString() + ",AppNoEnd=" + lAppNoEnd.ToString() + " where Broker='" + CSqlText.Esc(sBroker) + "' and IssueId='" + CSqlText.Esc(sIssueId) + "' and ExchSeg='" + sExchSeg + "' ";
                        }
                        else
                        {
                            sQry = "insert into BrokerAppNoRanges (Broker,IssueId,AppNoStart,AppNoEnd,ExchSeg) ";
                            sQry += "values ('" + CSqlText.Esc(sBroker) + "','" + CSqlText.Esc(sIssueId) + "'," + lAppNoStart.ToString() + "," + lAppNoEnd.ToString() + ",'" + sExchSeg + "') ";
                        }

                        break;
                }

                // A database error here reaches the client as FAILURE through the catch block.
                MDBOps.ExecNonSelect(CommandType.Text, sQry, null);


                WrpMsg oSendMsg = new WrpMsg();

                oSendMsg.MsgAddDataString(63032, sIssueId);
                oSendMsg.MsgAddDataString(64056, sBroker);
                oSendMsg.MsgAddDataString(63001, sExchSeg);

                oSendMsg.MsgAddDataString(49166, "SUCCESS");

                CGeneral.SendAndLogResponse(oSendMsg, oResponseMessage, sLog);
            }
            catch(Exception ex)
            {
                WrpMsg oSendMsg = new WrpMsg();
                oSendMsg.MsgAddDataString(49166, "FAILURE: " + ex.Message);

                CGeneral.SendAndLogResponse(oSendMsg, oResponseMessage, sLog);
            }
        }
    }
}
