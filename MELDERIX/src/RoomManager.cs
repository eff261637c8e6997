/*
 * Sends the player's room and game actions to the server. Each method fills a request object and
 * passes it to NetManager.Instance.Request under the command id that GetCmdId returns for a name.
 * It then handles the reply in a lambda that runs after the method has returned. Most handlers,
 * when resultCode is nonzero, write a log through MGLog, tell the app through
 * NotifyAppChangeGameStatus, or both; on success they send nothing. Each handler that offers a
 * callback passes the code on in a BaseCallResult, whether it is 0 or not. ReqAddAIPlayers instead
 * always notifies the app and takes no callback.
 */
using System;
using LitJson;

namespace MELDERIX
{
    class RoomManager
    {
        /// <summary>
        /// 玩家加入游戏
        /// </summary>
        /// <param name="seatIndex"></param>
        /// <param name="teamId"></param>
        /// <param name="isSeatRandom">0请求的位子强制，1允许其他空余的座位</param>
        /// <param name="callBack"></param>
        public static void Join(int seatIndex = -1, int teamId = 1, int isSeatRandom = 0,
        CallResultDelegate<BaseCallResult> callBack = null)
        {
            // The default seatIndex -1 and the other parameters go into the request unchanged;
            // this code does not check any of them.
            EnterAPI req = new EnterAPI();
            req.seatIndex = seatIndex;
            req.teamId = teamId;
            req.isSeatRandom = isSeatRandom;
            // Each reply is cast to the type paired with its command; any other object type makes
            // the cast throw an InvalidCastException.
            NetManager.Instance.Request(NetManager.Instance.GetCmdId("MELDERIX.Enter"), req, (_object) =>
            {
                EnterReply reply = (EnterReply)_object;
                // Example: resultCode 3 logs "mg_common_player_in" with errorCode 3 and the
                // caller's teamId, then notifies "app_common_self_in" with resultCode 3. The
                // callback then gets 3 as well.
                if(reply.resultCode != 0)
                {
                    MelderixMGSDKBridge.MGLog(new JsonData{["errorCode"] = (long)reply.resultCode, ["isIn"] = false, ["teamId"] = teamId, ["reason"] = -1, ["kickUID"] = ""}, "mg_common_player_in");
                    var gameStatusData = new JsonData();
                    gameStatusData["state"] = "app_common_self_in";
                    // The uint code is widened to long because JsonData takes long directly, and
                    // long holds every uint value; for example 4294967295 stays positive.
                    gameStatusData["resultCode"] = (long)reply.resultCode;
                    gameStatusData["isIn"] = true;
                    MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_app_common_self_x_resp", gameStatusData);
                }
                if (callBack != null)
                {
                    var rsp = new BaseCallResult();
                    rsp.resultCode = reply.resultCode;
                    callBack(rsp);
                }
                return;
            });
        }

        /// <summary>
        /// 玩家请求换座
        /// </summary>
        /// <param name="seatIndex">换座到的位置</param>
        /// <param name="callBack"></param>
        public static void ChangeSeat(int seatIndex,CallResultDelegate<BaseCallResult> callBack = null)
        {
            // The seat is logged before and after the request is built. This reply handler
            // notifies the app of nothing, even on failure; it only forwards the code.
            DebugTool.Log("MELDERIX.CPP.RoomManager.ChangeSeat 1..." + seatIndex);
            ChangeSeatAPI req = new ChangeSeatAPI();
            req.seatIndex = seatIndex;
            DebugTool.Log("MELDERIX.CPP.RoomManager.ChangeSeat 2..." + seatIndex);
            NetManager.Instance.Request(NetManager.Instance.GetCmdId("MELDERIX.ChangeSeat"), req, (_object) =>
            {
                ChangeSeatReply reply = (ChangeSeatReply)_object;
                if (callBack != null)
                {
                    var rsp = new BaseCallResult();
                    rsp.resultCode = reply.resultCode;
                    callBack(rsp);
                }
                return;
            });
        }

