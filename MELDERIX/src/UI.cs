/*
 * Offers the game's own UI its room actions, the settlement buttons, the loading report and
 * player-icon clicks, and turns them into RoomManager requests, protobuf messages or host
 * notifications.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
namespace MELDERIX
{
    /// <summary>
    /// Routes room actions from the host UI to RoomManager; callbacks are parked in callBackMap by
    /// action name while the base class decides whether it handles the action itself.
    /// </summary>
    class UI : BaseUI
    {
        /// <summary>
        /// Keys used are Join, Ready, CancelReady, CancelJoin and Start. PlayerManager passes Join,
        /// Ready, CancelReady and Start to CPP.UI.GetCallBack.
        /// </summary>
        public Dictionary<string, CallResultDelegate<BaseCallResult>> callBackMap = new Dictionary<string, CallResultDelegate<BaseCallResult>>();
        public UI(BaseCpp _baseCpp)
        {
            baseCpp = _baseCpp;
            callBackMap.Clear();
        }

        /// <summary>
        /// 退出准备
        /// </summary>
        public bool OnCancelReady(CallResultDelegate<BaseCallResult> callback = null)
        {
            //记录回调
            callBackMap["CancelReady"] = callback;
            // When the base declines, the request goes straight to RoomManager with the caller's
            // callback; the method returns false either way.
            if (!base.OnCancelReady())
            {
                //删除回调
                callBackMap.Remove("CancelReady");
                //调用SDK方法
                RoomManager.CancelReady(callback);
            }
            return false;
        }

        /// <summary>
        /// 加入游戏
        /// </summary>
        public bool OnJoin(CallResultDelegate<BaseCallResult> callback = null)
        {
            //记录回调
            callBackMap["Join"] = callback;
            // Direct joins use the same defaults as the host's join status: seat -1, team 1, not
            // random.
            if (!base.OnJoin())
            {
                //删除回调
                callBackMap.Remove("Join");
                //调用SDK方法
                RoomManager.Join(-1, 1, 0, callback);
            }
            return false;
        }

        /// <summary>
        /// 游戏中 表示我点击了继续游戏按钮举手我要玩下一局
        /// </summary>
        public bool OnReday(CallResultDelegate<BaseCallResult> callback = null)
        {
            //记录回调
            callBackMap["Ready"] = callback;
            // BackGame reaches this method with no callback, so a direct Ready then reports to
            // nobody.
            if (!base.OnReday())
            {
                //删除回调
                callBackMap.Remove("Ready");
                //调用SDK方法
                RoomManager.Ready(callback);
            }
            return false;
        }

        /// <summary>
        /// 退出焦点
        /// </summary>
        public bool OnCancelJoin(CallResultDelegate<BaseCallResult> callback = null)
        {
            //记录回调
            callBackMap["CancelJoin"] = callback;
            // Unlike the other actions, a declined cancel goes through PlayerExit rather than a
            // single RoomManager call.
            if (!base.OnCancelJoin())
            {
                //删除回调
                callBackMap.Remove("CancelJoin");
                //调用SDK方法
                PlayerExit(callback);
            }
            return false;
        }

        /// <summary>
        /// 玩家退出处理
        /// </summary>
        private void PlayerExit(CallResultDelegate<BaseCallResult> callback = null)
        {
            //是否摁过准备
            Player mySelfData = ((CPP)baseCpp).PlayerManager.GetSelfPlayerData();
            if (mySelfData == null)
            {
                // No own data means no ready to cancel, so the room is left directly.
                RoomManager.Exit(callback);
                return;
            }

            // With state 0 the room is left at once. Any other state cancels readiness first and
            // exits only if that returns resultCode 0; otherwise the caller gets the cancel's
            // resultCode.
            if (mySelfData.state == 0)
            {
                //退出房间
                RoomManager.Exit(callback);
            }
            else
            {
                //退出准备
                RoomManager.CancelReady((BaseCallResult result) =>
                {
                    if (result.resultCode == 0)
                    {
                        //退出房间
                        RoomManager.Exit(callback);
                    }
                    else if (callback != null)
                    {
                        BaseCallResult baseCallResult = new BaseCallResult();
                        baseCallResult.resultCode = result.resultCode;
                        callback(baseCallResult);
                    }
                });
            }
        }

        /// <summary>
        /// 开始游戏
        /// </summary>
        public bool OnStart(CallResultDelegate<BaseCallResult> callback = null)
        {
            //记录回调
            callBackMap["Start"] = callback;
            //调用sdk
            if (!base.OnStart())
            {
                //删除回调
                callBackMap.Remove("Start");
                //调用SDK方法
                RoomManager.GameStart("", "", callback);
            }
            return false;
        }

        /// <summary>
        /// 请求切换座位
        /// </summary>
        /// <param name="seatIndex">座位位置</param>
        public int OnJoinSeat(int seatIndex, CallResultDelegate<BaseCallResult> callback = null)
        {
            // The base answer picks the request: 1 changes seat, above 1 joins at that seat with
            // team 1, and 0 or below answers resultCode 0 at once without a request. The method
            // itself always returns 0.
            DebugTool.Log("MELDERIX.CPP.UI.OnJoinSeat 0..." + seatIndex);
            int result = base.OnJoinSeat(seatIndex);
            DebugTool.Log("MELDERIX.CPP.UI.OnJoinSeat 1..." + result);
            if (result == 1)
            {
                RoomManager.ChangeSeat(seatIndex, callback);
            }
            else if (result > 0)
            {
                RoomManager.Join(seatIndex, 1, 0, callback);
            }
            else
            {
                BaseCallResult callResult = new BaseCallResult();
                callResult.resultCode = 0;
                if (callback != null) callback(callResult);
            }
            return 0;
        }

        public void RequestLoadingGameCompile(CallResultDelegate<BaseCallResult> callback = null)
        {
            LoadedAPI sdkData = new LoadedAPI();
            // Sends the Loaded message and copies the reply code into a BaseCallResult; with no
            // callback the reply is still consumed by NetManager.
            NetManager.Instance.Request(NetManager.Instance.GetCmdId("MELDERIX.Loaded"), sdkData, (object obj) =>
            {
                LoadedReply ret = (LoadedReply)obj;
                if (callback != null)
                {
                    BaseCallResult result = new BaseCallResult();
                    result.resultCode = ret.resultCode;
                    callback(result);
                }
            });
        }

        public bool CloseGame()
        {
            // Returns true only when the view config enables the close button, after the click has
            // been forwarded to the host.
            if (CPP.Instance.CheckViewConfigStatus("game_settle_close_btn"))
            {
                JsonData sdkData = new JsonData();
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_click_game_settle_close_btn", sdkData, null);
                return true;
            }
            return false;
        }

        public bool BackGame()
        {
            // Without the again-button config, the game asks to be ready again itself, with no
            // callback, and returns false.
            if (CPP.Instance.CheckViewConfigStatus("game_settle_again_btn"))
            {
                JsonData sdkData = new JsonData();
                MelderixMGSDKBridge.NotifyAppChangeGameStatus("mg_common_self_click_game_settle_again_btn", sdkData, null);
                return true;
            }
            else
            {
                OnReday();
            }
            return false;
        }

        //移除玩家
        //@param seatIndex 座位ID
        public void Kickout(int seatIndex = 1, CallResultDelegate<BaseCallResult> callBack = null)
        {
            RoomManager.Kickout(seatIndex, callBack);
        }

        //解散队伍
        public void Disband(CallResultDelegate<BaseCallResult> callBack = null)
        {
            RoomManager.Disband(callBack);
        }

        public void ClickPlayerHeadImage(string playerId)
        {
            JsonData sdkData = new JsonData();
            // The uid goes to the host both in the payload and as the player argument.
            sdkData["uid"] = playerId;
            MelderixMGSDKBridge.NotifyAppChangePlayerStatus("mg_common_self_click_game_player_icon", sdkData,playerId);
        }
    }
}
