/*
 * Defines the string, int and float constants shared across the Avatar namespace, grouped as keys
 * and command names, bone and part names, resource types and names, scene object names, animation
 * clip names, status codes and version strings. Every member is a public const, so it is read as
 * Constant.NAME and no instance is ever needed. The values are matched as exact strings, and their
 * case and separators vary from block to block, so copy a value exactly as written rather than
 * deriving it from the member's name.
 */
using System;
namespace Avatar
{
    /// <summary>
    /// A plain class that holds only const members; const members are implicitly static, so it
    /// carries no per-instance state.
    /// </summary>
    public class Constant
    {
        /// <summary>
        /// These keys are lowercase snake_case. C# string equality is exact and case-sensitive, so
        /// "Nick" or "user-id" would not match NICK or USER_ID.
        /// </summary>
        public const string MEMBER = "member";
		public const string NICK = "nick";
		public const string STATUS = "status";
		public const string USER_ID = "user_id";

		/// <summary>
		/// The four resource keys share the "resource_" prefix, so a check on that prefix matches
		/// all four but not AVATAR.
		/// </summary>
		public const string RESOURCE_NAME = "resource_name";
		public const string RESOURCE_TYPE = "resource_type";
		public const string RESOURCE_URL = "resource_url";
		public const string RESOURCE_MD5 = "resource_md5";
		public const string AVATAR = "avatar";

