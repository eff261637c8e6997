// Stand-in for the host app's transport: TCP with 4-byte big-endian length-prefixed frames, plus its HTTP request builders.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine.Networking;

/// <summary>
/// One frame on the wire is a 4-byte big-endian length, then that many bytes. Each received frame
/// reaches OnMessage as a ByteBuffer. Callbacks come back on the thread that called Connect when it
/// has a SynchronizationContext (the frame loop), else on the receiving thread.
/// </summary>
public class MelderixSocket : IDisposable
{
    static readonly List<MelderixSocket> live = new List<MelderixSocket>();

    public Action<object> OnConnected;
    public Action<object> OnSocketClose;
    public Action<object> OnMessage;
    public Action<object> OnSocketError;

    TcpClient client;
    NetworkStream stream;
    SynchronizationContext context;
    bool disposed;
    readonly object sendLock = new object();

    public MelderixSocket()
    {
        lock (live) live.Add(this);
    }

    public void Connect(string host, int port)
    {
        context = SynchronizationContext.Current;
        TcpClient c = new TcpClient();
        TcpClient old = client;
        client = c;
        if (old != null) old.Close();
        new Thread(() => Run(c, host, port)) { IsBackground = true }.Start();
    }

    void Run(TcpClient c, string host, int port)
    {
        try
        {
            c.Connect(host, port);
            lock (sendLock) { if (client == c) stream = c.GetStream(); }
        }
        catch (Exception e)
        {
            Raise(OnSocketError, e.Message);
            return;
        }
        Raise(OnConnected, null);
        try
        {
            NetworkStream s = c.GetStream();
            byte[] head = new byte[4];
            while (ReadFull(s, head))
            {
                int len = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
                byte[] body = new byte[len];
                if (!ReadFull(s, body)) break;
                Raise(OnMessage, new ByteBuffer(body));
            }
        }
        catch (Exception)
        {
            // A read on a closed socket ends the loop like a remote close.
        }
        Shut(c);
    }

    static bool ReadFull(NetworkStream stream, byte[] buf)
    {
        int n = 0;
        while (n < buf.Length)
        {
            int r = stream.Read(buf, n, buf.Length - n);
            if (r == 0) return false;
            n += r;
        }
        return true;
    }

    // Reports a close once per connection, whichever side closed it.
    void Shut(TcpClient c)
    {
        lock (sendLock)
        {
            if (client != c) return;
            client = null;
            stream = null;
        }
        c.Close();
        Raise(OnSocketClose, null);
    }

    void Raise(Action<object> handler, object arg)
    {
        if (handler == null) return;
        if (context != null) context.Post(_ => { if (!disposed) handler(arg); }, null);
        else handler(arg);
    }

    public void SendData(ByteBuffer data)
    {
        byte[] body = data.ToBytes();
        byte[] frame = new byte[4 + body.Length];
        frame[0] = (byte)(body.Length >> 24);
        frame[1] = (byte)(body.Length >> 16);
        frame[2] = (byte)(body.Length >> 8);
        frame[3] = (byte)body.Length;
        Buffer.BlockCopy(body, 0, frame, 4, body.Length);
        try
        {
            lock (sendLock)
            {
                if (stream == null) throw new InvalidOperationException("socket not connected");
                stream.Write(frame, 0, frame.Length);
            }
        }
        catch (Exception e)
        {
            Raise(OnSocketError, e.Message);
        }
    }

    public void Close()
    {
        TcpClient c = client;
        if (c != null) Shut(c);
    }

    /// <summary>Closes without callbacks and forgets the socket.</summary>
    public void Dispose()
    {
        disposed = true;
        OnConnected = OnSocketClose = OnMessage = OnSocketError = null;
        Close();
        lock (live) live.Remove(this);
    }

    public static void DisposeAll()
    {
        MelderixSocket[] all;
        lock (live) all = live.ToArray();
        foreach (MelderixSocket s in all) s.Dispose();
    }

    /// <summary>A JSON POST, not yet sent.</summary>
    public static UnityWebRequest HttpPost(string url, string body, int timeOut)
    {
        UnityWebRequest www = new UnityWebRequest(url, "POST");
        www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body));
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", "application/json");
        www.timeout = timeOut;
        return www;
    }

    public static UnityWebRequest HttpGet(string url, int timeOut)
    {
        UnityWebRequest www = UnityWebRequest.Get(url);
        www.timeout = timeOut;
        return www;
    }
}
