/*
 * Holds only string constants, nested by channel, and no behaviour. BaseAudioManager passes the
 * sound entries to MelderixMGSDKBridge.NotifyAppChangeGameStatus. The bridge broadcasts the Sdk
 * keys through EventDispatcher when SDK callbacks fire. SocketManager broadcasts the SOCKET keys.
 * Code reaches every value by its full nested path, for example
 * BaseConst.Event.Sdk.MG2APP_GAME_STATUS_LIST.mg_common_game_sound. Being const, each value is
 * compiled into the code that uses it, so a change here reaches that code only when it is rebuilt.
 */
using UnityEngine;
using LitJson;
using Mirror;
using UnityEngine.SceneManagement;

namespace MELDERIX
{
    /// <summary>
    /// Event names in two groups. The nested MG2APP/APP2MG lists are state strings exchanged with
    /// the host app and must match its protocol exactly. The other constants are internal
    /// EventDispatcher keys and only need to be unique among themselves.
    /// </summary>
    public class BaseConst
    {
        /// <summary>
        /// A container for nesting only. Nothing here is instantiated.
        /// </summary>
        public class Event
        {
            /// <summary>
            /// Mixes the nested protocol lists with flat dispatcher keys declared after them. Only
            /// the nested lists travel to the host app.
            /// </summary>
            public class Sdk
            {
                /// <summary>
                /// Player-level states sent through NotifyAppChangePlayerStatus.
                /// </summary>
                public class MG2APP_PLAYER_STATUS_LIST
                {
                    /// <summary>
                    /// Every value in this list equals its constant's name, so a string can be
                    /// traced back to its constant by plain text.
                    /// </summary>
                    public const string mg_common_player_in = "mg_common_player_in";
                    public const string mg_common_player_ready = "mg_common_player_ready";
                    public const string mg_common_player_captain = "mg_common_player_captain";
                    public const string mg_common_player_playing = "mg_common_player_playing";
                    public const string mg_common_player_change_seat = "mg_common_player_change_seat";
                    public const string mg_common_self_click_game_player_icon = "mg_common_self_click_game_player_icon";
                    public const string mg_common_self_turn_status = "mg_common_self_turn_status";
                    /// <summary>
                    /// mg_common_self_die_status and mg_common_self_turn_status are the two values
                    /// also declared in MG2APP_GAME_STATUS_LIST. Comparing against either constant
                    /// matches both.
                    /// </summary>
                    public const string mg_common_self_die_status = "mg_common_self_die_status";
                    public const string mg_common_scene_dir = "mg_common_scene_dir";
                };

                /// <summary>
                /// States the app pushes to the game about the local player and its settings.
                /// </summary>
                public class APP2MG_SELF_STATUS_LIST
                {
                    /// <summary>
                    /// The bridge's onChangeState passes the raw state string unchanged as the
                    /// first argument of NTF_STATE_CHANGE. A listener that compares it with these
                    /// values therefore needs an exact, case-sensitive match.
                    /// </summary>
                    public const string app_common_self_in = "app_common_self_in";
                    public const string app_common_self_ready = "app_common_self_ready";
                    public const string app_common_self_playing = "app_common_self_playing";
                    public const string app_common_self_captain = "app_common_self_captain";
                    public const string app_common_self_kick = "app_common_self_kick";
                    public const string app_common_self_end = "app_common_self_end";
                    public const string app_common_open_bg_music = "app_common_open_bg_music";
                    public const string app_common_open_sound = "app_common_open_sound";
                    public const string app_common_game_sound_volume = "app_common_game_sound_volume";
                    public const string app_common_open_vibrate = "app_common_open_vibrate";
                    public const string app_common_game_setting_select_info = "app_common_game_setting_select_info";
                    /// <summary>
                    /// Distinct from mg_common_game_add_ai_players (outgoing) and from the Common
                    /// key APP_COMMON_GAME_ADD_AI_PLAYERS. The last differs from this string only
                    /// by letter case, so ordinal string comparison never confuses the two.
                    /// </summary>
                    public const string app_common_game_add_ai_players = "app_common_game_add_ai_players";

