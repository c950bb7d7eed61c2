/*
 * Returns every distinct IPO account id in IPOOrderMrv in a single reply message. The query text
 * is chosen by database type and run through MDBOps. Each row adds one more account-id tag to the
 * same message, and an empty result is reported as FAILURE.
 */
using System;
using OmneWrapDotNet;
using MultiDBAptr;
using System.Data;

namespace nexus_eipo
{
    public class pg_get_ipo_account_ids : IWrpStdPage
    {
        /// <summary>
        /// Kept as a field, then cleared, disposed and nulled in finally after each call.
        /// </summary>
        private DataSet dst;

        /// <summary>
        /// For a database type other than MSSQL or MySQL, this keeps whatever value it already
        /// holds.
        /// </summary>
        private string sQry = "";

        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMethodName = "[" + GetType().Name + ".Notify]: ";
            try
            {
                CGeneral.LogReqReceived(oReadMsg, sMethodName);

                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        // The nolock hint is T-SQL only, which is why MySQL gets a separate query
                        // text.
                        sQry = "select distinct IPOAccountId from IPOOrderMrv (nolock) ";
                        break;
                    case MDBType.MySQL:
                        sQry = "select distinct IPOAccountId from IPOOrderMrv ";
                        break;
                }
                dst = MDBOps.ExecSelect(CommandType.Text, sQry, null);

                int iCnt = dst.Tables[0].Rows.Count;

                if (iCnt <= 0)
                {
                    throw new Exception("No data found.");
                }

                WrpMsg oWrpMsg = new WrpMsg();
                for (int i = 0; i < iCnt; i++)
                {
                    DataRow oRow = dst.Tables[0].Rows[i];
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_accountid, oRow["IPOAccountId"].ToString().Trim());
                }

                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_text, "SUCCESS");
                // All ids travel in one message, so the record counter is fixed at "1 of 1".
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_text, "Record 1 of 1.");
                CGeneral.SendAndLogResponse(oWrpMsg, oResponseMessage, sMethodName);
            }
            catch (Exception ex)
            {
                WrpMsg oErrWrpMsg = new WrpMsg();
                oErrWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_text, "FAILURE: " + ex.Message);
                CGeneral.SendAndLogResponse(oErrWrpMsg, oResponseMessage, sMethodName);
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
