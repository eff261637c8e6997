// Stand-in for the HTTP login service: on loopback, answers the game's login POST with the uid and token that the game server's Auth takes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using LitJson;

namespace Servers
{
    /// <summary>
    /// Answers a POST on any path with JSON: resultCode 0, sdkResultCode 0, uid (one per openId), token,
    /// maxPlayerNum, minPlayerNum. A missing code, roomId, appId or openId gives 100001 to 100004; a code
    /// that has expired gives 105005 with sdkResultCode 1. Other methods get 405, a body that is not a JSON
    /// object 400.
    /// </summary>
    public class LoginServer : IDisposable
    {
        readonly HttpListener http = new HttpListener();
        readonly Dictionary<string, long> uids = new Dictionary<string, long>();

        /// <summary>Login codes the host platform no longer accepts.</summary>
        public readonly HashSet<string> ExpiredCodes = new HashSet<string>();
        const int MaxPlayers = 9, MinPlayers = 2;
        /// <summary>Each request received, as "METHOD path body".</summary>
        public Action<string> Log;

        public LoginServer(int port)
        {
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = http.GetContext(); }
                catch (Exception) { return; }
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                Log?.Invoke(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + body);
                JsonData req = null, reply = new JsonData();
                try { req = JsonMapper.ToObject(body); }
                catch (Exception) { }
                if (ctx.Request.HttpMethod != "POST" || req == null || !req.IsObject)
                {
                    ctx.Response.StatusCode = ctx.Request.HttpMethod != "POST" ? 405 : 400;
                    ctx.Response.Close();
                    continue;
                }
                int code = !Has(req, "code") ? 100001 : !Has(req, "roomId") ? 100002 : !Has(req, "appId") ? 100003
                    : !Has(req, "openId") ? 100004 : ExpiredCodes.Contains(req["code"].ToString()) ? 105005 : 0;
                reply["resultCode"] = code;
                reply["sdkResultCode"] = code == 105005 ? 1 : 0;
                if (code == 0)
                {
                    string openId = req["openId"].ToString();
                    long uid;
                    lock (uids)
                        if (!uids.TryGetValue(openId, out uid)) uids[openId] = uid = 10001 + uids.Count;
                    reply["uid"] = uid;
                    reply["token"] = Guid.NewGuid().ToString("N");
                    reply["maxPlayerNum"] = MaxPlayers;
                    reply["minPlayerNum"] = MinPlayers;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply.ToJson());
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        static bool Has(JsonData req, string key) => req.Keys.Contains(key) && req[key] != null && req[key].ToString() != "";

        public void Dispose() { http.Close(); }
    }
}
