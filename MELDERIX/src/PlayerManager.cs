/*
 * Takes a player from host-supplied server info to an authenticated game session. ConnectServer
 * stores the result callback and the server info. LoginToServer posts an HTTP login built from an
 * open id and the code held in loginSdkData, and a successful answer opens the TCP connection and
 * prepares the auth data. When the socket reports a connection, AuthLogin sends that auth data;
 * its reply starts the heartbeat and sends the protobuf login, whose result reaches loginCallback.
 * OnChangeSdkState separately turns status changes from the host app into RoomManager room
 * actions.
 */
using System;
using System.Timers;
using UnityEngine;
using LitJson;
using UnityEngine.Networking;
using MELDERIX.Util;

namespace MELDERIX
{
    class PlayerManager : BasePlayerManager
    {
        /// <summary>
        /// Filled after a successful HTTP login and sent by AuthLogin once the socket connects; the
        /// auth reply sets it back to null.
        /// </summary>
        private AuthAPI authData;
        //服务器信息
        private JsonData _loginServerInfo;
        //登录返回数据
        private JsonData loginGameData;
        //获取登录返回数据
        public JsonData LoginGameData
        {
            get
            {
                return loginGameData;
            }
        }
        //登录失败次数
        private int loginFailNum = 0;

        //最大玩家数量
        public int maxPlayerNum = 0;
        //最小玩家数量
        public int minPlayerNum = 0;
        /// <summary>
        /// Receives login outcomes. SendLogin clears it after reporting, while the HTTP failure
        /// paths leave it set.
        /// </summary>
        ResultDelegate<LoginResult> loginCallback = null;


        protected override void AddEvents()
        {
            base.AddEvents();
            // Sits alongside NetManager's own SOCKET_CONNECT_SUC listener, so a connection both
            // notifies the host and starts authentication here.
            EventDispatcher.AddListener("SOCKET_CONNECT_SUC", ConnectedSocket);
            EventDispatcher.AddListener("MELDERIX.OnPlayerLogin", OnPlayerLogin);
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            EventDispatcher.RemoveListener("SOCKET_CONNECT_SUC", ConnectedSocket);
            EventDispatcher.RemoveListener("MELDERIX.OnPlayerLogin", OnPlayerLogin);
        }

        /// <summary>
        /// 游戏服务器连接成功启动
        /// </summary>
        /// <param name="objects"></param>
        public void ConnectedSocket(object[] objects)
        {
            DebugTool.Log("MELDERIX.PlayerManager.ConnectedSocket  success!");
            AuthLogin();
        }
        public void OnPlayerLogin(object[] objects)
        {
            // The event payload must be an OnPlayerLogin message at index 0, or the cast throws.
            OnPlayerLogin _object = (OnPlayerLogin)objects[0];
            base.OnPlayerLogin(_object);
        }


        /// <summary>
        /// 发送授权消息
        /// </summary>
        public void AuthLogin()
        {
            DebugTool.Log("MELDERIX.PlayerManager.AuthLogin send auth message!");
            int cmdId = NetManager.Instance.GetCmdId("MELDERIX.Auth");
            // The reply content is ignored: any auth reply clears authData, starts the heartbeat
            // timers, sends the protobuf login and resets the failure counter.
            NetManager.Instance.Request(cmdId, authData, (object _object) =>
            {
                authData = null;
                NetManager.Instance.heartbeat();
                SendLogin();
                loginFailNum = 0;
            });
        }

        public void ConnectServer(JsonData loginServerInfo, ResultDelegate<LoginResult> callBack)
        {
            // Must run before LoginToServer, since Login reads _loginServerInfo without a null
            // check.
            loginCallback = callBack;
            _loginServerInfo = loginServerInfo;
            LoginMelderixSdk();
        }
        public override void LoginToServer()
        {
            Login();
        }
        private void Login()
        {
            // A previously saved account is reused so repeated logins keep the same open id; an
            // empty saved string counts as none.
            string account = PlayerPrefs.GetString("login_account");
            if (account == "")
                account = null;
            if (account == null)
            {
                DateTime now = DateTime.Now;
                DateTime dt = now.ToUniversalTime();
                // Seconds since the Unix epoch: ticks are 100 ns units, so dividing the difference
                // by 10,000,000 turns, for example, 123,450,000,000 ticks into account 12345.
                long beginStamp = (dt.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks) / 10000000;
                account = beginStamp.ToString();
            }
            // The prefix is stripped again before saving on success: openId test_12345 is stored
            // as 12345 and rebuilt as test_12345 on the next login.
            string openId = "test_" + account;
            // The failure callback does nothing; errors reach the caller only through
            // loginCallback.
            Login(openId, (JsonData data) =>
            {
            });
        }

