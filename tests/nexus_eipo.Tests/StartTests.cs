/*
 * Checks start-up and the simplest services of the running program. It reads the log written while
 * ProgramFixture started the program, the issue id lookup, and the error for an unknown service.
 * It also checks the MultiDBAptr layer calling a MySQL procedure and function directly with output
 * and return parameters.
 */
using System.Data;
using MultiDBAptr;
using Xunit;

namespace nexus_eipo.Tests
{
    [Collection("program")]
    public class StartTests
    {
        private readonly ProgramFixture oFixture;

        public StartTests(ProgramFixture oFixture)
        {
            this.oFixture = oFixture;
        }

        [Fact]
        public void StartUp_ChecksDbAndConnectsTheThreeEngines()
        {
            // The log is passed as the failure message, so a failed start shows its cause.
            string sLog = oFixture.oConsole.txtLog.Text;
            Assert.True(oFixture.bStarted, sLog);
            Assert.Contains("DB Compatible. (Required: 1.0.0; Available: 1.0.0)", sLog);
            Assert.Contains("Engine created: 127.0.0.1:7101", sLog);
            Assert.Contains("Engine created: 127.0.0.1:7102", sLog);
            Assert.Contains("Engine created: 127.0.0.1:7103", sLog);
            Assert.Contains("[ 63001 1 bse_ipo 10200 1 BSEIPO ]", sLog);
            Assert.Contains("[ 0 1 get_ipo_print_data ]", sLog);
            Assert.Contains("[ 0 1 get_ipo_issue_ids ]", sLog);
        }

        [Fact]
        public void GetIpoIssueIds_AnswersTheIdsOrNoData()
        {
            ProgramFixture.Sql("delete from IPOOrderMrv");
            Assert.Equal(new[] { "RP|49166=FAILURE: No data found." }, ProgramFixture.Request("RQ|get_ipo_issue_ids"));

            // Three bids over two issue ids. The answer is one line naming each id, with ISS1
            // covering two bids.
            ProgramFixture.Sql("insert into IPOOrderMrv (AppNo,BidNo,IssueId,ExchSeg) values (1,1,'ISS1','nse_ipo'),(2,1,'ISS2','bse_ipo'),(3,1,'ISS1','nse_ipo')");
            string[] saAnswer = ProgramFixture.Request("RQ|get_ipo_issue_ids");
            Assert.Single(saAnswer);
            Assert.Contains("63032=ISS1", saAnswer[0]);
            Assert.Contains("63032=ISS2", saAnswer[0]);
            Assert.Contains("49166=SUCCESS", saAnswer[0]);
        }

        [Fact]
        public void UnknownService_IsAnsweredWithAnError()
        {
            // A service with no handler gets an ER line instead of RP.
            Assert.Equal(new[] { "ER|No server serves request no_such_service" }, ProgramFixture.Request("RQ|no_such_service"));
        }

        [Fact]
        public void MultiDBAptr_RunsAProcedureWithAnOutputParameter()
        {
            ProgramFixture.Sql("drop procedure if exists TestDouble");
            ProgramFixture.Sql("create procedure TestDouble(in iIn int, out iOut int) begin set iOut = iIn * 2; select iIn as Given; end");

            // Opens its own connection with the program's database settings, separate from MDBOps.
            MDB oMDB = new MDB(MDBType.MySQL, MDBOps.sDBServer, MDBOps.sDBDatabase, MDBOps.sDBUserId, MDBOps.sDBPwd, 30);
            MDBParam[] oaParam = {
                new MDBParam("iIn", MDBParamType.Int32, ParameterDirection.Input, 0, 21),
                new MDBParam("iOut", MDBParamType.Int32, ParameterDirection.Output, 0, null)
            };
            // The procedure sets its output parameter to double its input and also returns a
            // result set, so both paths are checked: 21 gives 42 and a Given column of 21.
            DataSet oDS = oMDB.ExecSelect(CommandType.StoredProcedure, "TestDouble", oaParam);
            oMDB.Disconnect();

            Assert.Equal(42, System.Convert.ToInt32(oaParam[1].GetParamValue()));
            Assert.Equal(21, System.Convert.ToInt32(oDS.Tables[0].Rows[0]["Given"]));

            // A function is called as a stored procedure with a ReturnValue parameter: an input of
            // 5 gives 15.
            ProgramFixture.Sql("drop function if exists TestTriple");
            ProgramFixture.Sql("create function TestTriple(iIn int) returns int deterministic return iIn * 3");
            MDBParam[] oaFuncParam = {
                new MDBParam("iIn", MDBParamType.Int32, ParameterDirection.Input, 0, 5),
                new MDBParam("iRet", MDBParamType.Int32, ParameterDirection.ReturnValue, 0, null)
            };
            oMDB.ExecNonSelect(CommandType.StoredProcedure, "TestTriple", oaFuncParam);
            // The same MDB object is reused for the function after the first Disconnect.
            oMDB.Disconnect();
            Assert.Equal(15, System.Convert.ToInt32(oaFuncParam[1].GetParamValue()));
        }
    }
}
