/*
 * Connects native-side room messages to the avatar room scene, mostly by passing their JSON
 * payloads on to GameRoomMgr. Init prepares the background and manager, registers four listeners
 * and asks for basic room data. When "GameRoomInitFinishCallBack" arrives, RoomInitFinish
 * registers the remaining room events and requests every seat's info. Role clicks go the other
 * way: they are sent out as "dummy_click_seat" messages. Update drives input and the manager every
 * frame, and Dispose unregisters all eighteen listeners before tearing down the background and the
 * manager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;

namespace Avatar
{
    public class GameRoom : BaseView
    {
        /// <summary>
        /// Starts true and is cleared on the first init-finish callback, so AddEvent and the seat
        /// request run only once per instance. A repeated callback would otherwise register every
        /// listener a second time.
        /// </summary>
        private bool isAddEvent = true;
        public override void Init()
        {
            VideoMgr.Instance.SetInitBackGround();

            MelderixMgr.Instance.UpdateLoadingProgress(ProgressUtil.EnterGameRoom);
            GameRoomMgr.Instance.Init();
            // The seat-info listener is registered here, before any request for it is sent. Seat
            // info is requested only later, from RoomInitFinish or OnResumeGame.
            EventMgr.Instance.AddListener("dummy_load_all_seats_info", DummyLoadAllSeatsInfo);
            // DummyRoomData serves both this initial basic-data reply and the later
            // "dummy_update_voice_room_data" updates.
            EventMgr.Instance.AddListener("dummy_voice_room_basic_data", DummyRoomData);
            EventMgr.Instance.AddListener("mg_gameviewinfo_callback", GameViewInfoCallBack);
            EventMgr.Instance.AddListener("GameRoomInitFinishCallBack", RoomInitFinish);
            // Sent after the listeners above are registered, so the basic-data reply has a handler
            // when it arrives.
            MelderixMgr.Instance.SendNativeMessage("dummy_voice_room_basic_data", null);
        }
        private void RoomInitFinish(string strName, object udata)
        { 
            // Only the first call does any work; later calls fall through without logging.
            if (true == isAddEvent)
            {
                DebugMgr.Instance.Log("RoomInitFinish 1", "AVATAR");
                isAddEvent = false;
                AddEvent();
                // The full seat list is requested only after the room-event listeners exist, so
                // seat updates that follow have handlers.
                MelderixMgr.Instance.SendNativeMessage("dummy_load_all_seats_info", null);
            }
        }


        private void AddEvent()
        { 
            EventMgr.Instance.AddListener("dummy_change_seat", DummyChangeSeat);
            EventMgr.Instance.AddListener("RoleClickEvent", RoleClickEvent);
            EventMgr.Instance.AddListener("dummy_start_pk", DummyPkTeam);
            EventMgr.Instance.AddListener("dummy_update_heart_values", DummyUpdateHeartValues);
            EventMgr.Instance.AddListener("dummy_end_pk", DummyEndPk);
            EventMgr.Instance.AddListener("dummy_do_action", DummyDoAction);
            EventMgr.Instance.AddListener("dummy_seat_gift_animation", DummySeatGiftAnimation);
            EventMgr.Instance.AddListener("dummy_play_emoticon", DummyPlayEmoticon);
            EventMgr.Instance.AddListener("dummy_update_voice_room_data", DummyRoomData);
            EventMgr.Instance.AddListener("dummy_show_guide", DummyShowGuide);
            EventMgr.Instance.AddListener("dummy_talk", DummyTalk);
            EventMgr.Instance.AddListener("OnResumeGame", OnResumeGame);
            EventMgr.Instance.AddListener("dummy_seat_interaction", DummySeatInteraction);
            EventMgr.Instance.AddListener("RoleLongClickEvent", RoleLongClickEvent);
        }
        private void RemoveEvent()
        {
            EventMgr.Instance.RemoveListener("dummy_load_all_seats_info", DummyLoadAllSeatsInfo);
            EventMgr.Instance.RemoveListener("dummy_change_seat", DummyChangeSeat);
            EventMgr.Instance.RemoveListener("RoleClickEvent", RoleClickEvent);
            EventMgr.Instance.RemoveListener("dummy_start_pk", DummyPkTeam);
            EventMgr.Instance.RemoveListener("dummy_update_heart_values", DummyUpdateHeartValues);
            EventMgr.Instance.RemoveListener("dummy_end_pk", DummyEndPk);
            EventMgr.Instance.RemoveListener("dummy_do_action", DummyDoAction);
            EventMgr.Instance.RemoveListener("dummy_seat_gift_animation", DummySeatGiftAnimation);
            EventMgr.Instance.RemoveListener("dummy_play_emoticon", DummyPlayEmoticon);
            EventMgr.Instance.RemoveListener("dummy_voice_room_basic_data", DummyRoomData);
            EventMgr.Instance.RemoveListener("dummy_update_voice_room_data", DummyRoomData);
            EventMgr.Instance.RemoveListener("dummy_show_guide", DummyShowGuide);
            EventMgr.Instance.RemoveListener("mg_gameviewinfo_callback", GameViewInfoCallBack);
            EventMgr.Instance.RemoveListener("dummy_talk", DummyTalk);
            EventMgr.Instance.RemoveListener("OnResumeGame", OnResumeGame);
            EventMgr.Instance.RemoveListener("GameRoomInitFinishCallBack", RoomInitFinish);
            EventMgr.Instance.RemoveListener("dummy_seat_interaction", DummySeatInteraction);
            EventMgr.Instance.RemoveListener("RoleLongClickEvent", RoleLongClickEvent);
        }

        private void OnResumeGame(string eventName, object data)
        {
            DebugMgr.Instance.Log("GameRoom OnResumeGame =>", "AVATAR");
            // Seat info is requested twice on resume: once right away, and again 0.5 seconds later
            // through the SendLoadSeatsInfo coroutine.
            MelderixMgr.Instance.SendNativeMessage("dummy_load_all_seats_info", null);

            Framework.CoroutineHelper.instance.DoFunc("SendLoadSeatsInfo", SendLoadSeatsInfo(), false);

        }
        
        /// <summary>
        /// Coroutine started from OnResumeGame under the name "SendLoadSeatsInfo"; it waits half a
        /// second and then repeats the seat-info request.
        /// </summary>
        IEnumerator SendLoadSeatsInfo()
        {
            yield return new WaitForSeconds(0.5f);
            MelderixMgr.Instance.SendNativeMessage("dummy_load_all_seats_info", null);
        }
        private void DummyTalk(string eventName, object udata)
        {
            JsonData data = udata as JsonData;
            GameRoomMgr.Instance.DummyTalkSpine(data);
        }
        /// <summary>
        /// The channel's area configuration is applied before GameRoomMgr.SetGameView runs, so the
        /// view is set up after that configuration.
        /// </summary>
        private void GameViewInfoCallBack(string eventName, object udata)
        {
            DebugMgr.Instance.Log("GameViewInfoCallBack=>", "AVATAR");
            ChannelMgr.Instance.SetSafeAreaConfig();
            GameRoomMgr.Instance.SetGameView();
        }
        private void DummyShowGuide(string eventName, object udata)
        {
            DebugMgr.Instance.Log("DummyShowGuide=>", "AVATAR");
            JsonData data = udata as JsonData;
            GameRoomMgr.Instance.DummyShowGuide(data);
        }
        private void DummyPlayEmoticon(string eventName, object udata)
        {
            DebugMgr.Instance.Log("DummyPlayEmoticon=>", "AVATAR");
            JsonData data = udata as JsonData;
            GameRoomMgr.Instance.DummyPlayEmoticon(data);
        }

        /// <summary>
        /// Handles both basic and updated room data. A missing key leaves its background name as an
        /// empty string.
        /// </summary>
        private void DummyRoomData(string eventName, object udata)
        {
            DebugMgr.Instance.Log("DummyRoomData=>", "AVATAR");
            JsonData data = udata as JsonData;
            string normal_bg = "";
            string dynamic_bg = "";
            
            if(data.Keys.Contains("normal_bg"))
            {
                normal_bg = data["normal_bg"].ToString();
            }
            if (data.Keys.Contains("dynamic_bg"))
            {
                dynamic_bg = data["dynamic_bg"].ToString();
            }
            
            DebugMgr.Instance.Log("normal_bg " + normal_bg, "AVATAR");
            // The dynamic background is checked only inside the callback of SetBackGround. For
            // example, {"normal_bg":"","dynamic_bg":"v"} sets no background and plays no video.
            // {"normal_bg":"a","dynamic_bg":""} shows the image "a" without a video.
            if(!string.IsNullOrEmpty(normal_bg))
            {
                // The image is shown, and any video started, only once VideoMgr invokes this
                // callback. The final argument "background2" is passed to SetBackGround unchanged.
                VideoMgr.Instance.SetBackGround(normal_bg, () =>
                {
                    VideoMgr.Instance.ShowBackgroundImage(true);
                    if (!string.IsNullOrEmpty(dynamic_bg))
                    {
                        DebugMgr.Instance.Log("dynamic_bg " + dynamic_bg, "AVATAR");
                        VideoMgr.Instance.PlayVideo(dynamic_bg);
                    }
                }, "background2");
            }
            
            DebugMgr.Instance.Log("DummyRoomData=>2", "AVATAR");
        }
        
        private void DummySeatGiftAnimation(string eventName, object udata)
        {
            JsonData data = udata as JsonData;
            DebugMgr.Instance.Log("DummySeatGiftAnimation => " + data.ToJson(), "AVATAR");
            GameRoomMgr.Instance.DummySeatGiftAnimation(data);
        }
        private void DummyDoAction(string eventName, object udata)
        {
            JsonData data = udata as JsonData;
            DebugMgr.Instance.Log("DummyDoAction " + data.ToJson(), "AVATAR");
            GameRoomMgr.Instance.DummyDoAction(data);
        }
        /// <summary>
        /// The payload is ignored; ending a PK needs no data here.
        /// </summary>
        private void DummyEndPk(string eventName, object udata)
        {
            DebugMgr.Instance.Log("DummyEndPk ", "AVATAR");
            GameRoomMgr.Instance.DummyEndPk();
        }
        /// <summary>
        /// Heart values are forwarded unchanged to GameRoomMgr.SetRoleHeart.
        /// </summary>
        private void DummyUpdateHeartValues(string eventName, object udata)
        {
            JsonData data = udata as JsonData;
            DebugMgr.Instance.Log("DummyUpdateHeartValues " + data.ToJson(), "AVATAR");
            GameRoomMgr.Instance.SetRoleHeart(data);
        }
        /// <summary>
        /// A "dummy_start_pk" message assigns camps to roles through SetRoleCamp.
        /// </summary>
        private void DummyPkTeam(string eventName, object udata)
        {
            JsonData data = udata as JsonData;
            DebugMgr.Instance.Log("DummyPkTeam " + data.ToJson(), "AVATAR");
            GameRoomMgr.Instance.SetRoleCamp(data);
        }
        /// <summary>
        /// One outgoing JSON object reused by every role click. It is created on the first click
        /// and cleared before each send, so it carries only "click_position".
        /// </summary>
        JsonData sendjson;
        private void RoleClickEvent(string eventName, object udata)
        {
            // Clicks are dropped while GameRoomMgr reports that its initial panel refresh is in
            // progress, so no seat click is sent during that time.
            if (GameRoomMgr.Instance.GetIsInitRefreshPanel())
                return;

            JsonData data = udata as JsonData;
            // The payload must contain a "role" key. Its string form is sent back as the clicked
            // seat position.
            string role = data["role"].ToString();
            if (sendjson == null) sendjson = new JsonData();
            sendjson.Clear();
            sendjson["click_position"] = role;

            DebugMgr.Instance.Log("RoleClickEvent=>" + sendjson.ToJson(), "AVATAR");
            MelderixMgr.Instance.SendNativeMessage("dummy_click_seat", sendjson);
        }

        /// <summary>
        /// Updates a single seat through SetUserDataByIndex. DummyLoadAllSeatsInfo, by contrast,
        /// replaces all seats through SetUserData.
        /// </summary>
        private void DummyChangeSeat(string eventName, object udata)
        {
            JsonData data = udata as JsonData;
            DebugMgr.Instance.Log("DummyChangeSeat " + data.ToJson(), "AVATAR");
            GameRoomMgr.Instance.SetUserDataByIndex(data);
        }
        private void DummyLoadAllSeatsInfo(string eventName, object udata)
        {
            JsonData data = udata as JsonData;
            DebugMgr.Instance.Log("DummyLoadAllSeatsInfo " + data.ToJson(), "AVATAR");
            GameRoomMgr.Instance.SetUserData(data);
        }
        /// <summary>
        /// Long clicks stay local: they go straight to GameRoomMgr.RoleLongClick, with no refresh
        /// check and no native message.
        /// </summary>
        private void RoleLongClickEvent(string eventName, object udata)
        {
            JsonData data = udata as JsonData;
            string role = data["role"].ToString();
            GameRoomMgr.Instance.RoleLongClick(role);
        }
        private void DummySeatInteraction(string eventName, object udata)
        {
            JsonData data = udata as JsonData;
            GameRoomMgr.Instance.DummySeatInteraction(data);
        }
        /// <summary>
        /// Each frame, pending role input is handled first, then the manager updates, so the
        /// manager sees any click handled in this frame.
        /// </summary>
        public override void Update()
        { 
            InputMgr.Instance.HandleRoleClickEvent();
            GameRoomMgr.Instance.Update();
        }

        /// <summary>
        /// Listeners are removed before the background is hidden and GameRoomMgr is disposed. After
        /// that, incoming messages no longer reach the manager through this view.
        /// </summary>
        public override void Dispose()
        {
            RemoveEvent();
            VideoMgr.Instance.ShowBackgroundImage(false);
            GameRoomMgr.Instance.Dispose();
        }
    }
}