        //登陆到自己的服务
        //account：唯一ID，必传
        private void Login(string account, Action<JsonData> failCallBack)
        {
            DebugTool.Log("MELDERIX.PlayerManager.Login to game server,account:" + account);
            JsonData loginParams = new JsonData();
            loginParams["language"] = CPP.GetLanguage();
            // Optional server-info fields are copied only when present, while mgId,
            // game_notify_url, http_login_url and tcp_login_url are read unconditionally.
            if (_loginServerInfo.Keys.Contains("app_server_info_url"))
                loginParams["appServerInfoUrl"] = _loginServerInfo["app_server_info_url"];
            if (_loginServerInfo.Keys.Contains("app_id"))
                loginParams["appId"] = _loginServerInfo["app_id"];
            // code comes from loginSdkData, held by the base class, and room_id is taken from
            // there too when present.
            loginParams["code"] = loginSdkData["code"];
            loginParams["mode"] = CPP.Instance.MelderixMGSDK.GetGameMode();
            if (_loginServerInfo.Keys.Contains("bundle_id"))
                loginParams["bundleId"] = _loginServerInfo["bundle_id"];
            if (_loginServerInfo.Keys.Contains("platform"))
                loginParams["platform"] = _loginServerInfo["platform"];
            if (loginSdkData.Keys.Contains("room_id"))
                loginParams["roomId"] = loginSdkData["room_id"];
            loginParams["openId"] = account;
            loginParams["mgId"] = _loginServerInfo["mgId"];
            loginParams["cpServerUrl"] = _loginServerInfo["game_notify_url"];
            DebugTool.Log("MELDERIX.PlayerManager.Login loginUrl:" + _loginServerInfo["http_login_url"] + " data:" + loginParams.ToJson());
            //发请求
            Http.Post(((string)_loginServerInfo["http_login_url"]).ToString(), loginParams.ToJson(), (UnityWebRequest _www) =>
            {
                // Transport errors pass the raw error text as LoginResult.Error, and no TCP
                // connection is attempted.
                if (_www.error != null)
                {
                    DebugTool.LogError("MELDERIX.PlayerManager.Login fail,error:" + _www.error);
                    if (loginCallback != null)
                    {
                        LoginResult callResult = new LoginResult();
                        callResult.Error = _www.error;
                        loginCallback(callResult);
                    }
                }
                else
                {
                    DebugTool.Log("MELDERIX.PlayerManager.Login result:" + _www.downloadHandler.text);
                    // Kept for LoginGameData readers whether or not the login succeeded.
                    loginGameData = JsonMapper.ToObject(_www.downloadHandler.text);
                    //如果登陆成功
                    if ((int)loginGameData["resultCode"] == 0)
                    {
                        DebugTool.Log("MELDERIX.PlayerManager.Login success！");
                        //服务器链接地址
                        string server_url = (string)_loginServerInfo["tcp_login_url"];
                        DebugTool.Log("MELDERIX.PlayerManager.Login server_url:" + server_url);
                        //链接游戏服务器
                        string[] ports = server_url.Split(':');
                        // tcp_login_url is read as host:port, so example.host:9000 connects to
                        // example.host on port 9000. A value without a colon connects on port 443,
                        // and only the first two pieces are used.
                        if (ports.Length > 1)
                        {
                            NetManager.Instance.Connect(ports[0], int.Parse(ports[1]));
                        }
                        else
                        {
                            NetManager.Instance.Connect(server_url, 443);
                        }
                        //链接成功后进入游戏授权
                        authData = new AuthAPI();
                        // The uid and token from the HTTP answer become the credentials AuthLogin
                        // sends once SOCKET_CONNECT_SUC arrives.
                        authData.uid = loginGameData["uid"].ToString();
                        authData.key = loginGameData["token"].ToString();
                        // Player limits keep their previous values when the answer omits them.
                        if (loginGameData.Keys.Contains("maxPlayerNum"))
                            maxPlayerNum = (int)loginGameData["maxPlayerNum"];
                        if (loginGameData.Keys.Contains("minPlayerNum"))
                            minPlayerNum = (int)loginGameData["minPlayerNum"];
                        string pureOpenId = account.Replace("test_", "");
                        PlayerPrefs.SetString("login_account", pureOpenId);
                    }
                    else
                    {
                        // An expired code is first passed back to the host through ExpireCode; the
                        // caller then gets the same resultCode and sdkResultCode JSON as in other
                        // failures.
                        if ((int)loginGameData["resultCode"] == CPP.Const.SERVER_RESULT_CODE.CODE_OVERDUE)
                        {
                            DebugTool.LogError("MELDERIX.PlayerManager.Login fail,resultCode:" + loginGameData["resultCode"] + " code overdue！");
                            MelderixMGSDKBridge.ExpireCode();
                            if (loginCallback != null)
                            {
                                JsonData resultData = new JsonData();
                                resultData["resultCode"] = loginGameData["resultCode"];
                                resultData["sdkResultCode"] = loginGameData["sdkResultCode"];
                                LoginResult callResult = new LoginResult();
                                callResult.Error = resultData.ToJson();
                                loginCallback(callResult);
                            }
                        }
                        else
                        {
                            // Differs from the expired-code branch only in the log text and in not
                            // calling ExpireCode.
                            DebugTool.LogError("MELDERIX.PlayerManager.Login fail,resultCode:" + loginGameData["resultCode"] + " sdkResultCode：" + loginGameData["sdkResultCode"]);
                            if (loginCallback != null)
                            {
                                JsonData resultData = new JsonData();
                                resultData["resultCode"] = loginGameData["resultCode"];
                                resultData["sdkResultCode"] = loginGameData["sdkResultCode"];
                                LoginResult callResult = new LoginResult();
                                callResult.Error = resultData.ToJson();
                                loginCallback(callResult);
                            }
                        }
                    }
                }
            }, 5);
        }
        public void SendLogin()
        {
            DebugTool.Log("MELDERIX.PlayerManager.SendLogin send login message(pb) !");
            LoginAPI loginAPI = new LoginAPI();
            NetManager.Instance.Request(NetManager.Instance.GetCmdId("MELDERIX.Login"), loginAPI, (object _object) =>
            {
                // The reply must be a LoginReply; only its resultCode decides what follows.
                uint resultCode = ((LoginReply)_object).resultCode;
                // Result 100100 triggers a resend, up to three failures in all; after the third,
                // and on any other failure, the callback gets the result code as its error.
                if (resultCode == CPP.Const.SERVER_RESULT_CODE.LOGIN_FAILE)
                {
                    // Trace: the first and second failures resend at once; the third leaves the
                    // count at 3 and falls through to report. The count goes back to 0 only in the
                    // auth reply.
                    loginFailNum++;
                    //发生3次 UID不存在，放弃
                    if (loginFailNum < 3)
                    {
                        SendLogin();
                        return;
                    }
                }
                DebugTool.Log("MELDERIX.PlayerManager.SendLogin resultCode:" + resultCode);
                if (loginCallback != null)
                {
                    LoginResult callResult = new LoginResult();
                    // Success leaves Error unset; a failure carries a JSON object with the numeric
                    // resultCode.
                    if (resultCode != 0)
                    {
                        JsonData resultData = new JsonData();
                        resultData["resultCode"] = (long)resultCode;
                        callResult.Error = resultData.ToJson();
                    }
                    loginCallback(callResult);
                    // Cleared so a later login reply cannot report to the same caller again.
                    loginCallback = null;
                }
            });
        }

