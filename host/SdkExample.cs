// The SDK example: a game's side of MELDERIX (CPP.Init, LoginGame, then room, buttons, sound, notices, lifecycle) against the stand-in login and game servers, printing every callback and every host notice.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Avatar;
using LitJson;
using MELDERIX;
using Melderix.MelderixMGSDK;
using ProtoBuf;
using Servers;
using UnityEngine;

namespace Host
{
    /// <summary>A game's own command, sent with CPP.Request after CPP.SetCmd.</summary>
    [ProtoContract]
    public class ScoreAPI { [ProtoMember(1)] public int score { get; set; } }

    /// <summary>
    /// The reply type that Run registers as "Example.ScoreReply" before sending the request; its
    /// one field is protobuf member 1, so a reply must use that tag for resultCode to be filled.
    /// </summary>
    [ProtoContract]
    public class ScoreReply { [ProtoMember(1)] public uint resultCode { get; set; } }

    /// <summary>
    /// Supplies the command table given to CPP.SetCmd, so the number that CPP.Request sends is tied
    /// to the name "Example.Score", which is also the name ScoreAPI is registered under.
    /// </summary>
    public class ExampleCmd : BaseCmd
    {
        /// <summary>
        /// Adds to the cmdMap inherited from BaseCmd; if this number or name changes, the Request
        /// call and the RegisterType names in Run must change with it.
        /// </summary>
        public ExampleCmd() { cmdMap["Example.Score"] = 7001; }
    }

    /// <summary>
    /// Drives the game-side calls step by step on one thread: each step prints, then Settle or Wait
    /// runs engine frames until the output goes quiet, so replies and notices appear before the
    /// next step's heading.
    /// </summary>
    public static class SdkExample
    {
        /// <summary>
        /// printed counts every line written so far, which Settle watches for silence; logins
        /// counts server log lines starting with "Login", which Relogin waits to see rise; both are
        /// raised with Interlocked.
        /// </summary>
        static int printed, logins;
        /// <summary>
        /// loggedIn is set by the LoginGame callback and disconnected by OnDisconnectNetwork; each
        /// is reset to false before the step that waits on it, since a leftover true would end that
        /// wait at once.
        /// </summary>
        static bool loggedIn, disconnected;
        /// <summary>
        /// Restarted on each "Heartbeat" server log line, so once heartbeats go unanswered it
        /// measures the time from the last heartbeat to the disconnect report in Run.
        /// </summary>
        static readonly Stopwatch sinceHeartbeat = new Stopwatch();

        static void Print(string line)
        {
            Console.WriteLine(line);
            // Counting after writing means Settle's quiet timer restarts for every line, including
            // the login and game server log lines routed through Print.
            Interlocked.Increment(ref printed);
        }

        /// <summary>
        /// Renders callback payloads as JSON text for printing.
        /// </summary>
        static string J(object o) => JsonMapper.ToJson(o);

        /// <summary>Runs frames (each a few real milliseconds) for the given seconds or until the condition holds.</summary>
        static void Wait(double seconds, Func<bool> until = null)
        {
            var clock = Stopwatch.StartNew();
            // The time is checked before the condition, so with seconds at 0 no frame runs; an
            // already true condition also ends the loop before any frame.
            while (clock.Elapsed.TotalSeconds < seconds && (until == null || !until()))
            {
                EngineLoop.RunFrames(1);
                // The short sleep gives sockets and server threads real time between frames;
                // unlike Driver.Frames it stays 2 ms while requests are out.
                Thread.Sleep(2);
            }
        }

