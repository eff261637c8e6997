/*
 * Keeps the current room's players in a dictionary keyed by playerId and reports every room change
 * to the host app through static MelderixMGSDKBridge notifications ("mg_common_player_in",
 * "_ready", "_playing", "_captain" and "mg_common_game_state"). Init stores the bridge and
 * subscribes to SDK login, state, enter, escape, ready and game-start events; Init1 adds leave,
 * captain-change and seat-change; Close removes all ten. OnPlayerLogin rebuilds the dictionary
 * from a full game snapshot, and the per-event handlers then adjust each Player's state value. SDK
 * login results land in loginSdkData and trigger LoginToServer, which does nothing unless a
 * subclass overrides it.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace MELDERIX
{
    public class BasePlayerManager
    {
        /// <summary>
        /// Filled all at once by OnPlayerLogin, added to by OnPlayerEnter, shrunk by onPlayerLeave
        /// and ResetPlayerStatus; GetPlayerDatas hands out this same instance, so callers see and
        /// can change live entries.
        /// </summary>
        public Dictionary<string, Player> playerDatas = new Dictionary<string, Player>();

        /// <summary>
        /// 登录SDK的回调
        /// </summary>
        public JsonData loginSdkData;

        //房主：
        public string curCaptainId;

        public JsonData playerOtherDatas;

        /// <summary>
        /// Set by OnUpdateAccountAttributes and OnPlayerLogin; GetSelfPlayerData and OnPlayerLogin
        /// read selfData.playerId, so it must be set before either runs.
        /// </summary>
        public Account selfData;
        /// <summary>
        /// Only LoginMelderixSdk uses this instance; every other bridge call in this class goes
        /// through static members.
        /// </summary>
        private MelderixMGSDKBridge melderixMGSDK;

        /// <summary>
        /// Needs Init to have run first, because melderixMGSDK is null until then.
        /// </summary>
        public void LoginMelderixSdk()
        {
            DebugTool.Log("MELDERIX.BasePlayerManager.LoginMelderixSdk begin login.");
            melderixMGSDK.Login();
        }

        /// <summary>
        /// The bridge is stored before the listeners are added, so an event arriving during Init
        /// can already reach LoginMelderixSdk's dependency.
        /// </summary>
        public virtual void Init(MelderixMGSDKBridge melderixMGSDKBridge)
        {
            melderixMGSDK = melderixMGSDKBridge;
            AddEvents();
        }

        /// <summary>
        /// Kept apart from Init, so when only Init runs, leave, captain and seat-change events are
        /// never handled; RemoveEvents still removes these three, whether or not Init1 ran.
        /// </summary>
        public virtual void Init1()
        {
            AddEvents1();
        }

        public void Close()
        {
            RemoveEvents();
        }

        protected virtual void AddEvents()
        {
            EventDispatcher.AddListener("SDK_LOGIN_SUCCESS", OnSdkLoginSuccess);
            EventDispatcher.AddListener("SDK_UPDATE_SDK_LOGIN_CODE", OnUpdateLoginCode);
            EventDispatcher.AddListener("SDK_NTF_STATE_CHANGE", OnChangeSdkState);
            EventDispatcher.AddListener("MELDERIX.OnPlayerEnter", OnPlayerEnter);
            EventDispatcher.AddListener("MELDERIX.OnPlayerEscape", OnPlayerEscape);
            EventDispatcher.AddListener("MELDERIX.OnPlayerReady", OnPlayerReady);
            EventDispatcher.AddListener("MELDERIX.OnGameStart", OnGameStart);
        }

        protected virtual void AddEvents1()
        {
            DebugTool.Log("MELDERIX.CPP.AddEvents1 BasePlayerManager begin！");
            EventDispatcher.AddListener("MELDERIX.OnPlayerLeave", OnPlayerLeave);
            EventDispatcher.AddListener("MELDERIX.OnChangeCaptain", OnChangeCaptain);
            EventDispatcher.AddListener("MELDERIX.OnPlayerChangeSeat", OnChangeSeatPlayer);
            DebugTool.Log("MELDERIX.CPP.AddEvents1 BasePlayerManager end！");
        }

        /// <summary>
        /// Removes every listener from both AddEvents and AddEvents1, so Close undoes Init and
        /// Init1 together.
        /// </summary>
        protected virtual void RemoveEvents()
        {
            DebugTool.Log("MELDERIX.CPP.RemoveEvents BasePlayerManager begin！");
            EventDispatcher.RemoveListener("SDK_LOGIN_SUCCESS", OnSdkLoginSuccess);
            EventDispatcher.RemoveListener("SDK_UPDATE_SDK_LOGIN_CODE", OnUpdateLoginCode);
            EventDispatcher.RemoveListener("SDK_NTF_STATE_CHANGE", OnChangeSdkState);
            EventDispatcher.RemoveListener("MELDERIX.OnPlayerEnter", OnPlayerEnter);
            EventDispatcher.RemoveListener("MELDERIX.OnPlayerLeave", OnPlayerLeave);
            EventDispatcher.RemoveListener("MELDERIX.OnPlayerEscape", OnPlayerEscape);
            EventDispatcher.RemoveListener("MELDERIX.OnChangeCaptain", OnChangeCaptain);
            EventDispatcher.RemoveListener("MELDERIX.OnPlayerReady", OnPlayerReady);
            EventDispatcher.RemoveListener("MELDERIX.OnPlayerChangeSeat", OnChangeSeatPlayer);
            EventDispatcher.RemoveListener("MELDERIX.OnGameStart", OnGameStart);
            DebugTool.Log("MELDERIX.CPP.RemoveEvents BasePlayerManager end！");
        }

        /// <summary>
        /// 收到自己账号信息变化
        /// </summary>
        /// <param name="info"></param>
        public void OnUpdateAccountAttributes(OnUpdateAccountAttributes info)
        {
            DebugTool.Log("MELDERIX.BasePlayerManager.OnUpdateAccountAttributes.");
            // Replaces the whole account object rather than merging fields.
            selfData = info.account;
        }

        /// <summary>
        /// [Script]通知客户端更新网关连接状态
        /// </summary>
        /// <param name="state">当前连接的状态</param>
        public virtual void OnChangeSdkState(object[] objects)
        {
            // objects[0] must be a string and objects[1] a JsonData or the cast throws; this base
            // version does nothing further with them, so any reaction to the state change comes
            // from an override.
            string state = (string)objects[0];
            JsonData data = (JsonData)objects[1];
        }

        /// <summary>
        /// 开始游戏
        /// </summary>
        /// <param name="info"></param>
        public virtual void OnGameStart(object[] objects)
        {
            // Sends a "playing" notice carrying the round id for every player in the started game,
            // then the room-wide gameState 2; it leaves each Player's state value in playerDatas
            // unchanged.
            DebugTool.Log("MELDERIX.BasePlayerManager.OnGameStart.");

            OnGameStart info = (OnGameStart)objects[0];
            for (var i = 0; i < info.game.players.Count; i++)
            {
                Player player = info.game.players[i];
                var data = new JsonData();
                data["isPlaying"] = true;
                data["retCode"] = 0;
                data["spaceMax"] = false;
                data["gameRoundId"] = info.game.roundId;
                data["reason"] = -1; // 游戏中进入不需要理由
                MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_playing", data, player.playerId);
            }
            var data1 = new JsonData();
            // 2 is the same value SendCurGameStatus sends for game state 2 and OnStartGame sends.
            data1["gameState"] = 2;
            MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_state", data1);
        }

        /// <summary>
        /// 获取自己玩家角色信息
        /// </summary>
        /// <returns></returns>
        public Account GetSelfData()
        {
            return selfData;
        }

        /// <summary>
        /// Returns null when the own player is not in the room; throws if selfData is still null.
        /// </summary>
        public Player GetSelfPlayerData()
        {
            DebugTool.Log("MELDERIX.BasePlayerManager.GetSelfPlayerData ...1");
            if (!playerDatas.ContainsKey(selfData.playerId))
            {
                return null;
            }
            DebugTool.Log("MELDERIX.BasePlayerManager.GetSelfPlayerData ...2");
            return playerDatas[selfData.playerId];
        }

        public Dictionary<string, Player> GetPlayerDatas()
        {
            return playerDatas;
        }

        /// <summary>
        /// Uses the indexer, so an unknown id throws KeyNotFoundException, unlike the handlers that
        /// use TryGetValue.
        /// </summary>
        public Player GetPlayerDataByPlayerId(string playerId)
        {
            return playerDatas[playerId];
        }

        /// <summary>
        /// True only when the own player is in playerDatas with a state below 6. Example: a player
        /// kept with state 4 after leaving mid-game still counts as playing until ResetPlayerStatus
        /// removes the entry; an absent player returns false.
        /// </summary>
        public bool IsPlayGame()
        {
            object selfPlayerData = GetSelfPlayerData();
            if (selfPlayerData != null)
            {
                uint state = 0;
                if (selfPlayerData is Player)
                {
                    state = ((Player)selfPlayerData).state;
                }
                else
                {
                    state = ((Player)selfPlayerData).state;
                }
                if (state < 6)
                {
                    return true;
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Writes the refreshed "code" into the payload OnSdkLoginSuccess saved and logs in again,
        /// so loginSdkData must already be set or the indexer throws.
        /// </summary>
        public void OnUpdateLoginCode(object[] objects)
        {
            JsonData values = (JsonData)objects[0];
            loginSdkData["code"] = values["code"];
            LoginToServer();
        }

        /// <summary>
        /// 有玩家登录房间
        /// </summary>
        /// <param name="info"></param>
        public void OnPlayerLogin(OnPlayerLogin info)
        {
            // Order matters: players missing from the new snapshot are reset with their old teamId
            // before the dictionary is cleared, then each snapshot player is stored and its status
            // replayed.
            DebugTool.Log("MELDERIX.BasePlayerManager.OnPlayerLogin ...1");

            OnPlayerLogin onPlayerLoginInfo = info;
            selfData = onPlayerLoginInfo.account;

            List<Player> players = onPlayerLoginInfo.game.players;
            bool containsSelf = false;
            // Only notifications are sent inside this loop; the dictionary is cleared after it,
            // since changing it during enumeration would throw.
            foreach (string key in playerDatas.Keys)
            {
                Player curPlayer = playerDatas[key];
                bool isFind = false;
                for (int i = 0; i < players.Count; i++)
                {
                    if (players[i].playerId == curPlayer.playerId)
                    {
                        isFind = true;
                        break;
                    }
                }
                if (!isFind)
                {
                    // Marks self as already handled so it is not reset a second time below.
                    // Example: old room {A, B, self}, snapshot {A, C}: B and self are reset here,
                    // C is added, and the self reset at the end is skipped.
                    if (curPlayer.playerId == selfData.playerId)
                    {
                        containsSelf = true;
                    }
                    ResetSdkStatus(curPlayer.playerId, curPlayer.teamId);
                }
            }
            playerDatas.Clear();
            for (var i = 0; i < players.Count; i++)
            {
                Player player = players[i];
                playerDatas[player.playerId] = player;
                SendPlayerInitStatus(player, onPlayerLoginInfo.game);
                if (player.playerId == selfData.playerId)
                {
                    containsSelf = true;
                }
            }
            // A null captain also passes this test and clears curCaptainId; an empty string leaves
            // the previous captain id in place.
            if (onPlayerLoginInfo.game.captain != "")
            {
                curCaptainId = onPlayerLoginInfo.game.captain;
            }

            SendCurGameStatus(info.game);

            // Reached when self is neither in the old dictionary nor in the snapshot, so the app
            // still gets a "not in room" status for self with team 1.
            if (!containsSelf)
            {
                ResetSdkStatus(selfData.playerId);
            }

            // 发消息通知游戏 设置房主
            if (onPlayerLoginInfo.game != null && onPlayerLoginInfo.game.captain != null
                    && onPlayerLoginInfo.game.captain != "")
            {
                // Only the current captain is told isCaptain true; no isCaptain false is sent to a
                // previous captain here, unlike OnChangeCaptain.
                var data1 = new JsonData();
                data1["isCaptain"] = true;
                data1["retCode"] = 0;
                MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_captain", data1, onPlayerLoginInfo.game.captain);
            }
        }

        /// <summary>
        /// 将玩家状态重置
        /// </summary>
        /// <param name="playerId"></param>
        public void ResetSdkStatus(string playerId, int teamId = 1)
        {
            // Sends three notices in order, not playing, not ready, not in the room, each with
            // reason -1; teamId defaults to 1 when the caller has none.
            DebugTool.Log("MELDERIX.BasePlayerManager.ResetSdkStatus ...1");

            var data = new JsonData();
            data["isPlaying"] = false;
            data["retCode"] = 0;
            data["spaceMax"] = false;
            data["gameRoundId"] = "";
            data["reason"] = -1;
            MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_playing", data, playerId);

            data.Clear();
            data["isReady"] = false;
            data["retCode"] = 0;
            MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_ready", data, playerId);

            data.Clear();
            data["isIn"] = false;
            data["retCode"] = 0;
            data["reason"] = -1;
            data["teamId"] = teamId;
            data["kickUID"] = "";
            MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_in", data, playerId);
        }

        /// <summary>
        /// 发送当前游戏状态
        /// </summary>
        /// <param name="data"></param>
        public void SendCurGameStatus(Game data)
        {
            // Maps game states 0, 1 and 2 straight to the same gameState value; any other state
            // sends nothing.
            var data1 = new JsonData();
            if (data.state == 0)
            {
                data1["gameState"] = 0;
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_state", data1);
            }
            else if (data.state == 1)
            {
                data1["gameState"] = 1;
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_state", data1);
            }
            else if (data.state == 2)
            {
                data1["gameState"] = 2;
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_state", data1);
            }
        }

        /// <summary>
        /// 初始化玩家状态
        /// </summary>
        /// <param name="playerdata"></param>
        public void SendPlayerInitStatus(Player playerdata, Game gameInfo)
        {
            // A teamId of 0 is replaced by 1 on the passed Player itself, so the entry stored in
            // playerDatas changes too.
            if (playerdata.teamId == 0)
            {
                playerdata.teamId = 1;
            }
            var data = new JsonData();
            // Replays a player's state as a sequence of notices: 0 sends "in" only, without
            // seatIndex; 1 sends "in" and "ready", plus "playing" when the game state is above 0;
            // 2 or 5 sends all three; 4 sends "in" with seat; 3 and any other value send nothing.
            // Example: state 1 in a game with state 0 gives two notices.
            if (playerdata.state == 0)
            {
                data["isIn"] = true;
                data["retCode"] = 0;
                data["reason"] = 0;
                data["teamId"] = playerdata.teamId;
                data["kickUID"] = "";
                MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_in", data, playerdata.playerId);
            }
            else if (playerdata.state == 1)
            {
                data["isIn"] = true;
                data["retCode"] = 0;
                data["reason"] = 0;
                data["teamId"] = playerdata.teamId;
                data["kickUID"] = "";
                data["seatIndex"] = playerdata.seatIndex;
                MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_in", data, playerdata.playerId);

                data.Clear();
                data["isReady"] = true;
                data["retCode"] = 0;
                MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_ready", data, playerdata.playerId);
                if (gameInfo.state > 0)
                {
                    data.Clear();
                    data["isPlaying"] = true;
                    data["retCode"] = 0;
                    data["spaceMax"] = false;
                    data["gameRoundId"] = "";
                    data["reason"] = -1;//游戏中进入不需要理由
                    MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_playing", data, playerdata.playerId);
                }
            }
            else if (playerdata.state == 2 || playerdata.state == 5)
            {
                data.Clear();
                data["isIn"] = true;
                data["retCode"] = 0;
                data["reason"] = 0;
                data["teamId"] = playerdata.teamId;
                data["kickUID"] = "";
                data["seatIndex"] = playerdata.seatIndex;
                MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_in", data, playerdata.playerId);

                data.Clear();
                data["isReady"] = true;
                data["retCode"] = 0;
                MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_ready", data, playerdata.playerId);

                data.Clear();
                data["isPlaying"] = true;
                data["retCode"] = 0;
                data["spaceMax"] = false;
                data["gameRoundId"] = "";
                data["reason"] = -1;//游戏中进入不需要理由
                MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_playing", data, playerdata.playerId);
            }
            else if (playerdata.state == 4)
            {
                data.Clear();
                data["isIn"] = true;
                data["retCode"] = 0;
                data["reason"] = 0;
                data["teamId"] = playerdata.teamId;
                data["kickUID"] = "";
                data["seatIndex"] = playerdata.seatIndex;
                MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_in", data, playerdata.playerId);
            }
        }

        /// <summary>
        /// [HTTP]有玩家离开房间h
        /// </summary>
        /// <param name="objects"></param>
        public void OnPlayerLeave(object[] objects)
        {
            OnPlayerLeave info = (OnPlayerLeave)objects[0];
            onPlayerLeave(info);
        }

        /// <summary>
        /// An id not in playerDatas is logged and ignored, so no "left" notice reaches the app for
        /// it.
        /// </summary>
        private void onPlayerLeave(OnPlayerLeave data)
        {
            string playerId = data.playerId;
            if (!playerDatas.ContainsKey(playerId))
            {
                DebugTool.LogError("MELDERIX.BasePlayerManager.onPlayerLeave playerId:" + playerId + " not found in the playerDatas and playerDatas size is:" + playerDatas.Count);
                return;
            }
            Player curPlayer = playerDatas[playerId];
            // A non-empty kickPlayerId marks a kick: reason 1 and the kicker's id go to the app;
            // otherwise reason 0 with an empty kickUID.
            if (data.kickPlayerId != null && data.kickPlayerId != "")
            {
                var player = new JsonData();
                player["isIn"] = false;
                player["retCode"] = 0;
                player["reason"] = 1; // 踢的原因
                player["teamId"] = curPlayer.teamId;
                player["kickUID"] = data.kickPlayerId;
                MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_in", player, curPlayer.playerId);
            }
            else
            {
                var player = new JsonData();
                player["isIn"] = false;
                player["retCode"] = 0;
                player["reason"] = 0;
                player["teamId"] = curPlayer.teamId;
                player["kickUID"] = "";
                MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_in", player, curPlayer.playerId);
            }
            // A player in state 3 (set by OnPlayerEscape) is kept as state 4 instead of removed,
            // so ResetPlayerStatus drops it when the game finishes and SendPlayerInitStatus still
            // reports it as in the room; any other state is removed at once.
            if (curPlayer.state == 3)
            {
                curPlayer.state = 4;
            }
            else
            {
                playerDatas.Remove(playerId);
            }

            DebugTool.Log("MELDERIX.BasePlayerManager.onPlayerLeave playerId is " + playerId);
        }

        /// <summary>
        /// 有玩家进入房间
        /// </summary>
        /// <param name="objects"></param>
        public void OnPlayerEnter(object[] objects)
        {
            OnPlayerEnter info = (OnPlayerEnter)objects[0];
            OnPlayerEnter(info);
        }

        /// <summary>
        /// 有玩家进入房间
        /// </summary>
        /// <param name="info"></param>
        public void OnPlayerEnter(OnPlayerEnter info)
        {
            // An existing entry with the same id is overwritten; teamId is sent as received,
            // without the 0-to-1 change SendPlayerInitStatus makes.
            Player playerdata = info.player;
            string playerId = playerdata.playerId;
            int teamId = playerdata.teamId;
            playerDatas[playerId] = playerdata;
            var data = new JsonData();
            data["isIn"] = true;
            data["retCode"] = 0;
            data["reason"] = 0;
            data["teamId"] = teamId;
            data["kickUID"] = "";
            data["seatIndex"] = playerdata.seatIndex;
            MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_in", data, playerId);
        }

        /// <summary>
        /// 玩家逃跑
        /// </summary>
        /// <param name="objects"></param>
        public void OnPlayerEscape(object[] objects)
        {
            OnPlayerEscape info = (OnPlayerEscape)objects[0];
            OnPlayerEscape(info);
        }

        private void OnPlayerEscape(OnPlayerEscape info)
        {
            // Known players get state 3, which onPlayerLeave checks later; the not-playing (reason
            // 1) and not-ready notices go out even for an id not in playerDatas.
            string playerId = info.playerId;
            Player player;
            playerDatas.TryGetValue(playerId, out player);
            if (player != null)
            {
                player.state = 3;
            }

            var data = new JsonData();
            data["isPlaying"] = false;
            data["retCode"] = 0;
            data["spaceMax"] = false;
            data["gameRoundId"] = "";
            data["reason"] = 1;
            MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_playing", data, playerId);

            data.Clear();
            data["isReady"] = false;
            data["retCode"] = 0;
            MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_ready", data, playerId);
            DebugTool.Log("MELDERIX.BasePlayerManager.OnPlayerEscape playerId is " + playerId);
        }

        /// <summary>
        /// 改变队长
        /// </summary>
        /// <param name="objects"></param>
        public void OnChangeCaptain(object[] objects)
        {
            OnChangeCaptain info = (OnChangeCaptain)objects[0];
            OnChangeCaptain(info);
        }

        public void OnChangeCaptain(OnChangeCaptain info)
        {
            // The previous captain is told isCaptain false before the new one is told true; if
            // both ids match, that player gets false then true. A null or empty new id leaves no
            // captain recorded.
            var data1 = new JsonData();
            if (curCaptainId != null)
            {
                data1["isCaptain"] = false;
                data1["retCode"] = 0;
                MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_captain", data1, curCaptainId);
            }

            OnChangeCaptain info1 = info;
            if (info1.playerId != null && info1.playerId != "")
            {
                data1.Clear();
                data1["isCaptain"] = true;
                data1["retCode"] = 0;
                MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_captain", data1, info1.playerId);
                curCaptainId = info1.playerId;
            }
            else
            {
                curCaptainId = null;
            }
            DebugTool.Log("MELDERIX.BasePlayerManager.OnChangeCaptain playerId is " + info1.playerId);
        }

        /// <summary>
        /// 玩家准备
        /// </summary>
        /// <param name="objects"></param>
        public void OnPlayerReady(object[] objects)
        {
            OnPlayerReady info = (OnPlayerReady)objects[0];
            OnPlayerReady(info);
        }

        /// <summary>
        /// Only isReady == 1 counts as ready; any other value, such as 2, sets state 0 and sends
        /// isReady false. The notice goes out even for an id not in playerDatas.
        /// </summary>
        public void OnPlayerReady(OnPlayerReady info)
        {
            OnPlayerReady isReadyNotify = info;
            string playerId = isReadyNotify.playerId;
            Player player;
            playerDatas.TryGetValue(playerId, out player);
            bool isready = isReadyNotify.isReady == 1;
            if (player != null)
            {
                if (isready)
                {
                    player.state = 1;
                }
                else
                {
                    player.state = 0;
                }
            }
            var data = new JsonData();
            data["isReady"] = isready;
            data["retCode"] = 0;
            MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_ready", data, playerId);
            DebugTool.Log("MELDERIX.BasePlayerManager.OnPlayerReady playerId is " + playerId);
        }

        /// <summary>
        /// 游戏开始
        /// </summary>
        /// <param name="info"></param>
        public void OnStartGame()
        {
            // Sends only the room-wide gameState 2, with no per-player "playing" notices, unlike
            // OnGameStart.
            var data = new JsonData();
            data["gameState"] = 2;
            MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_state", data);
        }

        /// <summary>
        /// 通知玩家游戏已经结束，并尽量带上本轮的结算数据
        /// </summary>
        /// <param name="info"></param>
        public void OnFinishGame(OnGameFinish info)
        {
            // Players with isEscaped == 1 are skipped because OnPlayerEscape already sent them
            // not-playing and not-ready; the rest get both, carrying the round id and finish
            // reason. gameState 0 follows, then ResetPlayerStatus prunes the dictionary.
            var data = new JsonData();
            OnGameFinish gameFinishInfo = info;
            for (var i = 0; i < gameFinishInfo.results.Count; i++)
            {
                Result item = gameFinishInfo.results[i];
                string playerId = item.playerId;
                if (item.isEscaped != 1)
                {
                    data.Clear();
                    data["isPlaying"] = false;
                    data["retCode"] = 0;
                    data["spaceMax"] = false;
                    data["gameRoundId"] = gameFinishInfo.roundId;
                    data["reason"] = (long)gameFinishInfo.reason;
                    MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_playing", data, playerId);

                    data.Clear();
                    data["isReady"] = false;
                    data["retCode"] = 0;
                    MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_ready", data, playerId);
                }
            }
            data.Clear();
            data["gameState"] = 0;
            MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_state", data);
            ResetPlayerStatus();
        }

        /// <summary>
        /// 重置玩家状态
        /// </summary>
        public void ResetPlayerStatus()
        {
            // Ids are collected first and removed after the loop because removing keys while
            // enumerating playerDatas.Keys throws InvalidOperationException. Entries in state 4
            // are removed; every other entry is set back to state 0.
            List<string> removeIds = new List<string>();
            foreach (string playerId in playerDatas.Keys)
            {
                Player curPlayer = playerDatas[playerId];
                if (curPlayer.state == 4)
                {
                    removeIds.Add(playerId);
                    continue;
                }
                curPlayer.state = 0;
            }
            for (var i = 0; i < removeIds.Count; i++)
            {
                playerDatas.Remove(removeIds[i]);
            }
        }

        /// <summary>
        /// Forwards the caller's settlement JSON unchanged under "mg_common_game_settle".
        /// </summary>
        public void SendGameOverData(JsonData data)
        {
            MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_game_settle", data);
        }

        public void OnChangeSeatPlayer(object[] objects)
        {
            OnPlayerChangeSeat info = (OnPlayerChangeSeat)objects[0];
            OnChangeSeatPlayer(info);
        }

        /// <summary>
        /// Updates only the local seatIndex, with no notice to the app; unknown ids are ignored.
        /// </summary>
        private void OnChangeSeatPlayer(OnPlayerChangeSeat info)
        {
            OnPlayerChangeSeat changeSeatInfo = info;
            Player curPlayer;
            playerDatas.TryGetValue(changeSeatInfo.playerId, out curPlayer);
            if (curPlayer != null)
            {
                curPlayer.seatIndex = changeSeatInfo.seatIndex;
            }
        }

        /// <summary>
        /// 登录SDK的回调
        /// </summary>
        /// <param name="objects"></param>
        public void OnSdkLoginSuccess(object[] objects)
        {
            // The whole SDK payload is kept so OnUpdateLoginCode can later replace its "code"
            // before logging in again.
            JsonData values = (JsonData)objects[0];
            loginSdkData = values;
            DebugTool.Log("MELDERIX.BasePlayerManager.OnSdkLoginSuccess,start connect to the game server! loginSdkData:" + loginSdkData.ToJson());
            LoginToServer();
        }

        /// <summary>
        /// Same argument layout as OnChangeSdkState; AddEvents routes "SDK_NTF_STATE_CHANGE" to
        /// that handler, not this one, and this version does nothing beyond the casts.
        /// </summary>
        public virtual void OnSdkChangeState(object[] objects)
        {
            string state = (string)objects[0];
            JsonData data = (JsonData)objects[1];
        }

        /// <summary>
        /// Called after each SDK login success and each login-code update; empty here, so any
        /// server login comes from an override.
        /// </summary>
        public virtual void LoginToServer()
        {
        }


        public void ExpireCode()
        {
            MelderixMGSDKBridge.ExpireCode();
        }


        /// <summary>
        /// The default seatIndex -1 is sent as-is, the same value BaseUI.OnJoin sends for its join
        /// notice.
        /// </summary>
        public void JoinGame(int seatIndex = -1)//加入游戏
        {
            var data = new JsonData();
            data["seatIndex"] = seatIndex;
            DebugTool.Log("MELDERIX.BasePlayerManager.JoinGame ...");
            MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_click_join_btn", data);
        }
    }
}
