/*
 * Host messages come in through a callback that Init installs on MelderixMgr, and ChannelEvent
 * emits each state on EventMgr under the same name with the data unchanged. The class also keeps
 * view state. The static safe-area sizes are pulled from MelderixMgr by SetSafeAreaConfig. The
 * native aspect, colour and profile type are pushed back by EventMgr listeners that
 * ProfileSceneInit registers and Dispose removes. Resource URLs are built from the base chosen by
 * SetUpdateUrl, a platform folder, a version and a file name, so SetInitData should run before any
 * URL is built. Init must run before messages can arrive.
 */
using LitJson;
using System;
using UnityEngine;

using Debug = UnityEngine.Debug;
namespace Avatar
{
    /// <summary>
    /// Forwards native host messages to EventMgr under the same event name, holds the safe area and
    /// native view size, and builds resource update URLs.
    /// </summary>
    public class ChannelMgr : Singleton<ChannelMgr>
    {
        /// <summary>
        /// Static, so every instance shares it, and each SetSafeAreaConfig call replaces it with
        /// the latest result, including null.
        /// </summary>
        private static JsonData safeAreaConfig;
        
        // 服务器资源更新的Url
        string _testUpdateBaseUrl = "https://static.example/test/resources/1.0.0.1"; 
        /// <summary>
        /// This field is overwritten by SetUpdateUrl, and UpdateBaseUrl reads it at call time, so a
        /// URL built before SetUpdateUrl runs uses the production base.
        /// </summary>
        string _updateBaseUrl = "https://static.example/prod/resources/1.0.0.1";
        /// <summary>
        /// Kept only as the value that SetUpdateUrl copies into _serverResVersionUrl in net-debug
        /// mode.
        /// </summary>
        string _testServerResVersionUrl = "https://static.example/test/resources/app/clientResVersion.txt";
        string _serverResVersionUrl = "https://static.example/prod/resources/app/clientResVersion.txt";

        /// <summary>
        /// These properties are read-only outside the class. Their values change only through
        /// SetUpdateUrl.
        /// </summary>
        public string UpdateBaseUrl { get => _updateBaseUrl;  }
        public string ServerResVersionUrl { get => _serverResVersionUrl; }

        /// <summary>
        /// Guards the "dummy_scene" case of ChannelEvent. Init resets it, and nothing else does.
        /// </summary>
        bool isDummySceneEmit = false;

        /// <summary>
        /// An aspect of 0 means no size has been applied yet. Only an iOS native_view_size reply
        /// with both sizes positive replaces these three values.
        /// </summary>
        float _nativeViewAspect = 0f; //客户端设置的分辨率的宽高比
        float _nativeViewWidth = 0f;  //客户端设置的的分辨率宽
        float _nativeViewHeight = 0f; //客户端设置的的分辨率高
        /// <summary>
        /// Stored as the raw string taken from the "bg_color" message, and its format is not
        /// checked.
        /// </summary>
        string _nativeViewColor = "FFFFFF";
        /// <summary>
        /// Holds "0" until a native_view_size message carries "profile_type", then holds that
        /// value's ToString text.
        /// </summary>
        string _nativeViewType = "0";

        public float NativeViewAspect { get => _nativeViewAspect; }
        public float NativeViewWidth { get => _nativeViewWidth; }
        public float NativeViewHeight { get => _nativeViewHeight; }
        public string NativeViewColor { get => _nativeViewColor; }

        public string NativeViewType { get => _nativeViewType; }

        /// <summary>
        /// Static and shared. SetSafeAreaConfig writes them after truncating to int, and they stay
        /// 0 until a config with the matching key has been parsed.
        /// </summary>
        public static int ViewWidth;
        public static int ViewHeight;
        public static int OffsetLeft;
        public static int OffsetTop;
        public static int OffsetRight;
        public static int OffsetBottom;
        public void Init()
        {
            Singleton<DebugMgr>.Instance.Log("ChannelMgr Init", "AVATAR");
            // This is an assignment, not +=, so it replaces any callback already set. Dispose
            // clears it by setting null.
            Singleton<MelderixMgr>.Instance.ChannelEvent = this.ChannelEvent;
            // Clearing the flag lets the next "dummy_scene" message through once more.
            isDummySceneEmit = false;
        }

