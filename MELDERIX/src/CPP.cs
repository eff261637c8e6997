/*
 * Wraps a host SDK behind one static facade for a Unity game. A lazily created singleton holds the
 * SDK info, managers and game callbacks, and the static members forward to it. Startup goes
 * through Init, which awaits SDK info and game config, checks the launch parameters, builds the
 * player, audio and UI managers, starts the network layer and subscribes to dispatcher events; the
 * outcome arrives only through the callback. Dispatcher events become typed calls on handlers the
 * game assigns through static properties, while outgoing notices are wrapped in JsonData and
 * passed to the SDK bridge under fixed state strings. LoginGame builds a login descriptor from the
 * stored SDK info and hands it to the player manager, so it depends on Init having finished.
 */
using System;
using System.Collections.Generic;
using LitJson;
using ProtoBuf;
using UnityEngine;

namespace MELDERIX
{
    /// <summary>
    /// Derives from BaseCpp and hides many of its static members with `new`. The `playerManager`,
    /// `melderixMGSDK`, `curLanguage` and `Init(JsonData)` used below are not declared here, so
    /// they are inherited members.
    /// </summary>
    public class CPP : BaseCpp
    {
        /// <summary>
        /// Handler slots for the game's callbacks, down to onPauseGame. Each is read and written
        /// through the matching static property further down and invoked by the matching ...Event
        /// method. A null slot makes that method log an error instead of calling anything.
        /// </summary>
        private GameCallback.OnUpdateAccountAttributesHandler onUpdateAccountAttributes;
        private GameCallback.OnPlayerLoginHandler onPlayerLogin;
        private GameCallback.OnPlayerEnterHandler onPlayerEnter;
        private GameCallback.OnPlayerLeaveHandler onPlayerLeave;
        private GameCallback.OnPlayerReadyHandler onPlayerReady;
        private GameCallback.OnGameStartHandler onGameStart;
        private GameCallback.OnChangeCaptainHandler onChangeCaptain;
        private GameCallback.OnPlayerEscapeHandler onPlayerEscape;
        private GameCallback.OnPlayerChangeSeatHandler onPlayerChangeSeat;
        private GameCallback.OnGameFinishHandler onGameFinish;
        private GameCallback.OnChangeSdkStateHandler onChangeSdkState;
        private GameCallback.OnDisconnectNetworkHandler onDisconnectNetwork;
        private GameCallback.OnReConnectHandler onReConnect;
        private GameCallback.OnDefaultHandler onResumeGame;
        private GameCallback.OnDefaultHandler onPauseGame;
        /// <summary>
        /// Filled by InitEx from the SDK's GetSDKInfo. loginGame passes it to getServerLoginInfo,
        /// and GetSdkInfo hands it out. It stays null until that first await completes.
        /// </summary>
        private JsonData sdkInfo;
        /// <summary>
        /// gamePath, gameNotifyUrl and gameGatewayUrl are copied from the launch parameters by
        /// InitEx. The two URLs serve as fallbacks in getServerLoginInfo when dynamic_config lacks
        /// them on a platform that is not a mini game.
        /// </summary>
        private string gamePath;
        /// <summary>
        /// Set by InitEx to a constant suffix, from which getServerLoginInfo builds the default
        /// HTTP login path.
        /// </summary>
        private string loginSuffixURL;
        private string gameNotifyUrl;
        private string gameGatewayUrl;
        /// <summary>
        /// Created on demand by InitEx or initAudioConfig, whichever runs first. The static audio
        /// wrappers dereference it directly.
        /// </summary>
        private BaseAudioManager audioManager;
        /// <summary>
        /// Qualified with the namespace because, inside CPP, the bare name UI resolves to the
        /// nested static facade CPP.UI rather than to this instance type.
        /// </summary>
        private MELDERIX.UI ui;
        /// <summary>
        /// Singleton backing field. Instance creates it lazily, and Dispose sets it back to null.
        /// </summary>
        private static CPP instance;

        public static CPP Instance
        {
            get
            {
                // The first access builds a new CPP. After Dispose, the next access builds a fresh
                // object, so handlers assigned to the old object are not carried over, because
                // they live in instance fields.
                if (instance == null)
                {
                    instance = new CPP();
                }

                return instance;
            }
        }

        private JsonData SdkInfo {
            get { return sdkInfo; }
        }

        private string GamePath
        {
            get { return gamePath; }
        }

        /// <summary>
        /// Returns null, not an empty dictionary, while no player manager exists, that is, before
        /// InitEx has created one.
        /// </summary>
        private Dictionary<string, Player> getAllPlayers()
        {
            if (playerManager == null)
            {
                return null;
            }

            return playerManager.GetPlayerDatas();
        }

        /// <summary>
        /// Returns null before the player manager exists; afterwards it returns whatever captain id
        /// the manager currently holds.
        /// </summary>
        private string captainId()
        {
            if (playerManager == null)
            {
                return null;
            }

            return playerManager.curCaptainId;
        }

