// Stand-in for the engine's web requests (UnityEngine.Networking): real HTTP through HttpClient; local paths and file:// are read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public string contentType { get; set; }
        public byte[] data => payload;
        public void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] received;
        public byte[] data => received;
        public string text => received == null ? "" : Encoding.UTF8.GetString(received);
        public bool isDone { get; internal set; }
        internal virtual void Receive(byte[] bytes) { received = bytes; isDone = true; }
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D texture;
        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable flag is ignored here; in Unity, false makes the downloaded texture's pixels
        /// unreadable from scripts.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        internal override void Receive(byte[] bytes)
        {
            base.Receive(bytes);
            var t = new Texture2D(2, 2);
            texture = t.LoadImage(bytes) ? t : null;
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;
        public DownloadHandlerFile(string path) { this.path = path; }
        /// <summary>
        /// The file is written once, after the whole body has arrived, rather than as the data
        /// comes in, as Unity writes it.
        /// </summary>
        internal override void Receive(byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, bytes);
            isDone = true;
        }
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data) { sectionName = name; sectionData = Encoding.UTF8.GetBytes(data ?? ""); }
        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType => "text/plain; charset=utf-8";
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        public MultipartFormFileSection(string name, byte[] data) { sectionName = name; sectionData = data; }
        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => "file.dat";
        public string contentType => "application/octet-stream";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest request;
        public override bool isDone => request.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false });
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private CancellationTokenSource cancel;
        private volatile bool done;
        private long received, expected;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone => done;
        public float downloadProgress => done ? 1f : expected > 0 ? (float)received / expected : 0f;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        /// <summary>Stand-in setting: host name -> "address:port" that requests to it go to instead, over plain HTTP.</summary>
        public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri.IsFile ? uri.AbsoluteUri : uri.OriginalString);

        public static UnityWebRequest Post(string uri, string postData)
        {
            var up = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }

        public static UnityWebRequest Post(string uri, WWWForm form)
        {
            var up = new UploadHandlerRaw(form.data) { contentType = form.ContentType };
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
            foreach (var h in form.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }

        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            var op = new UnityWebRequestAsyncOperation { request = this };
            Interlocked.Increment(ref inFlight);
            // Run works on a thread-pool thread, so result, error, responseCode and the handler's
            // data may change at any moment during a frame; Unity updates a request between frames
            // on the main thread.
            Task.Run(Run);
            return op;
        }

        private async Task Run()
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsFile)
                {
                    string path = uri != null && uri.IsFile ? uri.LocalPath : url;
                    if (!File.Exists(path)) { Fail(Result.ConnectionError, "Cannot connect to destination host"); return; }
                    byte[] bytes = File.ReadAllBytes(path);
                    responseCode = 0;
                    downloadHandler?.Receive(bytes);
                    Finish(Result.Success, null);
                    return;
                }
                if (HostMap.TryGetValue(uri.Host, out var to)) uri = new Uri("http://" + to + uri.PathAndQuery);
                var msg = new HttpRequestMessage(new HttpMethod(method), uri);
                if (uploadHandler?.payload != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.payload);
                    if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in headers)
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) { msg.Content ??= new ByteArrayContent(new byte[0]); msg.Content.Headers.Remove(h.Key); msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
                using (var resp = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    responseCode = (long)resp.StatusCode;
                    expected = resp.Content.Headers.ContentLength ?? 0;
                    var ms = new MemoryStream();
                    using (var s = await resp.Content.ReadAsStreamAsync(cancel.Token))
                    {
                        var buf = new byte[16384];
                        int n;
                        while ((n = await s.ReadAsync(buf, 0, buf.Length, cancel.Token)) > 0) { ms.Write(buf, 0, n); received += n; }
                    }
                    downloadHandler?.Receive(ms.ToArray());
                    if (responseCode >= 400) Finish(Result.ProtocolError, "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase);
                    else Finish(Result.Success, null);
                }
            }
            catch (OperationCanceledException) { Fail(Result.ConnectionError, cancel.IsCancellationRequested && aborted ? "Request aborted" : "Request timeout"); }
            catch (HttpRequestException) { Fail(Result.ConnectionError, "Cannot connect to destination host"); }
            catch (Exception e) { Fail(Result.ConnectionError, e.Message); }
        }

        private bool aborted;
        private void Fail(Result r, string message) { Finish(r, message); }
        private void Finish(Result r, string message) { error = message; result = r; done = true; Interlocked.Decrement(ref inFlight); }

        private static int inFlight;
        /// <summary>Requests sent and not finished (a driver gives them real time, as a device's frames would).</summary>
        public static int InFlight => Volatile.Read(ref inFlight);

        public void Abort() { aborted = true; cancel?.Cancel(); }
        /// <summary>
        /// Dispose does nothing here, so a request that is still running goes on; Unity aborts it
        /// and by default disposes its upload and download handlers.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
    }
}

namespace UnityEngine
{
    /// <summary>A urlencoded form (multipart is not called).</summary>
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public Dictionary<string, string> headers => new Dictionary<string, string>();
        internal string ContentType => "application/x-www-form-urlencoded";
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
    }
}
