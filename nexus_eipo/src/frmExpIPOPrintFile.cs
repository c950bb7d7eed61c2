/*
 * Window that exports print data for one IPO issue to a delimited file. When shown, it sets the
 * log colours, clears the log and attaches the Go and closing handlers. Go then runs IPOPDEStart,
 * IPOPDEInput and IPOPDEProcess in order. The last of these checks for already exported bids, asks
 * before re-exporting, runs the IPOPrintData_Export procedure, rewrites amount and quantity
 * columns as words and writes the file. Each step logs both to the log file and to the on-screen
 * box, and any thrown exception ends the run through IPOPDEEnd.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace nexus_eipo
{
    public class frmExpIPOPrintFile : Form
    {
        #region "Custom Types and Events"
        internal delegate void StatusCBHandler(string sEvtType, string sEvtMsg);
        /// <summary>
        /// The owner's status callback; it is cleared on closing so no further messages reach the
        /// owner.
        /// </summary>
        internal StatusCBHandler oStatusCBHandler;

        private string sTitle = "";
        private string sLogMsg = "";
        /// <summary>
        /// Set by IPOPDEInput and read by every later export step.
        /// </summary>
        private string sIssueId = "";

        /// <summary>
        /// These hold Color.Empty until the Shown handler assigns them.
        /// </summary>
        private Color clrInfo;
        private Color clrOutput;
        private Color clrError;
        #endregion

        #region "Designer"
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBox1;
        private RichTextBox txtStatusLogs;
        internal Button cmdGo;
        internal TextBox txtExpIssueId;
        internal Label label5;
        internal ProgressBar pb;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this.txtStatusLogs = new RichTextBox();
            this.cmdGo = new Button();
            this.txtExpIssueId = new TextBox();
            this.label5 = new Label();
            this.pb = new ProgressBar();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtStatusLogs);
            this.groupBox1.Dock = DockStyle.Bottom;
            this.groupBox1.Location = new Point(0, 96);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(799, 483);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Status Logs";
            // 
            // txtStatusLogs
            // 
            this.txtStatusLogs.BackColor = Color.Black;
            this.txtStatusLogs.Dock = DockStyle.Fill;
            this.txtStatusLogs.ForeColor = Color.FromArgb(224, 224, 224);
            this.txtStatusLogs.Location = new Point(3, 19);
            this.txtStatusLogs.Name = "txtStatusLogs";
            this.txtStatusLogs.Size = new Size(793, 461);
            this.txtStatusLogs.TabIndex = 0;
            this.txtStatusLogs.Text = "";
            // 
            // cmdGo
            // 
            this.cmdGo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cmdGo.Location = new Point(702, 13);
            this.cmdGo.Margin = new Padding(4);
            this.cmdGo.Name = "cmdGo";
            this.cmdGo.Size = new Size(84, 28);
            this.cmdGo.TabIndex = 7;
            this.cmdGo.Text = "Go";
            this.cmdGo.UseVisualStyleBackColor = true;
            // 
            // txtExpIssueId
            // 
            this.txtExpIssueId.Location = new Point(130, 17);
            this.txtExpIssueId.Name = "txtExpIssueId";
            this.txtExpIssueId.Size = new Size(189, 23);
            this.txtExpIssueId.TabIndex = 9;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(12, 20);
            this.label5.Name = "label5";
            this.label5.Size = new Size(112, 15);
            this.label5.TabIndex = 8;
            this.label5.Text = "Export Issue-Id";
            // 
            // pb
            // 
            this.pb.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pb.Location = new Point(15, 71);
            this.pb.Margin = new Padding(4);
            this.pb.Name = "pb";
            this.pb.Size = new Size(771, 18);
            this.pb.Step = 1;
            this.pb.TabIndex = 10;
            // 
            // frmExpIPOPrintFile
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(799, 579);
            this.Controls.Add(this.pb);
            this.Controls.Add(this.txtExpIssueId);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.cmdGo);
            this.Font = new Font("Consolas", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Name = "frmExpIPOPrintFile";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "frmExpIPOPrintFile";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region "Constructors"
        /// <summary>
        /// Keeps the callback and title; the button and closing handlers are not attached until the
        /// form is shown.
        /// </summary>
        internal frmExpIPOPrintFile(StatusCBHandler oStatusCBHandler, string sTitle)
        {
            InitializeComponent();

            this.oStatusCBHandler = oStatusCBHandler;
            this.sTitle = sTitle;

            this.Shown += new EventHandler(frmExpIPOPrintFile_Shown);
        }
        #endregion

        #region "Utilities"
        /// <summary>
        /// Called from the Shown handler and undone on closing, so Go does nothing before the form
        /// appears.
        /// </summary>
        private void AddHandlers()
        {
            cmdGo.Click += new EventHandler(cmdGo_Click);
            FormClosing += new FormClosingEventHandler(frmExpIPOPrintFile_FormClosing);
        }
        private void RemHandlers()
        {
            cmdGo.Click -= new EventHandler(cmdGo_Click);
            FormClosing -= new FormClosingEventHandler(frmExpIPOPrintFile_FormClosing);
        }
        /// <summary>
        /// Prefixes the form's type name and swallows any exception thrown by the owner's handler,
        /// so status reporting never interrupts the form.
        /// </summary>
        private void FireStatusCB(string sEvtType, string sEvtMsg)
        {
            try
            {
                if (oStatusCBHandler != null)
                {
                    oStatusCBHandler(sEvtType, "[" + GetType().Name + "]: " + sEvtMsg);
                }
            }
            catch
            {
                //Ignore
            }
        }
        private delegate void dgtLogToRTB(string sMsg, Color oColor);
        /// <summary>
        /// Calls from other threads are re-run on the UI thread through Invoke. Moving the caret to
        /// the end with an empty selection before setting SelectionColor colours only the appended
        /// line. Each line is stamped as yyyyMMdd.HHmmss.fff.
        /// </summary>
        private void LogToRTB(string sMsg, Color oColor)
        {
            if (this.InvokeRequired)
            {
                Invoke(new dgtLogToRTB(LogToRTB), new object[] { sMsg, oColor });
                return;
            }

            txtStatusLogs.Focus();
            txtStatusLogs.SelectionStart = txtStatusLogs.TextLength;
            txtStatusLogs.SelectionLength = 0;
            txtStatusLogs.SelectionColor = oColor;
            txtStatusLogs.AppendText("[" + System.DateTime.Now.ToString("yyyyMMdd.HHmmss.fff") + "]: " + sMsg + Environment.NewLine);
        }
        private delegate void dgtClearRTB();
        /// <summary>
        /// Marshalled to the UI thread in the same way as LogToRTB.
        /// </summary>
        private void ClearRTB()
        {
            if (this.InvokeRequired)
            {
                Invoke(new dgtClearRTB(ClearRTB));
                return;
            }

            txtStatusLogs.Clear();
        }
        private void SetControlDefaults()
        {
            txtExpIssueId.Text = "";
        }
        #endregion

        #region "App Methods"

        #region "Helper 1: IPOPDE"
        /// <summary>
        /// Disables Go and shows the wait cursor for the whole run; IPOPDEEnd restores both.
        /// </summary>
        private void IPOPDEStart()
        {
            this.Cursor = Cursors.WaitCursor;
            cmdGo.Enabled = false;

            sLogMsg = "[IPOPDE]: IPO Print Data Export -- STARTED";
            CGeneral.LogToFile(sLogMsg);
            LogToRTB(sLogMsg, clrInfo);
            // Refresh repaints immediately, because the export runs inside the click handler and
            // the window would otherwise not redraw until the handler returns.
            this.Refresh();
        }
        private void IPOPDEInput()
        {
            sIssueId = txtExpIssueId.Text.Trim();
            // A blank entry stops the run before any database work, and cmdGo_Click logs the
            // exception message.
            if (sIssueId == "")
            {
                throw new Exception("[IPOPDE]: IssueId required");
            }

            sLogMsg = "[IPOPDE]: IssueId: " + sIssueId;
            CGeneral.LogToFile(sLogMsg);
            LogToRTB(sLogMsg, clrInfo);
            this.Refresh();
        }
        /// <summary>
        /// The total used in the "Activity n of N" log lines; IPOPDEProcess sets it before the
        /// first step.
        /// </summary>
        private int iNumActivities = 0;
        /// <summary>
        /// Counts IPOOrderMrv rows with status exported for the issue. If there are any, the user
        /// must confirm the re-export; declining throws, which aborts the run.
        /// </summary>
        private void ManageAlreadyExported(int iCurrActivity)
        {
            string sCurrActivity = "Manage already exported bids (if any)";

            sLogMsg = "[IPOPDE]: Activity " + iCurrActivity.ToString() + " of " + iNumActivities.ToString() + ": " + sCurrActivity;
            CGeneral.LogToFile(sLogMsg);
            LogToRTB(sLogMsg, clrInfo);
            this.Refresh();

            string sQry = "";
            switch (MDBOps.oDBType)
            {
                case MultiDBAptr.MDBType.MSSQL:
                    // Quotes in the issue id are doubled, and for MySQL backslashes are doubled
                    // too, so the value stays one literal. The Status column is bracketed or
                    // backquoted according to the dialect.
                    sQry = "select count(*) from IPOOrderMrv (nolock) where IssueId='" + sIssueId.Replace("'", "''") + "' and [Status]='exported' ";
                    break;
                case MultiDBAptr.MDBType.MySQL:
                    sQry = "select count(*) from IPOOrderMrv where IssueId='" + sIssueId.Replace("\\", "\\\\").Replace("'", "''") + "' and `Status`='exported' ";
                    break;
            }
            DataSet dsinfo = new DataSet();
            try
            {
                sLogMsg = "[IPOPDE]: Query being used: " + CGeneral.sLogNewLine + sQry;
                CGeneral.LogToFile(sLogMsg);
                LogToRTB(sLogMsg, Color.Gold);
                this.Refresh();

                dsinfo = MDBOps.ExecSelect(CommandType.Text, sQry, null);
            }
            catch (Exception Ex)
            {
                throw new Exception("[IPOPDE]: Exception while fetching data: " + Ex.Message);
            }
            DataTable dtb = dsinfo.Tables[0];
            // An empty result is treated as a failure, because the count could not be read.
            if (dtb.Rows.Count <= 0)
            {
                throw new Exception("[IPOPDE]: Cound not fetch exported count");
            }
            // The single cell holds the count; for example, 12 when twelve bids were exported
            // before.
            int iNumAlreadyExported = int.Parse(dtb.Rows[0][0].ToString().Trim());
            sLogMsg = "[IPOPDE]: Number of already exported bids: " + iNumAlreadyExported.ToString();
            CGeneral.LogToFile(sLogMsg);
            LogToRTB(sLogMsg, clrInfo);
            this.Refresh();
            if (iNumAlreadyExported > 0)
            {
                if (MessageBox.Show("Already (" + iNumAlreadyExported.ToString() + ") bids have been exported for " +
                    "issue-id (" + sIssueId + ")." + Environment.NewLine +
                    "Those bids will be re-exported if you continue." + Environment.NewLine +
                    Environment.NewLine + "Do you wish to conitnue?", "Please confirm", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    sLogMsg = "[IPOPDE]: User accepted re-export";
                    CGeneral.LogToFile(sLogMsg);
                    LogToRTB(sLogMsg, clrInfo);
                    this.Refresh();
                }
                else
                {
                    throw new Exception("[IPOPDE]: User declined re-export");
                }
            }
            else
            {
                sLogMsg = "[IPOPDE]: Re-export not required";
                CGeneral.LogToFile(sLogMsg);
                LogToRTB(sLogMsg, clrInfo);
                this.Refresh();
            }
            // Advances the bar to this step's number, which stays within the pb.Maximum that
            // IPOPDEProcess set to the step total.
            pb.Value = iCurrActivity;
        }
        private DataSet FetchExportData(int iCurrActivity)
        {
            string sCurrActivity = "Process and Fetch Qualifying Data";

            sLogMsg = "[IPOPDE]: Activity " + iCurrActivity.ToString() + " of " + iNumActivities.ToString() + ": " + sCurrActivity;
            CGeneral.LogToFile(sLogMsg);
            LogToRTB(sLogMsg, clrInfo);
            this.Refresh();

            // The procedure receives only the issue id, as a VarChar of size 50, and IPOPDEProcess
            // exports its first result table.
            MDBOps.Proc cProc = new MDBOps.Proc("IPOPrintData_Export");
            cProc.AddParam("vchIssueId", MultiDBAptr.MDBParamType.VarChar, ParameterDirection.Input, 50, sIssueId);

            DataSet dsinfo = new DataSet();
            try
            {
                dsinfo = cProc.ExecSelect();
            }
            catch (Exception Ex)
            {
                throw new Exception("[IPOPDE]: Exception while fetching data: " + Ex.Message);
            }
            pb.Value = iCurrActivity;
            return dsinfo;
        }
        /// <summary>
        /// Replaces the numeric amount and bid quantity cells with text in place: the amount
        /// through CGeneral.ToCurrency and the three quantities through CGeneral.ToWords. An empty
        /// or non-numeric cell makes double.Parse throw, which aborts the export.
        /// </summary>
        private void UpdateComputedFields(int iCurrActivity, DataTable dtb)
        {
            string sCurrActivity = "Update Computed Fields";

            sLogMsg = "[IPOPDE]: Activity " + iCurrActivity.ToString() + " of " + iNumActivities.ToString() + ": " + sCurrActivity;
            CGeneral.LogToFile(sLogMsg);
            LogToRTB(sLogMsg, clrInfo);
            this.Refresh();

            if (dtb.Rows.Count > 0)
            {
                foreach (DataRow cRow in dtb.Rows)
                {
                    cRow["OrderAmtWrds"] = CGeneral.ToCurrency(double.Parse(cRow["OrderAmtWrds"].ToString()));
                    cRow["Bid1QtyWrds"] = CGeneral.ToWords(double.Parse(cRow["Bid1QtyWrds"].ToString()));
                    cRow["Bid2QtyWrds"] = CGeneral.ToWords(double.Parse(cRow["Bid2QtyWrds"].ToString()));
                    cRow["Bid3QtyWrds"] = CGeneral.ToWords(double.Parse(cRow["Bid3QtyWrds"].ToString()));
                    // AcceptChanges leaves the rows with no pending edits after the overwrite.
                    cRow.AcceptChanges();
                }
                dtb.AcceptChanges();
            }
            pb.Value = iCurrActivity;
        }
        /// <summary>
        /// Runs the three steps while the bar measures steps, then re-ranges the bar to the row
        /// count for the file write.
        /// </summary>
        private void IPOPDEProcess()
        {

            /*
             1. Manage already exported (if any)
             2. Process and Fetch Qualifying Data
             3. Update Computed Fields 
             */
            iNumActivities = 3;     //Set it manually as per above

            // The range is set before any step assigns pb.Value, since a value above Maximum would
            // throw.
            int iCurrActivity = 0;
            pb.Minimum = 0;
            pb.Maximum = iNumActivities;
            pb.Value = 0;

            //1. ManageAlreadyExported
            iCurrActivity += 1;
            ManageAlreadyExported(iCurrActivity);

            //2. FetchData
            iCurrActivity += 1;
            DataSet dsData = FetchExportData(iCurrActivity);
            DataTable dtbData = dsData.Tables[0];
            int iDataCount = dtbData.Rows.Count;
            // Stopping on zero rows also guarantees a positive maximum when the bar is re-ranged
            // to the row count.
            if (iDataCount <= 0)
            {
                throw new Exception("[IPOPDE]: No records found.");
            }
            sLogMsg = "[IPOPDE]: Records fetched: " + iDataCount.ToString();
            CGeneral.LogToFile(sLogMsg);
            LogToRTB(sLogMsg, clrOutput);
            this.Refresh();

            //3. UpdateComputedFields
            iCurrActivity += 1;
            UpdateComputedFields(iCurrActivity, dtbData);

            //.....write file
            pb.Minimum = 0;
            pb.Maximum = iDataCount;
            pb.Value = 0;
            sLogMsg = "[IPOPDE]: Writing data to export file...";
            CGeneral.LogToFile(sLogMsg);
            LogToRTB(sLogMsg, clrInfo);
            this.Refresh();
            string sTimeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            // The name joins the print path, a yyyyMMdd_HHmmss timestamp, the literal PrintData
            // and the issue id with double underscores. For example, issue ABC gives
            // <path><timestamp>__PrintData__ABC.<extension>.
            string sFName = CGeneral.sPrintDataPath + sTimeStamp + "__" + "PrintData" + "__" + sIssueId + "." + CGeneral.sIPOPrnFileExtn;
            // The file is written from the updated table, so it holds the word forms produced in
            // step 3.
            CGeneral.DtbToDsvFile(dtbData, 0, sFName, CGeneral.sIPOPrnFileDelim, true);
            pb.Value = iDataCount;            //Manually ensure it reaches 100% :-)
            this.Refresh();
            sLogMsg = "[IPOPDE]: Saved file: " + sFName;
            CGeneral.LogToFile(sLogMsg);
            LogToRTB(sLogMsg, clrOutput);
            this.Refresh();

            //Done
            IPOPDEEnd();
        }
        /// <summary>
        /// Reached at the end of IPOPDEProcess on success and from cmdGo_Click on failure, so Go is
        /// re-enabled and the cursor restored on both paths.
        /// </summary>
        private void IPOPDEEnd()
        {
            sLogMsg = "[IPOPDE]: IPO Print Data Export -- END";
            CGeneral.LogToFile(sLogMsg);
            LogToRTB(sLogMsg, clrInfo);
            this.Refresh();

            cmdGo.Enabled = true;
            this.Cursor = Cursors.Default;
        }
        #endregion

        #endregion

        #region "Events"
        /// <summary>
        /// Logs the close, clears the box, detaches the handlers and drops the owner callback. Any
        /// exception is ignored, and the close is never cancelled.
        /// </summary>
        private void frmExpIPOPrintFile_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                sLogMsg = "Closing.";
                FireStatusCB("Info", sLogMsg);
                LogToRTB(sLogMsg, clrInfo);
                this.Refresh();
                ClearRTB();
                RemHandlers();
                oStatusCBHandler = null;
            }
            catch
            {
                //Ignore
            }
        }
        /// <summary>
        /// The log colours are assigned first so every later line uses them. A failure is sent to
        /// the owner as Exception status, and the form stays open.
        /// </summary>
        private void frmExpIPOPrintFile_Shown(object sender, EventArgs e)
        {
            this.Cursor = Cursors.AppStarting;
            try
            {
                //Init
                clrInfo = Color.Silver;
                clrOutput = Color.LimeGreen;
                clrError = Color.SandyBrown;

                this.Text = sTitle;
                ClearRTB();

                sLogMsg = "Initializing...";
                FireStatusCB("Info", sLogMsg);
                LogToRTB(sLogMsg, clrInfo);
                this.Refresh();

                AddHandlers();
                SetControlDefaults();

                sLogMsg = "Initialized.";
                FireStatusCB("Output", sLogMsg);
                LogToRTB(sLogMsg, clrOutput);
                this.Refresh();
            }
            catch (Exception Ex)
            {
                sLogMsg = "Init failed: " + Ex.Message;
                FireStatusCB("Exception", sLogMsg);
                LogToRTB(sLogMsg, clrError);
                this.Refresh();
            }
            this.Cursor = Cursors.Default;
        }
        /// <summary>
        /// Any exception from the three steps, including a missing issue id or a declined
        /// re-export, is logged in the error colour, and the run is closed through IPOPDEEnd.
        /// </summary>
        private void cmdGo_Click(object sender, EventArgs e)
        {
            try
            {
                IPOPDEStart();                      //Always first
                IPOPDEInput();                      //Validate as per operations' reqt
                IPOPDEProcess();                    //Time to move on
            }
            catch (Exception Ex)
            {
                sLogMsg = Ex.Message;
                CGeneral.LogToFile(sLogMsg);
                LogToRTB(sLogMsg, clrError);
                this.Refresh();
                IPOPDEEnd();                        //Always last
            }
        }
        #endregion
    }
}
