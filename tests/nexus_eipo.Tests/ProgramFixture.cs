using System;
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

        /// <summary>Sends one request line to an engine's port and returns the answer's lines, up to END.</summary>
        internal static string[] Request(string sLine, int iPort = 7102)
        {
            using (TcpClient oClient = new TcpClient("127.0.0.1", iPort))
            {
                NetworkStream oStream = oClient.GetStream();
                byte[] baLine = Encoding.UTF8.GetBytes(sLine + "\n");
                oStream.Write(baLine, 0, baLine.Length);
                StreamReader oReader = new StreamReader(oStream);
                var lstLines = new System.Collections.Generic.List<string>();
                string sIn;
                while ((sIn = oReader.ReadLine()) != null && sIn != "END")
                {
                    lstLines.Add(sIn);
                }
                return lstLines.ToArray();
            }
        }

        internal static void Sql(string sQry)
        {
            MDBOps.ExecNonSelect(CommandType.Text, sQry);
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }
}
