/*
 * Records adapter failures for one bid. When the first response carries a non-empty code message,
 * or reading it throws, Notify passes that text and the bid details held in its fields to
 * CIPO.UpdateIPOAdptrError.
 */
using System;
using System.Windows.Forms;
using OmneWrapDotNet;

namespace nexus_eipo
{
    public class AdapterRequestCB : IWrpRqCB
    {
        #region "Glob Members"
        /// <summary>
        /// These identify the bid whose error gets recorded. They must be set before Notify runs,
        /// because Notify only reads them.
        /// </summary>
        internal long lAppNo;
        internal int iBidNo;
        internal string sIPOAccountId;
        internal string sIssueId;
        internal string sExchSeg;
        internal string sAction;
        #endregion
        public void Notify(
            WrpRequest oRq,
            WrpMsg oMsg,
            object oContext
            )
        {
            string sErrPrefix = "[" + GetType().Name + ".Notify]: ";
            try
            {
                if (oRq.GetRpCount() > 0)
                {
                    string sRqError = CGeneral.GetCodeMsgString(
                        oRq.GetRp(0).GetRpCodeMsg()
                        );
                    // An empty string means the response reported no error, so nothing is
                    // recorded.
                    if (sRqError != "")
                    {
                        CIPO.UpdateIPOAdptrError(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, 
                            sRqError, sAction);
                    }
                }
            }
            catch (Exception Ex)
            {
                CIPO.UpdateIPOAdptrError(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, 
                    Ex.Message, sAction);
            }
        }
    }
}