        /// <summary>
        /// 玩家退出房间
        /// </summary>
        /// <param name="callBack"></param>
        public static void Exit(CallResultDelegate<BaseCallResult> callBack = null)
        {
            LeaveAPI req = new LeaveAPI();
            NetManager.Instance.Request(NetManager.Instance.GetCmdId("MELDERIX.Leave"), req, (_object) =>
            {
                LeaveReply reply = (LeaveReply)_object;
                // A failed exit sends only the app notification with isIn false; there is no MGLog
                // call here.
                if(reply.resultCode != 0)
                {
                    var gameStatusData = new JsonData();
                    gameStatusData["state"] = "app_common_self_in";
                    gameStatusData["resultCode"] = (long)reply.resultCode;
                    gameStatusData["isIn"] = false;
                    MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_app_common_self_x_resp", gameStatusData);
                }
                if (callBack != null)
                {
                    var rsp = new BaseCallResult();
                    rsp.resultCode = reply.resultCode;
                    callBack(rsp);
                }
                return;
            });
        }

        /// <summary>
        /// 玩家取消准备
        /// </summary>
        /// <param name="callBack"></param>
        public static void CancelReady(CallResultDelegate<BaseCallResult> callBack = null)
        {
            ReadyAPI req = new ReadyAPI();
            // CancelReady and Ready send the same "MELDERIX.Ready" command and differ only in
            // isReady, 0 here and 1 there. Their failure log and notification carry false and true
            // to match.
            req.isReady = 0;
            NetManager.Instance.Request(NetManager.Instance.GetCmdId("MELDERIX.Ready"), req, (_object) =>
            {
                ReadyReply reply = (ReadyReply)_object;
                if(reply.resultCode != 0)
                {
                    MelderixMGSDKBridge.MGLog(new JsonData{["errorCode"] = (long)reply.resultCode, ["isReady"] = false}, "mg_common_player_ready");
                    var gameStatusData = new JsonData();
                    gameStatusData["state"] = "app_common_self_ready";
                    gameStatusData["resultCode"] = (long)reply.resultCode;
                    gameStatusData["isReady"] = false;
                    MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_app_common_self_x_resp", gameStatusData);
                }
                if (callBack != null)
                {
                    var rsp = new BaseCallResult();
                    rsp.resultCode = reply.resultCode;
                    callBack(rsp);
                }
                return;
            });
        }

        /// <summary>
        /// 玩家进入准备
        /// </summary>
        /// <param name="callBack"></param>
        public static void Ready(CallResultDelegate<BaseCallResult> callBack = null)
        {
            ReadyAPI req = new ReadyAPI();
            req.isReady = 1;
            NetManager.Instance.Request(NetManager.Instance.GetCmdId("MELDERIX.Ready"), req, (_object) =>
            {
                ReadyReply reply = (ReadyReply)_object;
                if(reply.resultCode != 0)
                {
                    MelderixMGSDKBridge.MGLog(new JsonData{["errorCode"] = (long)reply.resultCode, ["isReady"] = true}, "mg_common_player_ready");
                    var gameStatusData = new JsonData();
                    gameStatusData["state"] = "app_common_self_ready";
                    gameStatusData["resultCode"] = (long)reply.resultCode;
                    gameStatusData["isReady"] = true;
                    MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_app_common_self_x_resp", gameStatusData);
                }
                if (callBack != null)
                {
                    var rsp = new BaseCallResult();
                    rsp.resultCode = reply.resultCode;
                    callBack(rsp);
                }
                return;
            });
        }

