/*
 * Shared state is the gameConfig field. GetGameConfig merges the SDK's game configuration into it,
 * and GetViewConfig, GetGameMode, GetGameSoundVolume and GetGameSoundControl read it, so
 * GetGameConfig must have returned a non-null result before those getters are called. InitSdk has
 * to run before SDK pushes can reach the broadcast handlers. Outside a mini game, Login broadcasts
 * success at once, GetSDKInfo overwrites several fields with test values from BaseCpp, and
 * NotifyAppChangePlayerStatus does nothing. The static notify methods serialize JsonData to a
 * string before handing it to the SDK.
 */
using System;
using System.Threading.Tasks;
using Mirror;
using Melderix.MelderixMGSDK;
using MELDERIX.Util;
using LitJson;
using UnityEngine;

namespace MELDERIX
{
    /// <summary>
    /// Adapter over MelderixMGSDK. It turns callback APIs into awaitable tasks and SDK notifications
    /// into EventDispatcher broadcasts carrying parsed JsonData.
    /// </summary>
    public class MelderixMGSDKBridge
    {
        /// <summary>
        /// Starts null; the first successful GetGameConfig creates it, and later calls update the
        /// same object in place.
        /// </summary>
        public JsonData gameConfig = null;

        /// <summary>
        /// Each registered handler logs the raw JSON, parses it with JsonMapper.ToObject and
        /// broadcasts the result under its own event.
        /// </summary>
        public void InitSdk()
        {
            MelderixMGSDK.setOnNotifyNetStatus(onNotifyNetStatus);
            MelderixMGSDK.setOnUpdateCode(onUpdateCode);
            MelderixMGSDK.setOnStateChange(onChangeState);
            MelderixMGSDK.setOnNotifyDestroyGame(onNotifyDestroyGame);
            MelderixMGSDK.setOnPauseGame(onPauseGame);
            MelderixMGSDK.setOnResumeGame(onResumeGame);
        }

        public void onNotifyNetStatus(string dataJson)
        {
            DebugTool.Log("MELDERIX.MelderixMGSDKBridge.onNotifyNetStatus dataJson = " + dataJson);
            EventDispatcher.Broadcast(BaseConst.Event.Sdk.CHANGE_NET_STATUS, JsonMapper.ToObject(dataJson));
        }

        public void onUpdateCode(string dataJson)
        {
            DebugTool.Log("MELDERIX.MelderixMGSDKBridge.onUpdateCode dataJson = " + dataJson);
            EventDispatcher.Broadcast(BaseConst.Event.Sdk.UPDATE_SDK_LOGIN_CODE, JsonMapper.ToObject(dataJson));
        }

        /// <summary>
        /// Unlike the other handlers, this one broadcasts two arguments, the state string and then
        /// the parsed data, so its listeners must accept both.
        /// </summary>
        public void onChangeState(string state, string dataJson)
        {
            DebugTool.Log("MELDERIX.MelderixMGSDKBridge.onStateChange dataJson = " + dataJson);
            EventDispatcher.Broadcast(BaseConst.Event.Sdk.NTF_STATE_CHANGE, state, JsonMapper.ToObject(dataJson));
        }
        public void onNotifyDestroyGame(string dataJson)
        {
            DebugTool.Log("MELDERIX.MelderixMGSDKBridge.onNotifyDestroyGame dataJson = " + dataJson);
            EventDispatcher.Broadcast(BaseConst.Event.Sdk.DESTROY_GAME, JsonMapper.ToObject(dataJson));
        }
        public void onPauseGame(string dataJson)
        {
            DebugTool.Log("MELDERIX.MelderixMGSDKBridge.onPauseGame dataJson = " + dataJson);
            EventDispatcher.Broadcast(BaseConst.Event.Sdk.PAUSE_GAME, JsonMapper.ToObject(dataJson));
        }
        public void onResumeGame(string dataJson)
        {
            DebugTool.Log("MELDERIX.MelderixMGSDKBridge.onResumeGame dataJson = " + dataJson);
            EventDispatcher.Broadcast(BaseConst.Event.Sdk.RESUME_GAME, JsonMapper.ToObject(dataJson));
        }

        /// <summary>
        /// In a mini game the result arrives later through Logined. Otherwise LOGIN_SUCCESS is
        /// broadcast synchronously with fixed room_id and code strings, so listeners must be
        /// registered before this call.
        /// </summary>
        public void Login()
        {
            if (PlatformUtil.IsMiniGame())
            {
                MelderixMGSDK.login(Logined);
            }
            else
            {
                JsonData result = new JsonData();
                result["room_id"] = "123222222198";
                result["code"] = "123";
                EventDispatcher.Broadcast(BaseConst.Event.Sdk.LOGIN_SUCCESS, result);
            }
        }