        public void ProfileSceneInit()
        {
            // The background-colour and view-size handshake is only registered on app versions
            // 10600 and above. Dispose uses the same check so that it removes exactly what was
            // added.
            if (IsHigherTargetVersion("10600"))
            {
                // These listeners only take effect after this call. Until then, the matching
                // messages are still emitted on EventMgr but nothing here updates the stored
                // colour or size.
                Singleton<EventMgr>.Instance.AddListener("avatar_bg_color", this.SetNativeViewColor);
                Singleton<EventMgr>.Instance.AddListener("native_view_size", this.SetNativeViewSize);
                // The listener is registered before the request is sent, so a reply that arrives
                // straight away is not lost.
                Singleton<MelderixMgr>.Instance.SendNativeMessage("native_view_size");
            }
        }

        public void SetInitData()
        {
            // The base URL is settled first. ProfileSceneInit does not depend on it.
            SetUpdateUrl();
            ProfileSceneInit();
        }

        public void SetUpdateUrl()
        {
            Singleton<DebugMgr>.Instance.Log("IsNetDebug:" + Singleton<GameMgr>.Instance.IsNetDebug, "AVATAR");
            // Only the string "1" switches to the test endpoints, and nothing switches them back,
            // so the switch lasts for the life of this instance.
            if (Singleton<GameMgr>.Instance.IsNetDebug.Equals("1"))
            {
                _updateBaseUrl = _testUpdateBaseUrl;
                _serverResVersionUrl = _testServerResVersionUrl;
            }
            
        }

