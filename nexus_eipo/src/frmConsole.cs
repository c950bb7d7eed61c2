/*
 * Builds the main console window and runs startup once it is shown: settings go from the config
 * file into the shared CGeneral, MDBOps and engine statics, a daily log file opens, the database
 * version is checked and the three engines are connected in turn. Status events from CGeneral, the
 * engines and the child windows all go through LogStatus to the screen and the log file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using MultiDBAptr;

namespace nexus_eipo
{
    /// <summary>
    /// Main window: reads the settings, checks the database, connects the three engines and logs
    /// every status line; its buttons open the DB credentials and print-file export windows.
    /// </summary>
    public class frmConsole : Form
    {
        internal const string REQUIRED_DB_VERSION = "1.0.0";
        internal const string DB_VERSION_TABLE = "DBVersion";

        internal RichTextBox txtLog;
        internal Button cmdDBPwd;
        internal Button cmdExpPrintFile;

        public frmConsole()
        {
            txtLog = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BackColor = Color.Black, ForeColor = Color.Gainsboro };
            cmdDBPwd = new Button { Text = "DB Credentials...", Width = 160, Dock = DockStyle.Left };
            cmdExpPrintFile = new Button { Text = "Export Print File...", Width = 160, Dock = DockStyle.Left };
            Panel pnlButtons = new Panel { Dock = DockStyle.Top, Height = 30 };
            pnlButtons.Controls.Add(cmdExpPrintFile);
            pnlButtons.Controls.Add(cmdDBPwd);
            Controls.Add(txtLog);
            Controls.Add(pnlButtons);
            Text = CGeneral.APP_NAME;
            ClientSize = new Size(900, 600);

            cmdDBPwd.Click += cmdDBPwd_Click;
            cmdExpPrintFile.Click += cmdExpPrintFile_Click;
            // Startup waits for Shown so the window is on screen before log lines arrive; its
            // true/false result is dropped here.
            Shown += (sender, e) => StartUp();

            // These events may fire on other threads, which LogStatus handles by marshalling to
            // the UI thread.
            CGeneral.StatusEvent += LogStatus;
            EngADPTR.StatusEvent += LogStatus;
            EngREQ.StatusEvent += LogStatus;
            EngTPLANT.StatusEvent += LogStatus;
        }

        internal void LogStatus(string sStatusType, string sStatusMsg)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the call on the UI thread and returns at once, so the raising
                // thread is not held while the text box updates.
                BeginInvoke(new Action<string, string>(LogStatus), sStatusType, sStatusMsg);
                return;
            }

            string sLine = "[" + sStatusType + "]: " + sStatusMsg;
            txtLog.AppendText("[" + DateTime.Now.ToString("yyyyMMdd.HHmmss.fff") + "]: " + sLine + Environment.NewLine);
            CGeneral.LogToFile(sLine);
        }

        private void OpenLogFile(string sLogPath)
        {
            Directory.CreateDirectory(sLogPath);
            // One file per instance per day, named APP_NAME_<instance>_<yyyyMMdd>.log; Append
            // keeps earlier runs of the same day, and ReadWrite sharing lets other processes read
            // it while it is open.
            CGeneral.sLogFileName = Path.Combine(sLogPath, CGeneral.APP_NAME + "_" + CGeneral.sInstanceId + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            CGeneral.fsLog = new FileStream(CGeneral.sLogFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            CGeneral.swLog = new StreamWriter(CGeneral.fsLog);
        }

        private void ReadSettings()
        {
            CGeneral.sRequiredDBVersion = REQUIRED_DB_VERSION;
            // INSTANCE_ID must come before OpenLogFile, which builds the file name from it; any
            // missing key throws here and StartUp reports it.
            CGeneral.sInstanceId = ConfigSettings.ReadSetting("INSTANCE_ID");
            OpenLogFile(ConfigSettings.ReadSetting("LOG_PATH"));
            CGeneral.sFilesPath = ConfigSettings.ReadSetting("FILES_PATH");
            CGeneral.sPrintDataPath = ConfigSettings.ReadSetting("PRINT_DATA_PATH");
            // Flags are true only for exactly "Y"; "y" or "Yes" give false.
            CGeneral.bValidateAcctExchMap = ConfigSettings.ReadSetting("VALIDATE_ACCT_EXCH_MAP") == "Y";
            CGeneral.bShowClosedIPOInOB = ConfigSettings.ReadSetting("SHOW_CLOSED_IPO_IN_OB") == "Y";
            // Split on commas with no trimming, so "A, B" yields "A" and " B".
            CGeneral.sltAllowAcctStats = new List<string>(ConfigSettings.ReadSetting("ALLOW_ACCT_STATS").Split(','));

            // Enum.Parse is case-sensitive and throws for a name not in MDBType; this is set
            // before any query text is built, since the query builders and CSqlText switch on it.
            MDBOps.oDBType = (MDBType)Enum.Parse(typeof(MDBType), ConfigSettings.ReadSetting("DB_TYPE"));
            MDBOps.sDBServer = ConfigSettings.ReadSetting("DB_SERVER");
            MDBOps.sDBDatabase = ConfigSettings.ReadSetting("DB_DATABASE");
            MDBOps.sDBUserId = ConfigSettings.ReadSetting("DB_USER_ID");
            // The config holds the password encrypted; CGeneral.DecryptStr turns it back before
            // use.
            MDBOps.sDBPwd = CGeneral.DecryptStr(ConfigSettings.ReadSetting("DB_PASSWORD"));
            MDBOps.iDBQryTimeOutSecs = int.Parse(ConfigSettings.ReadSetting("DB_QRY_TIMEOUT_SECS"));

            EngADPTR.sDevice = ConfigSettings.ReadSetting(EngADPTR.CNF_KEY_DD);
            EngADPTR.sDDType = ConfigSettings.ReadSetting(EngADPTR.CNF_KEY_DD_TYPE);
            EngREQ.sDevice = ConfigSettings.ReadSetting(EngREQ.CNF_KEY_DD);
            EngREQ.sDDType = ConfigSettings.ReadSetting(EngREQ.CNF_KEY_DD_TYPE);
            EngTPLANT.sDevice = ConfigSettings.ReadSetting(EngTPLANT.CNF_KEY_DD);
            EngTPLANT.sDDType = ConfigSettings.ReadSetting(EngTPLANT.CNF_KEY_DD_TYPE);
        }

        /// <summary>
        /// Sets the program going; false, with the reason logged, when a setting, the database or
        /// an engine fails.
        /// </summary>
        internal bool StartUp()
        {
            try
            {
                ReadSettings();
                LogStatus("Info", "Settings read. Checking DB version...");

                string[] saDBVer = MDBOps.CheckDBVer(DB_VERSION_TABLE);
                // CheckDBVer returns a pair: code "C" in slot 0 means the database passed, and
                // slot 1 is the message logged either way.
                LogStatus(saDBVer[0] == "C" ? "Output" : "Error", saDBVer[1]);

                if (saDBVer[0] != "C")
                {
                    return false;
                }

                CIPO.InitGlobalNestOrderNumber();

                // Each engine is connected, subscribed and registered in that order before the
                // next starts; if one throws, engines set up before it stay connected and only the
                // error is logged.
                EngADPTR.Connect();
                EngADPTR.PlaceSubscriptions();
                EngADPTR.RegisterRequests();
                EngREQ.Connect();
                EngREQ.PlaceSubscriptions();
                EngREQ.RegisterRequests();
                EngTPLANT.Connect();
                EngTPLANT.PlaceSubscriptions();
                EngTPLANT.RegisterRequests();

                LogStatus("Output", "Started.");
                return true;
            }
            catch (Exception ex)
            {
                LogStatus("Error", "Start failed: " + ex.Message);
                return false;
            }
        }

        private void cmdDBPwd_Click(object sender, EventArgs e)
        {
            using (frmDBPwd oFrm = new frmDBPwd())
            {
                // The dialog reports [type, message]; an "OK" or "Exception" type closes it, other
                // types are only logged.
                oFrm.StatusEvent += (saEvtMsg) =>
                {
                    LogStatus(saEvtMsg[0], saEvtMsg[1]);

                    if (saEvtMsg[0] == "OK" || saEvtMsg[0] == "Exception")
                    {
                        oFrm.Close();
                    }
                };
                oFrm.ShowDialog(this);
            }
        }

        private void cmdExpPrintFile_Click(object sender, EventArgs e)
        {
            // The export window logs through the same LogStatus callback; using disposes it when
            // the modal call returns.
            using (frmExpIPOPrintFile oFrm = new frmExpIPOPrintFile(LogStatus, "Export IPO Print File"))
            {
                oFrm.ShowDialog(this);
            }
        }
    }
}
