// Stand-in for the game server: one room on loopback TCP, speaking NetManager's frames with protobuf payloads of the MELDERIX contracts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ProtoBuf;

namespace Servers
{
    /// <summary>
    /// A message is the host transport's 4-byte big-endian length, then NetManager's 11-byte big-endian
    /// header (stx 29298, isReturn, sn, cmdId, dataLen) and the payload. A request is answered with its
    /// own sn and cmdId and isReturn 1, resultCode 0; the room's notices go to every logged-in
    /// connection with isReturn 0 and sn 0. Every field of a contract is written.
    /// </summary>
    public class GameServer : IDisposable
    {
        const int Stx = 29298, Auth = 100, Heartbeat = 101, Login = 6401, Enter = 6402, OnPlayerLogin = 6404,
            OnPlayerEnter = 6405, Leave = 6406, OnPlayerLeave = 6407, Ready = 6408, OnPlayerReady = 6409, Start = 6410,
            OnGameStart = 6411, Kickout = 6412, ChangeCaptain = 6413, OnChangeCaptain = 6414, Escape = 6415,
            OnPlayerEscape = 6416, Disband = 6417, ChangeSeat = 6418, OnPlayerChangeSeat = 6419, JoinBot = 6421,
            OnGameFinish = 6422;
        static readonly Dictionary<int, string> names = new Dictionary<int, string>
        {
            [Auth] = "Auth", [Heartbeat] = "Heartbeat", [Login] = "Login", [Enter] = "Enter", [Leave] = "Leave",
            [Ready] = "Ready", [Start] = "Start", [Kickout] = "Kickout", [ChangeCaptain] = "ChangeCaptain",
            [Escape] = "Escape", [Disband] = "Disband", [ChangeSeat] = "ChangeSeat", [JoinBot] = "JoinBot", [6423] = "Loaded",
        };

        class Member { public long uid; public string playerId, name, avatar = "", gender = ""; public int seat, team = 1, isAI; public uint state; }
        class Conn { public TcpClient client; public NetworkStream stream; public Member account; public bool loggedIn; }

        readonly TcpListener listener;
        readonly object gate = new object();
        readonly List<Conn> conns = new List<Conn>();
        readonly Dictionary<long, Member> accounts = new Dictionary<long, Member>();
        readonly List<Member> room = new List<Member>();
        string captain = "", roundId = "";
        uint gameState;
        int rounds;

        const int Seats = 9;
        /// <summary>False: heartbeats go unanswered, as from a server that has gone quiet.</summary>
        public bool AnswerHeartbeat = true;
        /// <summary>How many more Login requests are answered LoginError (100100, the login error, unless set).</summary>
        public int LoginFailures;
        public uint LoginError = 100100;
        /// <summary>Each request received, as "Name sn=N {tag:value ...}".</summary>
        public Action<string> Log;

