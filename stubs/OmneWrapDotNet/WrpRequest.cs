// Stand-in for the messaging layer (the real one can't be had): an outgoing request and its answers.
using System.Collections.Generic;

namespace OmneWrapDotNet
{
    public class WrpRequest
    {
        internal readonly string sName;
        private readonly WrpMsg oRqMsg = new WrpMsg();
        private readonly List<WrpResponse> lstRps = new List<WrpResponse>();

        public WrpRequest(string sName)
        {
            this.sName = sName;
            oRqMsg.oRequest = this;
        }

        public WrpMsg GetRqMsg()
        {
            return oRqMsg;
        }

        public int GetRpCount()
        {
            return lstRps.Count;
        }

        public WrpResponse GetRp(int iIndex)
        {
            return lstRps[iIndex];
        }

        internal void AddRp(WrpResponse oRp)
        {
            lstRps.Add(oRp);
        }
    }

    /// <summary>One answer to a request: its messages, and a code message (tag 32766) telling of any error.</summary>
    public class WrpResponse
    {
        internal readonly WrpMsg oCodeMsg = new WrpMsg();
        internal readonly List<WrpMsg> lstMsgs = new List<WrpMsg>();

        public WrpMsg GetRpCodeMsg()
        {
            return oCodeMsg;
        }

        public List<WrpMsg> GetRpMsgs()
        {
            return lstMsgs;
        }
    }

    /// <summary>Where a served request's answers go: each message sent is written to the asking peer.</summary>
    public class WrpResponseMessage
    {
        private readonly WrpPeer oPeer;

        internal WrpResponseMessage(WrpPeer oPeer)
        {
            this.oPeer = oPeer;
        }

        public void SendMsg(WrpMsg oMsg)
        {
            oPeer.WriteLine("RP" + oMsg.ToLine());
        }
    }

    public interface IWrpStdPage
    {
        void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage);
    }

    public interface IWrpRqCB
    {
        void Notify(WrpRequest oRq, WrpMsg oMsg, object oContext);
    }

    public interface IWrpWatchCB
    {
        void Notify(WrpMsg oReadMsg, string sAdminSocket);
    }

    public enum WrpCnnType { CNN_NORMAL, CNN_COMPRESS, CNN_SSL, CNN_COMPRESS_SSL }

    public enum WrpRegRqRule { WE_RQ_RULE_FFFS_KEEP_SERVING }
}