        /// <summary>
        /// Scans every player linearly for the first whose seatIndex matches, skipping null
        /// entries. If two players share a seat, the one enumerated first wins. No match, or no
        /// manager, gives null.
        /// </summary>
        private Player getPlayerBySeatIndex(int seatIndex)
        {
            if (playerManager == null)
            {
                return null;
            }

            Dictionary<string, Player> playerInfos = playerManager.GetPlayerDatas();
            foreach (Player item in playerInfos.Values)
            {
                if (item != null && item.seatIndex == seatIndex)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the local player's account from the player manager, or null before InitEx has
        /// created the manager.
        /// </summary>
        private Account GetAccount()
        {
            if (playerManager == null)
            {
                return null;
            }

            return playerManager.GetSelfData();
        }

        /// <summary>
        /// Full startup sequence. Being async void, it returns control to Init at the first await,
        /// so callers learn the outcome only through initCallBack. That callback receives false at
        /// the first failed step and returns immediately, or receives true once after every step
        /// has succeeded. A null initCallBack is tolerated throughout.
        /// </summary>
        private async void InitEx(JsonData _params, Action<bool> initCallBack)
        {
            DebugTool.Log("MELDERIX.CPP.InitEx begin...");
            // Runs before GetSDKInfo is awaited, because `melderixMGSDK` is used straight after.
            Init(_params);
            this.sdkInfo = await melderixMGSDK.GetSDKInfo();
            // A null SDK info stops init here, before any manager or parameter is touched, so a
            // retry starts from the same state.
            if (sdkInfo == null)
            {
                DebugTool.LogError("MELDERIX.CPP.InitEx get sdkinfo is null!");
                initCallBack?.Invoke(false);
                return;
            }

            DebugTool.Log("MELDERIX.CPP.InitEx GetSDKInfo end！");
            // The game config is requested only after SDK info has succeeded. A null result aborts
            // with false, just like a missing SDK info.
            JsonData _gameCfg = await this.melderixMGSDK.GetGameConfig();
            if (_gameCfg == null)
            {
                DebugTool.LogError("MELDERIX.CPP.InitEx get gameCfg is null!");
                initCallBack?.Invoke(false);
                return;
            }

            DebugTool.Log("MELDERIX.CPP.InitEx GetGameConfig end！");
            // The SDK-reported language overrides curLanguage only when the key is present;
            // otherwise the inherited value is kept.
            if (sdkInfo.Keys.Contains("language"))
            {
                curLanguage = (string)sdkInfo["language"];
            }
            DebugTool.Log("MELDERIX.CPP.InitEx begin...0000");
            // Fills the shared errorCode table. A repeated init rewrites the same keys rather than
            // adding duplicates.
            Const.Init();
            DebugTool.Log("MELDERIX.CPP.InitEx begin...1111");
            ILRuntime_common.Initialize();
            DebugTool.Log("MELDERIX.CPP.InitEx pb init finish！");
            // The player, audio and UI managers are created only if missing. A second InitEx
            // therefore reuses objects from an earlier call, including an audio manager already
            // made by InitAudioConfig.
            if (playerManager == null)
            {
                playerManager = new PlayerManager();
            }

            if (audioManager == null)
            {
                audioManager = new BaseAudioManager();

            }

            if (ui == null)
            {
                ui = new MELDERIX.UI(this);
            }

            DebugTool.Log("MELDERIX.CPP.InitEx manager create finish！");
            // The three required launch keys are checked in order (game_path, game_notify_url,
            // game_gateway_url), and only the first missing one is logged. These checks run after
            // the managers exist, so a failure reports false but leaves the managers created.
            if (!_params.Keys.Contains("game_path"))
            {
                DebugTool.LogError(string.Format("MELDERIX.CPP.InitEx key is 【{0}】 not found!", "game_path"));
                initCallBack?.Invoke(false);
                return;
            }

            if (!_params.Keys.Contains("game_notify_url"))
            {
                DebugTool.LogError(string.Format("MELDERIX.CPP.InitEx key is 【{0}】 not found!", "game_notify_url"));
                initCallBack?.Invoke(false);
                return;
            }

            if (!_params.Keys.Contains("game_gateway_url"))
            {
                DebugTool.LogError(string.Format("MELDERIX.CPP.InitEx key is 【{0}】 not found!", "game_gateway_url"));
                initCallBack?.Invoke(false);
                return;
            }

            gamePath = (string)_params["game_path"];
            // The suffix is fixed here rather than read from the parameters; getServerLoginInfo
            // turns it into "/synobex/login".
            loginSuffixURL = "synobex";
            gameNotifyUrl = (string)_params["game_notify_url"];
            gameGatewayUrl = (string)_params["game_gateway_url"];
            DebugTool.Log("MELDERIX.CPP.InitEx get param success！");
            // Starts the network layer with a default BaseCmd. SetCmd can swap in another command
            // object later.
            NetManager.Instance.Init(new BaseCmd());
            DebugTool.Log("MELDERIX.CPP.InitEx NetManager init success！");

            // The player manager receives the SDK object first. Dispatcher listeners are then
            // registered before Init1 is called, so they are already in place for anything Init1
            // triggers.
            playerManager.Init(melderixMGSDK);
            DebugTool.Log("MELDERIX.CPP.InitEx playerManager init success！");
            AddCallbackEvents();
            playerManager.Init1();
            DebugTool.Log("MELDERIX.CPP.InitEx initCallBack begin...！");
            // Reached only after every step above has succeeded, so true is reported at most once
            // per call.
            if (initCallBack != null)
            {
                initCallBack(true);
            }
            DebugTool.Log("MELDERIX.CPP.InitEx initCallBack end...！");
        }

        /// <summary>
        /// Lets the sound configuration load even before InitEx has run, by creating the audio
        /// manager here if needed. InitEx's null check then keeps this manager.
        /// </summary>
        private void initAudioConfig(JsonData SoundList)
        {
            if (audioManager == null)
            {
                audioManager = new BaseAudioManager();
            }

            audioManager.Init(SoundList, this);
        }

        /// <summary>
        /// Ten listeners use the CP_MSG_EVENT names from Const, and five use literal event names.
        /// Each listener unpacks the object[] payload and forwards it to the matching handler
        /// field.
        /// </summary>
        private void AddCallbackEvents()
        {
            DebugTool.Log("MELDERIX.CPP.AddCallbackEvents begin！");
            EventDispatcher.AddListener(Const.CP_MSG_EVENT.OnUpdateAccountAttributes, OnUpdateAccountAttributesEvent);
            EventDispatcher.AddListener(Const.CP_MSG_EVENT.OnPlayerLogin, onPlayerLoginEvent);
            EventDispatcher.AddListener(Const.CP_MSG_EVENT.OnPlayerEnter, onPlayerEnterEvent);
            EventDispatcher.AddListener(Const.CP_MSG_EVENT.OnPlayerLeave, onPlayerLeaveEvent);
            EventDispatcher.AddListener(Const.CP_MSG_EVENT.OnPlayerReady, onPlayerReadyEvent);
            EventDispatcher.AddListener(Const.CP_MSG_EVENT.OnGameStart, onGameStartEvent);
            EventDispatcher.AddListener(Const.CP_MSG_EVENT.OnChangeCaptain, onChangeCaptainEvent);
            EventDispatcher.AddListener(Const.CP_MSG_EVENT.OnPlayerEscape, onPlayerEscapeEvent);
            EventDispatcher.AddListener(Const.CP_MSG_EVENT.OnPlayerChangeSeat, onPlayerChangeSeatEvent);
            EventDispatcher.AddListener(Const.CP_MSG_EVENT.OnGameFinish, onGameFinishEvent);
            EventDispatcher.AddListener("SDK_NTF_STATE_CHANGE", OnChangeSdkStateEvent);
            EventDispatcher.AddListener("SOCKET_DISCONNECT", OnDisconnectNetworkEvent);
            EventDispatcher.AddListener("app_common_game_reconnect", OnReConnectEvent);
            EventDispatcher.AddListener("ResumeGame", OnResumeGameEvent);
            EventDispatcher.AddListener("PauseGame", OnPauseGameEvent);
            DebugTool.Log("MELDERIX.CPP.AddCallbackEvents end！");
        }

        /// <summary>
        /// Shared pattern for the event methods down to onPlayerChangeSeatEvent: log receipt, then
        /// cast objects[0] to the message type and pass it on. The cast happens only when a handler
        /// is set. With no handler, only the missing handler is logged and the payload is never
        /// inspected.
        /// </summary>
        private void OnUpdateAccountAttributesEvent(object[] objects)
        {
            DebugTool.Log("MELDERIX.CPP.OnUpdateAccountAttributesEvent received.");
            if (onUpdateAccountAttributes != null)
            {
                OnUpdateAccountAttributes _objects = (OnUpdateAccountAttributes)objects[0];
                onUpdateAccountAttributes(_objects);
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event OnUpdateAccountAttributes is null");
            }
        }

        private void onPlayerLoginEvent(object[] objects)
        {
            DebugTool.Log("MELDERIX.CPP.OnPlayerLoginEvent received.");
            if (onPlayerLogin != null)
            {
                OnPlayerLogin _objects = (OnPlayerLogin)objects[0];
                onPlayerLogin(_objects);
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event OnPlayerLogin is null");
            }
        }

        private void onPlayerEnterEvent(object[] objects)
        {
            DebugTool.Log("MELDERIX.CPP.OnPlayerEnterEvent received.");
            if (onPlayerEnter != null)
            {
                OnPlayerEnter _objects = (OnPlayerEnter)objects[0];
                onPlayerEnter(_objects);
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event OnPlayerEnter is null");
            }
        }

        private void onPlayerLeaveEvent(object[] objects)
        {
            DebugTool.Log("MELDERIX.CPP.OnPlayerLeaveEvent received.");
            if (onPlayerLeave != null)
            {
                OnPlayerLeave _objects = (OnPlayerLeave)objects[0];
                onPlayerLeave(_objects);
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event OnPlayerLeave is null");
            }
        }

        private void onPlayerReadyEvent(object[] objects)
        {
            DebugTool.Log("MELDERIX.CPP.OnPlayerReadyEvent received.");
            if (onPlayerReady != null)
            {
                OnPlayerReady _objects = (OnPlayerReady)objects[0];
                onPlayerReady(_objects);
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event OnPlayerReady is null");
            }
        }

        private void onGameStartEvent(object[] objects)
        {
            DebugTool.Log("MELDERIX.CPP.OnGameStartEvent received.");
            if (onGameStart != null)
            {
                OnGameStart _objects = (OnGameStart)objects[0];
                onGameStart(_objects);
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event OnGameStart is null");
            }
        }

        private void onChangeCaptainEvent(object[] objects)
        {
            DebugTool.Log("MELDERIX.CPP.OnChangeCaptainEvent received.");
            if (onChangeCaptain != null)
            {
                OnChangeCaptain _objects = (OnChangeCaptain)objects[0];
                onChangeCaptain(_objects);
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event OnChangeCaptain is null");
            }
        }

        private void onPlayerEscapeEvent(object[] objects)
        {
            DebugTool.Log("MELDERIX.CPP.OnPlayerEscapeEvent received.");
            if (onPlayerEscape != null)
            {
                OnPlayerEscape _objects = (OnPlayerEscape)objects[0];
                onPlayerEscape(_objects);
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event OnPlayerEscape is null");
            }
        }

        private void onPlayerChangeSeatEvent(object[] objects)
        {
            DebugTool.Log("MELDERIX.CPP.OnPlayerChangeSeatEvent received.");
            if (onPlayerChangeSeat != null)
            {
                OnPlayerChangeSeat _objects = (OnPlayerChangeSeat)objects[0];
                onPlayerChangeSeat(_objects);
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event OnPlayerChangeSeat is null");
            }
        }

        /// <summary>
        /// Unlike the other player events, game finish does its work whether or not a handler is
        /// set. The result is first recorded in the player manager, then the game-over payload is
        /// built and sent, and only after that does the game's handler run. Because the cast comes
        /// before everything else, a payload of the wrong type throws before anything is recorded.
        /// </summary>
        private void onGameFinishEvent(object[] objects)
        {
            OnGameFinish _objects = (OnGameFinish)objects[0];
            playerManager.OnFinishGame(_objects);
            playerManager.SendGameOverData(GetSdkSendData(_objects));
            DebugTool.Log("MELDERIX.CPP.OnGameFinishEvent received.");
            if (onGameFinish != null)
            {
                onGameFinish(_objects);
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event OnGameFinish is null");
            }
        }

        /// <summary>
        /// Expects a two-element payload: the state name as a string at index 0 and its JsonData at
        /// index 1. Both casts run only when a handler is set.
        /// </summary>
        private void OnChangeSdkStateEvent(object[] objects)
        {
            DebugTool.Log("MELDERIX.CPP.OnChangeSdkStateEvent received.");
            if (onChangeSdkState != null)
            {
                string objName = (string) objects[0];
                JsonData objData = (JsonData) objects[1];
                onChangeSdkState(objName, objData);
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event onChangeSdkState is null");
            }
        }

        /// <summary>
        /// The payload array is ignored here and in the reconnect, resume and pause methods,
        /// because their handlers take no arguments.
        /// </summary>
        private void OnDisconnectNetworkEvent(object[] objects)
        {
            DebugTool.Log("MELDERIX.CPP.OnDisconnectNetworkEvent received.");
            if (onDisconnectNetwork != null)
            {
                onDisconnectNetwork();
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event onDisconnectNetwork is null");
            }
        }

        private void OnReConnectEvent(object[] objects)
        {
            DebugTool.Log("MELDERIX.CPP.OnReConnectEvent received.");
            if (onReConnect != null)
            {
                onReConnect();
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event OnReConnectEvent is null");
            }
        }

        /// <summary>
        /// The game's handler runs first, then the completion notice goes to the app. The notice is
        /// sent even when no handler is set, so the app still receives its acknowledgement.
        /// </summary>
        private void OnResumeGameEvent(object[] objects)
        {
            DebugTool.Log("MELDERIX.CPP.OnResumeGameEvent received.");
            if (onResumeGame != null)
            {
                onResumeGame();
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event OnResumeGameEvent is null");
            }
            JsonData dataObject = new JsonData();
            MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_resume_completed", dataObject);
        }

        /// <summary>
        /// Mirrors OnResumeGameEvent, but sends the pause-completed state after the pause handler.
        /// </summary>
        private void OnPauseGameEvent(object[] objects)
        {
            DebugTool.Log("MELDERIX.CPP.OnPauseGameEvent received.");
            if (onPauseGame != null)
            {
                onPauseGame();
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP Event OnPauseGameEvent is null");
            }
            JsonData dataObject = new JsonData();
            MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_pause_completed", dataObject);
        }

        /// <summary>
        /// Builds the game-over report from an OnGameFinish. For example, one result for player
        /// "p1" with rank 1 and score 30 produces gameMode, gameRoundId and a results list holding
        /// one object with uid "p1", rank 1 and score 30, plus the other fields. The method is
        /// static, so it reaches the game mode through Instance.
        /// </summary>
        private static JsonData GetSdkSendData(OnGameFinish data)
        {
            DebugTool.Log("MELDERIX.CPP.GetSdkSendData begin...");
            JsonData jsonData = new JsonData();
            for (int i = 0; i < data.results.Count; i++)
            {
                Result result = data.results[i];
                JsonData resultItem = new JsonData();
                resultItem["uid"] = result.playerId;
                resultItem["rank"] = result.rank;
                resultItem["award"] = result.award;
                resultItem["score"] = result.score;
                // isEscaped is widened to long before storing. killerId is always written as an
                // empty string, whatever the result holds.
                resultItem["isEscaped"] = (long)result.isEscaped;
                resultItem["killerId"] = "";
                resultItem["isAI"] = result.isAI;
                resultItem["isManaged"] = result.isManaged;
                resultItem["extras"] = result.extras;
                // Add appends resultItem, so jsonData becomes a JSON array in the same order as
                // data.results.
                jsonData.Add(resultItem);
            }
            JsonData sendData = new JsonData();
            sendData["gameMode"] = Instance.GetGameMode();
            sendData["gameRoundId"] = data.roundId;
            sendData["results"] = jsonData;
            DebugTool.Log("MELDERIX.CPP.GetSdkSendData end...");
            return sendData;
        }

        /// <summary>
        /// Assembles the login descriptor that connectServer passes to the player manager. Missing
        /// keys are logged and left as empty strings, or 0 for platform, so the descriptor always
        /// carries the same nine fields. mg_id_str is read without a key check.
        /// </summary>
        private JsonData getServerLoginInfo(JsonData sdkInfo)
        {
            DebugTool.Log("MELDERIX.CPP.getServerLoginInfo begin,sdkInfo:" + sdkInfo.ToJson());

            string app_id = "";
            if (sdkInfo.Keys.Contains("app_id"))
            {
                app_id = (string)sdkInfo["app_id"];
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP.getServerLoginInfo key is 【app_id】 not found!");
            }

            // Defaults to "/synobex/login" from loginSuffixURL. A login_url in dynamic_config
            // replaces it entirely rather than being combined with it.
            string BaseLoginInfo = "";
            BaseLoginInfo += "/" + loginSuffixURL + "/login";
            string tcp_login_url = "";
            string game_notify_url = "";
            string game_gateway_url = "";
            // With no dynamic_config at all, tcp_login_url and both game URLs stay empty even on
            // platforms that are not mini games, because the fallback to the launch-parameter URLs
            // lives only inside this branch.
            if (sdkInfo.Keys.Contains("dynamic_config"))
            {
                JsonData mJsonData = sdkInfo["dynamic_config"];
                if (mJsonData.Keys.Contains("gateway_url"))
                {
                    tcp_login_url = (string)mJsonData["gateway_url"];
                }
                else
                {
                    DebugTool.LogError("MELDERIX.CPP.getServerLoginInfo key is 【dynamic_config】【gateway_url】 not found!");
                }

                // The value is read again through sdkInfo's dynamic_config entry, which is the
                // same object as mJsonData.
                if (mJsonData.Keys.Contains("login_url"))
                {
                    BaseLoginInfo = (string)sdkInfo["dynamic_config"]["login_url"];
                }
                else
                {
                    DebugTool.LogError("MELDERIX.CPP.getServerLoginInfo key is 【dynamic_config】【login_url】 not found!");
                }

                // Resolves game_notify_url, and game_gateway_url below, the same way. A
                // dynamic_config value wins. Otherwise a mini game platform logs an error and
                // keeps "", while any other platform falls back to the URL stored from InitEx's
                // launch parameters.
                if (mJsonData.Keys.Contains("game_notify_url"))
                {
                    game_notify_url = (string)mJsonData["game_notify_url"];
                }
                else
                {
                    if (Util.PlatformUtil.IsMiniGame())
                    {
                        DebugTool.LogError("MELDERIX.CPP.getServerLoginInfo key is 【dynamic_config】【game_notify_url】 not found!");
                    }
                    else
                    {
                        game_notify_url = gameNotifyUrl;
                    }
                }

                if (mJsonData.Keys.Contains("game_gateway_url"))
                {
                    game_gateway_url = (string)mJsonData["game_gateway_url"];
                }
                else
                {
                    if (Util.PlatformUtil.IsMiniGame())
                    {
                        DebugTool.LogError("MELDERIX.CPP.getServerLoginInfo key is 【dynamic_config】【game_gateway_url】 not found!");
                    }
                    else
                    {
                        game_gateway_url = gameGatewayUrl;
                    }
                }

            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP.getServerLoginInfo key is 【dynamic_config】 not found!");
            }

            string app_server_info_url = "";
            if (sdkInfo.Keys.Contains("app_server_info_url"))
            {
                app_server_info_url = (string)sdkInfo["app_server_info_url"];
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP.getServerLoginInfo key is 【app_server_info_url】 not found!");
            }

            string bundle_id = "";
            if (sdkInfo.Keys.Contains("bundle_id"))
            {
                bundle_id = (string)sdkInfo["bundle_id"];
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP.getServerLoginInfo key is 【bundle_id】 not found!");
            }

            // Defaults to 0 when the SDK info has no platform key, so the descriptor always has a
            // numeric platform.
            int platform = 0;
            if (sdkInfo.Keys.Contains("platform"))
            {
                platform = (int)sdkInfo["platform"];
            }
            else
            {
                DebugTool.LogError("MELDERIX.CPP.getServerLoginInfo key is 【platform】 not found!");
            }

            JsonData data1 = new JsonData();
            data1["http_login_url"] = BaseLoginInfo;
            data1["tcp_login_url"] = tcp_login_url;
            data1["app_server_info_url"] = app_server_info_url;
            data1["bundle_id"] = bundle_id;
            data1["platform"] = platform;
            data1["app_id"] = app_id;
            data1["mgId"] = sdkInfo["mg_id_str"];
            data1["game_notify_url"] = game_notify_url;
            data1["game_gateway_url"] = game_gateway_url;

            DebugTool.Log("MELDERIX.CPP.getServerLoginInfo end,result:" + data1.ToJson());
            return data1;
        }

        /// <summary>
        /// Casts the inherited playerManager to the concrete PlayerManager to reach ConnectServer.
        /// The login result reaches the caller through the callback passed on from there.
        /// </summary>
        private void connectServer(JsonData ServerLoginInfo, ResultDelegate<LoginResult> callback)
        {
            DebugTool.Log("MELDERIX.CPP.connectServer begin...wait...ServerLoginInfo:" + ServerLoginInfo.ToJson());
            ((PlayerManager)playerManager).ConnectServer(ServerLoginInfo, callback);
        }

        /// <summary>
        /// Uses the sdkInfo stored by InitEx, so it must run after init has succeeded; before that
        /// sdkInfo is null. The callback defaults to null and is passed through unchanged.
        /// </summary>
        private void loginGame(ResultDelegate<LoginResult> callback = null)
        {
            DebugTool.Log("MELDERIX.CPP.loginGame begin...");
            instance.connectServer(instance.getServerLoginInfo(sdkInfo), callback);
        }

        /// <summary>
        /// `new` hides BaseCpp's Dispose. The network and event layers are disposed and the
        /// singleton is dropped before the app is told that destruction has completed.
        /// Const.errorCode is static and is not cleared here.
        /// </summary>
        public new static void Dispose()
        {
            NetManager.DisposeAll();
            EventDispatcher.Dispose();
            PType.Clear();
            CPP.instance = null;

            JsonData dataObject = new JsonData();
            MelderixMGSDKBridge.NotifyAppChangeGameStatus("m2as-game-destroy-completed", dataObject);
        }

        /// <summary>
        /// Creates the singleton if needed and starts InitEx. Because InitEx is async void, this
        /// returns before init finishes; use the callback for the outcome.
        /// </summary>
        public static void Init(JsonData _params, Action<bool> initCallBack)
        {
            Instance.InitEx(_params, initCallBack);
        }

        /// <summary>
        /// Reads the instance field directly rather than Instance, so Init must already have
        /// created the singleton.
        /// </summary>
        public static void LoginGame(ResultDelegate<LoginResult> callback = null)
        {
            instance.loginGame(callback);
        }

        /// <summary>
        /// Hides BaseConst's nested classes with `new`, so references to Const.* within CPP resolve
        /// to these values.
        /// </summary>
        public new class Const : BaseConst
        {
            /// <summary>
            /// Numeric server result codes. Several also have message entries in errorCode, for
            /// example 100100, 100202, 100503 and 100504.
            /// </summary>
            public new class SERVER_RESULT_CODE
            {
                public const int SUCCESS = 0;
                public const int CODE_OVERDUE = 105005;
                public const int LOGIN_FAILE = 100100;
                public const int ROOM_PLAYER_OVERFLOW = 100202;
                public const int ROOM_START_GAME_PLAYER_NO_REDAY = 100503;
                public const int ROOM_START_GAME_PLAYER_DEFICIENCY = 100504;
            }

            /// <summary>
            /// Event names that AddCallbackEvents subscribes to. A dispatcher must raise exactly
            /// these strings for the matching handlers to fire.
            /// </summary>
            public new class CP_MSG_EVENT
            {
                public const string OnUpdateAccountAttributes = "MELDERIX.OnUpdateAccountAttributes";
                public const string OnPlayerLogin = "MELDERIX.OnPlayerLogin";
                public const string OnPlayerEnter = "MELDERIX.OnPlayerEnter";
                public const string OnPlayerLeave = "MELDERIX.OnPlayerLeave";
                public const string OnPlayerReady = "MELDERIX.OnPlayerReady";
                public const string OnGameStart = "MELDERIX.OnGameStart";
                public const string OnChangeCaptain = "MELDERIX.OnChangeCaptain";
                public const string OnPlayerEscape = "MELDERIX.OnPlayerEscape";
                public const string OnPlayerChangeSeat = "MELDERIX.OnPlayerChangeSeat";
                public const string OnGameFinish = "MELDERIX.OnGameFinish";
            }

            /// <summary>
            /// GamePath, GameNotifyUrl and GameGatewayUrl hold the same strings as the keys InitEx
            /// requires in its launch parameters.
            /// </summary>
            public new class InitParamsKey
            {
                public const string GamePath = "game_path";
                public const string GameNotifyUrl = "game_notify_url";
                public const string GameGatewayUrl = "game_gateway_url";
                public const string TestLoginUrl = "test_login_url";
                public const string Testtcploginurl = "tcp_login_url";
                public const string MgId = "mg_id";
                public const string SoundList = "sound_list";

                public class SoundKey
                {
                    public const string Name = "name";
                    public const string Url = "url";
                    public const string Type = "type";
                }
            }

            /// <summary>
            /// Static, so it is shared across CPP objects. It is filled by Init, keyed by numeric
            /// server code, and survives Dispose.
            /// </summary>
            public static Dictionary<int, string> errorCode = new Dictionary<int, string>();

            /// <summary>
            /// Uses indexer assignment, so calling it again overwrites entries instead of throwing
            /// on duplicate keys. Codes are grouped in blocks of a hundred.
            /// </summary>
            public static void Init()
            {
                errorCode[100000] = "通用错误";
                errorCode[100001] = "http 缺失code参数";
                errorCode[100002] = "http 缺失roomID 参数";
                errorCode[100003] = "http 缺失appID 参数";
                errorCode[100004] = "http 缺失openID 参数";
                errorCode[100005] = "code 效验失败或者过期";
                errorCode[100006] = "sdk 请求错误";
                errorCode[100007] = "sdk 参数错误";
                errorCode[100008] = "数据库查询错误";
                errorCode[100009] = "数据库插入错误";
                errorCode[100010] = "数据库修改错误";
                errorCode[100100] = "登陆错误";
                errorCode[100200] = "加入房间错误";
                errorCode[100201] = "战斗时房间不能加入";
                errorCode[100202] = "房间人数已满";
                errorCode[100203] = "重复加入";
                errorCode[100204] = "位置上有人";
                errorCode[100300] = "退出错误";
                errorCode[100301] = "不在游戏位";
                errorCode[100302] = "准备或游戏状态不能退出";
                errorCode[100400] = "准备错误";
                errorCode[100401] = "取消准备错误";
                errorCode[100500] = "开始游戏错误";
                errorCode[100501] = "游戏已开始";
                errorCode[100502] = "队长才能开始游戏";
                errorCode[100503] = "有人未准备";
                errorCode[100504] = "开始游戏的人数不足";
                errorCode[100600] = "踢人错误";
                errorCode[100601] = "队长才能踢人";
                errorCode[100602] = "战斗房间不能踢人";
                errorCode[100603] = "不能踢自己";
                errorCode[100700] = "换队长错误";
                errorCode[100800] = "逃跑错误";
                errorCode[100801] = "逃跑时游戏已结束";
                errorCode[100802] = "逃跑时玩家已不在游戏中";
                errorCode[100900] = "解散错误";
                errorCode[100901] = "解散时游戏已结束";
                errorCode[100902] = "队长才能解散";
                errorCode[101001] = "其他玩家操作中";
            }
        }

        /// <summary>
        /// These static accessors, and those after them, read the instance field directly, so they
        /// expect Init to have created the singleton; before that they throw
        /// NullReferenceException.
        /// </summary>
        public new static Dictionary<string, Player> AllPlayers
        {
			get { return instance.getAllPlayers(); }
		}

        public new static string CaptainId
        {
			get { return instance.captainId(); }
		}

        public new static Player GetPlayerBySeatIndex(int seatIndex)
        {
			return instance.getPlayerBySeatIndex(seatIndex);
		}

        public new static Account MyAccount
        {
			get { return instance.GetAccount(); }
		}

        //游戏通知
        public new static GameCallback.OnUpdateAccountAttributesHandler OnUpdateAccountAttributes
        {
			// Assigning through these properties replaces the single stored delegate. Using `+=`
			// on a property combines with the existing one through the getter and setter.
			get { return instance.onUpdateAccountAttributes; }
			set { instance.onUpdateAccountAttributes = value; }
		}

        public new static GameCallback.OnPlayerLoginHandler OnPlayerLogin
        {
			get { return instance.onPlayerLogin; }
			set { instance.onPlayerLogin = value; }
		}

        public new static GameCallback.OnPlayerEnterHandler OnPlayerEnter
        {
			get { return instance.onPlayerEnter; }
			set { instance.onPlayerEnter = value; }
		}

        public new static GameCallback.OnPlayerLeaveHandler OnPlayerLeave
        {
			get { return instance.onPlayerLeave; }
			set { instance.onPlayerLeave = value; }
		}

        public new static GameCallback.OnPlayerReadyHandler OnPlayerReady
        {
			get { return instance.onPlayerReady; }
			set { instance.onPlayerReady = value; }
		}

        public new static GameCallback.OnGameStartHandler OnGameStart
        {
			get { return instance.onGameStart; }
			set { instance.onGameStart = value; }
		}

        public new static GameCallback.OnChangeCaptainHandler OnChangeCaptain
        {
			get { return instance.onChangeCaptain; }
			set { instance.onChangeCaptain = value; }
		}

        public new static GameCallback.OnPlayerEscapeHandler OnPlayerEscape
        {
			get { return instance.onPlayerEscape; }
			set { instance.onPlayerEscape = value; }
		}

        public new static GameCallback.OnPlayerChangeSeatHandler OnPlayerChangeSeat
        {
			get { return instance.onPlayerChangeSeat; }
			set { instance.onPlayerChangeSeat = value; }
		}

        public new static GameCallback.OnGameFinishHandler OnGameFinish
        {
            get { return instance.onGameFinish; }
            set { instance.onGameFinish = value; }
        }

        /// <summary>
        /// The handler receives the state name and its JsonData, unpacked from the two-element
        /// dispatcher payload.
        /// </summary>
        public new static GameCallback.OnChangeSdkStateHandler OnChangeSdkState
        {
            get { return instance.onChangeSdkState; }
            set { instance.onChangeSdkState = value; }
        }

        public new static GameCallback.OnDisconnectNetworkHandler OnDisconnectNetwork
        {
            get { return instance.onDisconnectNetwork; }
            set { instance.onDisconnectNetwork = value; }
        }

        public new static GameCallback.OnReConnectHandler OnReConnect
        {
            get { return instance.onReConnect; }
            set { instance.onReConnect = value; }
        }

        public new static GameCallback.OnDefaultHandler OnResumeGame
        {
            get { return instance.onResumeGame; }
            set { instance.onResumeGame = value; }
        }

        public new static GameCallback.OnDefaultHandler OnPauseGame
        {
            get { return instance.onPauseGame; }
            set { instance.onPauseGame = value; }
        }

        /// <summary>
        /// Forwards to initAudioConfig, which creates the audio manager if InitEx has not done so
        /// yet.
        /// </summary>
        public new static void InitAudioConfig(JsonData soundList)
        {
            instance.initAudioConfig(soundList);
        }

        /// <summary>
        /// The play, stop, hide, open and volume wrappers dereference audioManager directly, so
        /// InitEx or InitAudioConfig must have created it. The bool results come straight from the
        /// manager.
        /// </summary>
        public new static bool PlayMusic(string name, bool isLoop, string type, string url)
        {
            return instance.audioManager.PlayMusic(name, isLoop, type, url);
        }

        public new static bool PlaySound(string name, bool isLoop, string type, string url)
        {
            return instance.audioManager.PlaySound(name, isLoop, type, url);
        }

        public new static bool StopMusic(string name, bool isLoop, string type, string url)
        {
            return instance.audioManager.StopMusic(name, isLoop, type, url);
        }

        public new static bool StopSound(string name, bool isLoop, string type, string url)
        {
            return instance.audioManager.StopSound(name, isLoop, type, url);
        }

        public new static void HideMusic()
        {
            instance.audioManager.HideMusic();
        }

        public new static void OpenMusic()
        {
            instance.audioManager.OpenMusic();
        }

        public new static void HideSound()
        {
            instance.audioManager.HideSound();
        }

        public new static void OpenSound()
        {
            instance.audioManager.OpenSound();
        }

        public new static int GetGameSoundVolume()
        {
            return instance.audioManager.GetGameSoundVolume();
        }

        /// <summary>
        /// Sends the direction wrapped as {"dir": dir} under the scene-direction state, with no
        /// completion callback.
        /// </summary>
        public new static void ScreenOrientation(string dir)
        {
            JsonData dataObject = new JsonData();
            dataObject["dir"] = dir;
            NotifyAppChangeGameStatus("mg_common_scene_dir", dataObject, null);
        }

        public new static void SetDebugLog(bool isDebug)
        {
            MelderixMGSDKBridge.SetDebugLog(isDebug);
        }

        /// <summary>
        /// The byte cast keeps only the low eight bits for DebugTool, so 300 becomes 44 there,
        /// while the bridge receives the full int.
        /// </summary>
        public new static void SetLogLevel(int logLevel)
        {
            DebugTool.SetLogLevel((byte)logLevel);
            MelderixMGSDKBridge.SetLogLevel(logLevel);
        }

        /// <summary>
        /// The bridge serializes the data object; a null playerId means the local player.
        /// </summary>
        public new static void NotifyAppChangePlayerStatus(string playerId, string state, JsonData dataObject, Action<bool, string> callBack)
        {
            // The argument order differs from the bridge call: playerId comes first here but third
            // there.
            MelderixMGSDKBridge.NotifyAppChangePlayerStatus(state, dataObject, playerId, callBack);
        }

        public new static void NotifyAppChangeGameStatus(string state, JsonData data, Action<bool, string> callBack)
        {
            MelderixMGSDKBridge.NotifyAppChangeGameStatus(state, data, callBack);
        }

        /// <summary>
        /// Nests the size and position under "position" beside the uid. For uid "u1" at (10, 20)
        /// with size 40 by 40, the payload holds uid "u1" and a position with x 10, y 20, width 40
        /// and height 40.
        /// </summary>
        public new static void NotifyPlayerIconPosition(string uid, Vector2 pos, int width, int height)
        {
            JsonData positionData = new JsonData();
            positionData["x"] = pos.x;
            positionData["y"] = pos.y;
            positionData["width"] = width;
            positionData["height"] = height;

            JsonData dataObject = new JsonData();
            dataObject["uid"] = uid;
            dataObject["position"] = positionData;

            NotifyAppChangeGameStatus("mg_common_game_player_icon_position", dataObject, null);
        }

        /// <summary>
        /// Sends an empty JsonData under the share-click state.
        /// </summary>
        public new static void Share()
        {
            JsonData dataObject = new JsonData();
            MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_click_share_btn", dataObject);
        }

        /// <summary>
        /// Wraps the caller's message under "msg", with its numeric type beside it.
        /// </summary>
        public new static void NotifyPublicMessageToApp(int type, JsonData messageObject)
        {
            JsonData dataObject = new JsonData();
            dataObject["type"] = type;
            dataObject["msg"] = messageObject;

            MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_public_message", dataObject);
        }

        public new static JsonData GetViewConfig()
        {
            return instance.melderixMGSDK.GetViewConfig();
        }

        /// <summary>
        /// A null callback makes this a no-op. Otherwise the request goes to the inherited
        /// getGameViewInfo.
        /// </summary>
        public new static void GetGameViewInfo(Action<JsonData> callBack)
        {
            if (callBack != null)
            {
                instance.getGameViewInfo(callBack);
            }
        }

        /// <summary>
        /// Returns the stored SDK info object itself, which is null until InitEx has fetched it.
        /// </summary>
        public new static JsonData GetSdkInfo()
        {
            return instance.SdkInfo;
        }

        public new static string GetLanguage()
        {
            return instance.GetMelderixLanguage();
        }

        /// <summary>
        /// Closes the connection through NetManager, but leaves handlers and the singleton in
        /// place, unlike Dispose.
        /// </summary>
        public new static void ForceDisconnect()
        {
            NetManager.Instance.Close();
        }

        public new static void GameLoadCompleted()
        {
            MelderixMGSDKBridge.NotifyGameLoadCompleted();
        }

        public new static void GameStarted()
        {
            MelderixMGSDKBridge.NotifyGameStarted();
        }

        /// <summary>
        /// Static facade for room actions. Each method forwards to the MELDERIX.UI object created
        /// by InitEx and passes the optional callback through.
        /// </summary>
        public new class UI
        {
            public static void OnCancelReady(CallResultDelegate<BaseCallResult> callback = null)
            {
                instance.ui.OnCancelReady(callback);
            }

            public static void OnJoin(CallResultDelegate<BaseCallResult> callback = null)
            {
                instance.ui.OnJoin(callback);
            }

            public static void OnReday(CallResultDelegate<BaseCallResult> callback = null)
            {
                instance.ui.OnReday(callback);
            }

            public static void OnCancelJoin(CallResultDelegate<BaseCallResult> callback = null)
            {
                instance.ui.OnCancelJoin(callback);
            }

            public static void OnStart(CallResultDelegate<BaseCallResult> callback = null)
            {
                instance.ui.OnStart(callback);
            }

            public static void OnJoinSeat(int seatIndex, CallResultDelegate<BaseCallResult> callback = null)
            {
                instance.ui.OnJoinSeat(seatIndex, callback);
            }

            public static void RequestLoadingGameCompile(CallResultDelegate<BaseCallResult> callback = null)
            {
                instance.ui.RequestLoadingGameCompile(callback);
            }

            /// <summary>
            /// The seat defaults to 1 when none is given.
            /// </summary>
            public static void Kickout(int seatIndex = 1, CallResultDelegate<BaseCallResult> callBack = null)
            {
                instance.ui.Kickout(seatIndex, callBack);
            }

            public static void CloseGame()
            {
                instance.ui.CloseGame();
            }

            public static bool BackGame()
            {
                return instance.ui.BackGame();
            }

            public static void Disband()
            {
                instance.ui.Disband();
            }

            /// <summary>
            /// Looks up a stored callback by name in the UI object's map. An unknown name returns
            /// null rather than throwing.
            /// </summary>
            public static CallResultDelegate<BaseCallResult> GetCallBack(string name)
            {
                if (instance.ui.callBackMap.ContainsKey(name))
                {
                    return instance.ui.callBackMap[name];
                }

                return null;
            }

            public static void ClickPlayerHeadImage(string playerId)
            {
                instance.ui.ClickPlayerHeadImage(playerId);
            }
        }

        /// <summary>
        /// Outbound notices to the app. Each method logs, builds or passes on a JsonData payload,
        /// and sends it to the bridge under a fixed state string without a completion callback.
        /// </summary>
        public new class Notify
        {
            public static void NotifyDisconnect()
            {
                JsonData dataObject = new JsonData();
                // The network state is always reported as 0 by this notice.
                dataObject["state"] = 0;
                DebugTool.Log("MELDERIX.CPP.Notify.NotifyDisconnect:" + dataObject.ToJson());
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_network_state", dataObject);
            }

            public static void GameKeyWordToHit(JsonData data)
            {
                DebugTool.Log("MELDERIX.CPP.Notify.GameKeyWordToHit:" + data.ToJson());
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_key_word_to_hit", data);
            }

            public static void GameASR(JsonData data)
            {
                DebugTool.Log("MELDERIX.CPP.Notify.GameASR:" + data.ToJson());
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_asr", data);
            }

            /// <summary>
            /// Microphone and headphone notices wrap the flag as a single boolean field, isOn.
            /// </summary>
            public static void GameMicrophone(bool isOn)
            {
                DebugTool.Log("MELDERIX.CPP.Notify.GameMicrophone:" + isOn.ToString());
                JsonData dataObject = new JsonData();
                dataObject["isOn"] = isOn;
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_microphone", dataObject);
            }

            public static void GameHeadPhone(bool isOn)
            {
                DebugTool.Log("MELDERIX.CPP.Notify.GameHeadPhone:" + isOn.ToString());
                JsonData dataObject = new JsonData();
                dataObject["isOn"] = isOn;
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_headphone", dataObject);
            }

            public static void GameSetScore(JsonData data)
            {
                DebugTool.Log("MELDERIX.CPP.Notify.GameSetScore:" + data.ToJson());
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_set_score", data);
            }

            public static void GameGetScore()
            {
                // Sends an empty payload, which the log line prints as an empty object.
                JsonData data = new JsonData();
                DebugTool.Log("MELDERIX.CPP.Notify.GameGetScore:" + data.ToJson());
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_get_score", data);
            }

            public static void GameCreateOrder(JsonData data)
            {
                DebugTool.Log("MELDERIX.CPP.Notify.GameCreateOrder:" + data.ToJson());
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_create_order", data);
            }

            /// <summary>
            /// This and the two status notices that follow share one shape: a payload holding only
            /// the player's uid.
            /// </summary>
            public static void PlayerDieStatus(string playerId)
            {
                DebugTool.Log("MELDERIX.CPP.Notify.PlayerDieStatus:" + playerId);
                JsonData dataObject = new JsonData();
                dataObject["uid"] = playerId;
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_die_status", dataObject);
            }

            public static void PlayerTurnStatus(string playerId)
            {
                DebugTool.Log("MELDERIX.CPP.Notify.PlayerTurnStatus:" + playerId);
                JsonData dataObject = new JsonData();
                dataObject["uid"] = playerId;
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_turn_status", dataObject);
            }

            public static void PlayerSelectStatus(string playerId)
            {
                DebugTool.Log("MELDERIX.CPP.Notify.PlayerSelectStatus:" + playerId);
                JsonData dataObject = new JsonData();
                dataObject["uid"] = playerId;
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_select_status", dataObject);
            }

            /// <summary>
            /// The countdown and observer notices carry empty payloads and log no data.
            /// </summary>
            public static void PlayerCountDownTime()
            {
                DebugTool.Log("MELDERIX.CPP.Notify.PlayerCountDownTime");
                JsonData dataObject = new JsonData();
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_countdown_time", dataObject);
            }

            public static void PlayerObStatus()
            {
                DebugTool.Log("MELDERIX.CPP.Notify.PlayerObStatus");
                JsonData dataObject = new JsonData();
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_ob_status", dataObject);
            }
        }

        /// <summary>
        /// A hard cast: if the inherited PlayerManager is not the concrete PlayerManager type, this
        /// throws InvalidCastException. GetLoginGameData uses `as` and returns null instead.
        /// </summary>
        public new static int GetMaxPlayerNum()
        {
            return ((PlayerManager)instance.PlayerManager).maxPlayerNum;
        }

        public new static int GetMinPlayerNum()
        {
            return ((PlayerManager)instance.PlayerManager).minPlayerNum;
        }

        public new static JsonData GetLoginGameData()
        {
            // Returns null when the inherited manager is missing or is not the concrete
            // PlayerManager.
            PlayerManager playerManager = instance.PlayerManager as PlayerManager;
            if (playerManager != null)
            {
                return playerManager.LoginGameData;
            }

            return null;
        }

        /// <summary>
        /// Forwards a command id and message to the NetManager singleton. The optional callback is
        /// passed through unchanged.
        /// </summary>
        public static void Request(int cmdId, object message,
            OnNotification1 callBack = null)
        {
            NetManager.Instance.Request(cmdId, message, callBack);
        }

        /// <summary>
        /// Passes a command object to NetManager, which InitEx first set up with a new BaseCmd.
        /// </summary>
        public static void SetCmd(BaseCmd baseCmd)
        {
            NetManager.Instance.SetCmd(baseCmd);
        }

        public delegate void fun(string p1);

        public delegate void fun1(bool p1, string p2);

    }

}