        /// <summary>Runs frames until nothing more is printed for a while: the request, its reply and its notices are through.</summary>
        static void Settle()
        {
            var clock = Stopwatch.StartNew();
            // Starting at -1 makes the first pass count as new output, since printed is never
            // negative, so the quiet timer restarts once at the start.
            int seen = -1;
            var quiet = Stopwatch.StartNew();
            // Ends after 200 ms with no new printed line, or after 5 s overall even if output
            // keeps coming; a line printed 150 ms in restarts the quiet timer, so that loop lasts
            // at least about 350 ms.
            while (quiet.ElapsedMilliseconds < 200 && clock.Elapsed.TotalSeconds < 5)
            {
                if (seen != printed) { seen = printed; quiet.Restart(); }
                // Each pass runs about 20 ms of frames, so silence is sampled in roughly 20 ms
                // steps.
                Wait(0.02);
            }
        }

        static void Host(string state, string json)
        {
            Print("< " + state + " " + json);
            // Called directly rather than posted to the next frame as Driver.Run does, so the
            // state is handled inside this call and Settle then runs frames for the replies and
            // notices it causes.
            MelderixMGSDK.StateChange(state, json);
            Settle();
        }

        /// <summary>
        /// Builds a callback that prints only the resultCode, labelled with the button call it
        /// belongs to.
        /// </summary>
        static CallResultDelegate<BaseCallResult> Cb(string name) => r => Print(name + " callback resultCode=" + r.resultCode);

        static void Room()
        {
            // Reads the room as CPP keeps it after the preceding host states; the ?. lets the line
            // print when there is no own account or no player on seat 0.
            Print("AllPlayers=" + string.Join(",", CPP.AllPlayers.Values.Select(p => p.playerId + "@seat" + p.seatIndex + "/state" + p.state))
                + " CaptainId=" + CPP.CaptainId + " MyAccount=" + CPP.MyAccount?.playerId + " GetPlayerBySeatIndex(0)=" + CPP.GetPlayerBySeatIndex(0)?.playerId);
        }

        static void Init(JsonData param)
        {
            CPP.Init(param, ok => Print("Init callback " + ok));
            CPP.OnUpdateAccountAttributes = x => Print("OnUpdateAccountAttributes " + J(x));
            CPP.OnPlayerLogin = x => Print("OnPlayerLogin " + J(x));
            CPP.OnPlayerEnter = x => Print("OnPlayerEnter " + J(x));
            CPP.OnPlayerLeave = x => Print("OnPlayerLeave " + J(x));
            CPP.OnPlayerReady = x => Print("OnPlayerReady " + J(x));
            CPP.OnGameStart = x => Print("OnGameStart " + J(x));
            CPP.OnChangeCaptain = x => Print("OnChangeCaptain " + J(x));
            CPP.OnPlayerEscape = x => Print("OnPlayerEscape " + J(x));
            CPP.OnPlayerChangeSeat = x => Print("OnPlayerChangeSeat " + J(x));
            CPP.OnGameFinish = x => Print("OnGameFinish " + J(x));
            CPP.OnChangeSdkState = (s, d) => Print("OnChangeSdkState " + s + " " + d.ToJson());
            // Besides printing, this handler sets the flag that the heartbeat and ForceDisconnect
            // steps in Run wait on.
            CPP.OnDisconnectNetwork = () => { disconnected = true; Print("OnDisconnectNetwork"); };
            CPP.OnReConnect = () => Print("OnReConnect");
            CPP.OnPauseGame = () => Print("OnPauseGame");
            CPP.OnResumeGame = () => Print("OnResumeGame");
        }

        /// <summary>The host hands the game a new login code; the game logs in again.</summary>
        static void Relogin(string code)
        {
            // Snapshots the login count so the wait ends only on a server "Login" line logged
            // after this update, for up to 10 s.
            int before = logins;
            MelderixMGSDK.UpdateCode("{\"code\":\"" + code + "\"}");
            Wait(10, () => logins > before);
            Settle();
        }

        static void Login()
        {
            // Cleared first so the wait below needs this login's callback, not one from an earlier
            // Init.
            loggedIn = false;
            CPP.LoginGame(r => { loggedIn = true; Print("LoginGame callback Error=" + (r.Error ?? "null")); });
            // On a 10 s timeout the run goes on; Settle then prints whatever still arrives.
            Wait(10, () => loggedIn);
            Settle();
        }

