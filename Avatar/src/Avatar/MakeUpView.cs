/*
 * Runs the avatar dressing screen: it reacts to named EventMgr events, most carrying LitJson
 * payloads, by dressing, colouring, posing, animating and filming one live avatar held in
 * _currentAvatar. Init subscribes every handler, sets up the scene in Awake and then initialises
 * the camera manager. Each "create_avatar" event builds one avatar through AvatarMgr and adds it
 * to _avatarList. Their ready callbacks are counted until the expected total is reached, and then
 * the shown avatar, the camera and the backup are chosen. Save rebuilds the hidden backup from the
 * current look, reset swaps that backup in, and Dispose removes every listener.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cinemachine;
using LitJson;
using UnityEngine;


namespace Avatar
{
    /// <summary>
    /// Screen for dressing one avatar: it keeps the live avatar, a hidden backup used by reset, and
    /// every avatar created for the type switcher.
    /// </summary>
    public class MakeUpView : BaseView
    {
        /// <summary>
        /// Holds every avatar built by CreateAvatar, in the order created; SwitchDummyType indexes
        /// into it by position.
        /// </summary>
        private List<BaseAvatar> _avatarList = new List<BaseAvatar>();
        /// <summary>
        /// The avatar that every handler and Update act on; it is null until the first
        /// "create_avatar" event, so handlers that dereference it need that event to have run
        /// first.
        /// </summary>
        private BaseAvatar _currentAvatar;
        /// <summary>
        /// Hidden copy of the last saved look; ResetDummy swaps it in and then builds a new one.
        /// </summary>
        private BaseAvatar _backupAvatar;
        /// <summary>
        /// Counts ready callbacks until it reaches AvatarToCreateCount, then goes back to zero for
        /// the next batch.
        /// </summary>
        private int _countdown = 0;
        // 说话的字幕动画开关
        private bool _gapeReady = false;

        /// <summary>
        /// Assigned in Awake; ShowStageByType looks up the stage children under this transform.
        /// </summary>
        private Transform _avatarRoot;

        /// <summary>
        /// Applied to AvatarRoot on all three axes and passed to every AvatarMgr.CreateAvatar call,
        /// so switcher avatars and backups are built at the same scale, for example 3.5 on x, y and
        /// z.
        /// </summary>
        private float _localScale = 3.5f;

        /// <summary>
        /// Listeners are added before Awake so no event is missed while the scene is set up.
        /// </summary>
        public override void Init()
        {
            InitEventListener();
            // Awake and Start are called directly from Init here, and CameraMgr.Init runs only
            // after Awake has switched the scene objects on and off.
            Awake();
            Start();
            Singleton<CameraMgr>.Instance.Init();
        }

        public override void Awake()
        {
            // Find throws NullReferenceException here if "pkStart", "AvatarRoot", "Light_multiple"
            // or "GameRoomRoot" is missing or already inactive.
            GameObject.Find("pkStart").gameObject.SetActive(false);
            _avatarRoot = GameObject.Find("AvatarRoot").transform;
            // The scale is set before ShowStageByType runs, so stages are shown under an already
            // scaled root.
            _avatarRoot.localScale = new Vector3(_localScale, _localScale, _localScale);

            GameObject.Find("Light_multiple").gameObject.SetActive(false);

            // Must run after _avatarRoot is assigned, because the stage objects are looked up
            // under it.
            ShowStageByType();
            GameObject.Find("GameRoomRoot").gameObject.SetActive(false);

            // Dispose turns the background image off again, so the two calls form a pair.
            Singleton<VideoMgr>.Instance.ShowBackgroundImage(true);
        }

        public override void Start()
        {

        }

        public override void Update()
        {
            // Only the current avatar gets rotation input and blinking; other avatars in
            // _avatarList are not updated here.
            if (_currentAvatar != null)
            {
                Singleton<InputMgr>.Instance.HandleRoleRotationEvent(_currentAvatar);
                Singleton<AvatarMgr>.Instance.AvatarBlinkAction(_currentAvatar);
            }
        }


        /// <summary>
        /// Each event name is bound to one handler, and UnsubscribeEventListener must remove the
        /// same name and method pair, so a new event needs a matching RemoveListener line or
        /// Dispose will not remove it.
        /// </summary>
        private void InitEventListener()
        {
            
            Singleton<EventMgr>.Instance.AddListener("selected_resource_items", SelectResourceItems);
            Singleton<EventMgr>.Instance.AddListener("selected_resource_color", SelectResourceColor);
            // 保存形象
            Singleton<EventMgr>.Instance.AddListener("save_dummy", SaveDummy);
            // 初始化通信
            Singleton<EventMgr>.Instance.AddListener("create_dummy", CreateDummy);
            Singleton<EventMgr>.Instance.AddListener("shot_cut_dummy", ShotCutDummy);
            Singleton<EventMgr>.Instance.AddListener("play_video_by_url", PlayVideoByUrl);
            Singleton<EventMgr>.Instance.AddListener("switch_category", SwitchCategory);
            Singleton<EventMgr>.Instance.AddListener("dummy_get_preload_info", DummyGetPreloadInfo);
            Singleton<EventMgr>.Instance.AddListener("switch_dummy_type", SwitchDummyType);
            Singleton<EventMgr>.Instance.AddListener("user_dummy_info", UserDummyInfo);
            // Unlike most events here, this payload is cast to UserData.UserModeData, not to
            // JsonData.
            Singleton<EventMgr>.Instance.AddListener("create_avatar", CreateAvatar);
            Singleton<EventMgr>.Instance.AddListener("dummy_do_action", DummyDoAction);
            Singleton<EventMgr>.Instance.AddListener("custom_appearance", CustomAppearance);
            Singleton<EventMgr>.Instance.AddListener("reset_dummy", ResetDummy);
            Singleton<EventMgr>.Instance.AddListener("dummy_talk", DummyTalk);
            Singleton<EventMgr>.Instance.AddListener("dummy_switch_pose", DummySwitchPos);
            Singleton<EventMgr>.Instance.AddListener("screen_shot_file_path", ScreenShotDummy);
        }

        /// <summary>
        /// Called from Dispose; the list mirrors InitEventListener one to one.
        /// </summary>
        private void UnsubscribeEventListener()
        {
            Singleton<EventMgr>.Instance.RemoveListener("selected_resource_items", SelectResourceItems);
            Singleton<EventMgr>.Instance.RemoveListener("selected_resource_color", SelectResourceColor);
            // 保存形象
            Singleton<EventMgr>.Instance.RemoveListener("save_dummy", SaveDummy);
            // 初始化通信
            Singleton<EventMgr>.Instance.RemoveListener("create_dummy", CreateDummy);
            Singleton<EventMgr>.Instance.RemoveListener("shot_cut_dummy", ShotCutDummy);
            Singleton<EventMgr>.Instance.RemoveListener("play_video_by_url", PlayVideoByUrl);
            Singleton<EventMgr>.Instance.RemoveListener("switch_category", SwitchCategory);
            Singleton<EventMgr>.Instance.RemoveListener("dummy_get_preload_info", DummyGetPreloadInfo);
            Singleton<EventMgr>.Instance.RemoveListener("switch_dummy_type", SwitchDummyType);
            Singleton<EventMgr>.Instance.RemoveListener("user_dummy_info", UserDummyInfo);
            Singleton<EventMgr>.Instance.RemoveListener("create_avatar", CreateAvatar);
            Singleton<EventMgr>.Instance.RemoveListener("dummy_do_action", DummyDoAction);
            Singleton<EventMgr>.Instance.RemoveListener("custom_appearance", CustomAppearance);
            Singleton<EventMgr>.Instance.RemoveListener("reset_dummy", ResetDummy);
            Singleton<EventMgr>.Instance.RemoveListener("dummy_talk", DummyTalk);
            Singleton<EventMgr>.Instance.RemoveListener("dummy_switch_pose", DummySwitchPos);
            Singleton<EventMgr>.Instance.RemoveListener("screen_shot_file_path", ScreenShotDummy);
        }

        // 选择资源
        private void SelectResourceItems(string eventName, object udata)
        {
            var jsonData = (JsonData)udata;
            Singleton<DebugMgr>.Instance.Log($"SelectResourceItems {jsonData.ToJson()}", "AVATAR");
            // Every key read here is read without a presence check, so the payload must carry
            // resource_name, resource_type, resource_url, resource_md5, type_code and color.
            var resName = jsonData["resource_name"].ToString();
            var resType = jsonData["resource_type"].ToString();
            var resUrl = jsonData["resource_url"].ToString();
            var resMD5 = jsonData["resource_md5"].ToString();
            var typeCode = jsonData["type_code"].ToString();

            var colorList = new Dictionary<UserData.ColorKeyEnum, string>();
            var resColor = jsonData["color"].ToString();
            // With an empty colour the colour list stays empty, so ChangePart gets no colour
            // overrides.
            if (!string.IsNullOrEmpty(resColor))
            {
                // The shader config array is serialised and parsed again into a new JsonData, and
                // that new object is what the loop walks.
                var jsonAry = jsonData["dummy_shader_configs"].ToJson();
                var shaderConfigs = JsonMapper.ToObject(jsonAry);
                // Every config whose color matches replaces colorList, so if several entries
                // match, the last one wins.
                foreach (JsonData itemData in shaderConfigs)
                {
                    var color = itemData["color"].ToString();
                    if (resColor == color)
                    {
                        // 当前暂时不取全部颜色 因为只有一个角果有所有颜色
                        var configs = itemData["dummy_shader_config_items"][0];
                        var value = configs["shader_value"].ToString();
                        colorList = AvatarParts.ParseComposedColor(value);
                    }
                }
            }

            // This small object carries type_code, resource_name and the exist flag; it is sent to
            // native code and also handed to the download.
            var data = new JsonData();
            data["type_code"] = typeCode;
            data["resource_name"] = resName;

            Singleton<DebugMgr>.Instance.Log($"SelectResourceItems resName:{resName}", "AVATAR");
            Singleton<DebugMgr>.Instance.Log($"SelectResourceItems resMD5:{resMD5}", "AVATAR");
            Singleton<DebugMgr>.Instance.Log($"SelectResourceItems LocalMD5:{Singleton<DownloadMgr>.Instance.GetFileMD5Record(resName)}", "AVATAR");
            // The parts are taken from the current avatar, so the clothes cache below is cleared
            // on the avatar being dressed.
            var avatarParts = _currentAvatar.avatarParts;

            // Downloads only when the channel version is above 10600, resource_md5 is not empty
            // and the local MD5 record differs; otherwise the part counts as present.
            if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("10600") &&
                (!Singleton<DownloadMgr>.Instance.GetFileMD5Record(resName).Equals(resMD5) && !string.IsNullOrEmpty(resMD5)))
            {
                data["exist"] = 0;
                Singleton<MelderixMgr>.Instance.SendNativeMessage("check_resource_exist", data, null);
                Singleton<DebugMgr>.Instance.Log($"没有找到:{resName},需要下载", "AVATAR");
                // The clothes cache is cleared before the download starts.
                avatarParts.ClearAllClothesCache();
                // The download runs as a coroutine under the key "DownloadSinglePart"; this method
                // returns at once and applies nothing on this path.
                Framework.CoroutineHelper.instance.DoFunc("DownloadSinglePart",
                    Singleton<DownloadMgr>.Instance.DownloadSinglePart(resUrl, resName, data), false);
            }
            else
            {
                data["exist"] = 1;
                Singleton<MelderixMgr>.Instance.SendNativeMessage("check_resource_exist", data, null);
                // The resource_type string is mapped to a part, and that part picks one of the
                // three paths below.
                var partType = avatarParts.GetResPartType(resType);
                // A face decal is loaded straight onto the avatar's Decal; the return skips the
                // suit data and ChangePart, so colorList is unused for decals.
                if(partType == UserData.Part.FaceDecal)
                {
                    _currentAvatar.Decal.LoadFaceDecal(resName);
                    return;
                }
                // For a suit, the repel defaults from the payload are stored on the parts before
                // ChangePart runs.
                if (partType == UserData.Part.Suit)
                {
                    var repelResourceDefaults = jsonData["repel_resource_defaults"];
                    _currentAvatar.avatarParts.SetRenewalRepelResourceData(repelResourceDefaults);
                }

                Singleton<AvatarMgr>.Instance.ChangePart(_currentAvatar, resName, partType, colorList);
            }
        }

        // 修改资源颜色
        private void SelectResourceColor(string eventName, object udata)
        {
            var jsonData = (JsonData)udata;
            Singleton<DebugMgr>.Instance.Log($"SelectResourceColor {jsonData.ToJson()}", "AVATAR");

            var resType = jsonData["resource_type"].ToString();
            var resColor = jsonData["hex_color"].ToString();

            var partType = _currentAvatar.avatarParts.GetResPartType(resType);
            Dictionary<UserData.ColorKeyEnum, string> colorDic =
                (partType == UserData.Part.Mouth) ? AvatarParts.ParseMouthColor(resColor) :
                AvatarParts.ParseComposedColor(resColor);
            Singleton<AvatarMgr>.Instance.ChangePartColor(_currentAvatar, partType, colorDic);
        }

        // 保存形象
        private void SaveDummy(string eventName, object udata)
        {
            var jsonData = (JsonData)udata;
            Singleton<DebugMgr>.Instance.Log($"SaveDummy {jsonData.ToJson()}", "AVATAR");
            // With several avatars, or in scene 3, no backup was built yet.
            if (_backupAvatar != null)
                GameObject.Destroy(_backupAvatar.GetGameObject());
            _backupAvatar = CreateBackupAvatar();
        }

        // 截图功能
        private void ScreenShotDummy(string eventName, object udata)
        {
            Singleton<DebugMgr>.Instance.Log($"截图功能测试", "AVATAR");
            ResetRotation();
            CameraShot.Shot();
        }

        // 创建形象
        private void CreateDummy(string eventName, object udata)
        {
            var jsonData = (JsonData)udata;
            Singleton<DebugMgr>.Instance.Log($"CreateDummy {jsonData.ToJson()}", "AVATAR");

            // 清理avatar
            _avatarList.ForEach(a =>
            {
                if (!a.GetGameObject().activeSelf)
                    GameObject.Destroy(a.GetGameObject());
            });
            _avatarList.Clear();
            // The backup is not in _avatarList, so an earlier one is removed here.
            if (_backupAvatar != null)
                GameObject.Destroy(_backupAvatar.GetGameObject());
            // The new backup is cloned from _currentAvatar, so this handler needs a current avatar
            // to exist.
            _backupAvatar = CreateBackupAvatar();
            CameraShot.Shot();
        }
        
        // 切换镜头
        private void ShotCutDummy(string eventName, object udata)
        {
            var jsonData = (JsonData)udata;
            Singleton<DebugMgr>.Instance.Log($"Shot_Cut_Dummy {jsonData.ToJson()}", "AVATAR");
            var type = jsonData["type"].ToString();
            // The type string is passed to CameraMgr unchanged.
            Singleton<CameraMgr>.Instance.ShotCutDummy(type);
        }

        /// <summary>
        /// 修改资源时切换镜头
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="udata"></param>
        private void SwitchCategory(string eventName, object udata)
        {
            var jsonData = (JsonData)udata;
            var type = jsonData["type"].ToString();
            // The current avatar is passed along with the category type.
            Singleton<CameraMgr>.Instance.SwitchCategoryCamera(type, _currentAvatar);
        }
        
        // 播放远程视频
        private void PlayVideoByUrl(string eventName, object udata)
        {
            var jsonData = (JsonData) udata;
            Singleton<DebugMgr>.Instance.Log("PlayVideoByUrl:" + jsonData.ToJson(), "AVATAR");
            var mUrl = jsonData["url"].ToString();
            // The url is passed to VideoMgr unchanged.
            Singleton<VideoMgr>.Instance.PlayVideo(mUrl);
        }

        /// <summary>
        /// Undoes Awake's background image, removes every listener and clears the static clothes
        /// cache; the avatar objects are not destroyed here.
        /// </summary>
        public override void Dispose()
        {
            Singleton<VideoMgr>.Instance.ShowBackgroundImage(false);
            UnsubscribeEventListener();
            AvatarParts.ClearClothesCache();
        }

        private void DummyGetPreloadInfo(string eventName, object udata)
        {
            // Loading progress is advanced before the payload is handed to UserMgr.
            Singleton<MelderixMgr>.Instance.UpdateLoadingProgress(ProgressUtil.DummyGetPreloadInfo);
            var jsonData = (JsonData)udata;
            Singleton<DebugMgr>.Instance.Log("CreateModel  =>1" + jsonData.ToJson(), "AVATAR");
            // The whole payload is stored in UserMgr; no avatar changes here.
            Singleton<UserMgr>.Instance.SetUserData(jsonData);
        }

        /// <summary>
        /// position is read as raw JSON text, so it must be a bare integer; a negative value would
        /// throw on indexing.
        /// </summary>
        private void SwitchDummyType(string eventName, object udata)
        {
            var jsonData = (JsonData)udata;
            // ToJson turns a JSON number such as 2 into the text "2", which int.Parse accepts.
            var positionStr = jsonData["position"].ToJson();
            var pos = int.Parse(positionStr);
            // An index at or past the end is ignored: with 3 avatars, a position of 3 returns
            // before anything is hidden.
            if (pos >= _avatarList.Count) return;

            for (int i = 0; i < _avatarList.Count; i++)
            {
                // Example: position 1 with 3 avatars shows index 1 and hides 0 and 2.
                _avatarList[i].GetGameObject().SetActive(i == pos);
            }

            // The previous avatar is hidden again here as well as in the loop above, because it
            // may not be in _avatarList.
            _currentAvatar.GetGameObject().SetActive(false);
            _currentAvatar = _avatarList[pos];
            _currentAvatar.GetGameObject().SetActive(true);
            // The avatar's own CurrentPose is applied again to the newly shown avatar, with 0 as
            // the last argument, where DummySwitchPos passes 3.
            Singleton<AnimMgr>.Instance.ChangePose(_currentAvatar, _currentAvatar.CurrentPose, 0);
        }

        private void CreateAvatar(string eventName, object udata)
        {
            Singleton<DebugMgr>.Instance.Log($"{eventName}  => {udata}", "AVATAR");
            var userData = (UserData.UserModeData) udata;
            // Each event makes the new avatar current at once, before it is ready;
            // AvatarReadyCallback may later replace it with the first list entry.
            _currentAvatar = Singleton<AvatarMgr>.Instance.CreateAvatar(userData,_localScale, AvatarReadyCallback);
            _avatarList.Add(_currentAvatar);
        }

        /// <summary>
        /// Builds a hidden avatar from the current look; the callback deactivates it once it is
        /// ready.
        /// </summary>
        private BaseAvatar CreateBackupAvatar()
        {
            Singleton<DebugMgr>.Instance.Log($"RecordAvatarData Start", "AVATAR");
            // The backup is never added to _avatarList, so CreateDummy and SwitchDummyType do not
            // touch it.
            var userModeData = CloneCurrentAvatarData();
            return Singleton<AvatarMgr>.Instance.CreateAvatar(userModeData, _localScale, RecordAvatarCallback);
        }

        /// <summary>
        /// Copies the current look in depth so later edits to the live avatar do not change the
        /// backup.
        /// </summary>
        private UserData.UserModeData CloneCurrentAvatarData()
        {
            UserData.UserModeData userModeData = new UserData.UserModeData();
            var avatarParts = _currentAvatar.avatarParts;

            // The colour map is copied two levels deep, creating a new inner dictionary per part,
            // so later colour edits on the live avatar do not reach the clone.
            if (avatarParts.AvatarPartColors.Count > 0)
            {
                userModeData.AvatarPartColors =
                    new Dictionary<UserData.Part, Dictionary<UserData.ColorKeyEnum, string>>();
                foreach (var pair in avatarParts.AvatarPartColors)
                {
                    var colorDic = new Dictionary<UserData.ColorKeyEnum, string>();
                    foreach (var pair2 in pair.Value)
                    {
                        colorDic[(pair2.Key)] = pair2.Value;
                    }

                    userModeData.AvatarPartColors[pair.Key] = colorDic;
                }
            }

            // Blend shape values are copied key by key into a new dictionary.
            if (avatarParts.BlendShapesData.Count > 0)
            {
                userModeData.BlendShapesData = new Dictionary<string, string>();
                foreach (var pair in avatarParts.BlendShapesData)
                {
                    userModeData.BlendShapesData[pair.Key] = pair.Value;
                }
            }

            if (avatarParts.HidePartSet.Count > 0)
            {
                userModeData.HidePartSet = new HashSet<UserData.Part>();
                // A backup whose set was empty keeps the UserModeData default; the checks below
                // assume that default is not null.
                avatarParts.HidePartSet.ToList().ForEach(part => userModeData.HidePartSet.Add(part));
            }

            // RepelResourceDefaults and FaceDecal are assigned directly, not rebuilt like the maps
            // above.
            userModeData.RepelResourceDefaults = avatarParts.RepelResourceDefaults;
            userModeData.FaceDecal = _currentAvatar.Decal.FaceDecal;
            Singleton<DebugMgr>.Instance.Log($"RecordAvatarData Parse Map end", "AVATAR");

            // Hidden parts are stored under their "empty" resource names; visible parts must be in
            // AvatarPartsDict, or the indexer throws.
            userModeData.Hairstyle = (userModeData.HidePartSet.Contains(UserData.Part.Hairstyle))
                ? "n_hairstyle_empty"
                : avatarParts.AvatarPartsDict[UserData.Part.Hairstyle].name;
            userModeData.Top = (userModeData.HidePartSet.Contains(UserData.Part.Top))
                ? "n_top_empty"
                : avatarParts.AvatarPartsDict[UserData.Part.Top].name;
            userModeData.Bottom = (userModeData.HidePartSet.Contains(UserData.Part.Bottom))
                ? "n_bottom_empty"
                : avatarParts.AvatarPartsDict[UserData.Part.Bottom].name;
            userModeData.Shoe = (userModeData.HidePartSet.Contains(UserData.Part.Shoe))
                ? "n_shoe_empty"
                : avatarParts.AvatarPartsDict[UserData.Part.Shoe].name;
            userModeData.Beard = (userModeData.HidePartSet.Contains(UserData.Part.Beard))
                ? "n_beard_empty"
                : avatarParts.AvatarPartsDict[UserData.Part.Beard].name;
            userModeData.Suit = (userModeData.HidePartSet.Contains(UserData.Part.Suit))
                ? "n_suit_empty"
                : avatarParts.AvatarPartsDict[UserData.Part.Suit].name;
            userModeData.Wing = (userModeData.HidePartSet.Contains(UserData.Part.Wing))
                ? "n_wing_empty"
                : avatarParts.AvatarPartsDict[UserData.Part.Wing].name;
            // Mask, headwear, eyebrow and eyelash are saved only above channel version 11301.
            // Hidden eyebrow or eyelash fall back to the default "_1_00" resources, not to empty
            // ones.
            if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11301"))
            {
                userModeData.Mask = (userModeData.HidePartSet.Contains(UserData.Part.Mask))
                    ? "n_mask_empty"
                    : avatarParts.AvatarPartsDict[UserData.Part.Mask].name;
                userModeData.Headwear = (userModeData.HidePartSet.Contains(UserData.Part.Headwear))
                    ? "n_headwear_empty"
                    : avatarParts.AvatarPartsDict[UserData.Part.Headwear].name;
                userModeData.Eyebrow = (userModeData.HidePartSet.Contains(UserData.Part.Eyebrow))
                    ? "n_eyebrow_1_00"
                    : avatarParts.AvatarPartsDict[UserData.Part.Eyebrow].name;
                userModeData.Eyelash = (userModeData.HidePartSet.Contains(UserData.Part.Eyelash))
                    ? "n_eyelash_1_00"
                    : avatarParts.AvatarPartsDict[UserData.Part.Eyelash].name;
            }

            // The seat is stored by name, and the pose is stored so the backup can be posed the
            // same way.
            userModeData.Seat = _currentAvatar.Seat.Name;
            userModeData.Pose = _currentAvatar.CurrentPose;
            Singleton<DebugMgr>.Instance.Log($"RecordAvatarData Set data  end", "AVATAR");

            return userModeData;
        }

        /// <summary>
        /// Runs when a backup avatar is ready and hides it; ResetDummy is what makes it visible
        /// again.
        /// </summary>
        private void RecordAvatarCallback(BaseAvatar baseAvatar)
        {
            baseAvatar.GetGameObject().SetActive(false);
        }

        // 重置形象
        private void ResetDummy(string eventName, object udata)
        {
            // The backup is promoted to current, and a new backup is cloned from it, so a second
            // reset returns to the same saved look.
            Singleton<DebugMgr>.Instance.Log($"ResetAvatar start  =>  _currentAvatar {_currentAvatar} _backupAvatar {_backupAvatar}", "AVATAR");
            if (_backupAvatar == null)
            {
                Singleton<DebugMgr>.Instance.LogError("ResetAvatar _backupAvatar is null", "SCRIPT ERROR");
                return;
            }

            // The current avatar is hidden before the backup is shown, so both are never visible
            // together.
            _currentAvatar.GetGameObject().SetActive(false);
            _backupAvatar.GetGameObject().SetActive(true);
            // Unity's Destroy removes the object at the end of the frame, and _currentAvatar is
            // repointed right after.
            GameObject.Destroy(_currentAvatar.GetGameObject());
            _currentAvatar = _backupAvatar;
            // The clone source is now the restored avatar, because _currentAvatar was reassigned
            // on the line above.
            _backupAvatar = CreateBackupAvatar();
            Singleton<AnimMgr>.Instance.ChangePose(_currentAvatar, _currentAvatar.CurrentPose, 0);
            Singleton<DebugMgr>.Instance.Log($"ResetAvatar end  =>  _currentAvatar {_currentAvatar} _backupAvatar {_backupAvatar}", "AVATAR");
        }

        /// <summary>
        /// Runs once per created avatar; the setup below runs only when the last expected avatar is
        /// ready. Example: 3 to create, so progress goes 91, 92, 93.
        /// </summary>
        private void AvatarReadyCallback(BaseAvatar baseavatar)
        {
            // The increment uses Interlocked, and the new count is added to CreateDefaultAvatar to
            // form the progress value.
            Interlocked.Increment(ref _countdown);
            Singleton<MelderixMgr>.Instance.UpdateLoadingProgress(ProgressUtil.CreateDefaultAvatar + _countdown);
            if (_countdown == Singleton<UserMgr>.Instance.AvatarToCreateCount)
            {
                // The counter goes back to zero before any setup, so a later batch of
                // "create_avatar" events counts from scratch.
                _countdown = 0;
                // With several avatars the first one is shown and no backup is built, so reset
                // does nothing until a save.
                if (_avatarList.Count > 1)
                {
                    // 设置镜头位置
                    Singleton<CameraMgr>.Instance.CameraTransform(VirtualCameraType.CM_Init);
                    Singleton<MelderixMgr>.Instance.CloseLoading();
                    // This overrides the last-created avatar that CreateAvatar made current, so
                    // the first one built is shown.
                    _currentAvatar = _avatarList[0];
                    for (int i = 0; i < _avatarList.Count; i++)
                    {
                        _avatarList[i].GetGameObject().SetActive(i == 0);
                    }
                }
                else if (Singleton<GameMgr>.Instance.CheckIsTargetScene("3"))
                {
                    //头像单人唱的正交相机
                    Camera.main.GetComponent<CinemachineBrain>().m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.Linear, 0);
                    Singleton<CameraMgr>.Instance.CameraTransform(VirtualCameraType.CM_Profile);
                    Singleton<CameraMgr>.Instance.SetOrthographicSize(VirtualCameraType.CM_Profile, 4.15f);
                    Singleton<CameraMgr>.Instance.SetOrthographicPosition(VirtualCameraType.CM_Profile, new Vector3(0, 3.4f, -5f));
                    // Profile mode sets the rotation scale to 2 and builds no backup, so reset
                    // only works after a save.
                    Singleton<InputMgr>.Instance.RotationScale = 2;
                    Singleton<MelderixMgr>.Instance.CloseLoading();
                }
                else
                {
                    // 设置镜头位置
                    Singleton<CameraMgr>.Instance.CameraTransform(VirtualCameraType.CM_Preview);
                    Singleton<MelderixMgr>.Instance.CloseLoading();
                    // The backup is built only on the single-avatar preview path.
                    _backupAvatar = CreateBackupAvatar();
                }

                // Mouth movement from DummyTalk starts only after this point.
                _gapeReady = true;
                // Whichever avatar ended up current gets its CurrentPose applied, with 0 as the
                // last argument.
                Singleton<AnimMgr>.Instance.ChangePose(_currentAvatar, _currentAvatar.CurrentPose, 0);
            }
        }

        /// <summary>
        /// The payload is stored as the current user data; no avatar is changed here.
        /// </summary>
        private void UserDummyInfo(string eventName, object udata)
        {
            var jsonData = (JsonData)udata;

            // Only this UserMgr call runs; no field of this class is changed.
            Singleton<UserMgr>.Instance.SetCurUserData(jsonData);
        }

        // 形象动作
        private void DummyDoAction(string eventName, object udata)
        {
            var jsonData = (JsonData)udata;
            Singleton<DebugMgr>.Instance.Log($"DummyDoAction {jsonData.ToJson()}", "AVATAR");
            // resource_name is read without a presence check, so the payload must carry it.
            var resName = jsonData["resource_name"].ToString();
            Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(_currentAvatar, resName, false, true, 3, null);
        }

        // 面捕数据
        private void CustomAppearance(string eventName, object udata)
        {
            var jsonData = (JsonData)udata;
            Singleton<DebugMgr>.Instance.Log($"CustomAppearance {jsonData.ToJson()}", "AVATAR");
            // resource_name is read without a check; only "value" is optional here.
            var resName = jsonData["resource_name"].ToString();

            // A face part with no "value" is set to 100.
            if (jsonData.Keys.Contains("value"))
            {
                // Example: a payload with "value" "40" changes the named face part to 40; the same
                // payload without "value" uses 100.
                var value = float.Parse(jsonData["value"].ToString());
                Singleton<AvatarMgr>.Instance.ChangeFacePart(_currentAvatar, resName, value);
            }
            else
            {
                Singleton<AvatarMgr>.Instance.ChangeFacePart(_currentAvatar, resName, 100f);
            }
        }

        // 角色开口
        private void DummyTalk(string eventName, object udata)
        {
            // The flag is set only by AvatarReadyCallback, so talk events that arrive while
            // avatars are still loading are logged and dropped.
            if (_gapeReady == false)
            {
                Singleton<DebugMgr>.Instance.Log($"DummyTalk gapeReady is false", "AVATAR");
                return;
            }

            var jsonData = (JsonData)udata;
            // volume is read as text and parsed, so it may arrive as a JSON string or a number.
            var volume = float.Parse(jsonData["volume"].ToString());
            // volume is forwarded with the fixed arguments 70 and 100.
            Singleton<AvatarMgr>.Instance.AvatarGape(_currentAvatar, volume, 70, 100);
        }

        // 改变姿态
        private void DummySwitchPos(string eventName, object udata)
        {
            var jsonData = (JsonData)udata;
            Singleton<DebugMgr>.Instance.Log($"DummySwitchPos {jsonData.ToJson()}", "AVATAR");
            var resName = jsonData["resource_name"].ToString();
            // This path uses 3 as the last ChangePose argument, where the reset, switch and ready
            // paths use 0.
            Singleton<AnimMgr>.Instance.ChangePose(_currentAvatar, resName, 3);
        }

        /// <summary>
        /// Sets the avatar object's world rotation to identity, so any rotation its object has is
        /// cleared.
        /// </summary>
        private void ResetRotation()
        {
            _currentAvatar.GetGameObject().transform.rotation = Quaternion.Euler(0, 0, 0);
        }

        // 根据添加的channel显示对应的Stage
        private void ShowStageByType()
        {
            if (Singleton<ChannelMgr>.Instance.NativeViewType.Equals("0"))
            {
                _avatarRoot.Find("AvatarStage").gameObject.SetActive(true);
            }
            else if (Singleton<ChannelMgr>.Instance.NativeViewType.Equals("1"))
            {
                _avatarRoot.Find("WhiteStage")?.gameObject.SetActive(true);
            }
            else if (Singleton<ChannelMgr>.Instance.NativeViewType.Equals("2"))
            {
                _avatarRoot.Find("BlueStage")?.gameObject.SetActive(true);
            }
        }
    }
}