        /// <summary>
        /// Both branches parse dataJson the same way; only the event, LOGIN_SUCCESS or LOGIN_FAILE,
        /// depends on isSuccess.
        /// </summary>
        public void Logined(bool isSuccess, string dataJson)
        {
            if (isSuccess)
            {
                JsonData response = JsonMapper.ToObject(dataJson);
                EventDispatcher.Broadcast(BaseConst.Event.Sdk.LOGIN_SUCCESS, response);
            }
            else
            {
                JsonData response = JsonMapper.ToObject(dataJson);
                EventDispatcher.Broadcast(BaseConst.Event.Sdk.LOGIN_FAILE, response);
            }
        }

        public async Task GetSDKInfo22()
        {
            string _response = null;
            DebugTool.Log("MELDERIX.MelderixMGSDKBridge.GetSDKInfo22 begin!");
            MelderixMGSDK.getSDKInfo((isSuccess, dataJson) =>
            {
                DebugTool.Log("MELDERIX.MelderixMGSDKBridge.GetSDKInfo22 begin__000!");
                if (isSuccess)
                {
                    _response = dataJson;
                }
            });
            await Task.Delay(100);
            DebugTool.Log("MELDERIX.MelderixMGSDKBridge.GetSDKInfo22 begin__222!");
        }

        /// <summary>
        /// The callback sets isDone whether or not it succeeds, so the loop also ends on failure,
        /// and the method then returns null without parsing anything.
        /// </summary>
        public async Task<JsonData> GetSDKInfo()
        {
            string _response = null;
            bool isDone = false;

            DebugTool.Log("MELDERIX.MelderixMGSDKBridge.GetSDKInfo begin!");
            MelderixMGSDK.getSDKInfo((isSuccess, dataJson) => {
                if (isSuccess)
                {
                    _response = dataJson;
                }
                isDone = true;
            });
            while (!isDone)
            {
                await Task.Delay(100);
            }
            DebugTool.Log("MELDERIX.MelderixMGSDKBridge.GetSDKInfo response:" + _response);
            if (_response == null)
            {
                return null;
            }

            JsonData info = JsonMapper.ToObject(_response);
            // Outside a mini game the parsed reply is patched: app_id is replaced, and
            // gateway_url, login_url and mg_id_str come from BaseCpp's static test fields.
            if (!PlatformUtil.IsMiniGame())
            {
                info["app_id"] = "testmg";
                // The nested writes below need dynamic_config to exist, so an empty JsonData is
                // added when the reply lacks it; LitJson turns it into an object on the first
                // keyed write.
                if (!info.Keys.Contains("dynamic_config"))
                {
                    info["dynamic_config"] = new JsonData();
                }
                info["dynamic_config"]["gateway_url"] = BaseCpp.tcploginurl;
                info["dynamic_config"]["login_url"] = BaseCpp.testLoginUrl;
                info["mg_id_str"] = BaseCpp.testMgId;
            }

            return info;
        }


        /// <summary>
        /// The data is serialized first and stored as a string under msg, so the logged JSON
        /// carries it as an escaped string, not a nested object. Example: dataJson {"a":1} gives
        /// msg "{\"a\":1}". level is always error.
        /// </summary>
        public static void MGLog(JsonData dataJson, String state)
        {
            MelderixMGSDK.mgLog(JsonMapper.ToJson(new JsonData()
            {
                ["tag"] = "MelderixMGP-MG",
                ["level"] = "error",
                ["state"] = state,
                ["msg"] = dataJson.ToJson()
            }));
        }

        /// <summary>
        /// Does nothing outside a mini game. A null playerId falls back to the local player's id
        /// from CPP.Instance.PlayerManager, so that manager must be ready whenever the default id
        /// is used.
        /// </summary>
        public static void NotifyAppChangePlayerStatus(String state, JsonData dataObject, String playerId = null, Action<bool, string> callBack = null)
        {
            if (!PlatformUtil.IsMiniGame())
            {
                return;
            }
            playerId = playerId == null ? CPP.Instance.PlayerManager.GetSelfData().playerId : playerId;

            MelderixMGSDK.notifyPlayerStateChange(playerId, state, JsonMapper.ToJson(dataObject), callBack);
        }

        /// <summary>
        /// Has no mini-game check, so it calls the SDK on every platform.
        /// </summary>
        public static void NotifyAppChangeGameStatus(String state, JsonData dataObject, Action<bool, string> callBack = null)
        {
            MelderixMGSDK.notifyGameStateChange(state, JsonMapper.ToJson(dataObject), callBack);
        }

        public async Task<JsonData> GetNetType()
        {
            string _response = null;

            // The loop ends on the first non-null dataJson whatever isSuccess is, unlike
            // GetSDKInfo, which waits on a separate done flag.
            MelderixMGSDK.getNetStatus((isSuccess, dataJson) => {
                _response = dataJson;
            });
            while (_response == null)
            {
                await Task.Delay(100);
            }

            return JsonMapper.ToObject(_response);
        }

