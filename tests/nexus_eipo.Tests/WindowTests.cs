/*
 * Opens two of the program's forms without a user. The DB password form is checked for what it
 * writes to the settings on Cancel and OK, and for the status events it raises. The print file
 * export form is checked against the program's log file and the .prn file it writes. Controls are
 * driven with PerformClick after ShowAndSettle has let the form finish loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace nexus_eipo.Tests
{
    [Collection("program")]
    public class WindowTests
    {
        private readonly ProgramFixture oFixture;

        public WindowTests(ProgramFixture oFixture)
        {
            this.oFixture = oFixture;
        }

        /// <summary>
        /// Runs the message loop for about 200 ms so the form's load handlers have run before its
        /// controls are used.
        /// </summary>
        private static void ShowAndSettle(Form oForm)
        {
            oForm.Show();
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        private static string ProgramLog()
        {
            // Opened with FileShare.ReadWrite so it can be read while the program still has the
            // log open for writing.
            using (var oStream = new FileStream(CGeneral.sLogFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var oReader = new StreamReader(oStream))
            {
                return oReader.ReadToEnd();
            }
        }

        [Fact]
        public void DBPwd_SaveWritesTheUserAndEncryptedPasswordAndCancelWritesNothing()
        {
            // Keeps the current settings so the finally block can restore them, since OK
            // overwrites them.
            string sUser = ConfigSettings.ReadSetting("DB_USER_ID");
            string sPassword = ConfigSettings.ReadSetting("DB_PASSWORD");
            var lstEvents = new List<string>();
            try
            {
                using (var oForm = new frmDBPwd())
                {
                    oForm.StatusEvent += (saEvtMsg) => lstEvents.Add(saEvtMsg[0] + ": " + saEvtMsg[1]);
                    ShowAndSettle(oForm);
                    oForm.txtLoginId.Text = "other_user";
                    // The password contains a semicolon to check that it survives being stored.
                    oForm.txtPassword.Text = "s3cret;pwd";

                    // Cancel leaves both settings as they were.
                    oForm.cmdCancel.PerformClick();
                    Assert.Equal(sUser, ConfigSettings.ReadSetting("DB_USER_ID"));
                    Assert.Equal(sPassword, ConfigSettings.ReadSetting("DB_PASSWORD"));

                    oForm.cmdOk.PerformClick();
                    Assert.Equal("other_user", ConfigSettings.ReadSetting("DB_USER_ID"));
                    // The stored password differs from the typed one but decrypts back to it.
                    Assert.NotEqual("s3cret;pwd", ConfigSettings.ReadSetting("DB_PASSWORD"));
                    Assert.Equal("s3cret;pwd", CGeneral.DecryptStr(ConfigSettings.ReadSetting("DB_PASSWORD")));
                }
            }
            finally
            {
                ConfigSettings.WriteSetting("DB_USER_ID", sUser);
                ConfigSettings.WriteSetting("DB_PASSWORD", sPassword);
            }
            // Events arrive in order: waiting, cancel, saving, saved.
            Assert.Equal(new[] {
                "Info: [DB Pwd window]: Waiting for user to set DB Pwd...",
                "Exception: [DB Pwd window]: User cancelled operation",
                "Info: Saving DB Pwd...",
                "OK: [DB Pwd window]: Password saved." }, lstEvents);
        }

        [Fact]
        public void ExportPrintFile_WritesTheIssuesBidsInWordsAndMarksThemExported()
        {
            OrderTests.SeedOrderData();
            OrderTests.PlaceOpenBid();
            // Deletes earlier print files so the single file found below is from this run.
            foreach (string sOld in Directory.GetFiles(CGeneral.sPrintDataPath, "*__PrintData__*.prn"))
            {
                File.Delete(sOld);
            }
            var lstStatus = new List<string>();

            using (var oForm = new frmExpIPOPrintFile((sType, sMsg) => lstStatus.Add(sType + ": " + sMsg), "Export IPO Print File"))
            {
                ShowAndSettle(oForm);
                Assert.Contains("Output: [frmExpIPOPrintFile]: Initialized.", lstStatus);

                // With no issue id nothing is exported, and the error appears only in the log.
                oForm.cmdGo.PerformClick();
                Assert.Contains("[IPOPDE]: IssueId required", ProgramLog());

                oForm.txtExpIssueId.Text = "NONE";
                oForm.cmdGo.PerformClick();
                // An issue with no bids produces no file.
                Assert.Contains("[IPOPDE]: No records found.", ProgramLog());
                Assert.Empty(Directory.GetFiles(CGeneral.sPrintDataPath, "*__PrintData__*.prn"));

                oForm.txtExpIssueId.Text = "ACME";
                oForm.cmdGo.PerformClick();
            }

            string[] saFiles = Directory.GetFiles(CGeneral.sPrintDataPath, "*__PrintData__ACME.prn");
            Assert.Single(saFiles);
            string[] saLines = File.ReadAllLines(saFiles[0]);
            // A header line plus one line for the single open bid.
            Assert.Equal(2, saLines.Length);
            Assert.StartsWith("ExchSeg|AppNo|AppDate|IssueId|", saLines[0]);
            Assert.StartsWith("nse_ipo|1000|", saLines[1]);
            // A quantity of 150 at price 100 gives an amount of 15000, written in figures and in
            // words.
            Assert.Contains("|150|one hundred and fifty|100|0|zero|0|0|zero|0|15000|Rupees fifteen thousand only", saLines[1]);
            // Bids written to the file are marked exported in IPOOrderMrv.
            Assert.Equal("exported", ProgramFixture.Scalar(OrderTests.BID_STATUS));
        }
    }
}
