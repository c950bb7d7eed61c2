/*
 * Sets up the ADPTR engine connection and wires it to IPO adapter traffic. Connect builds an admin
 * socket name from the instance id, resolves the connection type from sDDType and creates oEngine
 * on sDevice. PlaceSubscriptions then subscribes that engine to NSE and BSE adapter broadcasts,
 * and RegisterRequests registers five IPO services with it. sDevice and sDDType must be assigned
 * before Connect, and Connect must run before the other two, because both use oEngine. Progress is
 * reported through StatusEvent as Info and Output messages.
 */
using System;
using System.Collections.Generic;

using OmneWrapDotNet;


namespace nexus_eipo
{
    static class EngADPTR
    {
        const string sLogClassName = "EngADPTR";

        internal const string ENG_TYPE = "ADPTR";
        /// <summary>
        /// Composes to "DD_ADPTR", and the constant below composes to "DD_ADPTR_TYPE".
        /// </summary>
        internal const string CNF_KEY_DD = ("DD_" + ENG_TYPE);
        internal const string CNF_KEY_DD_TYPE = (CNF_KEY_DD + "_TYPE");

        /// <summary>
        /// Connect reads sDevice and sDDType, which must already be set. Connect writes sAdmSock,
        /// oWrpCnnType and oEngine, and the methods that follow use them.
        /// </summary>
        internal static string sDevice;
        internal static string sAdmSock;
        internal static string sDDType;
        internal static WrpCnnType oWrpCnnType;
        internal static WrpEngine oEngine;



        internal delegate void StatusHandler(string sStatusType, string sStatusMsg);
        /// <summary>
        /// Starts with an empty handler so the direct StatusEvent(...) calls below do not throw a
        /// NullReferenceException when nothing has subscribed.
        /// </summary>
        internal static event StatusHandler StatusEvent = (sStatusType, sStatusMsg) => { };

        #region ---Internal Methods---

        /// <summary>
        /// Prefixes the message with the class name and swallows any exception from a handler. The
        /// other methods here invoke StatusEvent directly, so their messages carry no prefix and an
        /// exception from a handler reaches the caller.
        /// </summary>
        private static void FireStatusEvent(string sEvtType, string sEvtMsg)
        {
            try
            {
                StatusEvent(sEvtType, ("[" + sLogClassName + "]: " + sEvtMsg));
            }
            catch { }
        }



        private static void SubsNseIpoAdapter()
        {
            string sDiag = ("   Subscribing To NSE IPO Adptr Broadcasts: " + CGeneral.sLogNewLine +
                            "      [ 63001 1 nse_ipo 10200 1 NSEIPO ]");
            StatusEvent("Info", sDiag);

            // Each subscription gets its own watcher callback. Message ids and process names are
            // passed as two lists, in the same order they appear in the diagnostic string above.
            IpoAdapterWatcher oWatchCb = new IpoAdapterWatcher();
            List<int> oMsgIds = new List<int> { 63001, 10200 };
            List<string> oProcNames = new List<string> { "nse_ipo", "NSEIPO" };
            oEngine.Subscribe(oMsgIds, oProcNames, oWatchCb);
        }



        private static void SubsBseIpoAdapter()
        {
            string sDiag = ("   Subscribing To BSE IPO Adptr Broadcasts: " + CGeneral.sLogNewLine +
                            "      [ 63001 1 bse_ipo 10200 1 BSEIPO ]");
            StatusEvent("Info", sDiag);

            // Same as the NSE subscription except for the two process names.
            IpoAdapterWatcher oWatchCb = new IpoAdapterWatcher();
            List<int> oMsgIds = new List<int> { 63001, 10200 };
            List<string> oProcNames = new List<string> { "bse_ipo", "BSEIPO" };
            oEngine.Subscribe(oMsgIds, oProcNames, oWatchCb);
        }



        /// <summary>
        /// Each Reg* method below logs the service it registers and then registers it on oEngine.
        /// They differ only in the service name and the pg_-prefixed name it is bound to, and they
        /// all use the same keep-serving rule.
        /// </summary>
        private static void RegIpoMidDayRecon()
        {
            string sDiag = ("   Registering IPO mid-day recon request: " + CGeneral.sLogNewLine +
                            "      [ 0 1 ipo_mid_day_recon ]");
            StatusEvent("Info", sDiag);

            oEngine.RegisterSrvc("ipo_mid_day_recon", "pg_ipo_mid_day_recon", WrpRegRqRule.WE_RQ_RULE_FFFS_KEEP_SERVING);
        }



