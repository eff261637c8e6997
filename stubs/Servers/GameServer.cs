// Stand-in for the game server: one room on loopback TCP, speaking NetManager's frames with protobuf payloads of the MELDERIX contracts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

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

        public int Seats = 9;
        /// <summary>False: heartbeats go unanswered, as from a server that has gone quiet.</summary>
        public bool AnswerHeartbeat = true;
        /// <summary>How many more Login requests are answered 100100 (login error).</summary>
        public int LoginFailures;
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
                    lock (gate) Handle(c, sn, cmd, Pb.Read(data));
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
            var ok = new Pb().V(1, 0);
            switch (cmd)
            {
                case Auth:
                    long uid = long.Parse(Pb.Str(f, 1));
                    if (!accounts.TryGetValue(uid, out me))
                        accounts[uid] = me = new Member { uid = uid, playerId = uid.ToString(), name = "Player" + uid };
                    c.account = me;
                    Reply(c, sn, cmd, new Pb().S(1, me.playerId));
                    return;
                case Heartbeat:
                    if (AnswerHeartbeat) Reply(c, sn, cmd, new Pb());
                    return;
                case Login:
                    if (me == null || LoginFailures > 0)
                    {
                        LoginFailures = Math.Max(0, LoginFailures - 1);
                        Reply(c, sn, cmd, new Pb().V(1, 100100));
                        return;
                    }
                    c.loggedIn = true;
                    Reply(c, sn, cmd, ok);
                    Send(c, 0, 0, OnPlayerLogin, new Pb().M(1, AccountPb(me)).M(2, GamePb()).V(3, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
                    return;
                case Enter:
                    Reply(c, sn, cmd, ok);
                    if (room.Contains(me)) return;
                    me.seat = Seat((int)Pb.Int(f, 1, -1));
                    me.team = (int)Pb.Int(f, 2, 1);
                    me.state = 0;
                    room.Add(me);
                    Push(OnPlayerEnter, new Pb().M(1, PlayerPb(me)));
                    if (captain == "") SetCaptain(me);
                    return;
                case Leave:
                    Reply(c, sn, cmd, ok);
                    Remove(me, "");
                    return;
                case Ready:
                    Reply(c, sn, cmd, ok);
                    me.state = (uint)Pb.Int(f, 1, 0) == 1 ? 1u : 0u;
                    Push(OnPlayerReady, new Pb().S(1, me.playerId).V(2, me.state).S(3, ""));
                    return;
                case Start:
                    Reply(c, sn, cmd, ok);
                    roundId = "round-" + ++rounds;
                    gameState = 2;
                    foreach (var m in room) m.state = 2;
                    Push(OnGameStart, new Pb().M(1, GamePb()));
                    return;
                case Kickout:
                    Reply(c, sn, cmd, ok);
                    Remove(room.FirstOrDefault(m => m.seat == Pb.Int(f, 1, 0)), me.playerId);
                    return;
                case ChangeCaptain:
                    Reply(c, sn, cmd, ok);
                    SetCaptain(room.FirstOrDefault(m => m.seat == Pb.Int(f, 1, 0)));
                    return;
                case Escape:
                    Reply(c, sn, cmd, ok);
                    me.state = 3;
                    Push(OnPlayerEscape, new Pb().S(1, me.playerId).S(2, ""));
                    return;
                case Disband:
                    Reply(c, sn, cmd, ok);
                    foreach (var m in room.ToList()) Remove(m, "");
                    gameState = 0;
                    return;
                case ChangeSeat:
                    Reply(c, sn, cmd, ok);
                    me.seat = (int)Pb.Int(f, 1, me.seat);
                    Push(OnPlayerChangeSeat, new Pb().S(1, me.playerId).V(2, me.seat).S(3, ""));
                    return;
                case JoinBot:
                    var bots = new List<Member>();
                    foreach (byte[] b in Pb.All(f, 1))
                    {
                        var bf = Pb.Read(b);
                        long id;
                        bots.Add(new Member
                        {
                            playerId = Pb.Str(bf, 1), uid = long.TryParse(Pb.Str(bf, 1), out id) ? id : 0, name = Pb.Str(bf, 2),
                            avatar = Pb.Str(bf, 3), gender = Pb.Str(bf, 4), isAI = 1, state = Pb.Int(f, 2, 0) == 1 ? 1u : 0u,
                        });
                    }
                    var reply = new Pb().V(1, 0);
                    foreach (var b in bots) reply.S(2, b.playerId);
                    Reply(c, sn, cmd, reply);
                    foreach (var b in bots)
                    {
                        b.seat = Seat(-1);
                        room.Add(b);
                        Push(OnPlayerEnter, new Pb().M(1, PlayerPb(b)));
                        if (b.state == 1) Push(OnPlayerReady, new Pb().S(1, b.playerId).V(2, 1).S(3, ""));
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
                var msg = new Pb();
                for (int i = 0; i < players.Count; i++)
                {
                    Member m = players[i];
                    msg.M(1, new Pb().V(1, m.uid).S(2, m.playerId).S(3, m.name).S(4, m.avatar).V(5, 0).V(6, score[i])
                        .V(7, m.state == 3 ? 1 : 0).V(8, 1 + score.Count(s => s > score[i])).V(9, m.isAI).S(10, "").V(11, 0).S(12, ""));
                    m.state = 0;
                }
                gameState = 0;
                Push(OnGameFinish, msg.V(2, reason).S(3, roundId));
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
            Push(OnPlayerLeave, new Pb().S(1, m.playerId).S(2, kicker).S(3, "").S(4, ""));
        }

        void SetCaptain(Member m)
        {
            if (m == null) return;
            captain = m.playerId;
            Push(OnChangeCaptain, new Pb().S(1, captain).S(2, ""));
        }

        static Pb AccountPb(Member m) =>
            new Pb().V(1, m.uid).S(2, m.playerId).S(3, m.name).S(4, m.avatar).V(5, 0).S(6, m.gender).S(7, "").M(8, new Pb());

        static Pb PlayerPb(Member m) =>
            new Pb().V(1, m.uid).S(2, m.playerId).S(3, m.name).S(4, m.avatar).V(5, m.seat).V(6, m.state).V(7, m.team)
                .V(8, m.isAI).S(9, "").M(10, new Pb()).S(11, m.gender);

        Pb GamePb()
        {
            var g = new Pb();
            foreach (var m in room) g.M(1, PlayerPb(m));
            return g.S(2, captain).V(3, gameState).S(4, roundId);
        }

        void Reply(Conn c, int sn, int cmd, Pb data) { Send(c, 1, sn, cmd, data); }

        void Push(int cmd, Pb data)
        {
            foreach (var c in conns.Where(c => c.loggedIn).ToList()) Send(c, 0, 0, cmd, data);
        }

        static void Send(Conn c, byte isReturn, int sn, int cmd, Pb data)
        {
            byte[] d = data.ToArray();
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
    }

    /// <summary>The protobuf wire format: varints (wire type 0) and length-delimited bytes (wire type 2).</summary>
    public class Pb
    {
        readonly MemoryStream s = new MemoryStream();

        public Pb V(int tag, long v) { Varint((ulong)(tag << 3)); Varint((ulong)v); return this; }
        public Pb S(int tag, string v) { return B(tag, Encoding.UTF8.GetBytes(v ?? "")); }
        public Pb M(int tag, Pb m) { return B(tag, m.ToArray()); }
        public byte[] ToArray() { return s.ToArray(); }

        Pb B(int tag, byte[] b)
        {
            Varint((ulong)(tag << 3 | 2));
            Varint((ulong)b.Length);
            s.Write(b, 0, b.Length);
            return this;
        }

        void Varint(ulong v)
        {
            for (; v >= 0x80; v >>= 7) s.WriteByte((byte)(v | 0x80));
            s.WriteByte((byte)v);
        }

        /// <summary>The fields by tag: a varint as long, a length-delimited field as its bytes.</summary>
        public static Dictionary<int, List<object>> Read(byte[] data)
        {
            var f = new Dictionary<int, List<object>>();
            int i = 0;
            Func<ulong> varint = () =>
            {
                ulong v = 0;
                for (int shift = 0; ; shift += 7)
                {
                    byte b = data[i++];
                    v |= (ulong)(b & 0x7F) << shift;
                    if (b < 0x80) return v;
                }
            };
            while (i < data.Length)
            {
                ulong key = varint();
                object v;
                if ((key & 7) == 0) v = (long)varint();
                else if ((key & 7) == 2) { int n = (int)varint(); v = data.Skip(i).Take(n).ToArray(); i += n; }
                else throw new InvalidDataException("wire type " + (key & 7));
                int tag = (int)(key >> 3);
                if (!f.ContainsKey(tag)) f[tag] = new List<object>();
                f[tag].Add(v);
            }
            return f;
        }

        public static long Int(Dictionary<int, List<object>> f, int tag, long absent) => f.ContainsKey(tag) ? (long)f[tag].Last() : absent;
        public static string Str(Dictionary<int, List<object>> f, int tag) => f.ContainsKey(tag) ? Encoding.UTF8.GetString((byte[])f[tag].Last()) : "";
        public static IEnumerable<object> All(Dictionary<int, List<object>> f, int tag) => f.ContainsKey(tag) ? f[tag] : new List<object>();
    }
}
