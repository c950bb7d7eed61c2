/*
 * Checks bids that the program holds back instead of forwarding. Pay gate bids (63076=Y) wait in
 * pay gate pending until an auth request approves or rejects them. AMO bids (54205=amo) wait until
 * ipo_amo_trigger forwards every parked bid at once. Each test seeds through OrderTests and plays
 * the adapter on port 7101, so approval and triggering show up as a put order request arriving
 * there. The last test reads the mid-day recon and print data left behind by reports and bids.
 */
using System;
using Xunit;

namespace nexus_eipo.Tests
{
    [Collection("program")]
    public class PayGateAmoReconTests
    {
        /// <summary>
        /// Approval request for AppNo 1000 of ACC1 and ACME. Tests append the bid number and
        /// 65008=OK or NOT_OK.
        /// </summary>
        private const string AUTH = "RQ|auth_ipo_pay_gate_order|64820=1000|54001=ACC1|63032=ACME|63001=nse_ipo";

        private readonly ProgramFixture oFixture;

        public PayGateAmoReconTests(ProgramFixture oFixture)
        {
            this.oFixture = oFixture;
        }

        /// <summary>
        /// Reads the status of the given bid of AppNo 1000.
        /// </summary>
        private static string Status(int iBidNo)
        {
            return ProgramFixture.Scalar("select Status from IPOOrderMrv where AppNo=1000 and BidNo=" + iBidNo);
        }

        [Fact]
        public void PayGateBids_AreParkedListedThenApprovedToTheAdapterOrRejected()
        {
            OrderTests.SeedOrderData();
            using (var oAdapter = new ProgramFixture.Peer(7101))
            {
                Assert.Contains("49166=SUCCESS", ProgramFixture.Request("RQ|set_ipo_order" + OrderTests.ORDER + "|63076=Y")[0]);
                Assert.Contains("49166=SUCCESS", ProgramFixture.Request("RQ|set_ipo_order" + OrderTests.ORDER.Replace("50110=1", "50110=2") + "|63076=Y")[0]);
                Assert.Equal("pay gate pending", Status(1));

                // The pending list has one line per parked bid of the issue, here bids 1 and 2 of
                // AppNo 1000.
                string[] saPending = ProgramFixture.Request("RQ|get_ipo_pay_gate_pend_orders|63032=ACME");
                Assert.Equal(2, saPending.Length);
                Assert.Contains("|64820=1000|", saPending[0]);
                Assert.Contains("|64025=PAY_GATE|", saPending[0]);
                Assert.Equal(new[] { "RP|49166=FAILURE: No data found." }, ProgramFixture.Request("RQ|get_ipo_pay_gate_pend_orders|63032=OTHER"));

                // Approval forwards the parked bid to the adapter, which makes it open pending
                // like a directly placed bid.
                Assert.EndsWith("|65008=OK|10303=auth ipo pay gate order req received.|49166=SUCCESS", ProgramFixture.Request(AUTH + "|50110=1|65008=OK")[0]);
                Assert.StartsWith("RQ|nse_ipo_put_order_EXU1|", oAdapter.ReadLine());
                oAdapter.Send("END");
                Assert.Equal("open pending", Status(1));

                // NOT_OK rejects bid 2; the answer to this request is not checked.
                ProgramFixture.Request(AUTH + "|50110=2|65008=NOT_OK");
                Assert.Equal("pay gate rejected", Status(2));
            }
            // A rejected bid no longer awaits auth, so approving it later fails. The rest of the
            // message varies and is left unchecked.
            Assert.StartsWith("RP|49166=FAILURE: Bid status not awaiting pay gate auth (", ProgramFixture.Request(AUTH + "|50110=2|65008=OK")[0]);
            // Only OK and NOT_OK are accepted in 65008.
            Assert.Equal(new[] { "RP|49166=FAILURE: Invalid input [65008 1 sOrderAuthStatus(OK / NOT_OK)]." }, ProgramFixture.Request(AUTH + "|50110=1|65008=MAYBE"));
        }

