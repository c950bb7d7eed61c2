/*
 * Dialog that collects a database user and password and saves them as settings: on Save the user
 * id goes through ConfigSettings.WriteSetting as typed, and the password is first encrypted with
 * CGeneral.EncryptStr. Progress and outcome are reported through its own StatusEvent as a two-item
 * array of status type and message. Neither button closes the form here.
 */
using System;
using System.Windows.Forms;

namespace nexus_eipo
{
    public partial class frmDBPwd : Form
    {
        #region "Log window handler"
        /// <summary>
        /// Prefix added to most status messages so they can be told apart in the log window.
        /// </summary>
        string sLogWindowTag = "[DB Pwd window]: ";

        internal delegate void StatusHandler(string[] saEvtMsg);
        /// <summary>
        /// Initialised to an empty delegate so raising it with no subscribers is safe.
        /// </summary>
        internal event StatusHandler StatusEvent = delegate { };
        #endregion // Log window handler

        #region "Windows Form override methods"
        public frmDBPwd()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();

            // Add any initialization after the InitializeComponent() call
            this.Shown += new EventHandler(frmDBPwd_Shown);
            this.FormClosing += new FormClosingEventHandler(frmDBPwd_FormClosing);
        }

        void frmDBPwd_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Shows the busy cursor while reporting that input is awaited and focusing the user id
        /// box; failures are reported as "InitException" and the cursor is always restored.
        /// </summary>
        void frmDBPwd_Shown(object sender, EventArgs e)
        {
            Cursor = Cursors.AppStarting;

            try
            {
                StatusEvent(new string[]{"Info", sLogWindowTag + "Waiting for user to set DB Pwd..."});
                txtLoginId.Focus();
            }
            catch (Exception ex)
            {
                StatusEvent(new string[]{"InitException", sLogWindowTag + "Failed to show DB Pwd Window: " + ex.Message});
            }

            Cursor = Cursors.Default;
        }
        #endregion // Windows Form override methods

        #region "Button Events"
        private void cmdOk_Click(object sender, EventArgs e)
        {
            SetDBPwd();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // Cancel only raises an "Exception" status; it saves nothing and does not close the
            // form here.
            StatusEvent(new string[] { "Exception", sLogWindowTag + "User cancelled operation" });
        }
        #endregion // Button Events

        #region "Set DB Password method"
        /// <summary>
        /// A failure in either write is caught and reported as "Exception", so the user id may
        /// already be saved when the password write fails.
        /// </summary>
        private void SetDBPwd()
        {
            StatusEvent(new string[] { "Info", "Saving DB Pwd..." });

            try
            {
                ConfigSettings.WriteSetting("DB_USER_ID", txtLoginId.Text);
                ConfigSettings.WriteSetting("DB_PASSWORD", CGeneral.EncryptStr(txtPassword.Text));

                StatusEvent(new string[] { "OK", sLogWindowTag + "Password saved." });
            }
            catch (Exception ex)
            {
                StatusEvent(new string[] { "Exception", sLogWindowTag + "Exception: " + ex.Message });
            }
        }
        #endregion // Set DB Password method
    }
}
