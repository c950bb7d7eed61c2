/*
 * Returns the distinct IssueIds of BSE IPO orders whose AppDate falls within a requested
 * dd/mm/yyyy range. Two values of tag 49148 give the start and end of the range. The start is
 * required, and a missing end turns the range into a single day. The query text is built for MSSQL
 * or MySQL, and all ids are packed into one response under tag 10100 with SUCCESS, or the client
 * gets one FAILURE message on any error.
 */
using System;
using System.Data;

using OmneWrapDotNet;
using MultiDBAptr;

namespace nexus_eipo
{
    public class pg_get_ipo_order_bse_scrips : IWrpStdPage
    {
        private string sQry = "";
        private DataSet dst;

        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sLog = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sLog);


                // Index 0 is the start and index 1 the end of the range, both repeated values of
                // the same tag.
                string sORRange1AppDateBegin = (oReadMsg.MsgGetDataString(49148, 0) ?? "").Trim();
                string sORRange1AppDateEnd = (oReadMsg.MsgGetDataString(49148, 1) ?? "").Trim();

                if (sORRange1AppDateBegin != "")
                {
                    DateTime dtORDate;

                    // The parse is only a format check; the raw string is what gets placed into
                    // the query.
                    if (CGeneral.TryParseDateBrit(sORRange1AppDateBegin, out dtORDate) == false)
                    {
                        throw new Exception("Invalid input [" + (49148).ToString() + " 1 sFromAppDate(dd/mm/yyyy)] ");
                    }
                }
                else
                {
                    throw new Exception("Expected [" + (49148).ToString() + " 1 sFromAppDate(dd/mm/yyyy)] ");
                }

                if (sORRange1AppDateEnd != "")
                {
                    DateTime dtORDate;

                    if (CGeneral.TryParseDateBrit(sORRange1AppDateEnd, out dtORDate) == false)
                    {
                        throw new Exception("Invalid input [" + (49148).ToString() + " 1 sToAppDate(dd/mm/yyyy)] ");
                    }
                }
                else
                {
                    // With no end given, both bounds are the same day, so the query covers exactly
                    // that one day.
                    sORRange1AppDateEnd = sORRange1AppDateBegin;
                }


                // The segment is fixed to bse_ipo here rather than read from the request.
                string sExchSeg = "bse_ipo";

                string sORRange1AppDateBeginQryStr = "";
                string sORRange1AppDateEndQryStr = "";


                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:

                        // Style 103 makes convert read the text as dd/mm/yyyy. The end bound is
                        // exclusive at the midnight after the end day, so any time on the end day
                        // still matches; with begin and end both set to day D, rows from midnight
                        // of D up to, but not including, midnight of D+1 are returned.
                        sORRange1AppDateBeginQryStr = "AppDate>=convert(datetime,'" + sORRange1AppDateBegin + "',103)";
                        sORRange1AppDateEndQryStr = "AppDate<dateadd(d,1,convert(datetime,'" + sORRange1AppDateEnd + "',103))";

                        sQry = "select distinct IssueId from IPOOrderMrv (nolock) where " + sORRange1AppDateBeginQryStr + " and " + sORRange1AppDateEndQryStr + " and ExchSeg='" + sExchSeg + "' ";

                        break;

                    case MDBType.MySQL:

                        // str_to_date with %d/%m/%Y and date_add of one day give the same
                        // inclusive-start, next-midnight-exclusive bounds as the MSSQL branch.
                        sORRange1AppDateBeginQryStr = "AppDate>=str_to_date('" + sORRange1AppDateBegin + "','%d/%m/%Y')";
                        sORRange1AppDateEndQryStr = "AppDate<date_add(str_to_date('" + sORRange1AppDateEnd + "','%d/%m/%Y'),interval 1 day)";

                        sQry = "select distinct IssueId from IPOOrderMrv where " + sORRange1AppDateBeginQryStr + " and " + sORRange1AppDateEndQryStr + " and ExchSeg='" + sExchSeg + "' ";

                        
                        break;
                }

                dst = MDBOps.ExecSelect(CommandType.Text, sQry, null);

                int iRec;

                if ((iRec = dst.Tables[0].Rows.Count) <= 0)
                {
                    throw new Exception("No data found.");
                }


                DataRow thisrow;

                WrpMsg oSendMsg = new WrpMsg();

                // All ids go into one message, and "Record 1 of 1." is sent whatever the row
                // count.
                for (int i = 0; i < iRec; i++)
                {
                    thisrow = dst.Tables[0].Rows[i];

                    oSendMsg.MsgAddDataString(10100, thisrow["IssueId"].ToString().Trim());
                }

                oSendMsg.MsgAddDataString(49166, "SUCCESS");
                oSendMsg.MsgAddDataString(49166, "Record 1 of 1.");

                CGeneral.SendAndLogResponse(oSendMsg, oResponseMessage, sLog);
            }
            catch(Exception ex)
            {
                WrpMsg oSendMsg = new WrpMsg();

                oSendMsg.MsgAddDataString(49166, "FAILURE: " + ex.Message);

                CGeneral.SendAndLogResponse(oSendMsg, oResponseMessage, sLog);
            }
            finally
            {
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
