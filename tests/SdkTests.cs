// The SDK layer (MELDERIX): one test a job on the SDK example's run, then the rules those jobs rest on, in process against the stand-in servers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using LitJson;
using MELDERIX;
using Melderix.MelderixMGSDK;
using Servers;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>One run of the SDK example (Host --sdk-example) in a process of its own, cut into its sections.</summary>
    public class SdkExampleRun
    {
        /// <summary>
        /// Started once and shared by every SdkJobTests test through IClassFixture. "
        /// sn=&lt;digits&gt;" is removed so lines compare whatever sequence numbers a run hands
        /// out.
        /// </summary>
        public readonly List<string> Lines = HostRun.Start("", option: "--sdk-example").Lines.Select(l => Regex.Replace(l, @" sn=\d+", "")).ToList();

        /// <summary>
        /// Returns the lines after the "== title" header up to the next "== " header. An unknown
        /// title gives an empty list, which makes any InOrder check on it fail.
        /// </summary>
        public List<string> Section(string title) =>
            Lines.SkipWhile(l => l != "== " + title).Skip(1).TakeWhile(l => !l.StartsWith("== ")).ToList();

        /// <summary>Each part is found, in this order, each in a later line than the one before.</summary>
        public static void InOrder(List<string> lines, params string[] parts)
        {
            int at = -1;
            foreach (string part in parts)
            {
                at = lines.FindIndex(at + 1, l => l.Contains(part));
                Assert.True(at >= 0, "not found in order: " + part);
            }
        }
    }

    /// <summary>
    /// xUnit builds the SdkExampleRun once for the class and hands it to each test's constructor.
    /// </summary>
    public class SdkJobTests : TempFiles, IClassFixture<SdkExampleRun>
    {
        private readonly SdkExampleRun run;
        public SdkJobTests(SdkExampleRun run) { this.run = run; }

        [Fact]
        public void LoginGoesThroughHttpAuthAndLoginThenBeatsTheHeart()
        {
            // The editor branch sends appId testmg with code 123 straight to Auth and Login. The
            // Android branch first posts the host's code to /login, then Auth and Login follow. A
            // heartbeat comes after 9 s, and a new code from the host causes a second Auth and
            // Login.
            SdkExampleRun.InOrder(run.Section("1 Login, editor branch"), "\"appId\":\"testmg\",\"code\":\"123\",", "[server] Auth {1:\"10001\"", "[server] Login {}", "LoginGame callback Error=null");
            SdkExampleRun.InOrder(run.Section("1 Login, Android"), "[login] POST /login {\"language\":\"en-US\",\"appServerInfoUrl\":\"http://127.0.0.1:18080/appserver/info\",\"appId\":\"avatar-host-app\",\"code\":\"host-code-0001\",",
                "> mg_common_game_network_state {\"state\":1}", "[server] Auth {1:\"10001\"", "[server] Login {}", "LoginGame callback Error=null", "OnPlayerLogin {\"account\":{\"uid\":10001",
                "-- 9 s: the heartbeat", "[server] Heartbeat {}", "-- a new code from the host", "\"code\":\"host-code-0002\"", "[server] Auth", "[server] Login {}", "OnPlayerLogin");
        }

        [Fact]
        public void TheServersPushesKeepTheRoomAndTellTheHost()
        {
            // The "> " lines have the same form ("state data @player") that OnNotify produces in
            // SdkRuleTests. Here the player takes seat 2 and then the captaincy. Bot 20001 at seat
            // 0 takes the captaincy over. Round-1 starts, and the settle ranks 20001 first.
            // Finally 20001 is kicked by 10001, and 10001 leaves on its own.
            SdkExampleRun.InOrder(run.Section("2 The room kept in step, 3 room actions the host asks for"),
                "> mg_common_player_in {\"isIn\":true,\"retCode\":0,\"reason\":0,\"teamId\":1,\"kickUID\":\"\",\"seatIndex\":2} @10001", "OnPlayerEnter {\"player\":{\"uid\":10001",
                "> mg_common_player_captain {\"isCaptain\":true,\"retCode\":0} @10001", "AllPlayers=10001@seat2/state0 CaptainId=10001 MyAccount=10001",
                "> mg_common_player_ready {\"isReady\":true,\"retCode\":0} @10001", "OnPlayerReady {\"playerId\":\"10001\",\"isReady\":1",
                "> mg_common_player_captain {\"isCaptain\":false,\"retCode\":0} @10001", "> mg_common_player_captain {\"isCaptain\":true,\"retCode\":0} @20001",
                "AllPlayers=10001@seat2/state1,20001@seat0/state1 CaptainId=20001 MyAccount=10001 GetPlayerBySeatIndex(0)=20001",
                "> mg_common_player_playing {\"isPlaying\":true,\"retCode\":0,\"spaceMax\":false,\"gameRoundId\":\"round-1\",\"reason\":-1} @10001",
                "> mg_common_game_state {\"gameState\":2}", "OnGameStart {\"game\":{\"players\":[",
                "-- the server ends the round", "> mg_common_game_state {\"gameState\":0}",
                "> mg_common_game_settle {\"gameMode\":1,\"gameRoundId\":\"round-1\",\"results\":[{\"uid\":\"20001\",\"rank\":1,", "OnGameFinish {\"results\":[",
                "OnPlayerLeave {\"playerId\":\"20001\",\"kickPlayerId\":\"10001\"", "> mg_common_player_in {\"isIn\":false,\"retCode\":0,\"reason\":1,\"teamId\":1,\"kickUID\":\"10001\"} @20001",
                "OnPlayerEscape {\"playerId\":\"10001\"", "> mg_common_player_in {\"isIn\":false,\"retCode\":0,\"reason\":0,\"teamId\":1,\"kickUID\":\"\"} @10001");
        }

        [Fact]
        public void EachHostStateSendsOneRequest()
        {
            var lines = run.Section("2 The room kept in step, 3 room actions the host asks for");
            // Each "< " state from the host is followed by the matching server request. The kick
            // and captain calls for player 999 still reach the server, and the later
            // add_ai_players answers with an empty userIds list.
            SdkExampleRun.InOrder(lines, "< app_common_self_in {\"isIn\":true", "[server] Enter {1:2 2:1 3:0}",
                "< app_common_self_ready {\"isReady\":true}", "[server] Ready {1:1}",
                "< app_common_game_add_ai_players", "[server] JoinBot {1:(", "> mg_common_game_add_ai_players {\"resultCode\":0,\"userIds\":[\"20001\"]}",
                "< app_common_self_captain", "[server] ChangeCaptain {1:0}", "< app_common_self_playing {\"isPlaying\":true", "[server] Start {1:\"\" 2:\"\"}",
                "< app_common_self_ready {\"isReady\":false}", "[server] Ready {1:0}", "< app_common_self_kick", "[server] Kickout {1:0}",
                "< app_common_self_kick", "[server] Kickout {1:999}", "< app_common_self_captain", "[server] ChangeCaptain {1:999}",
                "< app_common_game_add_ai_players", "> mg_common_game_add_ai_players {\"resultCode\":0,\"userIds\":[]}",
                "< app_common_self_playing {\"isPlaying\":false}", "[server] Escape {}", "< app_common_self_in {\"isIn\":false}", "[server] Leave {}",
                "< app_common_self_end", "[server] Disband {}", "< app_common_game_reconnect", "OnReConnect");
            // Host states get no ..._x_resp answer line anywhere in this section.
            Assert.DoesNotContain(lines, l => l.Contains("mg_common_app_common_self_x_resp"));
        }

        [Fact]
        public void ButtonsGoToTheServerOrToTheHostAsItsViewConfigSays()
        {
            // Without custom buttons, each UI call goes to the server and its callback reports
            // resultCode 0. The seat change is also announced to the host as a move from seat 0 to
            // seat 4.
            SdkExampleRun.InOrder(run.Section("4 Buttons, not custom"), "[server] Enter {1:-1 2:1 3:0}", "OnJoin callback resultCode=0",
                "> mg_common_player_change_seat {\"preSeatIndex\":0,\"currentSeatIndex\":4} @10001", "[server] ChangeSeat {1:4}", "OnJoinSeat callback resultCode=0",
                "[server] Ready {1:1}", "OnReday callback resultCode=0", "[server] Ready {1:0}", "OnCancelReady callback resultCode=0", "[server] Start", "OnStart callback resultCode=0",
                "[server] Loaded {}", "RequestLoadingGameCompile callback resultCode=0", "> mg_common_self_click_game_player_icon {\"uid\":\"10001\"} @10001",
                "BackGame -> False", "[server] Kickout {1:7}", "Kickout callback resultCode=0", "[server] Ready {1:0}", "[server] Leave {}", "OnCancelJoin callback resultCode=0", "[server] Disband {}");
            var custom = run.Section("4 Buttons, custom in the host's view config");
            // With custom buttons, each click becomes an mg_common_self_click_* notice to the
            // host. Only the host's answering app_common state then reaches the server.
            SdkExampleRun.InOrder(custom, "> mg_common_self_click_join_btn {\"seatIndex\":3}", "OnJoinSeat callback resultCode=0",
                "> mg_common_self_click_join_btn {\"seatIndex\":-1}", "< app_common_self_in", "[server] Enter {1:1 2:1 3:0}", "OnJoin callback resultCode=0",
                "[server] ChangeSeat {1:5}", "> mg_common_self_click_ready_btn", "< app_common_self_ready", "[server] Ready {1:1}", "OnReday callback resultCode=0",
                "> mg_common_self_click_cancel_ready_btn", "< app_common_self_ready", "[server] Ready {1:0}", "OnCancelReady callback resultCode=0",
                "> mg_common_self_click_start_btn", "< app_common_self_playing", "[server] Start", "OnStart callback resultCode=0",
                "> mg_common_self_click_game_settle_close_btn", "> mg_common_self_click_game_settle_again_btn", "BackGame -> True",
                "> mg_common_self_click_cancel_join_btn", "< app_common_self_in {\"isIn\":false}", "[server] Leave {}");
            // The only Enter in the custom section comes from the host's self_in, so the click
            // itself never enters the room.
            Assert.Equal(1, custom.Count(l => l.Contains("[server] Enter")));
        }

        [Fact]
        public void SoundGoesToTheHostOnlyUnderItsControl()
        {
            // Heartbeats can land anywhere in the section, and the first two lines are checked by
            // position, so heartbeats are dropped first.
            var lines = run.Section("5 Sound").Where(l => !l.Contains("[server] Heartbeat")).ToList();
            Assert.StartsWith("> mg_common_game_sound_list {\"list\":[{\"name\":\"bgm\"", lines[0]);
            // With gameSoundControl 0, PlayMusic returns False. Later calls return True, and each
            // sends an mg_common_game_sound notice.
            Assert.Equal("gameSoundControl 0: PlayMusic -> False", lines[1]);
            SdkExampleRun.InOrder(lines, "> mg_common_game_sound {\"isPlay\":false,\"name\":null", "> mg_common_game_sound {\"isPlay\":true,\"name\":\"bgm\",\"times\":0",
                "PlayMusic -> True", "> mg_common_game_sound {\"isPlay\":false,\"name\":\"bgm\"", "StopMusic -> True", "> mg_common_game_sound {\"isPlay\":true,\"name\":\"win\",\"times\":1",
                "PlaySound -> True", "> mg_common_game_sound {\"isPlay\":false,\"name\":\"win\"", "StopSound -> True", "> mg_common_game_bg_music_state {\"state\":false}",
                "> mg_common_game_bg_music_state {\"state\":true}", "> mg_common_game_sound_state {\"state\":false}", "> mg_common_game_sound_state {\"state\":true}", "GetGameSoundVolume -> 1");
        }

        [Fact]
        public void NoticesReachTheHostAndQueriesAnswerFromInitAndLogin()
        {
            // Each game-side call sends one notice. The queries answer from the init and login
            // data: app id, language en-US, player limits 9 and 2, and login data for uid 10001.
            SdkExampleRun.InOrder(run.Section("6 Notices and queries"), "> mg_common_game_network_state {\"state\":0}", "> mg_common_key_word_to_hit {\"word\":\"apple\"}",
                "> mg_common_game_asr {\"text\":\"hello\"}", "> mg_common_self_microphone {\"isOn\":true}", "> mg_common_self_headphone {\"isOn\":false}",
                "> mg_common_game_set_score {\"score\":5}", "> mg_common_game_get_score ", "> mg_common_game_create_order {\"cmd\":\"gift\",\"value\":1}",
                "> mg_common_self_die_status {\"uid\":\"10001\"}", "> mg_common_self_turn_status {\"uid\":\"10001\"}", "> mg_common_self_select_status {\"uid\":\"10001\"}",
                "> mg_common_game_countdown_time ", "> mg_common_self_ob_status ", "> mg_common_scene_dir {\"dir\":\"landscape\"}",
                "> mg_common_game_player_icon_position {\"uid\":\"10001\",\"position\":{\"x\":10.0,\"y\":20.0,\"width\":64,\"height\":64}}", "> mg_common_self_click_share_btn ",
                "> mg_common_public_message {\"type\":1,\"msg\":{\"text\":\"hi\"}}", "> mg_common_player_ready {\"isReady\":true,\"retCode\":0} @10001",
                "> notifyGameLoadCompleted", "> notifyGameStarted", "host SDK IsDebug=True LogLevel=1", "GetViewConfig -> {\"lobby_players\":{\"custom\":true}",
                "GetSdkInfo -> {\"app_id\":\"avatar-host-app\"", "GetLanguage -> en-US", "GetMaxPlayerNum -> 9 GetMinPlayerNum -> 2",
                "GetLoginGameData -> {\"resultCode\":0,\"sdkResultCode\":0,\"uid\":10001,", "GetGameViewInfo callback {\"view_size\":{\"width\":1170");
        }

        [Fact]
        public void PauseResumeOwnCommandAndDisconnectReachTheGame()
        {
            var lines = run.Section("7 Lifecycle");
            // Pause and resume each get a completed notice. Command 7001 reaches the server and
            // its reply comes back as a ScoreReply. When heartbeats go unanswered, the network is
            // reported as disconnected and the socket closes.
            SdkExampleRun.InOrder(lines, "OnPauseGame", "> mg_common_game_pause_completed", "OnResumeGame", "> mg_common_game_resume_completed",
                "[server] cmd 7001 {1:42}", "Request callback ScoreReply {\"resultCode\":0}",
                "-- the server stops answering heartbeats", "[server] Heartbeat {}", "OnDisconnectNetwork", "socket closed ",
                "-- a new code from the host logs in again, then ForceDisconnect", "[server] Login {}", "OnPlayerLogin", "OnDisconnectNetwork");
            // The first number on the "socket closed" line is the delay in seconds. It is parsed
            // with the invariant culture so the '.' is read the same under any locale, and it must
            // fall between 7.5 and 9.5.
            double after = double.Parse(Regex.Match(lines.First(l => l.StartsWith("socket closed ")), @"[\d.]+").Value, CultureInfo.InvariantCulture);
            Assert.InRange(after, 7.5, 9.5);
        }

        [Fact]
        public void HelpersWrapSendAndKeepSettings()
        {
            // GetMessage turns the data string into bytes 00-41-E9-FF. A GET to /login is answered
            // 405, yet its callback still fires. ConfigManager stores the music and volume keys
            // under the uid prefix 10001 in commom_config.cfg.
            SdkExampleRun.InOrder(run.Section("8 The avatar part's networking helpers"),
                "GetMessage {\"cmdCode\":1,\"protocolSwitch\":0,\"cmdMerge\":131077,\"responseStatus\":0,\"validMsg\":null,\"data\":\"\\u0000A\\u00E9\\u00FF\",\"msgId\":0} GetDecodeData -> 00-41-E9-FF",
                "[login] GET /login", "RequestGet callback HTTP/1.1 405 Method Not Allowed null",
                "[login] POST /login {\"code\":\"host-code-0003\"", "RequestPost callback IsSuccessful=True Error=null Code=200 Text={\"resultCode\":0,",
                "ConfigManager volume -> 7; commom_config.cfg: 10001_music:on | 10001_volume:7 |");
        }
    }

    /// <summary>The rules, in process: the stand-in servers on free loopback ports that a copy of the host SDK's answers file names.</summary>
    public class SdkRuleTests : TempFiles
    {
        /// <summary>
        /// Holds one in-process SDK setup. The static values it replaces (sync context, platform,
        /// JsonPath) are saved when it is built and put back by Dispose, so tests do not leak state
        /// into each other.
        /// </summary>
        private sealed class Session : IDisposable
        {
            /// <summary>
            /// Server log callbacks and SDK notices add to these lists under a lock on the list
            /// itself.
            /// </summary>
            public readonly List<string> Notices = new List<string>(), Requests = new List<string>();
            public readonly List<LoginResult> Results = new List<LoginResult>();
            public readonly LoginServer Login;
            public readonly GameServer Game;
            /// <summary>
            /// Field initializers run before the constructor body, so the game port is known when
            /// the answers file is written.
            /// </summary>
            public readonly int GamePort = FreePort();
            private readonly SynchronizationContext saved = SynchronizationContext.Current;
            private readonly RuntimePlatform platform = Application.platform;
            private readonly string jsonPath = MelderixMGSDK.JsonPath;

            /// <summary>
            /// Passing false for login or game leaves that server unstarted. The SDK then hits a
            /// closed port, or the test listens on the port itself.
            /// </summary>
            public Session(bool login = true, bool game = true)
            {
                int loginPort = FreePort();
                string json = HostRun.Temp("sdk-test-", ".json");
                // Copies host_sdk.json from beside the test binaries, swapping its ports 18080 and
                // 18081 for the free login and game ports.
                File.WriteAllText(json, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "host_sdk.json"))
                    .Replace("18080", loginPort.ToString()).Replace("18081", GamePort.ToString()));
                // The SDK reads its answers from the copied file for as long as this Session
                // lives.
                MelderixMGSDK.JsonPath = json;
                if (login) Login = new LoginServer(loginPort);
                if (game) Game = new GameServer(GamePort) { Log = s => { lock (Requests) Requests.Add(Regex.Replace(s, @" sn=\d+", "")); } };
                EngineLoop.Install();
                // Android is the platform whose example section posts the host's code to /login
                // over HTTP. A stopped login server makes that post fail in the login test.
                Application.platform = RuntimePlatform.Android;
                Application.persistentDataPath = HostRun.Temp("sdk-test-");
                // The persistent data path changes just before this line, and PlayerPrefs is then
                // reloaded.
                PlayerPrefs.Reload();
                // Notices are recorded as "state data", plus " @player" when a player is given,
                // which is the form the assertions compare against.
                MelderixMGSDK.OnNotify = (state, data, player) => { lock (Notices) Notices.Add(state + " " + data + (player != null ? " @" + player : "")); };
                CPP.Init(JsonMapper.ToObject("{\"game_path\":\"\",\"game_notify_url\":\"\",\"game_gateway_url\":\"\"}"), ok => Assert.True(ok));
            }

            /// <summary>
            /// Binding port 0 lets the OS choose a free loopback port. The listener is stopped so a
            /// server can bind the same port afterwards.
            /// </summary>
            static int FreePort()
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                return port;
            }

            /// <summary>
            /// Pumps one engine frame every 2 ms until done() holds or the time runs out. It
            /// returns silently on timeout and leaves the failure to the caller's asserts.
            /// </summary>
            public static void Until(Func<bool> done, double seconds = 10)
            {
                var clock = Stopwatch.StartNew();
                while (!done() && clock.Elapsed.TotalSeconds < seconds)
                {
                    EngineLoop.RunFrames(1);
                    Thread.Sleep(2);
                }
            }

            /// <summary>
            /// results is the number of login callbacks to wait for. Settle then lets any follow-up
            /// traffic finish.
            /// </summary>
            public void LoginGame(int results = 1)
            {
                CPP.LoginGame(r => Results.Add(r));
                Until(() => Results.Count >= results);
                Settle();
            }

            /// <summary>Runs frames until neither the host nor the server has heard anything more for a while.</summary>
            public void Settle()
            {
                // The 300 ms window restarts whenever the notice or request count changes. Each
                // pass pumps frames for 0.02 s, so frames keep running while the counts are
                // watched.
                var quiet = Stopwatch.StartNew();
                int seen = -1;
                while (quiet.ElapsedMilliseconds < 300)
                {
                    int now = Notices.Count + Requests.Count;
                    if (now != seen) { seen = now; quiet.Restart(); }
                    Until(() => false, 0.02);
                }
            }

            /// <summary>The requests the action made the server hear (heartbeats left out).</summary>
            public List<string> Do(Action action)
            {
                // Counting before the action lets only the new requests be returned. Heartbeats
                // are dropped because they come on their own timer.
                int before = Requests.Count;
                action();
                Settle();
                lock (Requests) return Requests.Skip(before).Where(r => !r.StartsWith("Heartbeat")).ToList();
            }

            public void Dispose()
            {
                // Shuts down the SDK before its servers, then resets the SDK's static state and
                // restores the saved path, platform and context.
                CPP.Dispose();
                Game?.Dispose();
                Login?.Dispose();
                MelderixMGSDK.Reset();
                MelderixMGSDK.JsonPath = jsonPath;
                Application.platform = platform;
                SynchronizationContext.SetSynchronizationContext(saved);
            }
        }

        /// <summary>
        /// Reads a 4-byte big-endian length, then that many bytes. The result excludes the prefix,
        /// so checked frames start at the 0x72 0x72 bytes.
        /// </summary>
        private static byte[] ReadFrame(Stream s)
        {
            var len = new BinaryReader(s).ReadBytes(4);
            return new BinaryReader(s).ReadBytes(len[0] << 24 | len[1] << 16 | len[2] << 8 | len[3]);
        }

        private static void WriteFrame(Stream s, byte isReturn, int sn, int cmd, params byte[] data)
        {
            // n counts the 11 header bytes after the length prefix plus the payload. The header is
            // 0x72 twice, isReturn, a 4-byte big-endian sn, a 2-byte cmd, 0, and a 1-byte payload
            // length. For example, (isReturn 1, sn 3, cmd 6408, 0x08 7) gives n = 13 and cmd bytes
            // 0x19 0x08.
            int n = 11 + data.Length;
            s.Write(new byte[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n, 0x72, 0x72, isReturn,
                (byte)(sn >> 24), (byte)(sn >> 16), (byte)(sn >> 8), (byte)sn, (byte)(cmd >> 8), (byte)cmd, 0, (byte)data.Length }.Concat(data).ToArray());
        }

        [Fact]
        public void FramesAreBigEndianAndRepliesFindTheirCallbacksBySequenceNumber()
        {
            // With no game server, the test listens on GamePort itself and acts as the server on
            // raw frames.
            using (var s = new Session(game: false))
            {
                var peer = new TcpListener(IPAddress.Loopback, s.GamePort);
                peer.Start();
                CPP.LoginGame(r => s.Results.Add(r));
                var accept = peer.AcceptTcpClientAsync();
                Session.Until(() => accept.IsCompleted);
                using (var client = accept.Result)
                {
                    var stream = client.GetStream();
                    // Bounds each blocking ReadFrame to 10 s.
                    client.ReceiveTimeout = 10000;
                    // Frames are pumped until bytes arrive, because the SDK sends only from engine
                    // frames.
                    Session.Until(() => client.Available > 0);
                    // stx 29298, isReturn 1, sn 1, cmd 100 (Auth), dataLen, then the AuthAPI payload.
                    byte[] auth = ReadFrame(stream);
                    // The payload length byte is the frame length minus the 11 header bytes.
                    Assert.Equal(new byte[] { 0x72, 0x72, 1, 0, 0, 0, 1, 0, 100, 0, (byte)(auth.Length - 11) }, auth.Take(11));
                    var api = ProtoBuf.Serializer.Deserialize<AuthAPI>(new MemoryStream(auth, 11, auth.Length - 11));
                    // AuthAPI carries the uid and token from the login data as uid and key.
                    Assert.Equal(CPP.GetLoginGameData()["uid"].ToString(), api.uid);
                    Assert.Equal((string)CPP.GetLoginGameData()["token"], api.key);

                    var replies = new List<string>();
                    var pushed = new List<string>();
                    CPP.OnPlayerReady = p => pushed.Add(p.playerId);
                    // The two requests get sn 2 and 3. The cmd bytes 0x19 0x17 and 0x19 0x08 are
                    // 6423 and 6408. The empty LoadedAPI has payload length 0, and isReady = 1
                    // encodes as 0x08 0x01.
                    CPP.Request(6423, new LoadedAPI(), r => replies.Add("Loaded " + ((LoadedReply)r).resultCode));
                    CPP.Request(6408, new ReadyAPI { isReady = 1 }, r => replies.Add("Ready " + ((ReadyReply)r).resultCode));
                    Assert.Equal(new byte[] { 0x72, 0x72, 1, 0, 0, 0, 2, 0x19, 0x17, 0, 0 }, ReadFrame(stream));
                    Assert.Equal(new byte[] { 0x72, 0x72, 1, 0, 0, 0, 3, 0x19, 0x08, 0, 2, 0x08, 1 }, ReadFrame(stream));
                    // protobuf encodes field 1 = 1 as a 0x08 tag then varint 1, the same bytes as
                    // the Ready payload.
                    Assert.Equal(new byte[] { 0x08, 1 }, MELDERIX.Util.ProtoTool.GetEnCodeMsgBuf(new SetManagedAPI { isManaged = 1 }));
                    // A notice carrying a waiting sn is still a notice; replies come back in any order.
                    WriteFrame(stream, 0, 2, 6409, 0x0A, 1, (byte)'p', 0x10, 1);
                    // The reply for sn 3 is sent before the one for sn 2. Ready 7 is therefore
                    // seen first, and each callback is matched by sn.
                    WriteFrame(stream, 1, 3, 6408, 0x08, 7);
                    WriteFrame(stream, 1, 2, 6423, 0x08, 0);
                    Session.Until(() => replies.Count == 2);
                    Assert.Equal(new[] { "p" }, pushed);
                    Assert.Equal(new[] { "Ready 7", "Loaded 0" }, replies);

                    // Answering the Auth frame (sn 1, cmd 100) with an empty payload makes the SDK
                    // send sn 4 with cmd 0x19 0x01, that is 6401.
                    WriteFrame(stream, 1, 1, 100);
                    Session.Until(() => client.Available > 0);
                    Assert.Equal(new byte[] { 0x72, 0x72, 1, 0, 0, 0, 4, 0x19, 0x01, 0, 0 }, ReadFrame(stream));
                    // A resultCode 0 reply to 6401 completes the login with no error.
                    WriteFrame(stream, 1, 4, 6401, 0x08, 0);
                    Session.Until(() => s.Results.Count == 1);
                    Assert.Null(s.Results[0].Error);
                }
                peer.Stop();
            }
        }

        [Fact]
        public void LoginErrorsReachTheCallbackAndLoginErrorIsTriedThreeTimes()
        {
            using (var s = new Session(login: false))
            {
                s.LoginGame();
                // With no login server, the HTTP post fails and the connection error text reaches
                // the callback.
                Assert.Equal("Cannot connect to destination host", s.Results[0].Error);
            }
            using (var s = new Session())
            {
                // With an expired code, the error carries 105005 and sdkResultCode 1, the host
                // gets expireCode, and the game server hears nothing. UpdateCode with a fresh code
                // retries, and a second result arrives without a second LoginGame call.
                s.Login.ExpiredCodes.Add("host-code-0001");
                s.LoginGame();
                Assert.Equal("{\"resultCode\":105005,\"sdkResultCode\":1}", s.Results[0].Error);
                Assert.Contains("expireCode {}", s.Notices);
                Assert.Empty(s.Requests);
                MelderixMGSDK.UpdateCode("{\"code\":\"host-code-0002\"}");
                Session.Until(() => s.Results.Count == 2);
                Assert.Null(s.Results[1].Error);
            }
            using (var s = new Session())
            {
                // After three failed Login requests the SDK gives up with 100100, and the callback
                // is called once.
                s.Game.LoginFailures = 3;
                s.LoginGame();
                Assert.Equal(3, s.Requests.Count(r => r.StartsWith("Login")));
                Assert.Equal("{\"resultCode\":100100}", s.Results.Single().Error);
            }
            using (var s = new Session())
            {
                // With error code 7 set, one failed Login is reported at once as 7, without
                // retrying.
                s.Game.LoginFailures = 1;
                s.Game.LoginError = 7;
                s.LoginGame();
                Assert.Single(s.Requests, r => r.StartsWith("Login"));
                Assert.Equal("{\"resultCode\":7}", s.Results.Single().Error);
            }
        }

        [Fact]
        public void OnJoinSeatJoinsChangesSeatOrLeavesItToTheHost()
        {
            using (var s = new Session())
            {
                s.LoginGame();
                string me = CPP.MyAccount.playerId;
                // A game's own ui config fills only the keys the host's lacks.
                CPP.Instance.SetMelderixUIConfig(JsonMapper.ToObject("{\"lobby_players\":{\"custom\":true},\"own_btn\":{\"custom\":true}}"));
                // The host's lobby_players value false is kept, and own_btn is taken from the
                // game's config.
                Assert.Equal("{\"custom\":false}", CPP.GetViewConfig()["lobby_players"].ToJson());
                Assert.Equal("{\"custom\":true}", CPP.GetViewConfig()["own_btn"].ToJson());
                var codes = new List<uint>();
                CallResultDelegate<BaseCallResult> cb = r => codes.Add(r.resultCode);
                // Before a seat is held, seat -1 sends nothing to the server.
                Assert.Empty(s.Do(() => CPP.UI.OnJoinSeat(-1, cb)));
                Assert.Equal(new[] { "Enter {1:3 2:1 3:0}" }, s.Do(() => CPP.UI.OnJoinSeat(3, cb)));
                Assert.Equal(me, CPP.GetPlayerBySeatIndex(3).playerId);
                // With a seat already held, a new index sends ChangeSeat and tells the host the
                // move from 3 to 5.
                Assert.Equal(new[] { "ChangeSeat {1:5}" }, s.Do(() => CPP.UI.OnJoinSeat(5, cb)));
                Assert.Contains("mg_common_player_change_seat {\"preSeatIndex\":3,\"currentSeatIndex\":5} @" + me, s.Notices);
                // Changes to the returned view config apply on the next call. With
                // block_change_seat custom, a seat change sends nothing.
                CPP.GetViewConfig()["block_change_seat"]["custom"] = true;
                Assert.Empty(s.Do(() => CPP.UI.OnJoinSeat(6, cb)));
                Assert.Equal(new[] { "Leave {}" }, s.Do(() => CPP.UI.OnCancelJoin()));
                // With lobby_players custom, joining becomes a click notice to the host carrying
                // the seat index.
                CPP.GetViewConfig()["lobby_players"]["custom"] = true;
                Assert.Empty(s.Do(() => CPP.UI.OnJoinSeat(2, cb)));
                Assert.Equal("mg_common_self_click_join_btn {\"seatIndex\":2}", s.Notices.Last());
                // The five OnJoinSeat calls each report 0, including the ones that sent nothing.
                Assert.Equal(new uint[] { 0, 0, 0, 0, 0 }, codes);
            }
        }

        [Fact]
        public void SettleHasOneResultPerPlayerAndSkipsTheEscapedInTheFinishNotices()
        {
            using (var s = new Session())
            {
                s.LoginGame();
                string me = CPP.MyAccount.playerId;
                // The player takes seat 0, bot 20001 joins, the round starts, and self_playing
                // false makes the player escape before the finish.
                s.Do(() => MelderixMGSDK.StateChange("app_common_self_in", "{\"isIn\":true,\"seatIndex\":0}"));
                s.Do(() => MelderixMGSDK.StateChange("app_common_game_add_ai_players", "{\"aiPlayers\":[{\"userId\":\"20001\",\"name\":\"Bot\",\"avatar\":\"\",\"gender\":\"\",\"level\":1}]}"));
                s.Do(() => CPP.UI.OnStart());
                s.Do(() => MelderixMGSDK.StateChange("app_common_self_playing", "{\"isPlaying\":false}"));
                int before = s.Notices.Count;
                // After this push the own player is rank 2 with score 10 and the bot rank 1 with
                // score 30, as traced in the expected settle below.
                s.Do(() => s.Game.PushGameFinish(2, 10, 30));
                var finish = s.Notices.Skip(before).ToList();
                // Only bot 20001 gets the playing (reason 2) and ready notices; the escaped own
                // player does not. The settle still lists both players, the own one with isEscaped
                // 1.
                Assert.Equal(new[]
                {
                    "mg_common_player_playing {\"isPlaying\":false,\"retCode\":0,\"spaceMax\":false,\"gameRoundId\":\"round-1\",\"reason\":2} @20001",
                    "mg_common_player_ready {\"isReady\":false,\"retCode\":0} @20001",
                    "mg_common_game_state {\"gameState\":0}",
                    "mg_common_game_settle {\"gameMode\":1,\"gameRoundId\":\"round-1\",\"results\":[" +
                    "{\"uid\":\"" + me + "\",\"rank\":2,\"award\":0,\"score\":10,\"isEscaped\":1,\"killerId\":\"\",\"isAI\":0,\"isManaged\":0,\"extras\":\"\"}," +
                    "{\"uid\":\"20001\",\"rank\":1,\"award\":0,\"score\":30,\"isEscaped\":0,\"killerId\":\"\",\"isAI\":1,\"isManaged\":0,\"extras\":\"\"}]}",
                }, finish);
            }
        }
    }
}
