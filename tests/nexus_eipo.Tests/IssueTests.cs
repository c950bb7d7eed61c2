/*
 * Tests adding, editing, reading and listing company issues, OFS issues and broker application
 * number ranges by sending request lines through ProgramFixture and comparing the RP lines
 * exactly. Each test that writes empties its table with ProgramFixture.Sql first, so duplicates
 * and lists depend only on its own requests. Open and close dates are relative to today: an issue
 * open from yesterday to next week counts as current and one that closed yesterday does not, which
 * is how the current and all lists are told apart.
 */
using System;
using Xunit;

namespace nexus_eipo.Tests
{
    /// <summary>
    /// Shares the program collection with BookAllotmentTests, so the two classes never run at the
    /// same time.
    /// </summary>
    [Collection("program")]
    public class IssueTests
    {
        /// <summary>
        /// The dates are relative to the day of the run, so the current-issue checks hold on any
        /// day; they are taken once per run.
        /// </summary>
        private static readonly string sYesterday = DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy");
        private static readonly string sNextWeek = DateTime.Today.AddDays(7).ToString("dd/MM/yyyy");
        private static readonly string sLastMonth = DateTime.Today.AddDays(-30).ToString("dd/MM/yyyy");

        private readonly ProgramFixture oFixture;

        public IssueTests(ProgramFixture oFixture)
        {
            this.oFixture = oFixture;
        }

        /// <summary>An issue's fields as add/edit requests carry them, open from dtOpen to dtClose.</summary>
        internal static string IssueFields(string sSymbol, string sFaceValue, string sOpen, string sClose)
        {
            // Of the three 107 fields, the first is the open date, the second the close date, and
            // the third repeats the close date; the date error below names them OpenDate,
            // CloseDate and FinalModDate. The symbol goes into tag 3, the face value into 13041,
            // and the group 10610 is RET, which OFS ids take as their suffix.
            return "|3=" + sSymbol + "|63017=Book Building|10116=EQ|13041=" + sFaceValue + "|43433=95|43433=100" +
                   "|107=" + sOpen + "|107=" + sClose + "|107=" + sClose + "|55=10|55=1000000|30024=950|10027=10" +
                   "|10303=Y|13004=Some notes|10046=http://rhp|67=17:00|64836=DD|64929=Mumbai|64928=Issuer" +
                   "|54009=200000|64211=200000|66=0|12019=0|12020=P|63005=0.05|63030=TPREF|10610=RET|63059=Y|61002=INE000A01";
        }

        [Fact]
        public void CompanyIssues_AddReadEditListAndRefuseDuplicates()
        {
            ProgramFixture.Sql("delete from IPOIssues");

            Assert.Equal(new[] { "RP|63032=ACME|49166=SUCCESS" }, ProgramFixture.Request("RQ|add_company_issues" + IssueFields("ACME", "10", sYesterday, sNextWeek)));
            Assert.Equal(new[] { "RP|63032=OLDCO|49166=SUCCESS" }, ProgramFixture.Request("RQ|add_company_issues" + IssueFields("OLDCO", "10", sLastMonth, sYesterday)));
            // No 63001 is sent, yet the error names nse_ipo, so nse_ipo is the segment used when
            // none is given.
            Assert.Equal(new[] { "RP|49166=FAILURE: Duplicate IssueId (nse_ipo, ACME)" }, ProgramFixture.Request("RQ|add_company_issues" + IssueFields("ACME", "10", sYesterday, sNextWeek)));

            // The reply is not an echo of the request: fields come back in the program's own
            // order, 10100 and 3 both hold the symbol, 10610 is empty though RET was sent, and
            // 63059 and 61002 are absent.
            string sExpected = "RP|63032=ACME|63017=Book Building|10116=EQ|13041=10|43433=95|43433=100|107=" + sYesterday + "|107=" + sNextWeek + "|107=" + sNextWeek +
                "|55=10|55=1000000|30024=950|10027=10|10303=Y|10046=http://rhp|13004=Some notes|10100=ACME|3=ACME|10610=|67=17:00|64836=DD|64929=Mumbai|64928=Issuer" +
                "|54009=200000|64211=200000|66=0|12019=0|63005=0.05|12020=P|63030=TPREF|49166=SUCCESS|49166=Record 1 of 1.";
            Assert.Equal(new[] { sExpected }, ProgramFixture.Request("RQ|get_company_issue|63032=ACME"));
            // OLDCO closed yesterday, so only ACME is current, and the answer matches the
            // single-issue read.
            Assert.Equal(new[] { sExpected }, ProgramFixture.Request("RQ|get_current_issues"));
            // Both ids, open or closed, come back in one RP line.
            Assert.Equal(new[] { "RP|63032=ACME|63032=OLDCO|49166=SUCCESS|49166=Record 1 of 1." }, ProgramFixture.Request("RQ|get_all_company_issues"));

            // The edit sends the same fields with face value 20, and the changed 13041 shows up on
            // the next read.
            Assert.Equal(new[] { "RP|63032=ACME|49166=SUCCESS" }, ProgramFixture.Request("RQ|edit_company_issues" + IssueFields("ACME", "20", sYesterday, sNextWeek)));
            Assert.Contains("|13041=20|", ProgramFixture.Request("RQ|get_company_issue|63032=ACME")[0]);
            // Editing an id that was never added fails and names the id with the default segment.
            Assert.Equal(new[] { "RP|49166=FAILURE: IssueId not found (nse_ipo, NONE)" }, ProgramFixture.Request("RQ|edit_company_issues" + IssueFields("NONE", "20", sYesterday, sNextWeek)));
            Assert.Equal(new[] { "RP|49166=FAILURE: No data found." }, ProgramFixture.Request("RQ|get_company_issue|63032=NONE"));
        }

