// Stand-in for the far end of BaseNetMgr's socket: on loopback TCP, sends back each message it gets.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Servers
{
    /// <summary>Takes one connection on a free port, sends back what its first read brings, and keeps the connection a second more.</summary>
    public class EchoServer : IDisposable
    {
        readonly TcpListener listener;

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public EchoServer(string host)
        {
            listener = new TcpListener(IPAddress.Parse(host), 0);
            listener.Start();
            new Thread(() =>
            {
                using (var c = listener.AcceptTcpClient())
                {
                    var s = c.GetStream();
                    var buf = new byte[4096];
                    int n = s.Read(buf, 0, buf.Length);
                    s.Write(buf, 0, n);
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { listener.Stop(); }
    }
}