        public async Task<JsonData> GetState()
        {
            string _response = null;
            // Asks the SDK for one fixed state key and waits by the same rule as GetNetType.
            MelderixMGSDK.getState("a2ms-update-code", (isSuccess, dataJson) =>
            {
                _response = dataJson;
            });
            while (_response == null)
            {
                await Task.Delay(100);
            }

            return JsonMapper.ToObject(_response);
        }
        /// <summary>
        /// Polls until the SDK callback fires, as GetSDKInfo does. A failing SDK call logs an error
        /// and returns null.
        /// </summary>
        public async Task<JsonData> GetGameViewInfo()
        {
            string _response = null;
            bool isDone = false;

            MelderixMGSDK.getGameViewInfo((isSuccess, dataJson) => {
                if (isSuccess)
                {
                    _response = dataJson;
                }
                else
                {
                    DebugTool.LogError("MELDERIX.MelderixMGSDKBridge.GetGameViewInfo fail!");
                }
                isDone = true;

            });
            while (!isDone)
            {
                await Task.Delay(100);
            }
            if (_response == null)
            {
                return null;
            }

            return JsonMapper.ToObject(_response);
        }

        public void NotifyGameLoadStarted()
        {
        }

        public static void NotifyGameLoadCompleted()
        {
            MelderixMGSDK.notifyGameLoadCompleted(null);
        }

        public static void NotifyGameStarted()
        {
            MelderixMGSDK.notifyGameStarted("{}", null);
        }

        /// <summary>
        /// Only six known keys are copied from the reply into gameConfig. Other keys are dropped,
        /// and a key missing from a later reply keeps its earlier value. Example: a first reply
        /// {ui: U, gameMode: 2} followed by {gameMode: 3} leaves ui U and gameMode 3. The shared
        /// gameConfig object itself is returned, so a caller's edits change what the getters read.
        /// A failed call returns null and leaves gameConfig as it was.
        /// </summary>
        public async Task<JsonData> GetGameConfig()
        {
            string _response = null;
            bool isDone = false;

            MelderixMGSDK.getGameCfg((isSuccess, dataJson) => {
                if (isSuccess)
                {
                    _response = dataJson;
                }
                isDone = true;
            });
            while (!isDone)
            {
                await Task.Delay(100);
            }
            DebugTool.Log("MELDERIX.MelderixMGSDKBridge.GetGameConfig gameConfig:" + _response);
            if (_response == null)
            {
                DebugTool.LogError("MELDERIX.MelderixMGSDKBridge.GetGameConfig response is null!");
                return null;
            }
            JsonData _gameConfig = JsonMapper.ToObject(_response);
            if (gameConfig == null)
            {
                gameConfig = new JsonData();
            }
            if (_gameConfig.Keys.Contains("ui"))
            {
                gameConfig["ui"] = _gameConfig["ui"];
            }
            if (_gameConfig.Keys.Contains("gameMode"))
            {
                gameConfig["gameMode"] = _gameConfig["gameMode"];
            }
            if (_gameConfig.Keys.Contains("gameCPU"))
            {
                gameConfig["gameCPU"] = _gameConfig["gameCPU"];
            }
            if (_gameConfig.Keys.Contains("avatarScene"))
            {
                gameConfig["avatarScene"] = _gameConfig["avatarScene"];
            }
            if (_gameConfig.Keys.Contains("gameSoundControl"))
            {
                gameConfig["gameSoundControl"] = _gameConfig["gameSoundControl"];
            }
            if (_gameConfig.Keys.Contains("gameSoundVolume"))
            {
                gameConfig["gameSoundVolume"] = _gameConfig["gameSoundVolume"];
            }
            DebugTool.Log("MELDERIX.MelderixMGSDKBridge.GetGameConfig end！");
            return gameConfig;
        }

        public static void ExpireCode()
        {
            MelderixMGSDK.expireCode(null);
        }

        public static void SetDebugLog(bool isDebug)
        {
            MelderixMGSDK.setDebug(isDebug, null);
        }

        public static void SetLogLevel(int logLevel)
        {
            MelderixMGSDK.setLogLevel(logLevel);
        }

        /// <summary>
        /// Returns null when the config has no ui entry.
        /// </summary>
        public JsonData GetViewConfig()
        {
            if (!gameConfig.Keys.Contains("ui"))
            {
                return null;
            }
            return gameConfig["ui"];
        }

        /// <summary>
        /// When the key is absent, returns 1 as a JsonData through LitJson's implicit int
        /// conversion; otherwise returns the stored value as it came from the SDK.
        /// </summary>
        public JsonData GetGameMode()
        {
            if (!gameConfig.Keys.Contains("gameMode"))
            {
                return 1;
            }
            return gameConfig["gameMode"];
        }

        /// <summary>
        /// Defaults to 1 when the key is absent; the explicit cast needs the stored value to be a
        /// JSON integer.
        /// </summary>
        public int GetGameSoundVolume()
        {
            if (!gameConfig.Keys.Contains("gameSoundVolume"))
            {
                return 1;
            }
            return (int)gameConfig["gameSoundVolume"];
        }

        /// <summary>
        /// Defaults to 0 when the key is absent, with the same integer requirement as
        /// GetGameSoundVolume.
        /// </summary>
        public int GetGameSoundControl()
        {
            if (!gameConfig.Keys.Contains("gameSoundControl"))
            {
                return 0;
            }
            return (int)gameConfig["gameSoundControl"];
        }
    }
}
