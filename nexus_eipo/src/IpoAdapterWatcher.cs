/*
 * Receives each broadcast message through the IWrpWatchCB callback, logs it as received, then
 * hands it to the IPO order-update processing, logging any exception.
 */
using System;
using System.Timers;
using System.Data.SqlTypes;
using System.Windows.Forms;
using System.Data.SqlClient;
using OmneWrapDotNet;
using MultiDBAptr;

namespace nexus_eipo
{
    #region WatchCB-derived classes
    public class IpoAdapterWatcher : IWrpWatchCB
    {
        public void Notify(WrpMsg oReadMsg, string sAdminSocket)
        {
            string sLogPrefix = "[" + this.GetType().Name + ".Notify]: ";
            try
            {
                CGeneral.LogBcastReceived(oReadMsg, sLogPrefix);
                CIPO.ProcessIPOOrderUpdates(oReadMsg);
            }
            catch (Exception ex)
            {
                // Failures are logged with only the exception message, not the stack trace, and
                // never rethrown out of Notify.
                CGeneral.LogToFile("[Exception]: " + sLogPrefix + ex.Message);
            }
        }
    }
    #endregion WatchCB-derived classes
}
