/*
 * Sets up the REQ engine and registers with it the services listed in a text file. Connect creates
 * oEngine on sDevice, using an admin socket name and connection type derived from the instance id
 * and sDDType. RegisterRequests then reads SrvRegs.txt under CGeneral.sFilesPath and registers one
 * service per data line. PlaceSubscriptions only logs that nothing is needed. Connect must run
 * before RegisterRequests, because RegisterRequests uses oEngine.
 */
using System;
using System.IO;

using OmneWrapDotNet;


namespace nexus_eipo
{
    static class EngREQ
    {
        const string sLogClassName = "EngREQ";

        internal const string ENG_TYPE = "REQ";
        internal const string CNF_KEY_DD = ("DD_" + ENG_TYPE);
        internal const string CNF_KEY_DD_TYPE = (CNF_KEY_DD + "_TYPE");

        internal static string sDevice;
        internal static string sAdmSock;
        internal static string sDDType;
        internal static WrpCnnType oWrpCnnType;
        internal static WrpEngine oEngine;



        internal delegate void StatusHandler(string sStatusType, string sStatusMsg);
        /// <summary>
        /// The empty default handler keeps the direct invocations below from throwing when nothing
        /// has subscribed.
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



        private static void RegSrvRegs()
        {
            try
            {
                string sDiag = ("   Registering SrvRegs requests...");
                StatusEvent("Info", sDiag);

                // Built by plain concatenation, so CGeneral.sFilesPath must end with a path
                // separator.
                string sSrvRegsFile = (CGeneral.sFilesPath + "SrvRegs.txt");

                if (!File.Exists(sSrvRegsFile))
                {
                    throw new Exception("Service registration file not found. Expected: " + sSrvRegsFile);
                }

                string sLineIn;
                string sSrvcName = String.Empty;
                string sSrvcProcName = String.Empty;

                // FileShare.ReadWrite lets the file be opened even while another process holds it
                // open for writing.
                using (FileStream oFileStream = new FileStream(sSrvRegsFile, FileMode.Open, FileAccess.Read,
                                                               FileShare.ReadWrite))
                using (StreamReader oStreamReader = new StreamReader(oFileStream))
                {
                    while (!oStreamReader.EndOfStream)
                    {
                        // ReadLine can return null at end of stream. The fallback turns that into
                        // an empty line, which the check below skips.
                        sLineIn = (oStreamReader.ReadLine() ?? "").Trim();

                        // Blank lines and lines starting with //, ', -- or # are treated as
                        // comments.
                        if ((sLineIn == String.Empty) ||
                            (sLineIn.StartsWith("//")) ||
                            (sLineIn.StartsWith("'")) ||
                            (sLineIn.StartsWith("--")) ||
                            (sLineIn.StartsWith("#")))
                        {
                            continue;
                        }

                        // Each line is name,process. For example, "ipo_end_recon,
                        // pg_ipo_end_recon" gives service "ipo_end_recon" and process
                        // "pg_ipo_end_recon". Fields after the second are ignored. A line without
                        // a comma makes sLineVals[1] throw, which ends the loop and leaves the
                        // earlier lines registered.
                        string[] sLineVals = sLineIn.Split(',');
                        sSrvcName = sLineVals[0].Trim();
                        sSrvcProcName = sLineVals[1].Trim();

                        oEngine.RegisterSrvc(sSrvcName, sSrvcProcName, WrpRegRqRule.WE_RQ_RULE_FFFS_KEEP_SERVING);

                        sDiag = ("      [ 0 1 " + sSrvcName + " ]");
                        StatusEvent("Info", sDiag);
                    }
                }
                
                sDiag = ("   Done.");
                StatusEvent("Output", sDiag);
            }
            catch (Exception ex)
            {
                // Through RegisterRequests, a missing file surfaces as "[EngREQ.RegisterRequests]:
                // [RegSrvRegs]: Service registration file not found. Expected: ..." with only the
                // message text kept.
                throw new Exception("[RegSrvRegs]: " + ex.Message);
            }
        }

        #endregion



        internal static void Connect()
        {
            // With CGeneral.sInstanceId "1" this gives "nexus_eipo_1__REQ".
            sAdmSock = ("nexus_eipo_" + CGeneral.sInstanceId + "__" + ENG_TYPE);
            oWrpCnnType = CGeneral.GetWrpCnnType(sDDType);

            StatusEvent("Info", ("Creating engine: " + sDevice + CGeneral.sLogNewLine +
                                 "AdminSock: " + sAdmSock + CGeneral.sLogNewLine +
                                 "CnnType: " + sDDType));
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
                // This engine places no subscriptions; only these log lines are emitted.
                StatusEvent("Info", "   None required for this instance.");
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
                
                RegSrvRegs();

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
