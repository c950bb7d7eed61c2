/*
 * Passes the whole request to CIPO.ProcessIPOOrderUpdates and replies SUCCESS, or FAILURE with the
 * exception message. This follows the same path as pg_ipo_lapse_order.
 */
using System;
using OmneWrapDotNet;
using MultiDBAptr;

namespace nexus_eipo
{
	public class pg_ipo_update_order: IWrpStdPage
	{
		public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
		{
			string sMsgSource="[" + this.GetType().Name + ".Notify]: ";
			try
			{
				CGeneral.LogReqReceived(oReadMsg, sMsgSource);
				
				CIPO.ProcessIPOOrderUpdates(oReadMsg);
				
				WrpMsg oRespMsg=new WrpMsg();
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