        /// <summary>
        /// MelderixMgr calls this through the delegate set in Init. States are matched exactly and
        /// case-sensitively, and data is passed on by reference without any checks.
        /// </summary>
        public void ChannelEvent(string state, JsonData data)
        {
            // States that are not listed are dropped without any notice. A new native message
            // needs its own case here before any listener can receive it.
            switch (state)
            {
                // 配置初始化
                case "config":
                    Singleton<EventMgr>.Instance.Emit("config", data);
                    break;
                // 摄像机镜头切换
                case "shot_cut_dummy":
                    //镜头转换
                    Singleton<EventMgr>.Instance.Emit("shot_cut_dummy", data);
                    break;
                // 用户基础信息
                case "user_dummy_info":
                    Singleton<EventMgr>.Instance.Emit("user_dummy_info", data);
                    break;
                 case "switch_category":
                    Singleton<EventMgr>.Instance.Emit("switch_category", data);
                    break;
                 case "dummy_do_action":
                    Singleton<EventMgr>.Instance.Emit("dummy_do_action", data);
                    break;
                // When ProfileSceneInit has registered it, this emission reaches
                // SetNativeViewColor.
                case "avatar_bg_color":
                    Singleton<EventMgr>.Instance.Emit("avatar_bg_color", data);
                    break;
                case "request_rank_info":
                    Singleton<EventMgr>.Instance.Emit("request_rank_info", data);
                    break;
                case "change_background":      // 场景切换
                    Singleton<EventMgr>.Instance.Emit("change_background", data);
                    break;
                case "switch_dummy_type":   //角色依赖关系切换
                    Singleton<EventMgr>.Instance.Emit("switch_dummy_type", data);
                    break;
                case "play_video_by_url":   // 使用无界面sdk的视频，在UI层加载随机背景
                    Singleton<EventMgr>.Instance.Emit("play_video_by_url", data);
                    break;
                 case "dummy_change_seat":
                    Singleton<EventMgr>.Instance.Emit("dummy_change_seat", data);
                    break;
                case "dummy_switch_pose":
                    Singleton<EventMgr>.Instance.Emit("dummy_switch_pose", data);
                    break;
                case "custom_appearance":
                    Singleton<EventMgr>.Instance.Emit("custom_appearance", data);
                    break;
                case "play_stage_effect":
                    Singleton<EventMgr>.Instance.Emit("play_stage_effect", data);
                    break;
                case "leave_room":
                    Singleton<EventMgr>.Instance.Emit("leave_room", data);
                    break;
                case "save_dummy":
                    Singleton<EventMgr>.Instance.Emit("save_dummy", data);
                    break;
                case "dummy_talk":
                    Singleton<EventMgr>.Instance.Emit("dummy_talk", data);
                    break;
                case "show_gift_description":
                    Singleton<EventMgr>.Instance.Emit("show_gift_description", data);
                    break;
                case "screen_shot_file_path":
                    Singleton<EventMgr>.Instance.Emit("screen_shot_file_path", data);
                    break;
                case "dummy_get_preload_info":
                    Singleton<EventMgr>.Instance.Emit("dummy_get_preload_info", data);
                    break;
                case "dummy_seat_interaction":
                    Singleton<EventMgr>.Instance.Emit("dummy_seat_interaction", data);
                    break;
                case "save2dtexture":
                    Singleton<EventMgr>.Instance.Emit("save2dtexture", data);
                    break;
                case "loadsceneasyn":
                    Singleton<EventMgr>.Instance.Emit("loadsceneasyn", data);
                    break;
                case "create_dummy":
                    Singleton<EventMgr>.Instance.Emit("create_dummy", data);
                        break;
                case "playroleanim":
                    Singleton<EventMgr>.Instance.Emit("playroleanim", data);
                    break;
                case "playanim":
                    Singleton<EventMgr>.Instance.Emit("playanim", data);
                    break;
                case "refresh_avatar":
                    Singleton<EventMgr>.Instance.Emit("refresh_avatar", data);
                    break;
                case "dummy_end_pk":
                    Singleton<EventMgr>.Instance.Emit("dummy_end_pk", data);
                    break;
                case "take_microphone":
                    Singleton<EventMgr>.Instance.Emit("take_microphone",data);
                    break;
                case "pass_microphone":
                    Singleton<EventMgr>.Instance.Emit("pass_microphone",data);
                    break;
                case "room_user_info":
                    Singleton<EventMgr>.Instance.Emit("room_user_info",data);
                    break;
                case "dummy_start_pk":
                    Singleton<EventMgr>.Instance.Emit("dummy_start_pk",data);
                    break;
                // Unlike the other cases, this one has extra logic in addition to forwarding.
                case "dummy_scene":
                    // "dummy_scene" is forwarded only once per Init, and repeats are swallowed
                    // until Init clears the flag again.
                    if (isDummySceneEmit == false)
                    {
                        // The flag is set before Emit, so a listener that sends "dummy_scene" back
                        // into ChannelEvent during the emit is already swallowed.
                        isDummySceneEmit = true;
                        Singleton<DebugMgr>.Instance.Log("DUMMY_SCENE", "AVATAR");
                        Singleton<EventMgr>.Instance.Emit("dummy_scene",data);
                    }
                    break;
                case "reset_dummy":
                    Singleton<EventMgr>.Instance.Emit("reset_dummy",data);
                    break;
                case "dummy_state":
                    Singleton<EventMgr>.Instance.Emit("dummy_state",data);
                    break;
                 case "dummy_load_all_seats_info":
                    Singleton<EventMgr>.Instance.Emit("dummy_load_all_seats_info",data);
                    break;
                case "dummy_update_heart_values":
                    Singleton<EventMgr>.Instance.Emit("dummy_update_heart_values",data);
                    break;
                case "dummy_seat_gift_animation":
                    Singleton<EventMgr>.Instance.Emit("dummy_seat_gift_animation",data);
                    break;
                case "ktv_update_dummy_bg_color":
                    Singleton<EventMgr>.Instance.Emit("ktv_update_dummy_bg_color",data);
                    break;
                case "dummy_play_emoticon":
                    Singleton<EventMgr>.Instance.Emit("dummy_play_emoticon",data);
                    break;
                case "dummy_show_guide":
                    Singleton<EventMgr>.Instance.Emit("dummy_show_guide",data);
                    break;
                case "avatar_singing":
                    Singleton<EventMgr>.Instance.Emit("avatar_singing",data);
                    break;
                // This is the reply path for the request sent in ProfileSceneInit. It reaches
                // SetNativeViewSize only when that listener is registered.
                case "native_view_size":
                    Singleton<EventMgr>.Instance.Emit("native_view_size",data);
                    break;
                case "selected_resource_items":
                    Singleton<EventMgr>.Instance.Emit("selected_resource_items",data);
                    break;
                case "selected_resource_color":
                    Singleton<EventMgr>.Instance.Emit("selected_resource_color",data);
                    break;
                case "dummy_switch_avatar":
                    Singleton<EventMgr>.Instance.Emit("dummy_switch_avatar", data);
                    break;
                case "dummy_update_voice_room_data":
                    Singleton<EventMgr>.Instance.Emit("dummy_update_voice_room_data", data);
                    break;
                case "dummy_voice_room_basic_data":
                    Singleton<EventMgr>.Instance.Emit("dummy_voice_room_basic_data", data);
                    break;
                case "playroleanimbyframe":
                    Singleton<EventMgr>.Instance.Emit("playroleanimbyframe", data);
                    break;
            }
        }

