using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace nexus_eipo.Tests
{
    /// <summary>Starts the program once, as Program.Main does, for every test that talks to it.</summary>
    public class ProgramFixture : IDisposable
    {
        internal readonly frmConsole oConsole;
        internal readonly bool bStarted;

        public ProgramFixture()
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(ProgramFixture).Assembly.Location));
            oConsole = new frmConsole();
            bStarted = oConsole.StartUp();
        }

        public void Dispose()
        {
            oConsole.Dispose();
        }

        /// <summary>Sends one request line to an engine's port and returns the answer's RP/ER lines, up to END.</summary>
        internal static string[] Request(string sLine, int iPort = 7102)
        {
            using (Peer oPeer = new Peer(iPort))
            {
                oPeer.Send(sLine);
                var lstLines = new List<string>();
                string sIn;
                while ((sIn = oPeer.ReadLine()) != null && sIn != "END")
                {
                    if (!sIn.StartsWith("BC|"))
                    {
                        lstLines.Add(sIn);
                    }
                }
                return lstLines.ToArray();
            }
        }

        /// <summary>A connection to one of the program's ports, as an adapter or client holds it.</summary>
        internal class Peer : IDisposable
        {
            private readonly TcpClient oClient;
            private readonly StreamReader oReader;

            internal Peer(int iPort)
            {
                oClient = new TcpClient("127.0.0.1", iPort);
                oClient.ReceiveTimeout = 5000;
                oReader = new StreamReader(oClient.GetStream());
                System.Threading.Thread.Sleep(100);
            }

            internal void Send(string sLine)
            {
                byte[] baLine = Encoding.UTF8.GetBytes(sLine + "\n");
                oClient.GetStream().Write(baLine, 0, baLine.Length);
            }

            internal string ReadLine()
            {
                return oReader.ReadLine();
            }

            public void Dispose()
            {
                oClient.Close();
            }
        }

        internal static void Sql(string sQry)
        {
            MDBOps.ExecNonSelect(CommandType.Text, sQry);
        }

        /// <summary>The first column of the first row, as text ("" when there is none).</summary>
        internal static string Scalar(string sQry)
        {
            DataTable oTable = MDBOps.ExecSelect(CommandType.Text, sQry).Tables[0];
            return oTable.Rows.Count > 0 ? oTable.Rows[0][0].ToString() : "";
        }

        /// <summary>Waits up to five seconds for a query to give the expected value, and returns the last value read.</summary>
        internal static string WaitFor(string sQry, string sExpected)
        {
            string sValue = Scalar(sQry);
            for (int i = 0; i < 50 && sValue != sExpected; i++)
            {
                System.Threading.Thread.Sleep(100);
                sValue = Scalar(sQry);
            }
            return sValue;
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