        [Fact]
        public void AmoBids_AreParkedUntilTheTriggerSendsThem()
        {
            OrderTests.SeedOrderData();
            using (var oAdapter = new ProgramFixture.Peer(7101))
            {
                Assert.Contains("49166=SUCCESS", ProgramFixture.Request("RQ|set_ipo_order" + OrderTests.ORDER + "|54205=amo")[0]);
                // An AMO bid keeps its initial status instead of being forwarded.
                Assert.Equal("put order req received", Status(1));

                // The trigger reports how many parked bids it will send, then forwards each one to
                // the adapter.
                Assert.Equal(new[] { "RP|10303=ipo amo trigger received.|65009=Number of bids to be processed: 1|49166=SUCCESS" }, ProgramFixture.Request("RQ|ipo_amo_trigger"));
                Assert.StartsWith("RQ|nse_ipo_put_order_EXU1|", oAdapter.ReadLine());
                oAdapter.Send("END");
            }
            Assert.Equal("open pending", Status(1));
            // Triggering leaves a history row with status amo triggered and an empty
            // OrderGenerationType.
            Assert.Equal("1", ProgramFixture.Scalar("select count(*) from IPOOrderHist where Status='amo triggered' and OrderGenerationType=''"));
            // Bids that were sent are no longer parked, so a second trigger finds none.
            Assert.Equal(new[] { "RP|10303=ipo amo trigger received.|65009=Number of bids to be processed: 0|49166=SUCCESS" }, ProgramFixture.Request("RQ|ipo_amo_trigger"));
        }

        [Fact]
        public void ReconAndPrintData_AnswerWhatTheReportsRecorded()
        {
            OrderTests.SeedOrderData();
            // IPOMidDayRecon is not among the tables SeedOrderData clears, so it is emptied here.
            ProgramFixture.Sql("delete from IPOMidDayRecon");
            OrderTests.PlaceOpenBid();
            using (var oAdapter = new ProgramFixture.Peer(7101))
            {
                // A report carrying 54026 stores that value against exchange user EXU1 in
                // IPOMidDayRecon.
                oAdapter.Send("BC" + OrderTests.REPORT_KEY + "|20001=status|54026=123456");
                Assert.Equal("123456", ProgramFixture.WaitFor("select ExchUsecs from IPOMidDayRecon where ExchUserId='EXU1'", "123456"));
            }
            Assert.Equal(new[] { "RP|54026=123456|49166=SUCCESS|49166=Record 1 of 1." }, ProgramFixture.Request("RQ|ipo_mid_day_recon|64013=EXU1", 7101));
            Assert.Equal(new[] { "RP|49166=FAILURE: No data found." }, ProgramFixture.Request("RQ|ipo_mid_day_recon|64013=OTHER", 7101));
            // End recon replaces the stored value, as the next query shows with 999.
            Assert.Equal(new[] { "RP|64013=EXU1|49166=SUCCESS" }, ProgramFixture.Request("RQ|ipo_end_recon|64013=EXU1|54026=999", 7101));
            Assert.Equal(new[] { "RP|54026=999|49166=SUCCESS|49166=Record 1 of 1." }, ProgramFixture.Request("RQ|ipo_mid_day_recon|64013=EXU1", 7101));

            string sToday = DateTime.Today.ToString("dd/MM/yyyy");
            // Today's print data for ACME holds the one open bid, with its quantity of 150.
            string[] saPrint = ProgramFixture.Request("RQ|get_ipo_print_data|49148=" + sToday + "|63032=ACME", 7101);
            Assert.Single(saPrint);
            Assert.StartsWith("RP|3=ACME|10610=|64820=1000|64821=1000|64825=IN30001|", saPrint[0]);
            Assert.Contains("|12004=150|", saPrint[0]);
            // Neither the offline filter nor an earlier date matches the bid.
            Assert.Equal(new[] { "RP|49166=FAILURE: No data." }, ProgramFixture.Request("RQ|get_ipo_print_data|49148=" + sToday + "|13004=offline", 7101));
            Assert.Equal(new[] { "RP|49166=FAILURE: No data." }, ProgramFixture.Request("RQ|get_ipo_print_data|49148=01/01/2020", 7101));
        }
    }
}