		/// <summary>
		/// The separator comes in two forms because the string and char overloads of methods such
		/// as Split and Join take different types. UNDERLINE_CHAR is '_' and UNDERLINE is "_".
		/// </summary>
		public const string UNDERLINE = "_";
		public const char UNDERLINE_CHAR = '_';
		public const string DUMMY_DEFAULTS = "dummy_defaults";
		public const string SENDER_ID = "sender_id";
        public const string ICON_URL = "icon_url";
        public const string TARGET_IDS = "target_ids";
        public const string POSITION = "position";
        public const string FILE_PATH = "file_path";
        public const string VOLUME = "volume";
		/// <summary>
		/// Each *_COLOR_VALUES key is a part name followed by "_color_values". For example,
		/// SHOE_COLOR_VALUES is "shoe" plus that suffix, which gives "shoe_color_values". There is
		/// one key for each of hair, top, suit, bottom, shoe, skin, beard, eye and mouth.
		/// </summary>
		public const string HAIR_COLOR_VALUES = "hair_color_values";
		public const string TOP_COLOR_VALUES = "top_color_values";
		public const string SUIT_COLOR_VALUES = "suit_color_values";
		public const string BOTTOM_COLOR_VALUES = "bottom_color_values";
		public const string SHOE_COLOR_VALUES = "shoe_color_values";
		public const string SKIN_COLOR_VALUES = "skin_color_values";
		public const string BEARD_COLOR_VALUES = "beard_color_values";
        public const string EYE_COLOR_VALUES = "eye_color_values";
        public const string MOUTH_COLOR_VALUES = "mouth_color_values";
        /// <summary>
        /// EMPTY is the same "empty" word that ends every N_*_EMPTY name below. For example,
        /// N_TOP_EMPTY is "n_top_empty".
        /// </summary>
        public const string EMPTY = "empty";
		public const string POSE = "pose";
		public const string COLOR = "color";
		public const string LOOP = "loop";
		public const string DUMMY_SHADER_CONFIGS = "dummy_shader_configs";
		public const string DUMMY_SHADER_CONFIG_ITEMS = "dummy_shader_config_items";
		public const string SHADER_VALUE = "shader_value";
		public const string ROLE = "role";
		public const string PROGRESS = "progress";
		public const string TYPE_CODE = "type_code";
        public const string CHECK_RESOURCE_EXIST = "check_resource_exist";
        public const string EXIST = "exist";
		public const string TYPE = "type";
        public const string URL = "url";
        public const string ASSETBUNDLES = "assetbundles";
        public const string MESSAGE = "message";
        public const string ERROR_CODE = "error_code";
        public const string VALUE = "value";
        public const string HEX_COLOR = "hex_color";
        public const string VIEW_ASPECT = "view_aspect";
        /// <summary>
        /// The view values "1" to "4" and the stage-type values "0" to "2" overlap. "1" is both
        /// MAKEUP_VIEW and PERSONAL_INFO_STAGE_TYPE, and "2" is both ROOM_VIEW and
        /// ROOM_INFO_STAGE_TYPE, so a value has to be compared only against the set it belongs to.
        /// </summary>
        public const string MAKEUP_VIEW = "1";
        public const string ROOM_VIEW = "2";
        public const string PROFILE_VIEW = "3";
        public const string KTV_VIEW = "4";
        public const string MAKEUP_VIEW_STAGE_TYPE = "0";
        public const string PERSONAL_INFO_STAGE_TYPE = "1";
        public const string ROOM_INFO_STAGE_TYPE = "2";
        /// <summary>
        /// The values are just "width" and "height". They carry none of the native or view wording
        /// in the member names.
        /// </summary>
        public const string NATIVE_VIEW_WIDTH = "width";
        public const string NATIVE_VIEW_HEIGHT = "height";
		public const string PROFILE_TYPE = "profile_type";
		public const string PRIORITY = "priority";
		public const string DUMMY_BIND_RESOURCES = "dummy_bind_resources";
        public const string DUMMY_SEAT_BIND_RESOURCES = "dummy_seat_bind_resources";
        public const string DUMMY_BIND_RESOURCE_NAMES = "bind_resource_names";
        public const string DUMMY_BIND_RESOURCE_TYPE = "bind_resource_type";
        public const string ACTION = "action";
		public const string MICROPHONE = "microphone";
		public const string HAS_NEXT = "has_next";
		public const string FADE_IN = "fade_in";
		/// <summary>
		/// From here on, some values switch to camelCase ("ktvAnimator", "mouthColor",
		/// "mouthColorIntensity", "mouthSmoothIntensity"). A snake_case spelling of these will not
		/// match.
		/// </summary>
		public const string KTV_ANIMATOR_CAMEL = "ktvAnimator";
		public const string ANIMATOR = "animator";
		public const string COMBO = "combo";
		public const string MOUTHCOLOR = "mouthColor";
		public const string MOUTHCOLORINTENSITY = "mouthColorIntensity";
		public const string MOUTHSMOOTHINTENSITY = "mouthSmoothIntensity";
		public const string IS_SEATED = "is_seated";
        /// <summary>
        /// This value keeps its uppercase-and-underscore form, "KTV_BoxCollider".
        /// </summary>
        public const string KTV_BOXCOLLIDER = "KTV_BoxCollider";
		public const string TAKE_MICROPHONE = "take_microphone";
		public const string PASS_MICROPHONE = "pass_microphone";
		public const string REQUEST_RANK_INFO = "request_rank_info";
		public const string LEAVE_ROOM = "leave_room";
		public const string CONFIG = "config";
		public const string SHOW_GIFT_DESCRIPTION = "show_gift_description";
        public const string CHANGE_BACKGROUND = "change_background";
        public const string DUMMY_GET_PRELOAD_INFO = "dummy_get_preload_info";
		public const string SWITCH_DUMMY_TYPE = "switch_dummy_type";
		/// <summary>
		/// Several values drop the underscores that their names contain. SAVE_2D_TEXTURE is
		/// "save2dtexture", LOAD_SCENE_ASYN is "loadsceneasyn", and the PLAY_ROLE_ANIM pair and
		/// PLAY_ANIM below follow the same pattern.
		/// </summary>
		public const string SAVE_2D_TEXTURE = "save2dtexture";
		public const string CREATE_DUMMY = "create_dummy";
		public const string LOAD_SCENE_ASYN = "loadsceneasyn";

		public const string USER_DUMMY_INFO = "user_dummy_info";
		public const string ROOM_USER_INFO = "room_user_info";
		public const string SELECTED_RESOURCE_ITEMS = "selected_resource_items";
		public const string SELECTED_RESOURCE_COLOR = "selected_resource_color";
        public const string SAVE_DUMMY = "save_dummy";
        public const string SHOT_CUT_DUMMY = "shot_cut_dummy";
		public const string PLAY_ROLE_ANIM = "playroleanim";
		public const string PLAY_ROLE_ANIM_BY_FRAME = "playroleanimbyframe";
		public const string PLAY_ANIM = "playanim";
        public const string SWITCH_CATEGORY = "switch_category";
        public const string PLAY_VIDEO_BY_URL = "play_video_by_url";
        public const string DUMMY_SCENE = "dummy_scene";
        public const string DUMMY_LOAD_ALL_SEATS_INFO = "dummy_load_all_seats_info";
        public const string DUMMY_CHANGE_SEAT = "dummy_change_seat";
        public const string DUMMY_START_PK = "dummy_start_pk";
        public const string DUMMY_UPDATE_HEART_VALUES = "dummy_update_heart_values";
        public const string DUMMY_END_PK = "dummy_end_pk";