        public override void OnChangeSdkState(object[] objects)
        {
            // objects carries the status name at index 0 and its JsonData at index 1. Each
            // recognised status maps to RoomManager calls, and unknown statuses are ignored.
            string status = (string)objects[0];
            JsonData _data = (JsonData)objects[1];
            DebugTool.Log("MELDERIX.PlayerManager.OnChangeSdkState status:" + status + "_data_:" + _data.ToJson());
            if ("app_common_game_add_ai_players" == status)
            {
                RoomManager.ReqAddAIPlayers(_data);
            }
            else if ("app_common_self_in" == status)//请求加入游戏
            {
                // A missing or false isIn is treated as leaving the room.
                if (_data.Keys.Contains("isIn") && PlatformUtil.ToBoolean(_data["isIn"]))
                {
                    //加入房间
                    int isRandom = 0;
                    // Defaults when the host omits fields: team 1, seat -1, not random;
                    // isSeatRandom true sets isRandom to 1.
                    int teamId = 1;
                    int seatIndex = -1;
                    if (_data.Keys.Contains("isSeatRandom") && PlatformUtil.ToBoolean(_data["isSeatRandom"]))
                        isRandom = 1;
                    if (_data.Keys.Contains("seatIndex"))
                        seatIndex = (int)_data["seatIndex"];
                    if (_data.Keys.Contains("teamId")) teamId = (int)_data["teamId"];
                    // The name matches the key that UI.OnJoin uses in its callBackMap.
                    CallResultDelegate<BaseCallResult> _callback = CPP.UI.GetCallBack("Join");
                    RoomManager.Join(seatIndex, teamId, isRandom, _callback);
                }
                else
                {
                    //离开房间
                    RoomManager.Exit(null);
                }
            }
            else if ("app_common_self_ready" == status)//请求准备
            {
                // A missing or false isReady cancels readiness; each branch fetches the callback
                // under its own action name.
                if (_data.Keys.Contains("isReady") && PlatformUtil.ToBoolean(_data["isReady"]))
                {
                    //举手我要玩下一盘
                    RoomManager.Ready(CPP.UI.GetCallBack("Ready"));
                }
                else
                {
                    //取消准备
                    RoomManager.CancelReady(CPP.UI.GetCallBack("CancelReady"));
                }
            }
            else if ("app_common_self_captain" == status)//设置房主
            {
                Player p;
                // curCaptainUID must be present; a UID that is not in playerDatas falls back to
                // seat 999.
                playerDatas.TryGetValue((string)_data["curCaptainUID"], out p);
                int seatIndex = 999;      //座位位置
                if (p != null)
                {
                    seatIndex = p.seatIndex;
                }
                RoomManager.TransferCaptain(seatIndex);
            }
            else if ("app_common_self_playing" == status)//开始游戏
            {
                // A missing or false isPlaying sends Escape with no callback.
                if (_data.Keys.Contains("isPlaying") && PlatformUtil.ToBoolean(_data["isPlaying"]))
                {
                    CallResultDelegate<BaseCallResult> _callback = CPP.UI.GetCallBack("Start");
                   
                    // Absent or null report fields are sent as empty strings.
                    string reportGameInfoExtras = _data.Keys.Contains("reportGameInfoExtras") && _data["reportGameInfoExtras"] != null ? (string)_data["reportGameInfoExtras"] : "";
                    string reportGameInfoKey = _data.Keys.Contains("reportGameInfoKey")&& _data["reportGameInfoKey"]!=null ? (string)_data["reportGameInfoKey"] : "";
                    RoomManager.GameStart(reportGameInfoExtras, reportGameInfoKey, _callback);
                }
                else
                {
                    //过程中不允许离开
                    RoomManager.Escape(null);
                }
            }
            else if ("app_common_self_kick" == status)//移除玩家队伍
            {
                Player p;
                // Same lookup as the captain case, keyed by kickedUID and with the same 999
                // fallback.
                playerDatas.TryGetValue((string)_data["kickedUID"], out p);
                int seatIndex = 999;      //座位位置
                if (p != null)
                {
                    seatIndex = p.seatIndex;
                }
                RoomManager.Kickout(seatIndex);
            }
            else if ("app_common_self_end" == status)//解散队伍
            {
                // Disband is sent without a callback.
                RoomManager.Disband();
            }
            else if ("app_common_game_reconnect" == status)//重连成功
            {
                //通知cpp侧
                EventDispatcher.Broadcast("app_common_game_reconnect", new object[] { "" });
            }
        }
    }
}
