// Stand-in for the host app's mini-game SDK: keeps the game's handlers, answers getters from a JSON file, hands notifies to the driver.
using System;
using System.IO;
using LitJson;

namespace Melderix.MelderixMGSDK
{
    public static class MelderixMGSDK
    {
        /// <summary>The host's answers: sections sdk_info, game_cfg, game_view_info, net_status, states, login.
        /// A missing section makes its getter fail (isSuccess false).</summary>
        public static string JsonPath = Path.Combine(AppContext.BaseDirectory, "host_sdk.json");

        /// <summary>Every message the game sends to the host: (state, json, playerId); playerId is null
        /// except for notifyPlayerStateChange.</summary>
        public static Action<string, string, string> OnNotify;

        public static bool IsDebug;
        public static int LogLevel;

        static Action<string, string> onStateChange;
        static Action<string> onResumeGame, onPauseGame, onUpdateCode, onNotifyNetStatus, onNotifyDestroyGame;

        public static void setOnStateChange(Action<string, string> handler) { onStateChange = handler; }
        public static void setOnResumeGame(Action<string> handler) { onResumeGame = handler; }
        public static void setOnPauseGame(Action<string> handler) { onPauseGame = handler; }
        public static void setOnUpdateCode(Action<string> handler) { onUpdateCode = handler; }
        public static void setOnNotifyNetStatus(Action<string> handler) { onNotifyNetStatus = handler; }
        public static void setOnNotifyDestroyGame(Action<string> handler) { onNotifyDestroyGame = handler; }

        // Driver side: the host pushes a state into the game through the handler the game set.
        public static void StateChange(string state, string json) { onStateChange?.Invoke(state, json); }
        public static void Resume(string json) { onResumeGame?.Invoke(json); }
        public static void Pause(string json) { onPauseGame?.Invoke(json); }
        public static void UpdateCode(string json) { onUpdateCode?.Invoke(json); }

        /// <summary>Drops the handlers the game set and the driver's OnNotify.</summary>
        public static void Reset()
        {
            onStateChange = null;
            onResumeGame = onPauseGame = onUpdateCode = onNotifyNetStatus = onNotifyDestroyGame = null;
            OnNotify = null;
        }

        static void Answer(string section, Action<bool, string> callBack)
        {
            JsonData all = JsonMapper.ToObject(File.ReadAllText(JsonPath));
            if (all.Keys.Contains(section))
                callBack(true, all[section].ToJson());
            else
                callBack(false, "{}");
        }

        public static void getSDKInfo(Action<bool, string> callBack) { Answer("sdk_info", callBack); }
        public static void getGameCfg(Action<bool, string> callBack) { Answer("game_cfg", callBack); }
        public static void getGameViewInfo(Action<bool, string> callBack) { Answer("game_view_info", callBack); }
        public static void getNetStatus(Action<bool, string> callBack) { Answer("net_status", callBack); }
        public static void login(Action<bool, string> callBack) { Answer("login", callBack); }

        public static void getState(string state, Action<bool, string> callBack)
        {
            JsonData all = JsonMapper.ToObject(File.ReadAllText(JsonPath));
            if (all.Keys.Contains("states") && all["states"].Keys.Contains(state))
                callBack(true, all["states"][state].ToJson());
            else
                callBack(false, "{}");
        }

        public static void notifyGameStateChange(string state, string dataJson, Action<bool, string> callBack)
        {
            OnNotify?.Invoke(state, dataJson, null);
        }

        public static void notifyPlayerStateChange(string playerId, string state, string dataJson, Action<bool, string> callBack)
        {
            OnNotify?.Invoke(state, dataJson, playerId);
        }

        public static void notifyGameLoadCompleted(Action<bool, string> callBack)
        {
            OnNotify?.Invoke("notifyGameLoadCompleted", "{}", null);
        }

        public static void notifyGameStarted(string dataJson, Action<bool, string> callBack)
        {
            OnNotify?.Invoke("notifyGameStarted", dataJson, null);
        }

        public static void mgLog(string dataJson)
        {
            OnNotify?.Invoke("mgLog", dataJson, null);
        }

        public static void expireCode(Action<bool, string> callBack)
        {
            OnNotify?.Invoke("expireCode", "{}", null);
        }

        public static void setDebug(bool isDebug, Action<bool, string> callBack) { IsDebug = isDebug; }
        public static void setLogLevel(int logLevel) { LogLevel = logLevel; }
    }

    public static class MelderixLogger
    {
        public static void setLogLevel(int logLevel) { }
    }
}