        public const string DUMMY_DO_ACTION = "dummy_do_action";
        public const string DUMMY_SWITCH_POSE = "dummy_switch_pose";
        public const string CUSTOM_APPEARANCE = "custom_appearance";
        public const string DUMMY_SEAT_GIFT_ANIMATION = "dummy_seat_gift_animation";
        public const string RESET_DUMMY = "reset_dummy";
        public const string CREATE_AVATAR = "create_avatar";
        public const string DUMMY_TALK = "dummy_talk";
        public const string SCREEN_SHOT_FILE_PATH = "screen_shot_file_path";
        public const string DUMMY_PLAY_EMOTION = "dummy_play_emoticon";
        public const string DUMMY_VOICE_ROOM_BASIC_DATA = "dummy_voice_room_basic_data";
        public const string DUMMY_UPDATE_VOICE_ROOM_DATA = "dummy_update_voice_room_data";
        public const string DUMMY_SHOW_GUIDE = "dummy_show_guide";
		public const string MG_GAMEVIEWINFO_CALLBACK = "mg_gameviewinfo_callback";

        /// <summary>
        /// These values are PascalCase, unlike the snake_case names around them. Note the capital B
        /// in "GameRoomInitFinishCallBack".
        /// </summary>
        public const string ROLE_CLICK_EVENT = "RoleClickEvent";
		public const string ROLE_LONG_CLICK_EVENT = "RoleLongClickEvent";
        public const string DUMMY_DEFAULT_ERROR = "dummy_default_error";
        public const string DUMMY_CLICK_SEAT = "dummy_click_seat";
        public const string DUMMY_DOWNLOAD_PROGRESS = "dummy_download_progress";
        public const string GAMEROOM_INIT_FINISH_CALLBACK = "GameRoomInitFinishCallBack";
        public const string ON_RESUME_GAME = "OnResumeGame";
        // Custom DATA ADDED
        public const string NATIVE_VIEW_SIZE = "native_view_size";
        /// <summary>
        /// These additions return to lowercase snake_case keys.
        /// </summary>
        public const string AVATAR_BG_COLOR = "avatar_bg_color";
        public const string DUMMY_SEAT_INTERACTION = "dummy_seat_interaction";
        public const string SELECT_SPECIAL_RESOURCE = "select_special_resource";
        public const string DUMMY_SWITCH_AVATAR = "dummy_switch_avatar";
		// Custom METHODS ADDED
		public const string PLAY_STAGE_EFFECT = "play_stage_effect";
		/// <summary>
		/// The KTV entries all start with "ktv_", so a prefix check on "ktv_" picks out exactly
		/// these four in this block.
		/// </summary>
		public const string KTV_ROLE_EXIT = "ktv_role_exit";
		public const string KTV_INIT_FINISH = "ktv_init_finish";
		public const string KTV_ROLE_STATUS = "ktv_role_status";
		public const string KTV_UPDATE_DUMMY_BG_COLOR = "ktv_update_dummy_bg_color";
		public const string REFRESH_AVATAR = "refresh_avatar";
		public const string KTV_PCM_DATA = "ktv_pcm_data";
		public const string DUMMY_STATE = "dummy_state";
		public const string AVATAR_SINGING = "avatar_singing";

		// Custom Bone NAME ADDED

		public const string EYE = "eye";
		/// <summary>
		/// Left and right variants add "_l" or "_r" to the base name. For example, EYE "eye"
		/// becomes EYE_L "eye_l", and the same holds for eyelash and, further down, for blink.
		/// </summary>
		public const string EYE_L = "eye_l";
		public const string EYE_R = "eye_r";
		public const string EYELASH_L = "eyelash_l";
		public const string EYELASH_R = "eyelash_r";
		public const string MOUTH = "mouth";
		public const string Face = "face";
		public const string Nose = "nose";

