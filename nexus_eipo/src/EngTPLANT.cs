/*
 * Sets up the TPLANT engine, which this class only creates. Connect builds the admin socket name
 * from the instance id, resolves the connection type from sDDType and creates oEngine on sDevice.
 * PlaceSubscriptions and RegisterRequests only report that nothing is required.
 */
using System;

using OmneWrapDotNet;


namespace nexus_eipo
{
    static class EngTPLANT
    {
        const string sLogClassName = "EngTPLANT";

        internal const string ENG_TYPE = "TPLANT";
        internal const string CNF_KEY_DD = ("DD_" + ENG_TYPE);
        internal const string CNF_KEY_DD_TYPE = (CNF_KEY_DD + "_TYPE");

        internal static string sDevice;
        internal static string sAdmSock;
        internal static string sDDType;
        internal static WrpCnnType oWrpCnnType;
        internal static WrpEngine oEngine;



        internal delegate void StatusHandler(string sStatusType, string sStatusMsg);
        /// <summary>
        /// The empty default handler lets Connect and the other entry points raise status messages
        /// before anything subscribes.
        /// </summary>
        internal static event StatusHandler StatusEvent = (sStatusType, sStatusMsg) => { };

        #region ---Internal Methods---

        private static void FireStatusEvent(string sEvtType, string sEvtMsg)
        {
            try
            {
                StatusEvent(sEvtType, ("[" + sLogClassName + "]: " + sEvtMsg));
            }
            catch { }
        }

        #endregion



        internal static void Connect()
        {
            // With CGeneral.sInstanceId "1" this gives "nexus_eipo_1__TPLANT". sDevice and sDDType
            // must be set before this runs.
            sAdmSock = ("nexus_eipo_" + CGeneral.sInstanceId + "__" + ENG_TYPE);
            oWrpCnnType = CGeneral.GetWrpCnnType(sDDType);

            StatusEvent("Info", ("Creating engine: " + sDevice + CGeneral.sLogNewLine +
                                 "AdminSock: " + sAdmSock + CGeneral.sLogNewLine +
                                 "CnnType: " + sDDType));
            // Any failure from engine creation reaches the caller unchanged, because Connect has
            // no catch.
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
                StatusEvent("Info", "   None required for this instance.");
                StatusEvent("Output", "Done.");
            }
            catch (Exception ex)
            {
                // A throwing status handler is the only failure that can reach this catch. Its
                // message is rethrown with the class and method name prefixed.
                throw new Exception("[" + sLogClassName + ".PlaceSubscriptions]: " + ex.Message);
            }
            finally { }
        }



        internal static void RegisterRequests()
        {
            try
            {
                StatusEvent("Info", "Registering requests on: " + sDevice + "...");
                StatusEvent("Info", "   None required for this instance.");
                StatusEvent("Output", "Done.");
            }
            catch (Exception ex)
            {
                // The same applies here: only a status handler can throw, and the rethrown message
                // names EngTPLANT.RegisterRequests.
                throw new Exception("[" + sLogClassName + ".RegisterRequests]: " + ex.Message);
            }
            finally { }
        }
    }
}