        /// <summary>Usage: Host --sdk-example [persistent folder]. The servers' ports and every address come from the host SDK's answers file.</summary>
        public static int Run(string persistent)
        {
            // Reads the same answers file the host SDK reads, so the servers listen on the ports
            // the game will be told to use.
            JsonData sdk = JsonMapper.ToObject(File.ReadAllText(MelderixMGSDK.JsonPath))["sdk_info"], dyn = sdk["dynamic_config"];
            // gateway_url is split as host:port; the host part later serves the echo peer in
            // Helpers and the port part starts the game server.
            string[] gateway = ((string)dyn["gateway_url"]).Split(':');
            var login = new LoginServer(new Uri((string)dyn["login_url"]).Port) { Log = s => Print("  [login] " + s) };
            var game = new GameServer(int.Parse(gateway[1]));
            game.Log = s =>
            {
                // The log text also steers the example: "Login" lines feed Relogin's wait and
                // "Heartbeat" lines restart the timer for the disconnect report.
                if (s.StartsWith("Login")) Interlocked.Increment(ref logins);
                if (s.StartsWith("Heartbeat")) sinceHeartbeat.Restart();
                Print("  [server] " + s);
            };
            // The persistent path is set before PlayerPrefs.Reload and before Init, so stored
            // values are read from the folder given to Run.
            EngineLoop.Install();
            Application.persistentDataPath = Path.GetFullPath(persistent);
            Directory.CreateDirectory(Application.persistentDataPath);
            PlayerPrefs.Reload();
            MelderixMGSDK.OnNotify = (state, json, playerId) => Print("> " + state + " " + json + (playerId != null ? " @" + playerId : ""));
            var param = new JsonData();
            param["game_path"] = Application.streamingAssetsPath;
            param["game_notify_url"] = dyn["game_notify_url"];
            param["game_gateway_url"] = dyn["game_gateway_url"];
            param["test_login_url"] = dyn["login_url"];
            // tcp_login_url gets the same gateway address the game server was started on.
            param["tcp_login_url"] = dyn["gateway_url"];
            param["mg_id"] = sdk["mg_id_str"];

            Print("== 1 Login, editor branch");
            // The platform is set before Init so CPP takes its editor branch; Dispose then ends
            // that session so the Android run starts from a fresh Init.
            Application.platform = RuntimePlatform.LinuxEditor;
            Init(param);
            Login();
            CPP.Dispose();
            Settle();

            Print("== 1 Login, Android");
            Application.platform = RuntimePlatform.Android;
            Init(param);
            Login();
            Print("-- 9 s: the heartbeat");
            // Nine seconds of frames with no condition, so the heartbeat exchange shows in the
            // server log before the relogin.
            Wait(9);
            Print("-- a new code from the host");
            Relogin("host-code-0002");

            Print("== 2 The room kept in step, 3 room actions the host asks for");
            Host("app_common_self_in", "{\"isIn\":true,\"seatIndex\":2,\"teamId\":1,\"isRandom\":false}");
            Room();
            Host("app_common_self_ready", "{\"isReady\":true}");
            Host("app_common_game_add_ai_players", "{\"aiPlayers\":[{\"userId\":\"20001\",\"name\":\"Bot\",\"avatar\":\"\",\"gender\":\"male\",\"level\":3}],\"isReady\":1}");
            Host("app_common_self_captain", "{\"curCaptainUID\":\"20001\"}");
            Room();
            Host("app_common_self_playing", "{\"isPlaying\":true,\"reportGameInfoExtras\":\"\",\"reportGameInfoKey\":\"\"}");
            Print("-- the server ends the round");
            game.PushGameFinish(0, 30, 10);
            Settle();
            Room();
            Host("app_common_self_ready", "{\"isReady\":false}");
            Host("app_common_self_kick", "{\"kickedUID\":\"20001\"}");
            Host("app_common_self_kick", "{\"kickedUID\":\"30001\"}");
            Host("app_common_self_captain", "{\"curCaptainUID\":\"30001\"}");
            Host("app_common_game_add_ai_players", "{\"aiPlayers\":[]}");
            Host("app_common_self_playing", "{\"isPlaying\":false}");
            Host("app_common_self_in", "{\"isIn\":false}");
            Host("app_common_self_end", "{}");
            Host("app_common_game_reconnect", "{}");
            Room();

            Print("== 4 Buttons, not custom");
            // Each button call is followed by Settle so its callback and any notices it causes
            // print before the next call.
            CPP.UI.OnJoin(Cb("OnJoin")); Settle();
            CPP.UI.OnJoinSeat(4, Cb("OnJoinSeat")); Settle();
            CPP.UI.OnReday(Cb("OnReday")); Settle();
            CPP.UI.OnCancelReady(Cb("OnCancelReady")); Settle();
            CPP.UI.OnStart(Cb("OnStart")); Settle();
            CPP.UI.RequestLoadingGameCompile(Cb("RequestLoadingGameCompile")); Settle();
            CPP.UI.ClickPlayerHeadImage(CPP.MyAccount.playerId); Settle();
            CPP.UI.CloseGame(); Settle();
            Print("BackGame -> " + CPP.UI.BackGame()); Settle();
            CPP.UI.Kickout(7, Cb("Kickout")); Settle();
            CPP.UI.OnCancelJoin(Cb("OnCancelJoin")); Settle();
            CPP.UI.Disband(); Settle();
            Print("== 4 Buttons, custom in the host's view config");
            // Writes into the config object GetViewConfig returns; the calls after it show how the
            // same buttons behave once custom is set.
            foreach (string button in new[] { "join_btn", "ready_btn", "cancel_ready_btn", "cancel_join_btn", "start_btn", "game_settle_close_btn", "game_settle_again_btn", "lobby_players" })
                CPP.GetViewConfig()[button]["custom"] = true;
            CPP.UI.OnJoinSeat(3, Cb("OnJoinSeat")); Settle();
            CPP.UI.OnJoin(Cb("OnJoin")); Settle();
            Host("app_common_self_in", "{\"isIn\":true,\"seatIndex\":1,\"teamId\":1}");
            CPP.UI.OnJoinSeat(5, Cb("OnJoinSeat")); Settle();
            CPP.UI.OnReday(Cb("OnReday")); Settle();
            Host("app_common_self_ready", "{\"isReady\":true}");
            CPP.UI.OnCancelReady(Cb("OnCancelReady")); Settle();
            Host("app_common_self_ready", "{\"isReady\":false}");
            CPP.UI.OnStart(Cb("OnStart")); Settle();
            Host("app_common_self_playing", "{\"isPlaying\":true}");
            CPP.UI.CloseGame(); Settle();
            Print("BackGame -> " + CPP.UI.BackGame()); Settle();
            CPP.UI.OnCancelJoin(Cb("OnCancelJoin")); Settle();
            Host("app_common_self_in", "{\"isIn\":false}");

            Print("== 5 Sound");
            CPP.InitAudioConfig(JsonMapper.ToObject("[{\"name\":\"bgm\",\"url\":\"bgm.mp3\",\"type\":\"music\"},{\"name\":\"win\",\"url\":\"win.mp3\",\"type\":\"sound\"}]"));
            Print("gameSoundControl 0: PlayMusic -> " + CPP.PlayMusic("bgm", true, "music", "bgm.mp3"));
            // The first PlayMusic ran under whatever gameSoundControl the config held, printed as
            // 0; setting 1 in the SDK's gameConfig shows the other branch for the calls after it.
            CPP.Instance.MelderixMGSDK.gameConfig["gameSoundControl"] = 1;
            Print("gameSoundControl 1: PlayMusic -> " + CPP.PlayMusic("bgm", true, "music", "bgm.mp3"));
            Print("StopMusic -> " + CPP.StopMusic("bgm", true, "music", "bgm.mp3"));
            Print("PlaySound -> " + CPP.PlaySound("win", false, "sound", "win.mp3"));
            Print("StopSound -> " + CPP.StopSound("win", false, "sound", "win.mp3"));
            CPP.HideMusic(); CPP.OpenMusic(); CPP.HideSound(); CPP.OpenSound();
            Print("GetGameSoundVolume -> " + CPP.GetGameSoundVolume());

            Print("== 6 Notices and queries");
            string me = CPP.MyAccount.playerId;
            CPP.Notify.NotifyDisconnect();
            CPP.Notify.GameKeyWordToHit(JsonMapper.ToObject("{\"word\":\"apple\"}"));
            CPP.Notify.GameASR(JsonMapper.ToObject("{\"text\":\"hello\"}"));
            CPP.Notify.GameMicrophone(true);
            CPP.Notify.GameHeadPhone(false);
            CPP.Notify.GameSetScore(JsonMapper.ToObject("{\"score\":5}"));
            CPP.Notify.GameGetScore();
            CPP.Notify.GameCreateOrder(JsonMapper.ToObject("{\"cmd\":\"gift\",\"value\":1}"));
            CPP.Notify.PlayerDieStatus(me);
            CPP.Notify.PlayerTurnStatus(me);
            CPP.Notify.PlayerSelectStatus(me);
            CPP.Notify.PlayerCountDownTime();
            CPP.Notify.PlayerObStatus();
            CPP.ScreenOrientation("landscape");
            CPP.NotifyPlayerIconPosition(me, new Vector2(10, 20), 64, 64);
            CPP.Share();
            CPP.NotifyPublicMessageToApp(1, JsonMapper.ToObject("{\"text\":\"hi\"}"));
            CPP.NotifyAppChangePlayerStatus(me, "mg_common_player_ready", JsonMapper.ToObject("{\"isReady\":true,\"retCode\":0}"), null);
            CPP.GameLoadCompleted();
            CPP.GameStarted();
            CPP.SetDebugLog(true);
            CPP.SetLogLevel(1);
            Print("host SDK IsDebug=" + MelderixMGSDK.IsDebug + " LogLevel=" + MelderixMGSDK.LogLevel);
            Print("GetViewConfig -> " + CPP.GetViewConfig().ToJson());
            Print("GetSdkInfo -> " + CPP.GetSdkInfo().ToJson());
            Print("GetLanguage -> " + CPP.GetLanguage());
            Print("GetMaxPlayerNum -> " + CPP.GetMaxPlayerNum() + " GetMinPlayerNum -> " + CPP.GetMinPlayerNum());
            Print("GetLoginGameData -> " + CPP.GetLoginGameData().ToJson());
            CPP.GetGameViewInfo(d => Print("GetGameViewInfo callback " + d.ToJson()));
            Settle();

            Print("== 7 Lifecycle");
            MelderixMGSDK.Pause("{}"); Settle();
            MelderixMGSDK.Resume("{}"); Settle();
            // SetCmd and both RegisterType calls come before Request, so 7001 resolves to
            // "Example.Score" and the reply can be read as ScoreReply.
            CPP.SetCmd(new ExampleCmd());
            PType.RegisterType("Example.Score", typeof(ScoreAPI));
            PType.RegisterType("Example.ScoreReply", typeof(ScoreReply));
            CPP.Request(7001, new ScoreAPI { score = 42 }, r => Print("Request callback " + r.GetType().Name + " " + J(r)));
            Settle();
            Print("-- the server stops answering heartbeats");
            // With heartbeats unanswered, the wait allows up to 20 s for OnDisconnectNetwork;
            // disconnected is reset first so only this disconnect ends it.
            game.AnswerHeartbeat = false;
            disconnected = false;
            Wait(20, () => disconnected);
            Print("socket closed " + sinceHeartbeat.Elapsed.TotalSeconds.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " s after the unanswered heartbeat");
            // Answering is turned back on before the relogin, so the new session's heartbeats are
            // answered again.
            game.AnswerHeartbeat = true;
            Print("-- a new code from the host logs in again, then ForceDisconnect");
            Relogin("host-code-0003");
            disconnected = false;
            // disconnected was reset just above, so the 2 s wait ends only on the disconnect this
            // call causes.
            CPP.ForceDisconnect();
            Wait(2, () => disconnected);
            Settle();

            Print("== 8 The avatar part's networking helpers");
            Helpers(gateway[0], (string)dyn["login_url"]);

            // CPP is disposed and settled before the servers stop, so its closing traffic still
            // reaches them.
            CPP.Dispose();
            Settle();
            game.Dispose();
            login.Dispose();
            return 0;
        }