		public const string CLOSE   = "close";
		public const float DefaultMaxBlinkValue = 101f;
		/// <summary>
		/// These lowercase part names reappear as the middle segment of the resource names further
		/// down. For example, "top" sits inside N_TOP_1, "n_top_1_00", and inside N_TOP_EMPTY,
		/// "n_top_empty".
		/// </summary>
		public const string HAIRSTYLE = "hairstyle";
		public const string HAIR_COLOR = "hair_color";
		public const string TOP = "top";
		public const string BOTTOM = "bottom";
		public const string SHOE = "shoe";
		public const string SUIT = "suit";
		public const string MASK = "mask";
		public const string HEADWEAR = "headwear";
		public const string EYELASH = "eyelash";
		public const string EYEBROW = "eyebrow";
		public const string BEARD = "beard";
		public const string BODY = "body";

		public const string WING = "wing";
		/// <summary>
		/// HIPS breaks the lowercase pattern of its neighbours with a capital H, "Hips".
		/// </summary>
		public const string HIPS = "Hips";


		public const string BLINK = "blink";
		public const string BLINK_L = "blink_l";
		public const string BLINK_R = "blink_r";
		public const string GAPE = "gape";
		/// <summary>
		/// TONGUE and TOOTH_DOWN start with a capital letter. N_TONGUE_1 and N_TOOTH_DOWN_1 keep
		/// that case inside their names, "n_Tongue_1" and "n_Tooth_down_1".
		/// </summary>
		public const string TONGUE = "Tongue";
		public const string TOOTH_DOWN = "Tooth_down";
		public const string MOUTH_TYPE = "mouth_type";
		public const string EYE_TYPE = "eye_type";
		public const string NOSE_TYPE = "nose_type";
		public const string FACE_TYPE = "face_type";


		//Resource TYPE ADDED
		public const string FACE_UPPER = "FACE";
        public const string MOUTH_UPPER = "MOUTH";
        public const string NOSE_UPPER = "NOSE";
        public const string HAIR_UPPER = "HAIR";
        public const string EYE_UPPER = "EYE";
        public const string EYELASH_UPPER = "EYELASH";
        public const string EYEBROW_UPPER = "EYEBROW";
        public const string HEADWEAR_UPPER = "HEADWEAR";
        public const string MASK_UPPER = "MASK";
        public const string FACEDECAL_UPPER = "FACEDECAL";
		public const string FACEDECAL = "facedecal";
		public const string BEARD_UPPER = "BEARD";

        // RESOURCE NAME
        public const string N_HAIRSTYLE_EMPTY = "n_hairstyle_empty";
        public const string N_TOP_EMPTY = "n_top_empty";
        public const string N_BOTTOM_EMPTY = "n_bottom_empty";
        public const string N_SHOE_EMPTY = "n_shoe_empty";
        public const string N_BEARD_EMPTY = "n_beard_empty";
        public const string N_SUIT_EMPTY = "n_suit_empty";
        public const string N_MASK_EMPTY = "n_mask_empty";
        public const string N_EYELASH_EMPTY = "n_eyelash_empty";
        public const string N_EYEBROW_EMPTY = "n_eyebrow_empty";
        public const string N_HEADWEAR_EMPTY = "n_headwear_empty";
        public const string N_WING_EMPTY = "n_wing_empty";
        public const string N_CHAIR_EMPTY = "p_chair_empty";
        public const string REPEL_RESOURCE_DEFAULTS = "repel_resource_defaults";

        /// <summary>
        /// The first-item names follow "&lt;prefix&gt;_&lt;part&gt;_1_00". Most use "n_", while
        /// F_SUIT_1 uses "f_", M_HAIRSTYLE_1 uses "m_" and P_CHAIR_1 uses "p_", so the prefix
        /// cannot be assumed from the part.
        /// </summary>
        public const string N_BEARD_1 = "n_beard_1_00";
        public const string F_SUIT_1 = "f_suit_1_00";
        public const string N_TOP_1 = "n_top_1_00";
        public const string N_BOTTOM_1 = "n_bottom_1_00";
        public const string M_HAIRSTYLE_1 = "m_hairstyle_1_00";
        public const string N_SHOE_1 = "n_shoe_1_00";
        public const string N_WING_1 = "n_wing_1_00";
        public const string N_MASK_1 = "n_mask_1_00";
        public const string N_EYEBROW_1 = "n_eyebrow_1_00";
        public const string N_EYELASH_1 = "n_eyelash_1_00";
        public const string N_HEADWEAR_1 = "n_headwear_1_00";
        public const string P_CHAIR_1 = "p_chair_1_00";
        public const string SEAT = "seat";
        public const string N_EXPRESSION = "n_expression";
        /// <summary>
        /// The lowercase snake_case forms here ("combo_5", "first_cool") are paired with the
        /// PascalCase object names further down ("Combo5", "FirstCool"). The two spellings are not
        /// interchangeable.
        /// </summary>
        public const string COMBO_5_LOWER = "combo_5";