                    public const string app_common_game_reconnect = "app_common_game_reconnect";
                    public const string app_common_game_score = "app_common_game_score";
                    public const string app_common_report_game_info_extras = "app_common_report_game_info_extras";
                };

                /// <summary>
                /// Game-level states sent through NotifyAppChangeGameStatus. Two values repeat in
                /// the player list, so the same string can arrive as either kind.
                /// </summary>
                public class MG2APP_GAME_STATUS_LIST
                {
                    public const string mg_common_game_state = "mg_common_game_state";
                    public const string mg_common_game_settle = "mg_common_game_settle";
                    public const string mg_common_key_word_to_hit = "mg_common_key_word_to_hit";
                    public const string mg_common_public_message = "mg_common_public_message";
                    public const string mg_common_self_click_join_btn = "mg_common_self_click_join_btn";
                    public const string mg_common_self_click_cancel_join_btn = "mg_common_self_click_cancel_join_btn";
                    public const string mg_common_self_click_ready_btn = "mg_common_self_click_ready_btn";
                    public const string mg_common_self_click_cancel_ready_btn = "mg_common_self_click_cancel_ready_btn";
                    public const string mg_common_self_click_start_btn = "mg_common_self_click_start_btn";
                    public const string mg_common_self_click_share_btn = "mg_common_self_click_share_btn";
                    public const string mg_common_self_click_game_settle_close_btn = "mg_common_self_click_game_settle_close_btn";
                    public const string mg_common_self_click_game_settle_again_btn = "mg_common_self_click_game_settle_again_btn";
                    /// <summary>
                    /// BaseAudioManager.Init sends this state once, with the payload {"list":
                    /// soundList}.
                    /// </summary>
                    public const string mg_common_game_sound_list = "mg_common_game_sound_list";
                    /// <summary>
                    /// Carries isPlay, name, times, url and type for every play and stop request.
                    /// BaseAudioManager sends it only when gameSoundControl is 1, and sends it
                    /// twice per PlayMusic: a stop for the previous track, then a play.
                    /// </summary>
                    public const string mg_common_game_sound = "mg_common_game_sound";
                    /// <summary>
                    /// The payload is {"state": bool}. HideMusic sends false and OpenMusic sends
                    /// true, whatever the gameSoundControl setting.
                    /// </summary>
                    public const string mg_common_game_bg_music_state = "mg_common_game_bg_music_state";
                    /// <summary>
                    /// Same {"state": bool} payload, sent by HideSound and OpenSound.
                    /// </summary>
                    public const string mg_common_game_sound_state = "mg_common_game_sound_state";
                    public const string mg_common_self_microphone = "mg_common_self_microphone";
                    public const string mg_common_self_headphone = "mg_common_self_headphone";
                    public const string mg_common_app_common_self_x_resp = "mg_common_app_common_self_x_resp";
                    public const string mg_common_game_add_ai_players = "mg_common_game_add_ai_players";
                    public const string mg_common_game_countdown_time = "mg_common_game_countdown_time";
                    public const string mg_common_game_network_state = "mg_common_game_network_state";
                    public const string mg_common_game_player_icon_position = "mg_common_game_player_icon_position";
                    public const string mg_common_game_asr = "mg_common_game_asr";
                    public const string mg_common_game_create_order = "mg_common_game_create_order";
                    /// <summary>
                    /// The same string as the player-list constant of the same name. The host
                    /// cannot tell which list the game took it from.
                    /// </summary>
                    public const string mg_common_self_die_status = "mg_common_self_die_status";
                    public const string mg_common_self_turn_status = "mg_common_self_turn_status";
                    public const string mg_common_self_select_status = "mg_common_self_select_status";
                    public const string mg_common_self_ob_status = "mg_common_self_ob_status";
                    public const string mg_common_game_get_score = "mg_common_game_get_score"; // 查询当前玩家分数
                    public const string mg_common_game_set_score = "mg_common_game_set_score"; // 应用当局改变玩家分数
                    /// <summary>
                    /// Named with a k prefix, unlike its neighbours, but the value keeps the
                    /// mg_common_ pattern. It pairs by name with the RESUME_GAME dispatcher key,
                    /// which the bridge broadcasts from its resume callback.
                    /// </summary>
                    public const string kMg2AppStateGameResumeCompleted = "mg_common_game_resume_completed";   // 游戏恢复完成
                    public const string kMg2AppStateGamePauseCompleted = "mg_common_game_pause_completed"; // 游戏暂停完成
                    /// <summary>
                    /// Unlike its neighbours this value uses a hyphenated form. Keep it as the host
                    /// expects and do not normalise it.
                    /// </summary>
                    public const string kMg2AppStateGameDestroyCompleted = "m2as-game-destroy-completed";  // 游戏销毁
                }