        /// <summary>
        /// 玩家进行游戏
        /// </summary>
        /// <param name="reportGameInfoExtras"></param>
        /// <param name="reportGameInfoKey"></param>
        /// <param name="callBack"></param>
        public static void GameStart(string reportGameInfoExtras = "",string reportGameInfoKey = "",CallResultDelegate<BaseCallResult> callBack = null)
        {
            StartAPI req = new StartAPI();
            // Both strings default to empty and are echoed back in the failure notification, so
            // the app sees the values that were sent.
            req.reportGameInfoExtras = reportGameInfoExtras;
            req.reportGameInfoKey = reportGameInfoKey;
            NetManager.Instance.Request(NetManager.Instance.GetCmdId("MELDERIX.Start"), req, (_object) =>
            {
                StartReply reply = (StartReply)_object;
                if(reply.resultCode != 0)
                {
                    MelderixMGSDKBridge.MGLog(new JsonData{["errorCode"] = (long)reply.resultCode, ["isPlaying"] = false, ["reason"] = -1, ["spaceMax"] = false}, "mg_common_player_playing");
                    var gameStatusData = new JsonData();
                    gameStatusData["state"] = "app_common_self_playing";
                    gameStatusData["resultCode"] = (long)reply.resultCode;
                    gameStatusData["isPlaying"] = true;
                    gameStatusData["reportGameInfoExtras"] = reportGameInfoExtras;
                    gameStatusData["reportGameInfoKey"] = reportGameInfoKey;
                    MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_app_common_self_x_resp", gameStatusData);
                }
                if (callBack != null)
                {
                    var rsp = new BaseCallResult();
                    rsp.resultCode = reply.resultCode;
                    callBack(rsp);
                }
                return;
            });
            
        }

        /// <summary>
        /// 添加机器人
        /// </summary>
        public static void ReqAddAIPlayers(JsonData data)
        {
            // With null data or no "aiPlayers" key, nothing is sent and no notification follows.
            // The isReady value defaults to 1 when absent and applies to every bot in the batch.
            if(data != null && data.Keys.Contains("aiPlayers"))
            {
                int isReady = 1;
                if(data.Keys.Contains("isReady"))
                {
                    isReady = (int)data["isReady"];
                }
                JoinBotAPI req = new JoinBotAPI();
                // The userId, name, avatar and gender of each entry are turned into strings as
                // they are. The bots are added in array order.
                foreach (JsonData robotItem in data["aiPlayers"])
                {
                    var robotData = new Bot();
                    robotData.playerId = robotItem["userId"].ToString();
                    robotData.name = robotItem["name"].ToString();
                    robotData.avatar = robotItem["avatar"].ToString();
                    robotData.gender = robotItem["gender"].ToString();
                    int level = 1;
                    // A missing or unparsable level keeps level 1; the catch guards the lookup.
                    try{
                        // Example: level "5" gives 5. A level of "5.5" fails TryParse and is reset
                        // to 1, and an exception during the lookup leaves the starting 1.
                        if (!int.TryParse(robotItem["level"].ToString(), out level)) level = 1;
                    }catch(Exception){

                    }
                    robotData.level = level;
                    req.bots.Add(robotData);
                }
                req.isReady = isReady;
                NetManager.Instance.Request(NetManager.Instance.GetCmdId("MELDERIX.JoinBot"), req, (_object) =>
                {
                    JoinBotReply reply = (JoinBotReply)_object;
                    
                    // This notification goes out for success and failure alike, carrying the code
                    // and the returned player ids in reply order.
                    var result = new JsonData();
                    result["resultCode"] = (long)reply.resultCode;
                    result["userIds"] = new JsonData();
                    // Setting the type to array makes a reply with no player ids still produce an
                    // empty array under userIds.
                    result["userIds"].SetJsonType(JsonType.Array);
                    for (int i = 0; i < reply.playerIds.Count; i++)
                    {
                        result["userIds"].Add(reply.playerIds[i]);
                    }
                    MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_add_ai_players", result);
                    
                    return;
                });
            }
        }

        /// <summary>
        /// 队长移交给某个座位的玩家
        /// </summary>
        /// <param name="seatIdx"></param>
        public static void TransferCaptain(int seatIdx,CallResultDelegate<BaseCallResult> callBack = null)
        {
            // On failure, curCaptainUID is read from CPP.CaptainId when the reply arrives, not
            // when the request was sent.
            ChangeCaptainAPI req = new ChangeCaptainAPI();
            req.seatIndex = seatIdx;
            NetManager.Instance.Request(NetManager.Instance.GetCmdId("MELDERIX.ChangeCaptain"), req, (_object) =>
            {
                ChangeCaptainReply reply = (ChangeCaptainReply)_object;
                if(reply.resultCode != 0)
                {
                    var gameStatusData = new JsonData();
                    gameStatusData["state"] = "app_common_self_captain";
                    gameStatusData["resultCode"] = (long)reply.resultCode;
                    gameStatusData["curCaptainUID"] = CPP.CaptainId;
                    MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_app_common_self_x_resp", gameStatusData);
                }
                if (callBack != null)
                {
                    var rsp = new BaseCallResult();
                    rsp.resultCode = reply.resultCode;
                    callBack(rsp);
                }
                return;
            });
        }