        [Fact]
        public void CompanyIssues_RequiredFieldsAreAskedFor()
        {
            // Tag 3 is labelled ExchSymbol by add and SymbolName by edit; neither request carries
            // it here.
            Assert.Equal(new[] { "RP|49166=FAILURE: Expected [3 1 ExchSymbol]." }, ProgramFixture.Request("RQ|add_company_issues|63001=bse_ipo"));
            Assert.Equal(new[] { "RP|49166=FAILURE: Expected [3 1 SymbolName]." }, ProgramFixture.Request("RQ|edit_company_issues"));
            // 31/02 is not a real date, and the error lists all three 107 fields together.
            Assert.Equal(new[] { "RP|49166=FAILURE: Invalid input [107 1 OpenDate(dd/mm/yyyy) 107 1 CloseDate(dd/mm/yyyy) 107 1 FinalModDate(dd/mm/yyyy)]." },
                ProgramFixture.Request("RQ|add_company_issues" + IssueFields("BADDT", "10", "31/02/2026", sNextWeek)));
            // OFS adds also require the group 10610.
            Assert.Equal(new[] { "RP|49166=FAILURE: Expected [10610 1 sGroup]." }, ProgramFixture.Request("RQ|add_company_ofs_issues|3=OFSCO"));
        }

        [Fact]
        public void OfsIssues_AddBroadcastsReadEditAndList()
        {
            ProgramFixture.Sql("delete from IPOOFSIssues");

            // Each peer gets a broadcast for every OFS add and edit, and both are read before the
            // next request, so each ReadLine matches one change.
            using (var oReqPeer = new ProgramFixture.Peer(7102))
            using (var oTPlantPeer = new ProgramFixture.Peer(7103))
            {
                // The OFS issue id joins the symbol and the group with a dash: OFSCO and RET give
                // OFSCO-RET.
                Assert.Equal(new[] { "RP|63032=OFSCO-RET|49166=SUCCESS" }, ProgramFixture.Request("RQ|add_company_ofs_issues" + IssueFields("OFSCO", "5", sYesterday, sNextWeek)));
                // The broadcast on 7102 leads with 54211=scrip update, while the one on 7103
                // starts directly with the id in 63100.
                Assert.StartsWith("BC|54211=scrip update|63100=OFSCO-RET|", oReqPeer.ReadLine());
                Assert.StartsWith("BC|63100=OFSCO-RET|", oTPlantPeer.ReadLine());

                Assert.Equal(new[] { "RP|63032=OFSCO-RET|49166=SUCCESS" }, ProgramFixture.Request("RQ|edit_company_ofs_issues" + IssueFields("OFSCO", "7", sYesterday, sNextWeek)));
                Assert.Contains("|13041=7|", oReqPeer.ReadLine());
                Assert.Contains("|13041=7|", oTPlantPeer.ReadLine());
            }

            Assert.Equal(new[] { "RP|49166=FAILURE: Duplicate IssueId (nse_ipo, OFSCO-RET)" }, ProgramFixture.Request("RQ|add_company_ofs_issues" + IssueFields("OFSCO", "5", sYesterday, sNextWeek)));
            // Changing only the group to OLD gives a distinct id, OFSCO-OLD, so the same symbol
            // can be added again; its dates end yesterday.
            Assert.Equal(new[] { "RP|63032=OFSCO-OLD|49166=SUCCESS" }, ProgramFixture.Request("RQ|add_company_ofs_issues" + IssueFields("OFSCO", "5", sLastMonth, sYesterday).Replace("10610=RET", "10610=OLD")));

            string sIssue = ProgramFixture.Request("RQ|get_company_ofs_issue|63032=OFSCO-RET")[0];
            Assert.StartsWith("RP|63032=OFSCO-RET|63017=Book Building|10116=EQ|13041=7|43433=95|43433=100|107=" + sYesterday, sIssue);
            // Unlike a company issue read, an OFS issue read ends with 63059 and 61002 as they
            // were sent.
            Assert.EndsWith("|63059=Y|61002=INE000A01|49166=SUCCESS|49166=Record 1 of 1.", sIssue);
            // Only OFSCO-RET is open today.
            Assert.Equal(new[] { sIssue }, ProgramFixture.Request("RQ|get_current_ofs_issues"));
            Assert.Equal(new[] { "RP|63032=OFSCO-OLD|63032=OFSCO-RET|49166=SUCCESS|49166=Record 1 of 1." }, ProgramFixture.Request("RQ|get_all_company_ofs_issues"));
        }

