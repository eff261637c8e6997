/*
 * Decides, for each lobby button click, whether the host app takes it over. Each click method runs
 * the same guard chain: it must be a mini game, baseCpp.MelderixMGSDK.GetViewConfig() must return
 * config, the button's key must exist and its "custom" flag must be true. Only then is the
 * matching "mg_common_self_click_*" notice sent, and the method returns true; any failed guard
 * returns false. CanChangeSeat reads "block_change_seat" the opposite way. OnJoinSeat combines the
 * own player's state from baseCpp.PlayerManager with the "lobby_players" config to change seat,
 * send a join notice or report a plain join.
 */
using LitJson;
using MELDERIX;
using MELDERIX.Util;
using System;
using UnityEngine;

namespace MELDERIX
{
    class BaseUI
    {
        /// <summary>
        /// No code in this class assigns it, so it must be set before any method runs or every
        /// GetViewConfig call throws.
        /// </summary>
        protected BaseCpp baseCpp;

        /// <summary>
        /// 点击取消准备按钮
        /// </summary>
        /// <returns></returns>
        public bool OnCancelReady()
        {
            // Outside a mini game, or with no config or no "cancel_ready_btn" entry, returns false
            // without notifying. The (bool) cast throws if "custom" holds a non-boolean JSON
            // value.
            if (!PlatformUtil.IsMiniGame())
            {
                return false;
            }
            JsonData gameConfigData = baseCpp.MelderixMGSDK.GetViewConfig();
            if (gameConfigData == null)
            {
                return false;
            }
            if (!gameConfigData.Keys.Contains("cancel_ready_btn"))
            {
                return false;
            }
            JsonData cancel_ready_btn = gameConfigData["cancel_ready_btn"];
            if (cancel_ready_btn != null && cancel_ready_btn.Keys.Contains("custom") && (bool)cancel_ready_btn["custom"])
            {
                var data1 = new JsonData();
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_click_cancel_ready_btn", data1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 点击加入按钮
        /// </summary>
        /// <returns></returns>
        public virtual bool OnJoin()
        {
            if (!PlatformUtil.IsMiniGame())
            {
                return false;
            }
            JsonData gameConfigData = baseCpp.MelderixMGSDK.GetViewConfig();
            if (gameConfigData == null)
            {
                return false;
            }
            if (!gameConfigData.Keys.Contains("join_btn"))
            {
                return false;
            }
            JsonData join_btn = gameConfigData["join_btn"];
            if (join_btn != null && join_btn.Keys.Contains("custom") && (bool)join_btn["custom"])
            {
                var data1 = new JsonData();
                // -1 is the same seat value PlayerManager.JoinGame sends by default.
                data1["seatIndex"] = -1;
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_click_join_btn", data1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 点击准备按钮
        /// </summary>
        /// <returns></returns>
        public virtual bool OnReday()
        {
            // Same guard chain as OnCancelReady, keyed on "ready_btn".
            if (!PlatformUtil.IsMiniGame())
            {
                return false;
            }
            JsonData gameConfigData = baseCpp.MelderixMGSDK.GetViewConfig();
            if (gameConfigData == null)
            {
                return false;
            }
            if (!gameConfigData.Keys.Contains("ready_btn"))
            {
                return false;
            }
            JsonData ready_btn = gameConfigData["ready_btn"];
            if (ready_btn != null && ready_btn.Keys.Contains("custom") && (bool)ready_btn["custom"])
            {
                var data1 = new JsonData();
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_click_ready_btn", data1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 点击取消加入
        /// </summary>
        /// <returns></returns>
        public virtual bool OnCancelJoin()
        {
            // Same guard chain, keyed on "cancel_join_btn".
            if (!PlatformUtil.IsMiniGame())
            {
                return false;
            }
            JsonData gameConfigData = baseCpp.MelderixMGSDK.GetViewConfig();
            if (gameConfigData == null)
            {
                return false;
            }
            if (!gameConfigData.Keys.Contains("cancel_join_btn"))
            {
                return false;
            }
            JsonData cancel_join_btn = gameConfigData["cancel_join_btn"];
            if (cancel_join_btn != null && cancel_join_btn.Keys.Contains("custom") && (bool)cancel_join_btn["custom"])
            {
                var data1 = new JsonData();
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_click_cancel_join_btn", data1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 点击开始游戏按钮
        /// </summary>
        /// <returns></returns>
        public virtual bool OnStart()
        {
            // Same guard chain, keyed on "start_btn".
            if (!PlatformUtil.IsMiniGame())
            {
                return false;
            }
            JsonData gameConfigData = baseCpp.MelderixMGSDK.GetViewConfig();
            if (gameConfigData == null)
            {
                return false;
            }
            if (!gameConfigData.Keys.Contains("start_btn"))
            {
                return false;
            }
            JsonData start_btn = gameConfigData["start_btn"];
            if (start_btn != null && start_btn.Keys.Contains("custom") && (bool)start_btn["custom"])
            {
                var data1 = new JsonData();
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_click_start_btn", data1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Defaults the opposite way from the click methods: seat changes are allowed outside a
        /// mini game or when config or the "block_change_seat" key is missing, and blocked only
        /// when its "custom" is true.
        /// </summary>
        public virtual bool CanChangeSeat()
        {
            if (!PlatformUtil.IsMiniGame())
            {
                return true;
            }
            JsonData gameConfigData = baseCpp.MelderixMGSDK.GetViewConfig();
            if (gameConfigData == null)
            {
                return true;
            }
            if (!gameConfigData.Keys.Contains("block_change_seat"))
            {
                return true;
            }
            JsonData block_change_seat = gameConfigData["block_change_seat"];
            if (block_change_seat != null && block_change_seat.Keys.Contains("custom") && (bool)block_change_seat["custom"])
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 点击某个座位进入  seatIndex == -1 表示不换位置
        /// </summary>
        /// <param name="seatIndex"></param>
        /// <returns>-1表示不能换座位   0 表示点击加入 1表示当前已经在其它座位  2 表示原始进入</returns>
        public virtual int OnJoinSeat(int seatIndex)
        {
            // Example traces: a negative seat returns -1 at once; an own player in state 4 skips
            // the CanChangeSeat check because it holds no seat. With "lobby_players" custom true,
            // a seated player gets ChangeSeat and 1, while an unseated one triggers a join notice
            // and 0. Without it, a seated player gets ChangeSeat and 1, while an unseated one gets
            // 2 and no notice.
            if (seatIndex < 0)
            {
                DebugTool.LogError("MELDERIX.BaseUI.OnJoinSeat seatIndex:" + seatIndex);
                return -1;
            }
            Player myplayerDatas = baseCpp.PlayerManager.GetSelfPlayerData();
            // The 0 default is never sent: ChangeSeat runs only in branches where the own player
            // exists and is not in state 4, and those set preSeatIndex from seatIndex.
            int preSeatIndex = 0;
            if (myplayerDatas != null)
            {
                if (myplayerDatas.state != 4)
                {
                    preSeatIndex = myplayerDatas.seatIndex;
                    if (!CanChangeSeat())
                    {
                        DebugTool.LogError("MELDERIX.BaseUI.OnJoinSeat can't change seat,seatIndex:" + seatIndex);
                        return -1;
                    }
                }
            }

            //判断是否能够点击坐下按钮
            JsonData item_list_info = baseCpp.GetViewConfigItem("lobby_players");

            // The same state-4 test decides seated versus unseated in both branches, so a player
            // kept after leaving mid-game is treated as joining, not changing seat.
            if (item_list_info != null && item_list_info.Keys.Contains("custom") && (bool)item_list_info["custom"])
            {
                if (myplayerDatas != null && myplayerDatas.state != 4)
                {
                    DebugTool.Log("MELDERIX.BaseUI.OnJoinSeat current seat is " + myplayerDatas.seatIndex + ",change seat！...1");
                    ChangeSeat(preSeatIndex, seatIndex);
                    return 1;
                }
                else
                {
                    var data1 = new JsonData();
                    data1["seatIndex"] = seatIndex;
                    MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_click_join_btn", data1);
                }
            }
            else
            {
                if (myplayerDatas != null)
                {
                    DebugTool.Log("MELDERIX.BaseUI.OnJoinSeat current state is " + myplayerDatas.state);
                }
                else
                {
                    DebugTool.Log("MELDERIX.BaseUI.OnJoinSeat myplayerDatas is null");
                }
                if (myplayerDatas != null && myplayerDatas.state != 4)
                {
                    DebugTool.Log("MELDERIX.BaseUI.OnJoinSeat current seat is " + myplayerDatas.seatIndex + ",change seat！...1");
                    ChangeSeat(preSeatIndex, seatIndex);
                    return 1;
                }
                else
                {
                    DebugTool.Log("MELDERIX.BaseUI.OnJoinSeat current seat is null,join！...2");
                    return 2;
                }
            }
            return 0;
        }

        /// <summary>
        /// 切换座位
        /// </summary>
        /// <param name="preSeatIndex"></param>
        /// <param name="currentSeatIndex"></param>
        public virtual void ChangeSeat(int preSeatIndex, int currentSeatIndex)
        {
            // Either index below 0 is logged and dropped, so no change-seat notice reaches the
            // app. Unlike the player-status calls in PlayerManager, this notice carries no
            // playerId.
            if (preSeatIndex < 0 || currentSeatIndex < 0)
            {
                DebugTool.LogError("MELDERIX.BaseUI.ChangeSeat error，preSeatIndex:" + preSeatIndex + "  currentSeatIndex:" + currentSeatIndex);
                return;
            }
            var data1 = new JsonData();
            data1["preSeatIndex"] = preSeatIndex;
            data1["currentSeatIndex"] = currentSeatIndex;
            MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_player_change_seat", data1);
            DebugTool.Log("MELDERIX.BaseUI.ChangeSeat preSeatIndex:" + preSeatIndex + "  currentSeatIndex:" + currentSeatIndex);
        }
    }
}