        public GameServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    var c = new Conn { client = listener.AcceptTcpClient() };
                    c.stream = c.client.GetStream();
                    lock (gate) conns.Add(c);
                    new Thread(() => Read(c)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        void Read(Conn c)
        {
            try
            {
                byte[] len = new byte[4];
                while (ReadFull(c.stream, len))
                {
                    byte[] frame = new byte[(len[0] << 24) | (len[1] << 16) | (len[2] << 8) | len[3]];
                    if (frame.Length < 11 || !ReadFull(c.stream, frame) || (frame[0] << 8 | frame[1]) != Stx) break;
                    int sn = (frame[3] << 24) | (frame[4] << 16) | (frame[5] << 8) | frame[6];
                    int cmd = frame[7] << 8 | frame[8];
                    byte[] data = frame.Skip(11).Take(frame[9] << 8 | frame[10]).ToArray();
                    lock (gate) Handle(c, sn, cmd, Read(data));
                }
            }
            catch (Exception) { }
            lock (gate) conns.Remove(c);
            c.client.Close();
        }

        /// <summary>A length-delimited field as its text, or "(N bytes)" when it holds a nested message.</summary>
        static string Text(byte[] b) => b.All(x => x >= 0x20) ? "\"" + Encoding.UTF8.GetString(b) + "\"" : "(" + b.Length + " bytes)";

        static bool ReadFull(Stream s, byte[] buf)
        {
            for (int n = 0, r; n < buf.Length; n += r)
                if ((r = s.Read(buf, n, buf.Length - n)) == 0) return false;
            return true;
        }

        void Handle(Conn c, int sn, int cmd, Dictionary<int, List<object>> f)
        {
            string name;
            Log?.Invoke((names.TryGetValue(cmd, out name) ? name : "cmd " + cmd) + " sn=" + sn + " {" +
                string.Join(" ", f.SelectMany(kv => kv.Value.Select(v => kv.Key + ":" + (v is byte[] b ? Text(b) : v)))) + "}");
            Member me = c.account;
            var ok = Msg(1, 0);
            switch (cmd)
            {
                case Auth:
                    long uid = long.Parse(Str(f, 1));
                    if (!accounts.TryGetValue(uid, out me))
                        accounts[uid] = me = new Member { uid = uid, playerId = uid.ToString(), name = "Player" + uid };
                    c.account = me;
                    Reply(c, sn, cmd, Msg(1, me.playerId));
                    return;
                case Heartbeat:
                    if (AnswerHeartbeat) Reply(c, sn, cmd, Msg());
                    return;
                case Login:
                    if (me == null || LoginFailures > 0)
                    {
                        LoginFailures = Math.Max(0, LoginFailures - 1);
                        Reply(c, sn, cmd, Msg(1, LoginError));
                        return;
                    }
                    c.loggedIn = true;
                    Reply(c, sn, cmd, ok);
                    Send(c, 0, 0, OnPlayerLogin, Msg(1, AccountPb(me), 2, GamePb(), 3, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
                    return;
                case Enter:
                    Reply(c, sn, cmd, ok);
                    if (room.Contains(me)) return;
                    me.seat = Seat((int)Int(f, 1, -1));
                    me.team = (int)Int(f, 2, 1);
                    me.state = 0;
                    room.Add(me);
                    Push(OnPlayerEnter, Msg(1, PlayerPb(me)));
                    if (captain == "") SetCaptain(me);
                    return;
                case Leave:
                    Reply(c, sn, cmd, ok);
                    Remove(me, "");
                    return;
                case Ready:
                    Reply(c, sn, cmd, ok);
                    me.state = (uint)Int(f, 1, 0) == 1 ? 1u : 0u;
                    Push(OnPlayerReady, Msg(1, me.playerId, 2, me.state, 3, ""));
                    return;
                case Start:
                    Reply(c, sn, cmd, ok);
                    roundId = "round-" + ++rounds;
                    gameState = 2;
                    foreach (var m in room) m.state = 2;
                    Push(OnGameStart, Msg(1, GamePb()));
                    return;
                case Kickout:
                    Reply(c, sn, cmd, ok);
                    Remove(room.FirstOrDefault(m => m.seat == Int(f, 1, 0)), me.playerId);
                    return;
                case ChangeCaptain:
                    Reply(c, sn, cmd, ok);
                    SetCaptain(room.FirstOrDefault(m => m.seat == Int(f, 1, 0)));
                    return;
                case Escape:
                    Reply(c, sn, cmd, ok);
                    me.state = 3;
                    Push(OnPlayerEscape, Msg(1, me.playerId, 2, ""));
                    return;
                case Disband:
                    Reply(c, sn, cmd, ok);
                    foreach (var m in room.ToList()) Remove(m, "");
                    gameState = 0;
                    return;
                case ChangeSeat:
                    Reply(c, sn, cmd, ok);
                    me.seat = (int)Int(f, 1, me.seat);
                    Push(OnPlayerChangeSeat, Msg(1, me.playerId, 2, me.seat, 3, ""));
                    return;
                case JoinBot:
                    var bots = new List<Member>();
                    foreach (byte[] b in All(f, 1))
                    {
                        var bf = Read(b);
                        long id;
                        bots.Add(new Member
                        {
                            playerId = Str(bf, 1), uid = long.TryParse(Str(bf, 1), out id) ? id : 0, name = Str(bf, 2),
                            avatar = Str(bf, 3), gender = Str(bf, 4), isAI = 1, state = Int(f, 2, 0) == 1 ? 1u : 0u,
                        });
                    }
                    Reply(c, sn, cmd, Msg(1, 0, 2, bots.Select(b => b.playerId)));
                    foreach (var b in bots)
                    {
                        b.seat = Seat(-1);
                        room.Add(b);
                        Push(OnPlayerEnter, Msg(1, PlayerPb(b)));
                        if (b.state == 1) Push(OnPlayerReady, Msg(1, b.playerId, 2, 1, 3, ""));
                    }
                    return;
                default:
                    Reply(c, sn, cmd, ok);
                    return;
            }
        }

        /// <summary>Ends the round: one result per player in seat order, ranked by the scores given in that order.</summary>
        public void PushGameFinish(uint reason, params int[] scores)
        {
            lock (gate)
            {
                var players = room.OrderBy(m => m.seat).ToList();
                var score = players.Select((m, i) => i < scores.Length ? scores[i] : 0).ToList();
                var results = new List<byte[]>();
                for (int i = 0; i < players.Count; i++)
                {
                    Member m = players[i];
                    results.Add(Msg(1, m.uid, 2, m.playerId, 3, m.name, 4, m.avatar, 5, 0, 6, score[i],
                        7, m.state == 3 ? 1 : 0, 8, 1 + score.Count(s => s > score[i]), 9, m.isAI, 10, "", 11, 0, 12, ""));
                    m.state = 0;
                }
                gameState = 0;
                Push(OnGameFinish, Msg(1, results, 2, reason, 3, roundId));
            }
        }

        int Seat(int wanted)
        {
            if (wanted >= 0 && room.All(m => m.seat != wanted)) return wanted;
            return Enumerable.Range(0, Seats).FirstOrDefault(s => room.All(m => m.seat != s));
        }

        void Remove(Member m, string kicker)
        {
            if (m == null || !room.Remove(m)) return;
            Push(OnPlayerLeave, Msg(1, m.playerId, 2, kicker, 3, "", 4, ""));
        }

        void SetCaptain(Member m)
        {
            if (m == null) return;
            captain = m.playerId;
            Push(OnChangeCaptain, Msg(1, captain, 2, ""));
        }

        static byte[] AccountPb(Member m) =>
            Msg(1, m.uid, 2, m.playerId, 3, m.name, 4, m.avatar, 5, 0, 6, m.gender, 7, "", 8, Msg());

        static byte[] PlayerPb(Member m) =>
            Msg(1, m.uid, 2, m.playerId, 3, m.name, 4, m.avatar, 5, m.seat, 6, m.state, 7, m.team, 8, m.isAI, 9, "", 10, Msg(), 11, m.gender);

        byte[] GamePb() => Msg(1, room.Select(PlayerPb), 2, captain, 3, gameState, 4, roundId);

        void Reply(Conn c, int sn, int cmd, byte[] data) { Send(c, 1, sn, cmd, data); }

        void Push(int cmd, byte[] data)
        {
            foreach (var c in conns.Where(c => c.loggedIn).ToList()) Send(c, 0, 0, cmd, data);
        }

        static void Send(Conn c, byte isReturn, int sn, int cmd, byte[] d)
        {
            int n = 11 + d.Length;
            var frame = new byte[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n, Stx >> 8, Stx & 0xFF, isReturn,
                (byte)(sn >> 24), (byte)(sn >> 16), (byte)(sn >> 8), (byte)sn, (byte)(cmd >> 8), (byte)cmd, (byte)(d.Length >> 8), (byte)d.Length };
            try { c.stream.Write(frame.Concat(d).ToArray()); }
            catch (Exception) { }
        }

        public void Dispose()
        {
            listener.Stop();
            lock (gate) foreach (var c in conns) c.client.Close();
        }

        /// <summary>A message of (tag, value) pairs, written by protobuf-net: a number as a varint, a string as
        /// text, bytes (a nested message) as they are, and each item of a list under the same tag.</summary>
        static byte[] Msg(params object[] fields)
        {
            var stream = new MemoryStream();
            var w = ProtoWriter.State.Create(stream, null);
            try
            {
                for (int i = 0; i < fields.Length; i += 2) Field(ref w, (int)fields[i], fields[i + 1]);
                w.Close();
            }
            finally { w.Dispose(); }
            return stream.ToArray();
        }

        static void Field(ref ProtoWriter.State w, int tag, object v)
        {
            switch (v)
            {
                case string s: w.WriteFieldHeader(tag, WireType.String); w.WriteString(s); break;
                case byte[] b: w.WriteFieldHeader(tag, WireType.String); w.WriteBytes(b); break;
                case IEnumerable list: foreach (object x in list) Field(ref w, tag, x); break;
                default: w.WriteFieldHeader(tag, WireType.Varint); w.WriteInt64(Convert.ToInt64(v)); break;
            }
        }

        /// <summary>The fields by tag, read by protobuf-net: a varint as long, a length-delimited field as its bytes.</summary>
        static Dictionary<int, List<object>> Read(byte[] data)
        {
            var f = new Dictionary<int, List<object>>();
            var r = ProtoReader.State.Create(new ReadOnlyMemory<byte>(data), null);
            try
            {
                int tag;
                while ((tag = r.ReadFieldHeader()) > 0)
                {
                    object v;
                    if (r.WireType == WireType.Varint) v = r.ReadInt64();
                    else if (r.WireType == WireType.String) v = r.AppendBytes(null);
                    else throw new InvalidDataException("wire type " + r.WireType);
                    if (!f.ContainsKey(tag)) f[tag] = new List<object>();
                    f[tag].Add(v);
                }
            }
            finally { r.Dispose(); }
            return f;
        }

        static long Int(Dictionary<int, List<object>> f, int tag, long absent) => f.ContainsKey(tag) ? (long)f[tag].Last() : absent;
        static string Str(Dictionary<int, List<object>> f, int tag) => f.ContainsKey(tag) ? Encoding.UTF8.GetString((byte[])f[tag].Last()) : "";
        static IEnumerable<object> All(Dictionary<int, List<object>> f, int tag) => f.ContainsKey(tag) ? f[tag] : new List<object>();
    }
}