        public const string COMBO_10_LOWER = "combo_10";

        public const string COMBO_15_LOWER = "combo_15";

        public const string COMBO_20_LOWER = "combo_20";

        public const string FIRST_COOL_LOWER = "first_cool";

        public const string FIRST_BRAVO_LOWER = "first_bravo";

        /// <summary>
        /// N_BODY_1 "n_body_1" and N_BODY1 "n_body1" differ only by the underscore before the
        /// digit.
        /// </summary>
        public const string N_BODY_1 = "n_body_1";
        public const string N_BODY1 = "n_body1";
        /// <summary>
        /// Unlike the "_1_00" names above, these end at "_1" with no "_00" suffix.
        /// </summary>
        public const string N_EYEBROW_L_1 = "n_eyebrow_l_1";
        public const string N_EYEBROW_R_1 = "n_eyebrow_r_1";
        public const string N_EYELASH_L_1 = "n_eyelash_l_1";
        public const string N_EYELASH_R_1 = "n_eyelash_r_1";
        public const string N_TONGUE_1 = "n_Tongue_1";
        public const string N_TOOTH_DOWN_1 = "n_Tooth_down_1";

        //GameObject NAME ADDED
        public const string PK_START = "pkStart";
		public const string AVATAR_ROOT = "AvatarRoot";
		public const string LIGHT_MULTIPLE = "Light_multiple";
		public const string AVATAR_STAGE = "AvatarStage";
		public const string GAMEROOM_ROOT = "GameRoomRoot";
		public const string GAME_ROOT = "GameRoot";
		public const string RECHEIGHT = "recheight";
		public const string LIGHT_SINGLE = "Light_single";
		public const string GAMEVIEW = "gameview";
		public const string SKEWYPOS = "skewypos";
		public const string SHOT_CAMERA = "ShotCamera";
		public const string WHITE_STAGE = "WhiteStage";
		public const string BLUE_STAGE = "BlueStage";
		public const string CANVAS = "Canvas";
		public const string KTV_ROOT = "KtvRoot";

		public const string COMBO_5 = "Combo5";
		public const string COMBO_10 = "Combo10";
		public const string COMBO_15 = "Combo15";
		public const string COMBO_20 = "Combo20";
		public const string FIRST_COOL = "FirstCool";
		public const string FIRST_BRAVO = "FirstBravo";

		public const string LIGHT_BEAM = "LightBeam";
		public const string ENTER_EFFECT = "EnterEffect";
		/// <summary>
		/// The gift effect names are numbered 1 to 4, with the number as the last "_" segment.
		/// </summary>
		public const string EFFE_KTV_GIFT_1 = "effe_ktv_gift_1";
		public const string EFFE_KTV_GIFT_2 = "effe_ktv_gift_2";
		public const string EFFE_KTV_GIFT_3 = "effe_ktv_gift_3";
		public const string EFFE_KTV_GIFT_4 = "effe_ktv_gift_4";

		/// <summary>
		/// Both of these values are "gape" plus a two-digit, zero-padded suffix. GAPE itself is
		/// plain "gape".
		/// </summary>
		public const string GAPE_01 = "gape_01";
		public const string GAPE_02 = "gape_02";
		/// <summary>
		/// The value "Wing" is the capitalised object name.
		/// </summary>
		public const string WING_CAMEL = "Wing";
		public const string UI = "UI";


