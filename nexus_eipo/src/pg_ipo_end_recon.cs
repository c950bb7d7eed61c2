/*
 * Handles an end-of-day reconciliation request. It passes the exchange user from tag 64013 and the
 * value from tag 54026 to CIPO.UpdateIPOMidDayRecon, with two zero arguments and the segment fixed
 * to nse_cm. It echoes the user back with SUCCESS, or sends FAILURE with the error message.
 */
using System;
using OmneWrapDotNet;
using MultiDBAptr;

namespace nexus_eipo
{
	public class pg_ipo_end_recon: IWrpStdPage
	{
		public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
		{
			string sMsgSource="[" + this.GetType().Name + ".Notify]: ";
			try
			{
				CGeneral.LogReqReceived(oReadMsg, sMsgSource);
				
				string sExchNSECMExchUser=(oReadMsg.MsgGetDataString(64013, 0)??"").Trim();
				string sExchNSECMExchUsecs=(oReadMsg.MsgGetDataString(54026, 0)??"").Trim();
				
				// The segment is fixed in code, and no segment tag is read from the request.
				string sExchSeg="nse_cm";
				CIPO.UpdateIPOMidDayRecon(sExchNSECMExchUser, 0, 0, sExchSeg, sExchNSECMExchUsecs);
				
				WrpMsg oRespMsg=new WrpMsg();
				oRespMsg.MsgAddDataString((int)64013, sExchNSECMExchUser);
				oRespMsg.MsgAddDataString((int)49166, "SUCCESS");
				CGeneral.SendAndLogResponse(oRespMsg, oResponseMessage, sMsgSource);
			}
			catch(Exception ex)
			{
				WrpMsg oRespMsg=new WrpMsg();
				oRespMsg.MsgAddDataString((int)49166, "FAILURE: " + ex.Message);
				CGeneral.SendAndLogResponse(oRespMsg, oResponseMessage, sMsgSource);
			}
		}
	}
}
