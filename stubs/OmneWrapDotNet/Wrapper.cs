// Stand-in for the messaging layer (the real one can't be had). Each engine listens on its device
// (host:port) and speaks one text line per message over TCP, fields written as tag=value joined by '|':
//   RQ|service|fields   a request: served by the handler class registered for the service, answered
//                       with RP|fields lines (ER|text for an error) and END
//   BC|fields           a broadcast: handed to every subscription whose tags and values all match
// AddRq sends RQ lines to a connected peer and hands its RP/ER lines, up to END, to the callback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OmneWrapDotNet
{
    public static class Wrapper
    {
        public static WrpEngine CreateEngine(string sDevice, string sAdmSock, WrpCnnType oCnnType)
        {
            return new WrpEngine(sDevice, sAdmSock);
        }
    }

    public class WrpEngine
    {
        private readonly string sAdmSock;
        private readonly TcpListener oListener;
        private readonly Dictionary<string, Tuple<string, Type>> dictSrvcs = new Dictionary<string, Tuple<string, Type>>();
        private readonly List<Tuple<List<int>, List<string>, IWrpWatchCB>> lstSubs = new List<Tuple<List<int>, List<string>, IWrpWatchCB>>();
        private readonly List<WrpPeer> lstPeers = new List<WrpPeer>();

        internal WrpEngine(string sDevice, string sAdmSock)
        {
            this.sAdmSock = sAdmSock;
            int iColon = (sDevice ?? "").LastIndexOf(':');
            if (iColon < 0)
            {
                throw new Exception("Device must be host:port, got: " + sDevice);
            }
            oListener = new TcpListener(IPAddress.Parse(sDevice.Substring(0, iColon)), int.Parse(sDevice.Substring(iColon + 1)));
            oListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            oListener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                WrpPeer oPeer = new WrpPeer(this, oListener.AcceptTcpClient());
                lock (lstPeers) { lstPeers.Add(oPeer); }
                new Thread(oPeer.ReadLoop) { IsBackground = true }.Start();
            }
        }

        internal void Dropped(WrpPeer oPeer)
        {
            lock (lstPeers) { lstPeers.Remove(oPeer); }
        }

        public void RegisterSrvc(string sSrvc, string sClassName, WrpRegRqRule oRule)
        {
            // The handler class is looked up once, among the types loaded now; null when there is none.
            Type oType = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException x) { return x.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => t.Name == sClassName && typeof(IWrpStdPage).IsAssignableFrom(t) && !t.IsAbstract);
            lock (dictSrvcs) { dictSrvcs[sSrvc] = Tuple.Create(sClassName, oType); }
        }

        public void Subscribe(List<int> oTags, List<string> oValues, IWrpWatchCB oWatchCB)
        {
            lock (lstSubs) { lstSubs.Add(Tuple.Create(oTags, oValues, oWatchCB)); }
        }

        public void SendBcast(WrpMsg oMsg)
        {
            WrpPeer[] oaPeers;
            lock (lstPeers) { oaPeers = lstPeers.ToArray(); }
            foreach (WrpPeer oPeer in oaPeers)
            {
                oPeer.WriteLine("BC" + oMsg.ToLine());
            }
        }

        /// <summary>Sends the request to the first connected peer; with none, the callback is told no server serves it.</summary>
        public void AddRq(WrpMsg oRqMsg, IWrpRqCB oRqCB, object oContext)
        {
            WrpRequest oRq = oRqMsg.oRequest ?? new WrpRequest("");
            WrpPeer oPeer;
            lock (lstPeers) { oPeer = lstPeers.FirstOrDefault(); }
            if (oPeer == null || !oPeer.SendRq(oRq, oRqCB, oContext))
            {
                ThreadPool.QueueUserWorkItem(o => Answer(oRq, oRqCB, oContext, null, "No server serves request " + oRq.sName));
            }
        }

        internal static void Answer(WrpRequest oRq, IWrpRqCB oRqCB, object oContext, WrpResponse oRp, string sError)
        {
            oRp = oRp ?? new WrpResponse();
            if (sError != null)
            {
                oRp.oCodeMsg.MsgAddDataString(32766, sError);
            }
            oRq.AddRp(oRp);
            oRqCB.Notify(oRq, oRq.GetRqMsg(), oContext);
        }

        internal void Serve(WrpPeer oPeer, string sSrvc, WrpMsg oMsg)
        {
            Tuple<string, Type> oSrvc;
            lock (dictSrvcs) { dictSrvcs.TryGetValue(sSrvc, out oSrvc); }
            string sClassName = oSrvc == null ? null : oSrvc.Item1;
            Type oType = oSrvc == null ? null : oSrvc.Item2;
            try
            {
                if (oType == null)
                {
                    oPeer.WriteLine("ER|" + (sClassName == null ? "No server serves request " + sSrvc : "Handler not found: " + sClassName));
                }
                else
                {
                    ((IWrpStdPage)Activator.CreateInstance(oType)).Notify(oMsg, sAdmSock, sSrvc, new WrpResponseMessage(oPeer));
                }
            }
            catch (Exception ex)
            {
                oPeer.WriteLine("ER|" + ex.Message.Replace("\n", " ").Replace("|", "/"));
            }
            oPeer.WriteLine("END");
        }

        internal void Deliver(WrpMsg oMsg)
        {
            Tuple<List<int>, List<string>, IWrpWatchCB>[] oaSubs;
            lock (lstSubs) { oaSubs = lstSubs.ToArray(); }
            foreach (var oSub in oaSubs)
            {
                bool bMatch = true;
                for (int i = 0; i < oSub.Item1.Count && bMatch; i++)
                {
                    bMatch = oMsg.MsgGetDataString(oSub.Item1[i]) == oSub.Item2[i];
                }
                if (bMatch)
                {
                    oSub.Item3.Notify(oMsg, sAdmSock);
                }
            }
        }
    }

    /// <summary>One connected peer: reads its lines, writes ours, and matches its answers to our requests in order.</summary>
    internal class WrpPeer
    {
        private readonly WrpEngine oEngine;
        private readonly TcpClient oClient;
        private readonly StreamWriter oWriter;
        private readonly Queue<Tuple<WrpRequest, IWrpRqCB, object>> qPending = new Queue<Tuple<WrpRequest, IWrpRqCB, object>>();
        private WrpResponse oCurrRp;

        internal WrpPeer(WrpEngine oEngine, TcpClient oClient)
        {
            this.oEngine = oEngine;
            this.oClient = oClient;
            oWriter = new StreamWriter(oClient.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
        }

        internal bool WriteLine(string sLine)
        {
            try
            {
                lock (oWriter) { oWriter.WriteLine(sLine); }
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal bool SendRq(WrpRequest oRq, IWrpRqCB oRqCB, object oContext)
        {
            lock (qPending)
            {
                qPending.Enqueue(Tuple.Create(oRq, oRqCB, oContext));
                if (WriteLine("RQ|" + oRq.sName + oRq.GetRqMsg().ToLine()))
                {
                    return true;
                }
                qPending.Dequeue();
                return false;
            }
        }

        internal void ReadLoop()
        {
            try
            {
                StreamReader oReader = new StreamReader(oClient.GetStream(), Encoding.UTF8);
                string sLine;
                while ((sLine = oReader.ReadLine()) != null)
                {
                    string[] saParts = sLine.TrimEnd('\r').Split('|');
                    switch (saParts[0])
                    {
                        case "RQ":
                            oEngine.Serve(this, saParts.Length > 1 ? saParts[1] : "", WrpMsg.FromParts(saParts, 2));
                            break;
                        case "BC":
                            oEngine.Deliver(WrpMsg.FromParts(saParts, 1));
                            break;
                        case "RP":
                            (oCurrRp = oCurrRp ?? new WrpResponse()).lstMsgs.Add(WrpMsg.FromParts(saParts, 1));
                            break;
                        case "ER":
                            (oCurrRp = oCurrRp ?? new WrpResponse()).oCodeMsg.MsgAddDataString(32766, sLine.Substring(3));
                            break;
                        case "END":
                            Tuple<WrpRequest, IWrpRqCB, object> oPend;
                            lock (qPending) { oPend = qPending.Count > 0 ? qPending.Dequeue() : null; }
                            if (oPend != null)
                            {
                                WrpEngine.Answer(oPend.Item1, oPend.Item2, oPend.Item3, oCurrRp, null);
                            }
                            oCurrRp = null;
                            break;
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                oEngine.Dropped(this);
                oClient.Close();
                lock (qPending)
                {
                    while (qPending.Count > 0)
                    {
                        var oPend = qPending.Dequeue();
                        ThreadPool.QueueUserWorkItem(o => WrpEngine.Answer(oPend.Item1, oPend.Item2, oPend.Item3, null, "Server of request " + oPend.Item1.sName + " disconnected"));
                    }
                }
            }
        }
    }
}