        static void Helpers(string host, string loginUrl)
        {
            // The echo peer listens on the gateway host from the answers file, on its own port,
            // which Connect uses below.
            var peer = new EchoServer(host);
            BaseNetMgr.GetInstance().Init();
            MelderixSocket socket = BaseNetMgr.GetInstance().GetGameSocket();
            bool echoed = false;
            // The send happens in OnConnected, so the message goes out only once the socket is up;
            // both handlers are set before Connect so neither event is missed.
            socket.OnConnected = _ => BaseNetMgr.GetInstance().SendMelderixMessage(2, 5, new byte[] { 0x00, 0x41, 0xE9, 0xFF });
            socket.OnMessage = data =>
            {
                // The reply is parsed back with the same manager, and its data is decoded and
                // printed as hex bytes.
                Message m = BaseNetMgr.GetInstance().GetMessage(data);
                Print("GetMessage " + J(m) + " GetDecodeData -> " + BitConverter.ToString(BaseNetMgr.GetInstance().GetDecodeData(m.data)));
                echoed = true;
            };
            socket.Connect(host, peer.Port);
            Wait(5, () => echoed);
            // The manager is disposed before the peer so the client side closes first.
            BaseNetMgr.GetInstance().Dispose();
            peer.Dispose();

            bool got = false;
            HttpMgr.GetInstance().RequestGet(loginUrl, (status, body) => { got = true; Print("RequestGet callback " + status + " " + (body ?? "null")); });
            Wait(5, () => got);
            got = false;
            // RequestPost produces a coroutine, so it is started through CoroutineHelper, and the
            // frames Wait runs drive it to its callback.
            Framework.CoroutineHelper.instance.DoFunc("RequestPost", HttpMgr.GetInstance().RequestPost(loginUrl,
                "{\"code\":\"host-code-0003\",\"roomId\":\"10001\",\"appId\":\"avatar-host-app\",\"openId\":\"helper\"}", http =>
                {
                    got = true;
                    // Response()?. keeps the line printable when the request failed and no
                    // response exists.
                    Print("RequestPost callback IsSuccessful=" + http.IsSuccessful() + " Error=" + (http.Error() ?? "null")
                        + " Code=" + http.Response()?.Code() + " Text=" + http.Response()?.Text());
                }));
            Wait(5, () => got);

            // ConfigManager writes under MelderixMgr's persistent path, which the avatar's start (MelderixMgr.Init,
            // which also starts CPP) sets; this example has started CPP itself, so it sets only that path.
            typeof(MelderixMgr).GetField("_persistentDataPath", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(MelderixMgr.GetInstance(), Application.persistentDataPath);
            ConfigManager config = ConfigManager.GetInstances();
            // UserKey is set before the values are written, to the player id followed by an
            // underscore.
            config.UserKey = CPP.MyAccount.playerId + "_";
            config["music"] = "on";
            config["volume"] = "7";
            config.Save();
            // Reads back the file that Save wrote, joining its lines with " | " so it prints as
            // one line.
            Print("ConfigManager volume -> " + config["volume"] + "; commom_config.cfg: "
                + File.ReadAllText(Path.Combine(Application.persistentDataPath, "commom_config.cfg")).Replace("\n", " | "));
        }
    }
}