        /// <summary>
        /// 设置安全区
        /// </summary>
        public void SetSafeAreaConfig()
        {
            Singleton<DebugMgr>.Instance.Log("SetSafeAreaConfig =>1", "AVATAR");
            // The static field is overwritten even when the result is null, so the previous config
            // is lost while the sizes keep their values.
            safeAreaConfig = Singleton<MelderixMgr>.Instance.GetSafeAreaConfig();
            // A failed view info request gives null; the sizes keep their earlier values.
            if (safeAreaConfig == null) return;
            
            Singleton<DebugMgr>.Instance.Log("SetSafeAreaConfig =>2", "AVATAR");
            Singleton<DebugMgr>.Instance.Log("SetSafeAreaConfig:" + safeAreaConfig.ToJson(), "AVATAR");
            
            // Each block runs only if its key is present, so the static fields keep their earlier
            // values, 0 by default, when a key is missing. Double.Parse throws if a present value
            // is not numeric.
            if (safeAreaConfig.Keys.Contains("view_size"))
            {
                var view_size = safeAreaConfig["view_size"];
                Singleton<DebugMgr>.Instance.Log("int.Parse 10", "AVATAR");
                // The JSON number is turned into text and parsed again, so a value such as 1170.5
                // passes through as a double before it is truncated.
                double width = Double.Parse(view_size["width"].ToString());
                double height = Double.Parse(view_size["height"].ToString());
                // The cast drops the fraction, so a width of 1170.6 becomes 1170.
                ViewWidth = (int)width;
                ViewHeight = (int)height;
                Singleton<DebugMgr>.Instance.Log(string.Format("width:{0},height:{1}", ViewWidth, ViewHeight), "AVATAR");
            }

            if (safeAreaConfig.Keys.Contains("view_game_rect"))
            {
                var view_game_rect = safeAreaConfig["view_game_rect"];
                Singleton<DebugMgr>.Instance.Log("int.Parse 12", "AVATAR");
                double left = Double.Parse(view_game_rect["left"].ToString());
                double top = Double.Parse(view_game_rect["top"].ToString());
                double right = Double.Parse(view_game_rect["right"].ToString());
                double bottom = Double.Parse(view_game_rect["bottom"].ToString());

                // Math.Truncate rounds toward zero, so 44.9 gives 44 and -2.7 gives -2. The
                // following cast then cannot lose any further fraction.
                OffsetLeft = (int)Math.Truncate(left);
                OffsetTop = (int)Math.Truncate(top);
                OffsetRight = (int)Math.Truncate(right);
                OffsetBottom = (int)Math.Truncate(bottom);
                Singleton<DebugMgr>.Instance.Log(string.Format("left:{0},right:{1}", OffsetLeft, OffsetRight), "AVATAR");
                Singleton<DebugMgr>.Instance.Log(string.Format("top:{0},bottom:{1}", OffsetTop, OffsetBottom), "AVATAR");
            }
        }

        public string GetServerAssetsVersion(string url)
        {
            string localResVersion = "";

            string[] localStrs = url.Split(new char[] { '/' });
            // A URL with fewer than 8 elements logs an error and returns the fixed string "100"
            // rather than throwing.
            if (localStrs.Length < 8)
            {
                Singleton<DebugMgr>.Instance.LogError("ServerAssetsUrl Error:" + url, "SCRIPT ERROR");
                return "100";
            }

            localResVersion = localStrs[7];
            Singleton<DebugMgr>.Instance.Log("GetServerAssetsVersion:" + localResVersion, "AVATAR");
            return localResVersion;
        }

        public string GetUpdateUrl(string version,string fileName)
        {
            // Produces Base/platform/version/assetbundles/fileName. Path.Combine restarts the path
            // at any rooted segment, and on platforms other than Android or iOS the platform part
            // is empty.
            string[] path = new string[] { UpdateBaseUrl, GetRuntimePlatform(), version, "assetbundles", fileName };
            // Path.Combine skips zero-length segments, so an empty platform name leaves no doubled
            // separator. It joins with the platform directory separator, which is '/' on Android
            // and iOS.
            return System.IO.Path.Combine(path);
        }
        /// <summary>
        /// Uses the same layout as GetUpdateUrl but without the "assetbundles" folder, giving
        /// Base/platform/version/fileName.
        /// </summary>
        public string GetUpdateConfigUrl(string version, string fileName)
        {
            string[] path = new string[] { UpdateBaseUrl, GetRuntimePlatform(), version, fileName };
            return System.IO.Path.Combine(path);
        }