        [Fact]
        public void BrokerAppNoRanges_StoreReplaceReadAndRefuseOverlaps()
        {
            ProgramFixture.Sql("delete from BrokerAppNoRanges");

            // The reply names segment nse_ipo, though no segment was sent.
            Assert.Equal(new[] { "RP|63032=ACME|64056=BRK1|63001=nse_ipo|49166=SUCCESS" }, ProgramFixture.Request("RQ|set_broker_appno_range|64056=BRK1|63032=ACME|40001=1000|40002=1999"));
            Assert.Equal(new[] { "RP|40001=1000|40002=1999|49166=SUCCESS|49166=Record 1 of 1." }, ProgramFixture.Request("RQ|get_broker_appno_range|64056=BRK1|63032=ACME|63001=nse_ipo"));

            // Setting the same broker and issue again replaces the range, 1000-1999 becoming
            // 1000-2999, instead of being refused as an overlap with itself.
            ProgramFixture.Request("RQ|set_broker_appno_range|64056=BRK1|63032=ACME|40001=1000|40002=2999");
            Assert.Equal(new[] { "RP|40001=1000|40002=2999|49166=SUCCESS|49166=Record 1 of 1." }, ProgramFixture.Request("RQ|get_broker_appno_range|64056=BRK1|63032=ACME"));

            // BRK2's 2500-3500 overlaps BRK1's 1000-2999 at 2500-2999 in nse_ipo, so it is
            // refused, and the error names the range it hit.
            Assert.Equal(new[] { "RP|49166=FAILURE: Given range overlaps with an existing broker range (nse_ipo, BRK1: 1000-2999) " },
                ProgramFixture.Request("RQ|set_broker_appno_range|64056=BRK2|63032=ACME|40001=2500|40002=3500"));
            // The same numbers are accepted on bse_ipo, so overlaps are checked only within one
            // segment.
            Assert.Equal(new[] { "RP|63032=ACME|64056=BRK2|63001=bse_ipo|49166=SUCCESS" }, ProgramFixture.Request("RQ|set_broker_appno_range|64056=BRK2|63032=ACME|63001=bse_ipo|40001=2500|40002=3500"));
            // BRK2's range exists only under bse_ipo, so the nse_ipo read finds nothing.
            Assert.Equal(new[] { "RP|49166=FAILURE: No data found." }, ProgramFixture.Request("RQ|get_broker_appno_range|64056=BRK2|63032=ACME|63001=nse_ipo"));
            // A start without an end fails on field 40002, labelled lAppNoEnd.
            Assert.Equal(new[] { "RP|49166=FAILURE: Invalid input [40002 1 lAppNoEnd]." }, ProgramFixture.Request("RQ|set_broker_appno_range|64056=BRK3|63032=ACME|40001=1"));
        }
    }
}