        private static void RegIpoEndRecon()
        {
            string sDiag = ("   Registering IPO end recon request: " + CGeneral.sLogNewLine +
                            "      [ 0 1 ipo_end_recon ]");
            StatusEvent("Info", sDiag);

            oEngine.RegisterSrvc("ipo_end_recon", "pg_ipo_end_recon", WrpRegRqRule.WE_RQ_RULE_FFFS_KEEP_SERVING);
        }



        private static void RegIpoLapseOrder()
        {
            string sDiag = ("   Registering IPO lapse order request: " + CGeneral.sLogNewLine +
                            "      [ 0 1 ipo_lapse_order ]");
            StatusEvent("Info", sDiag);

            oEngine.RegisterSrvc("ipo_lapse_order", "pg_ipo_lapse_order", WrpRegRqRule.WE_RQ_RULE_FFFS_KEEP_SERVING);
        }



        private static void RegIpoUpdateOrder()
        {
            string sDiag = ("   Registering IPO update order request: " + CGeneral.sLogNewLine +
                            "      [ 0 1 ipo_update_order ]");
            StatusEvent("Info", sDiag);

            oEngine.RegisterSrvc("ipo_update_order", "pg_ipo_update_order", WrpRegRqRule.WE_RQ_RULE_FFFS_KEEP_SERVING);
        }



        private static void RegGetIpoPrintData()
        {
            string sDiag = ("   Registering get IPO print data request: " + CGeneral.sLogNewLine +
                            "      [ 0 1 get_ipo_print_data ]");
            StatusEvent("Info", sDiag);

            oEngine.RegisterSrvc("get_ipo_print_data", "pg_get_ipo_print_data", WrpRegRqRule.WE_RQ_RULE_FFFS_KEEP_SERVING);
        }

        #endregion



        internal static void Connect()
        {
            // Example: with CGeneral.sInstanceId "1" this yields "nexus_eipo_1__ADPTR". The
            // ENG_TYPE suffix gives each engine class its own distinct socket name.
            sAdmSock = ("nexus_eipo_" + CGeneral.sInstanceId + "__" + ENG_TYPE);
            // Resolved at call time, so whatever sDDType holds when Connect runs decides the
            // connection type.
            oWrpCnnType = CGeneral.GetWrpCnnType(sDDType);

            StatusEvent("Info", ("Creating engine: " + sDevice + CGeneral.sLogNewLine +
                                 "AdminSock: " + sAdmSock + CGeneral.sLogNewLine +
                                 "CnnType: " + sDDType));
            // A failure here reaches the caller unchanged, whereas the two methods below rethrow
            // errors with a name prefix.
            oEngine = Wrapper.CreateEngine(sDevice, sAdmSock, oWrpCnnType);

            StatusEvent("Output", ("Engine created: " + sDevice + CGeneral.sLogNewLine +
                                   "AdminSock: " + sAdmSock + CGeneral.sLogNewLine +
                                   "CnnType: " + sDDType));
        }



        internal static void PlaceSubscriptions()
        {
            try
            {
                StatusEvent("Info", "Placing subscriptions on: " + sDevice + "...");

                // NSE is subscribed before BSE. If the NSE call throws, BSE is not attempted and
                // the error is rethrown with this method's name prefixed, carrying over only the
                // original message.
                SubsNseIpoAdapter();
                SubsBseIpoAdapter();

                StatusEvent("Output", "Done.");
            }
            catch (Exception ex)
            {
                throw new Exception("[" + sLogClassName + ".PlaceSubscriptions]: " + ex.Message);
            }
            finally { }
        }



        internal static void RegisterRequests()
        {
            try
            {
                StatusEvent("Info", "Registering requests on: " + sDevice + "...");

                // Registered in this fixed order. The first failure skips the remaining calls, and
                // nothing here undoes the services already registered.
                RegIpoMidDayRecon();
                RegIpoEndRecon();
                RegIpoLapseOrder();
                RegIpoUpdateOrder();
                RegGetIpoPrintData();

                StatusEvent("Output", "Done.");
            }
            catch (Exception ex)
            {
                throw new Exception("[" + sLogClassName + ".RegisterRequests]: " + ex.Message);
            }
            finally { }
        }
    }
}