        public static void Escape(CallResultDelegate<BaseCallResult> callBack = null)
        {
            // Escape sends an empty request. On failure it logs "mg_common_player_playing" and
            // notifies "app_common_self_playing" with isPlaying false.
            EscapeAPI req = new EscapeAPI();
            NetManager.Instance.Request(NetManager.Instance.GetCmdId("MELDERIX.Escape"), req, (_object) =>
            {
                EscapeReply reply = (EscapeReply)_object;
                if(reply.resultCode != 0)
                {
                    MelderixMGSDKBridge.MGLog(new JsonData{["errorCode"] = (long)reply.resultCode, ["isPlaying"] = true, ["reason"] = -1, ["spaceMax"] = false}, "mg_common_player_playing");
                    var gameStatusData = new JsonData();
                    gameStatusData["state"] = "app_common_self_playing";
                    gameStatusData["resultCode"] = (long)reply.resultCode;
                    gameStatusData["isPlaying"] = false;
                    MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_app_common_self_x_resp", gameStatusData);
                }
                if (callBack != null)
                {
                    var rsp = new BaseCallResult();
                    rsp.resultCode = reply.resultCode;
                    callBack(rsp);
                }
                return;
            });
        }

        /// <summary>
        /// 踢人
        /// </summary>
        /// <param name="seatIndex">踢出的玩家所在座位</param>
        public static void Kickout(int seatIndex = 1,CallResultDelegate<BaseCallResult> callBack = null)
        {
            KickoutAPI req = new KickoutAPI();
            // The int is cast to uint for the request; in an unchecked context a negative seat
            // wraps, for example -1 becomes 4294967295.
            req.seatIndex = (uint)seatIndex;
            NetManager.Instance.Request(NetManager.Instance.GetCmdId("MELDERIX.Kickout"), req, (_object) =>
            {
                KickoutReply reply = (KickoutReply)_object;
                if(reply.resultCode != 0)
                {
                    // The player is looked up by the original int seat when the reply arrives. If
                    // the seat is empty by then, kickedUID is an empty string.
                    var player = CPP.GetPlayerBySeatIndex(seatIndex);
                    var gameStatusData = new JsonData();
                    gameStatusData["state"] = "app_common_self_kick";
                    gameStatusData["resultCode"] = (long)reply.resultCode;
                    gameStatusData["kickedUID"] = player != null ? player.playerId : "";
                    MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_app_common_self_x_resp", gameStatusData);
                }
                if (callBack != null)
                {
                    var rsp = new BaseCallResult();
                    rsp.resultCode = reply.resultCode;
                    callBack(rsp);
                }
                return;
            });
        }

        /// <summary>
        /// 退出房间解散游戏
        /// </summary>
        public static void Disband(CallResultDelegate<BaseCallResult> callBack = null)
        {
            // Disband sends an empty request. On failure it only writes the MGLog entry and does
            // not notify the app.
            DisbandAPI req = new DisbandAPI();
            NetManager.Instance.Request(NetManager.Instance.GetCmdId("MELDERIX.Disband"), req, (_object) =>
            {
                DisbandReply reply = (DisbandReply)_object;
                if(reply.resultCode != 0)
                {
                    MelderixMGSDKBridge.MGLog(new JsonData{["errorCode"] = (long)reply.resultCode, ["isPlaying"] = true, ["reason"] = -1, ["spaceMax"] = false}, "mg_common_player_playing");
                }
                if (callBack != null)
                {
                    var rsp = new BaseCallResult();
                    rsp.resultCode = reply.resultCode;
                    callBack(rsp);
                }else{
                    DebugTool.LogError("MELDERIX.RoomManager.Disband resultCode:" + reply.resultCode);
                }
                return;
            });
        }
    }
}