                /// <summary>
                /// Avatar-scene states between app and game.
                /// </summary>
                public class APP2MG_SELF_AVATAR_STATUS_LIST
                {
                    /// <summary>
                    /// Kept apart from APP2MG_SELF_STATUS_LIST. Its values still share the
                    /// app_common_ prefix, so the two lists must not reuse a string.
                    /// </summary>
                    public const string app_common_self_exit_game = "app_common_self_exit_game";
                    public const string app_common_show_chat_msg = "app_common_show_chat_msg";
                    public const string app_common_scene_screenshot = "app_common_scene_screenshot";
                };

                /// <summary>
                /// Holds a single value, the game-side counterpart in name of
                /// app_common_scene_screenshot.
                /// </summary>
                public class MG2APP_GAME_AVATAR_STATUS_LIST
                {
                    public const string mg_common_scene_screenshot = "mg_common_scene_screenshot";
                }

                /// <summary>
                /// Internal dispatcher keys for SDK results. Listeners subscribe by these exact
                /// strings.
                /// </summary>
                public const string INIT_SUCCESS = "SDK_INIT_SUCCESS";
                public const string INIT_FAILE = "SDK_INIT_FAILE";

                /// <summary>
                /// Login broadcasts LOGIN_SUCCESS with parsed SDK data inside the host, or with
                /// placeholder room_id and code outside it. Logined broadcasts LOGIN_FAILE with the
                /// parsed failure payload. Listeners learn the outcome only from which key fired.
                /// </summary>
                public const string LOGIN_SUCCESS = "SDK_LOGIN_SUCCESS";
                public const string LOGIN_FAILE = "SDK_LOGIN_FAILE";

                public const string GET_STATE_FAILE = "SDK_GET_STATE_FAILE";

                /// <summary>
                /// Broadcast by onNotifyNetStatus with the SDK payload parsed into JsonData.
                /// </summary>
                public const string CHANGE_NET_STATUS = "SDK_CHANGE_NET_STATUS";

                public const string GET_SDK_LOGIN_CODE_FAILE = "SDK_GET_SDK_LOGIN_CODE_FAILE";

                /// <summary>
                /// Broadcast by onUpdateCode with the parsed payload.
                /// </summary>
                public const string UPDATE_SDK_LOGIN_CODE = "SDK_UPDATE_SDK_LOGIN_CODE";

                public const string NTF_GAME_2_APP_FAIL = "SDK_NTF_GAME_2_APP_FAIL";

                /// <summary>
                /// The only Sdk key broadcast with two arguments: the state string first, then the
                /// parsed JsonData. Its listeners need a two-parameter signature.
                /// </summary>
                public const string NTF_STATE_CHANGE = "SDK_NTF_STATE_CHANGE";

                public const string NTF_GAME_LOAD_COMPLETED_FAILE = "SDK_NTF_GAME_LOAD_COMPLETED_FAILE";

                public const string NTF_GAME_LOAD_START_FAILE = "SDK_NTF_GAME_LOAD_START_FAILE";

                /// <summary>
                /// These three values are plain words without the SDK_ prefix, so they must not
                /// collide with any other dispatcher key.
                /// </summary>
                public const string DESTROY_GAME = "DestroyGame";    // 销毁游戏

