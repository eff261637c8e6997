// Stand-in for the game's resource server (clientResVersion.txt, downlist.cfg, asset bundles): plain HTTP on loopback over a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace StandIn
{
    /// <summary>
    /// Serves the folder below ".../resources/" of the request path: app/clientResVersion.txt,
    /// &lt;base&gt;/&lt;platform&gt;/&lt;version&gt;/assetbundles/&lt;file&gt; from &lt;root&gt;/&lt;base&gt;/&lt;version&gt;/assetbundles
    /// (one copy for every platform), and &lt;base&gt;/&lt;platform&gt;/&lt;version&gt;/downlist.cfg computed from
    /// that folder's files, one "name#md5#size" line each, the md5 in Base64 as the game writes it.
    /// A version holds the shipped bundles (the baseline folder) with its own files over them.
    /// </summary>
    public class ResourceServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string root, baseline;
        public int Port { get; }

        public ResourceServer(string root, string baseline)
        {
            this.root = root;
            this.baseline = baseline;
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try
                {
                    byte[] body = Answer(Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath));
                    ctx.Response.StatusCode = body == null ? 404 : 200;
                    if (body != null) { ctx.Response.ContentLength64 = body.Length; ctx.Response.OutputStream.Write(body, 0, body.Length); }
                }
                catch (Exception) { ctx.Response.StatusCode = 500; }
                ctx.Response.Close();
            }
        }

        private byte[] Answer(string path)
        {
            int at = path.IndexOf("/resources/", StringComparison.Ordinal);
            if (at < 0) return null;
            var parts = path.Substring(at + "/resources/".Length).Split('/').Where(p => p != "" && p != "..").ToList();
            if (parts.Count > 2 && (parts[1] == "ios" || parts[1] == "android")) parts.RemoveAt(1);
            string file = Path.Combine(root, Path.Combine(parts.ToArray()));
            string version = parts.Count > 1 ? Path.Combine(root, parts[0], parts[1]) : null;
            if (version == null || !Directory.Exists(version)) return File.Exists(file) ? File.ReadAllBytes(file) : null;
            if (parts.Count == 3 && parts[2] == "downlist.cfg") return DownList(Path.Combine(version, "assetbundles"), baseline);
            if (File.Exists(file)) return File.ReadAllBytes(file);
            string shipped = Path.Combine(baseline, Path.Combine(parts.Skip(3).ToArray()));
            return parts.Count > 3 && parts[2] == "assetbundles" && File.Exists(shipped) ? File.ReadAllBytes(shipped) : null;
        }

        private static byte[] DownList(string dir, string baseline)
        {
            var files = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (var d in new[] { baseline, dir })
                if (Directory.Exists(d))
                    foreach (var f in Directory.GetFiles(d, "*", SearchOption.AllDirectories)) files[Path.GetRelativePath(d, f).Replace('\\', '/')] = f;
            var sb = new StringBuilder();
            using (var md5 = MD5.Create())
                foreach (var (name, f) in files.Select(p => (p.Key, p.Value)))
                {
                    byte[] data = File.ReadAllBytes(f);
                    sb.Append(name).Append('#').Append(Convert.ToBase64String(md5.ComputeHash(data))).Append('#').Append(data.Length).Append('\n');
                }
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        public void Dispose() { listener.Close(); }
    }
}
