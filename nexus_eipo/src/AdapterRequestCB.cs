using System;
using System.Windows.Forms;
using OmneWrapDotNet;

namespace nexus_eipo
{
    /// <summary>
    /// Gateway callback that records a request error against the bid set in these fields, which
    /// must be filled before the request is sent.
    /// </summary>
    public class AdapterRequestCB : IWrpRqCB
    {
        #region "Glob Members"
        internal long PERST_lAppNo;
        internal int PERST_iBidNo;
        internal string PERST_sIPOAccountId;
        internal string PERST_sIssueId;
        internal string PERST_sExchSeg;
        internal string PERST_sAction;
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
                    if (sRqError != "")
                    {
                        // No error means nothing is written; success is never recorded here.
                        CIPO.UpdateIPOAdptrError(PERST_lAppNo, PERST_iBidNo, PERST_sIPOAccountId, PERST_sIssueId, PERST_sExchSeg, 
                            sRqError, PERST_sAction);
                    }
                }
            }
            catch (Exception Ex)
            {
                CIPO.UpdateIPOAdptrError(PERST_lAppNo, PERST_iBidNo, PERST_sIPOAccountId, PERST_sIssueId, PERST_sExchSeg, 
                    Ex.Message, PERST_sAction);
            }
        }
    }
}