                /// <summary>
                /// PAUSE_GAME and RESUME_GAME are broadcast by onPauseGame and onResumeGame, each
                /// carrying the parsed payload. DESTROY_GAME is broadcast the same way by
                /// onNotifyDestroyGame.
                /// </summary>
                public const string PAUSE_GAME = "PauseGame";       // 暂停游戏
                public const string RESUME_GAME = "ResumeGame";      // 恢复游戏
 
            }

            /// <summary>
            /// UI-level internal events.
            /// </summary>
            public class Common
            {
                /// <summary>
                /// UI events raised and handled inside the game. None of these strings goes to the
                /// host app.
                /// </summary>
                public const string SHOW_REQUEST_MASK = "COMMON_SHOW_REQUEST_MASK";

                public const string HIDE_REQUEST_MASK = "COMMON_HIDE_REQUEST_MASK";

                public const string CLICK_HELP_BUTTON = "COMMON_CLICK_HELP_BUTTON";

                public const string CLICK_SETTING_BUTTON = "COMMON_CLICK_SETTING_BUTTON";

                public const string CLICK_USERINFO_BUTTON = "COMMON_CLICK_USERINFO_BUTTON";

                public const string CLICK_SEAT_PLAYER_ITEM = "COMMON_CLICK_SEAT_PLAYER_ITEM";

                public const string CLICK_BUTTON = "COMMON_CLICK_BUTTON";

                /// <summary>
                /// CHANGE_MUSIC_STATE and CHANGE_SOUND_STATE are internal keys. They are separate
                /// from the bg_music_state and sound_state strings sent to the app.
                /// </summary>
                public const string CHANGE_MUSIC_STATE = "COMMON_CHANGE_MUSIC_STATE";

                public const string CHANGE_SOUND_STATE = "COMMON_CHANGE_SOUND_STATE";

                /// <summary>
                /// Lacks the COMMON_ prefix its neighbours use. It differs from the protocol string
                /// app_common_game_sound_volume only by letter case, so the two never compare
                /// equal.
                /// </summary>
                public const string APP_COMMON_GAME_SOUND_VOLUME = "APP_COMMON_GAME_SOUND_VOLUME";
                

                public const string CHANGE_VIBRATE_STATE = "COMMON_CHANGE_VIBRATE_STATE";

                /// <summary>
                /// Same pattern as the volume key: upper case without COMMON_, mirroring a protocol
                /// state of the same words.
                /// </summary>
                public const string APP_COMMON_GAME_SETTING_SELECT_INFO = "APP_COMMON_GAME_SETTING_SELECT_INFO";

                public const string APP_COMMON_GAME_ADD_AI_PLAYERS = "APP_COMMON_GAME_ADD_AI_PLAYERS";
            }

            /// <summary>
            /// Keys for request results and ping updates, kept apart from socket events.
            /// </summary>
            public class MSG
            {
                public const string REQ_FAIL = "REQ_FAIL";

                public const string HTTP_REQ_FAIL = "HTTP_REQ_FAIL";

                public const string SYNC_PING_VALUE = "SYNC_PING_VALUE";
            }

            /// <summary>
            /// Broadcast by SocketManager. MESSAGE carries the raw received data, and SOCKET_ERROR
            /// carries the error object.
            /// </summary>
            public class SOCKET
            {
                public const string MESSAGE = "SOCKET_MSG";

                /// <summary>
                /// SocketManager broadcasts CONNECT_SUC and DISCONNECT with an empty string as
                /// payload. By the time DISCONNECT fires it has already dropped its socket, so the
                /// next Connect call creates and wires a new one.
                /// </summary>
                public const string CONNECT_SUC = "SOCKET_CONNECT_SUC";

                public const string DISCONNECT = "SOCKET_DISCONNECT";

                public const string SOCKET_ERROR = "SOCKET_ERROR";
            }

            public class OTHER_EVENT
            {
                /// <summary>
                /// Unprefixed like DESTROY_GAME, PAUSE_GAME and RESUME_GAME, so it must stay
                /// distinct from every other key by its text alone.
                /// </summary>
                public const string RELOGIN = "RELOGIN";
            }
        }

    }

}