        private string GetRuntimePlatform()
        {
            string updateUrl = "";

            // Only Android and iOS have a folder name, and every other platform returns the empty
            // string.
            if (Application.platform == RuntimePlatform.Android)
            {
                updateUrl = "android";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                updateUrl = "ios";
            }
            return updateUrl;
        }
        /// <summary>
        /// This is an EventMgr listener signature. The cast throws if the emitted payload is not
        /// JsonData. On iOS a reply of width 1170 and height 2532 gives an aspect of about 0.462.
        /// </summary>
        private void SetNativeViewSize(string eventName, System.Object udata)
        {
            var msg ="SetNativeViewSize ";
            JsonData data = (JsonData)udata;
            msg += data.ToJson(); 
            //通知native_view_size推荐的宽高比
            Singleton<DebugMgr>.Instance.Log(msg, "AVATAR");

            //iOS有动态分辨率功能，非iOS平台直接用客户端宽高比
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // The width and height are taken only on iOS and only when both are positive,
                // which also rules out dividing by zero. Elsewhere the aspect stays 0.
                if (data.Keys.Contains("width") && data.Keys.Contains("height"))
                {
                    // float.Parse throws if a present width or height is not numeric, and in that
                    // case profile_type below is not read either.
                    float width = float.Parse(data["width"].ToString());
                    float height = float.Parse(data["height"].ToString());
                    if (width > 0 && height > 0)
                    {
                        _nativeViewAspect = width / height;
                        _nativeViewWidth = width;
                        _nativeViewHeight = height;
                    }
                }
            }
            // The profile_type is read on every platform, even when no size was applied.
            if (data.Keys.Contains("profile_type"))
            {
                // This runs after the size block, so a message with only "profile_type" updates
                // the type and leaves the size fields untouched.
                _nativeViewType = data["profile_type"].ToString();
            }
        }

        /// <summary>
        /// This listener is reached through ChannelEvent's "avatar_bg_color" case, either in reply
        /// to GetNativeViewColor or when the host sends the message unprompted.
        /// </summary>
        private void SetNativeViewColor(string eventName, System.Object udata)
        {
            var msg = "SetNativeViewColor ";
            JsonData data = (JsonData)udata;
            msg += data.ToJson();
            Singleton<DebugMgr>.Instance.Log(msg, "AVATAR");

            // The indexer throws if "bg_color" is missing. An empty value keeps the previous
            // colour, which starts as "FFFFFF".
            var bg_color = data["bg_color"].ToString();
            if (!string.IsNullOrEmpty(bg_color))
            {
                _nativeViewColor = bg_color;
            }
        }

        //  ios直播封面拍照会调用一次，同时，获取原生的背景色
        public void GetNativeViewColor() {
            // This only sends the request. NativeViewColor changes only when an "avatar_bg_color"
            // message comes back through ChannelEvent. Below version 10600 no listener is
            // registered, so the reply updates nothing here.
            Singleton<MelderixMgr>.Instance.SendNativeMessage("avatar_bg_color");
        }

        // 判断native版本是不是大于相应的版本
        public bool IsHigherTargetVersion(string targetAppVersion) {
            // Both versions are compared as whole integers, so "10600" means a single number, not
            // dotted parts. A non-numeric AppVersion makes int.Parse throw.
            if (int.Parse(Singleton<GameMgr>.Instance.AppVersion) < int.Parse(targetAppVersion)) {
                // Only a strictly lower version returns false, so AppVersion "10600" passes the
                // "10600" check and "10599" fails it.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Dispose does not reset the stored view colour, sizes, type or static safe-area values,
        /// so they survive until they are overwritten.
        /// </summary>
        public void Dispose()
        {
            Singleton<DebugMgr>.Instance.Log("ChannelMgr Dispose", "AVATAR");
            // The host callback is cleared first, so no message can arrive while the listeners are
            // being removed.
            Singleton<MelderixMgr>.Instance.ChannelEvent = null;
            // This repeats the version test from ProfileSceneInit so that removal matches
            // registration. A non-numeric AppVersion throws here, after the callback has already
            // been cleared.
            if (IsHigherTargetVersion("10600"))
            {
                Singleton<EventMgr>.Instance.RemoveListener("avatar_bg_color", this.SetNativeViewColor);
                Singleton<EventMgr>.Instance.RemoveListener("native_view_size", this.SetNativeViewSize);
            }
        }
    }
}
