/*
 * Stores code mappings taken from a request's response. Notify checks the first response for an
 * overall error and passes each of its messages to ProcessResponse, which inserts one
 * BGCCodeMapping row per usable message. Notify then reports the outcome once through
 * EndOfRespEvent. An overall error or a failed insert becomes a single "Error" event instead of
 * escaping to the caller.
 */
using System;
using System.Windows.Forms;
using OmneWrapDotNet;

namespace nexus_eipo
{
    public class BCGCodeMappingCB : IWrpRqCB
    {
        #region "User-defined events"
        internal delegate void RespHandler(
            string sEvtType,
            string sEvtMsg,
            int iCurrResp,
            string sData,
            int iNumResps
            );
        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check even
        /// when nothing has subscribed.
        /// </summary>
        internal event RespHandler RespEvent = delegate (
            string sEvtType,
            string sEvtMsg,
            int iCurrResp,
            string sData,
            int iNumResps
            )
        { };

        internal delegate void EndOfRespHandler(
            string sEvtType,
            string sEvtMsg,
            string sData,
            int iNumResps
            );
        internal event EndOfRespHandler EndOfRespEvent = delegate (
            string sEvtType,
            string sEvtMsg,
            string sData,
            int iNumResps
            )
        { };
        #endregion "User-defined events"
        public void Notify(
            WrpRequest oRq,
            WrpMsg oMsg,
            object oContext
            )
        {
            string sErrPrefix = "[" + GetType().Name + ".Notify]: ";
            int iNumResp = 0;
            // If the request has no responses, neither branch runs, and no event is raised at all.
            try
            {
                //..if up here then request's taken care of!
                if (oRq.GetRpCount() > 0)
                {
                    //Check for an "overall" errors if any
                    string sRqError = CGeneral.GetCodeMsgString(
                        oRq.GetRp(0).GetRpCodeMsg()
                        );
                    if (sRqError != "")
                    {
                        // Throwing here sends an overall error to the catch, which reports it as
                        // an "Error" event with zero responses counted.
                        throw new Exception(sRqError);
                    }

                    //..do something
                    System.Collections.Generic.List<WrpMsg> vRespMsgs =
                        oRq.GetRp(0).GetRpMsgs();

                    // The count is stored before the loop, so a failed insert inside
                    // ProcessResponse still reports how many messages the response held.
                    iNumResp = vRespMsgs.Count;
                    for (int rc = 0; rc < iNumResp; rc++)
                    {
                        ProcessResponse(vRespMsgs[rc], iNumResp);
                    }
                    EndOfRespEvent(
                        "Output",
                        sErrPrefix + "OK (" + iNumResp + ")",
                        "",
                        iNumResp
                        );
                }
            }
            catch (Exception Ex)
            {
                EndOfRespEvent(
                        "Error",
                        sErrPrefix + Ex.Message,
                        "",
                        iNumResp
                        );
            }
        }
        private void ProcessResponse(WrpMsg oReadMsg, int iNumResps)
        {
            string sDBQry = "";

            #region "Tags"
            //....of the retrieved response message
            string sScripCode = (oReadMsg.MsgGetDataString(64056, 0) ?? "").Trim();
            // A missing tag comes back as null and becomes an empty string, so Trim cannot throw.
            string sAppRefNo = (oReadMsg.MsgGetDataString(64058, 0) ?? "").Trim();
            #endregion

            // A message with no scrip code is skipped and no row is inserted for it.
            if (sScripCode == "")
            {
                return;
            }

            switch (MDBOps.oDBType)
            {
                case MultiDBAptr.MDBType.MSSQL:
                    // Single quotes are doubled so each value stays inside its SQL literal; for
                    // example, A'B becomes 'A''B'.
                    sDBQry = "insert into BGCCodeMapping values " +
                        "('" + sScripCode.Replace("'", "''") + "','" + sAppRefNo.Replace("'", "''") + "') ";
                    break;
                case MultiDBAptr.MDBType.MySQL:
                    // For MySQL, backslashes are doubled before quotes. A value ending in one
                    // backslash, such as x\, becomes x\\, so it cannot escape the closing quote of
                    // the literal.
                    sDBQry = "insert into BGCCodeMapping values " +
                        "('" + sScripCode.Replace("\\", "\\\\").Replace("'", "''") + "','" +
                        sAppRefNo.Replace("\\", "\\\\").Replace("'", "''") + "') ";
                    break;
            }
            // The insert uses its own connection unless this thread is inside an MDBOps
            // transaction.
            MDBOps.ExecNonSelect(System.Data.CommandType.Text, sDBQry, null);
        }
    }
}