		//ANIM CLIP NAME ADDED
		public const string N_IDLE_1 = "n_idle_1";
        /// <summary>
        /// N_IDLE_ ends with an underscore so that a suffix can be appended to it. For example,
        /// N_IDLE_ + "1" gives "n_idle_1", which equals N_IDLE_1.
        /// </summary>
        public const string N_IDLE_ = "n_idle_";
        public const string N_IDLE_ARMCHAIR = "n_idle_armchair";
        public const string N_ARMCHAIR_STAND = "n_armchair_stand";
        /// <summary>
        /// The armchair and sidechair clips come in matching sets of idle, stand and sit names.
        /// </summary>
        public const string N_ARMCHAIR_SIT = "n_armchair_sit";
        public const string N_IDLE_SIDECHAIR = "n_idle_sidechair";
        public const string N_SIDECHAIR_STAND = "n_sidechair_stand";
        public const string N_SIDECHAIR_SIT = "n_sidechair_sit";
        public const string CHAIR_SIT = "chair_sit";
        public const string CHAIR_STAND = "chair_stand";
        public const string N_CHECKSTANDSEAT = "n_checkstandseat";
        public const string N_CHECKWING = "n_checkwing";
        /// <summary>
        /// The check clip names join "check" to the part with no underscore, as in "n_checkshoe".
        /// </summary>
        public const string N_CHECKSHOE = "n_checkshoe";
        public const string N_CHECKBOTTOM = "n_checkbottom";
        public const string N_CHECKTOP = "n_checktop";
        public const string N_CHECKFSUIT = "n_checkfsuit";
        public const string N_CHECKNMSUIT = "n_checknmsuit";
        public const string N_DROP_BOMBS = "n_drop_bombs";
        public const string N_ADMIRE_DRAW_HEART = "n_admire_draw_heart";
        public const string N_HAND_HEART_GESTURE_L = "n_hand_heart_gesture_l";
        public const string N_HAND_HEART_GESTURE_R = "n_hand_heart_gesture_r";
        /// <summary>
        /// Each KTV sit, stand, enter and leave clip exists as a "_1" variant and a "_2" variant.
        /// </summary>
        public const string N_IDLE_KTV_SIT_1 = "n_idle_ktv_sit_1";
        public const string N_IDLE_KTV_SIT_2 = "n_idle_ktv_sit_2";
        public const string N_KTV_STAND_ENTER_1 = "n_ktv_stand_enter_1";
        public const string N_KTV_STAND_ENTER_2 = "n_ktv_stand_enter_2";
        public const string N_KTV_STAND_LEAVE_1 = "n_ktv_stand_leave_1";
        public const string N_KTV_STAND_LEAVE_2 = "n_ktv_stand_leave_2";
        public const string N_IDLE_KTV_STAND_1 = "n_idle_ktv_stand_1";
        public const string N_IDLE_KTV_STAND_2 = "n_idle_ktv_stand_2";

		/// <summary>
		/// These lowercase values differ from the LIGHT_BEAM object name "LightBeam".
		/// </summary>
		public const string LIGHT_BEAM_LEAVE = "light_beam_leave";
		public const string LIGHT_BEAM_ENTER = "light_beam_enter";

        public const string SWITCH_AVATAR = "switch_avatar";
        public const string N_WAVING_GESTURE_ENTER = "n_waving_gesture_enter";
        public const string EMCEE_IDEL = "emcee_idel";

        // Custom ANIM CLIP NAME ADDED
        public const string N_IDLE_KTV_STAND_2_1 = "n_idle_ktv_stand_2_1";
		public const string N_IDLE_5_START = "n_idle_5_start";
		public const string F_KTV_SLOW_01 = "f_ktv_slow_01";
		/// <summary>
		/// The DELAY_* values are PascalCase words with no separators.
		/// </summary>
		public const string DELAY_CHANGE_POSE = "DelayChangePose";
		public const string DELAY_REMOVE_SEAT = "DelayRemoveSeat";
		public const string DELAY_PLAY_ANIM_BY_TRIGGER = "DelayPlayAnimByTrigger";

		// Dummy Status Code
		public const int UNAVAILABLE_STATUS_CODE = 400;// Unavailable Status
		public const string UNAVAILABLE_STATUS_DESC = "Unavailable Status";
		public const int TIME_OUT_CODE = 401;// Time Out Code
		public const string TIME_OUT_DESC = "Request Timeout";
		public const int NO_RESOURCE_CODE = 404;// No Resource Code
		public const string NO_RESOURCE_DESC = "No Available Resource";
		public const int NOT_SUPPORTED_POSE_CODE = 402;
		public const string NOT_SUPPORTED_POSE_DESC = "Pose Not Supported";

		//HotFix Version
		public const string PROFILE_SCENE_APP_VERSION = "10600";
		public const string SEAT_INTERACTION_VERSION = "10700";
		public const string CHAIR_HOTFIX_VERSION = "10700";
		public const string DECAL_EXPRESSION_VERSION = "10805";
		public const string VERSION_10900 = "10900";
		public const string VERSION_11000 = "11000";
		public const string VERSION_11100 = "11100";
		public const string VERSION_11301 = "11301";

	}
}
