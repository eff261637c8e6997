/*
 * Loads and maintains a Unity avatar made of a body and one GameObject per clothing or face part.
 * LoadBodySync instantiates the body, records its bones and then starts an asynchronous
 * material-then-mesh load for each configured part. Each finished part is bound to the body's
 * bones and counted by PlayerFullItemsComplete; when the count reaches the expected total, it
 * indexes blend shapes, hides parts, applies face shapes and colours, and starts the animator.
 * Later, ChangePart swaps the mesh and material on an existing slot object in place. A shared
 * countdown makes only the last of a batch of changes apply the hide rules; a static material
 * cache is shared by all instances.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LitJson;
using UnityEngine;

namespace Avatar {
    public class AvatarParts {
        /// <summary>
        /// Maximum number of materials kept in the shared cache; when it is full, the oldest name
        /// is evicted first (see CacheClothesMat).
        /// </summary>
        private static readonly int _clothesCacheSize = 32;
        private static Queue<string> _clothesMeshCache = new Queue<string>(_clothesCacheSize);
        private static Dictionary<string, GameObject> _clothesMeshCacheDic = new Dictionary<string, GameObject>(_clothesCacheSize);
        /// <summary>
        /// Static cache shared by every AvatarParts instance: the queue keeps material names in
        /// insertion order for eviction, and the dictionary maps each name to its Material, so the
        /// two must always hold the same names.
        /// </summary>
        private static Queue<string> _clothesMatCache = new Queue<string>(_clothesCacheSize);
        private static Dictionary<string, Material> _clothesMatCacheDic = new Dictionary<string, Material>(_clothesCacheSize);
        /// <summary>
        /// Parts whose GameObjects are deactivated by ApplyHideSet and PlayerFullItemsComplete;
        /// ApplyHideSet rebuilds it from the repel data and EmptyPartSet on each run.
        /// </summary>
        public HashSet<UserData.Part> HidePartSet = new HashSet<UserData.Part>();
        /// <summary>
        /// Parts that currently hold an "empty" item; they are added to HidePartSet so the
        /// placeholder object stays inactive.
        /// </summary>
        public HashSet<UserData.Part> EmptyPartSet = new HashSet<UserData.Part>();
        /// <summary>
        /// The last non-null JSON array handed to ParseRepelResourceData, kept unparsed.
        /// </summary>
        public JsonData RepelResourceDefaults;
        /// <summary>
        /// Maps a part to the resource name that repel data assigns it; ApplyHideSet keeps these
        /// parts hidden, and ChangePart reapplies or drops them when a repelled part is changed.
        /// </summary>
        private Dictionary<UserData.Part, string> _repelResourceData = new Dictionary<UserData.Part, string>();
        /// <summary>
        /// Replacement repel data; when it has entries, it overwrites _repelResourceData on the
        /// next Suit change.
        /// </summary>
        private Dictionary<UserData.Part, string> _renewalRepelResourceData = new Dictionary<UserData.Part, string>();
        /// <summary>
        /// Shader colour string per repel resource name, taken from the matching dummy shader
        /// config; it is shared by both repel maps and is cleared whenever either map is parsed.
        /// </summary>
        private Dictionary<string, string> _repelResourceColorData = new Dictionary<string, string>();
        public SkinnedMeshRenderer LeftEyelashSmr;
        public SkinnedMeshRenderer RightEyelashSmr;
        public SkinnedMeshRenderer EyelashSmr;

        public SkinnedMeshRenderer BodySmr;

        public Dictionary<UserData.Part, GameObject> AvatarPartsDict {
            get {
                return _avatarParts;
            }
        }

        public Dictionary<UserData.Part, Dictionary<UserData.ColorKeyEnum, string>> AvatarPartColors {
            get {
                return _avatarPartColors;
            }
        }

        /// <summary>
        /// Local scale applied to the body and to each clothes object, so all parts line up under
        /// the avatar transform.
        /// </summary>
        public Vector3 DefaultScale = new Vector3(3.5f, 3.5f, 3.5f);

        public Color SkinColor;

        public Dictionary<string, int> BodyBlinkBlendShapeDic = new Dictionary<string, int>();
        public int LeftEyelashBlinkBlendShape = 0;
        public int RightEyelashBlinkBlendShape = 0;

        public Dictionary<string, int> BodyGapeBlendShapeDic = new Dictionary<string, int>();
        public Dictionary<string, int> BeardGapeBlendShapeDic = new Dictionary<string, int>();
        public int TongueGapeBlendShape = 0;

        public SkinnedMeshRenderer TongueSmr;
        public SkinnedMeshRenderer ToothDownSmr;
        public int ToothDownGapeBlendShape = 0;


        public SkinnedMeshRenderer LeftEyeSmr;
        public SkinnedMeshRenderer RightEyeSmr;



        private GameObject _avatarBody;
        public GameObject AvatarBody {
            get {
                return _avatarBody;
            }
        }

        /// <summary>
        /// One GameObject per part slot. Dictionary.Add is used when a slot is first filled, so a
        /// slot can be created only once; later changes swap mesh and material on the same object.
        /// </summary>
        private Dictionary<UserData.Part, GameObject> _avatarParts = new Dictionary<UserData.Part, GameObject>();

        private Dictionary<UserData.Part, Dictionary<UserData.ColorKeyEnum, string>> _avatarPartColors =
            new Dictionary<UserData.Part, Dictionary<UserData.ColorKeyEnum, string>>();

        private Dictionary<string, string> _blendShapesData = new Dictionary<string, string>();
        /// <summary>
        /// Number of part loads reported finished; PlayerFullItemsComplete compares it with the
        /// expected total.
        /// </summary>
        private int _playerFullItems = 0;

        /// <summary>
        /// Every transform under the body's "Hips" node, including Hips itself; clothes renderers
        /// are rebound to these by name.
        /// </summary>
        private List<Transform> _allBones = new List<Transform>();

        private Dictionary<string, int> _faceBlendShapeDic = new Dictionary<string, int>();
        private Dictionary<string, int> _eyeBlendShapeDic = new Dictionary<string, int>();
        private Dictionary<string, int> _leftEyelashBlendShapeDic = new Dictionary<string, int>();
        private Dictionary<string, int> _rightEyelashBlendShapeDic = new Dictionary<string, int>();
        private Dictionary<string, int> _eyelashBlendShapeDic = new Dictionary<string, int>();
        private Dictionary<string, int> _noseBlendShapeDic = new Dictionary<string, int>();
        private Dictionary<string, int> _mouthBlendShapeDic = new Dictionary<string, int>();

        /// <summary>
        /// Number of pending part changes. ChangePart increments it before starting changes, and
        /// each ApplyHideSet call decrements it, so the hide rules run only when the last change of
        /// a batch finishes.
        /// </summary>
        private int _refreshClothesCountdown = 0;

        private BaseAvatar _avatar { get; }

        public Dictionary<string, string> BlendShapesData {
            get {
                return _blendShapesData;
            }
        }

        /// <summary>
        /// Parts changed since this object was created; past target version 10805, a repel part
        /// that appears here is dropped rather than restored to its repel resource.
        /// </summary>
        private HashSet<UserData.Part> _modifiedPartSet = new HashSet<UserData.Part>();

        /// <summary>
        /// Parts that are skipped unless the channel is past target version 11301; the load, change
        /// and refresh paths all check this set.
        /// </summary>
        public static readonly HashSet<UserData.Part> VERSION_11300_PART_SET = new HashSet<UserData.Part>() {
            UserData.Part.Eyelash, UserData.Part.Eyebrow, UserData.Part.Headwear, UserData.Part.Mask
        };

        public AvatarParts(BaseAvatar baseAvatar) {
            _avatar = baseAvatar;
        }

        public void SetPartColor(Dictionary<UserData.Part, Dictionary<UserData.ColorKeyEnum, string>> avatarPartColors) {
            _avatarPartColors = avatarPartColors;
        }

        public void SetBlendShapesData(Dictionary<string, string> data) {
            _blendShapesData = data;
        }

        /// <summary>
        /// Instantiates the body prefab, registers it under the given part and then starts loading
        /// every configured part. Bones must be collected before any clothes are loaded, because
        /// BonesReplaceForModel matches against _allBones.
        /// </summary>
        public void LoadBodySync(GameObject obj, string partName, UserData.Part part) {
            GameObject avatarBody = Object.Instantiate(obj);
            avatarBody.name = partName;
            // Only the root and its direct children are moved to the "UI" layer; deeper
            // descendants keep the prefab's layer.
            avatarBody.layer = LayerMask.NameToLayer("UI");
            for (var i = 0; i < avatarBody.transform.childCount; i++) {
                Transform childT = avatarBody.transform.GetChild(i);
                childT.gameObject.layer = LayerMask.NameToLayer("UI");
            }

            avatarBody.transform.parent = _avatar.AvatarTransform;
            avatarBody.transform.localScale = DefaultScale;
            avatarBody.transform.localPosition = Vector3.zero;
            GetBodyAllBones(avatarBody);
            _avatarParts.Add(part, avatarBody);
            _avatarBody = avatarBody;

            // Decals are loaded as soon as the body exists, before any clothes finish loading.
            _avatar.Decal.LoadDecals();

            // Each config entry is a resource name whose part type is read from its
            // underscore-separated segments, for example "n_top_1_00" resolves to Top.
            for (int i = 0; i < _avatar.Config.Length; i++) {
                Singleton<DebugMgr>.Instance.Log("LoadAvatar: GetResPartType :" + _avatar.Config[i], "AVATAR");
                LoadAvatarClothes(GetResPartType(_avatar.Config[i]), _avatar.Config[i]);
            }
        }

        /// <summary>
        /// Finds the direct child named "Hips" and appends it and all of its descendant transforms
        /// to _allBones; a body without a "Hips" child makes Find return null, and the loop then
        /// throws.
        /// </summary>
        public void GetBodyAllBones(GameObject body) {
            Transform bones = body.transform.Find("Hips");
            foreach (Transform bone in bones.GetComponentsInChildren<Transform>()) {
                _allBones.Add(bone);
            }
        }

        /// <summary>
        /// Loads one part during the initial build. Every path either reports completion to
        /// PlayerFullItemsComplete directly or starts asynchronous loads that end in
        /// LoadAvatarClothesSync, which reports it. Materials are tried from the cache first; a
        /// missing material falls back to the part's default name.
        /// </summary>
        public void LoadAvatarClothes(UserData.Part part, string partName) {
            // Version-gated parts still count as finished, so the expected total in
            // PlayerFullItemsComplete can be reached.
            if (!Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11301")) {
                if (VERSION_11300_PART_SET.Contains(part)) {
                    PlayerFullItemsComplete();
                    return;
                }
            }
            

            if (part == UserData.Part.None) {
                PlayerFullItemsComplete();
                return;
            }
            // An "empty" item is loaded as the part's default resource so the slot object exists,
            // and is then recorded so it starts out hidden.
            if (partName.Contains("empty")) {
                partName = GetDefaultData(part);
                EmptyPartSet.Add(part);
            }
            // Cache lookups use the part name, so a hit requires the cached material's name to
            // equal the part name.
            Material cacheMat = GetClothesMatCache(partName);
            if (cacheMat != null) {
                ApplyMesh2Avatar(partName, cacheMat);
                return;
            }

            // The bundle name and the asset name are both the part name. The callback either
            // caches the material and moves on to the mesh load, or retries once with the default
            // name.
            Singleton<AssetBundleMgr>.Instance.LoadPartsAsync(partName, partName, mat => {
                if (mat == null) {
                    // If the default material itself is missing, only a log line is written and no
                    // retry is made.
                    if (partName.Equals(GetDefaultData(part))) {
                        Singleton<DebugMgr>.Instance.Log(string.Format("LoadAvatarClothes: part {0} {1} {2} default mat is null", part, partName, partName), "AVATAR");
                    } else {
                        Singleton<DebugMgr>.Instance.Log(string.Format("LoadAvatarClothes: part {0} {1} {2} mat is null", part, partName, partName), "AVATAR");
                        LoadAvatarClothes(part, GetDefaultData(part));
                    }
                } else {
                    CacheClothesMat(mat);
                    ApplyMesh2Avatar(partName, mat);
                }
            });
        }

        /// <summary>
        /// Reapplies the four stored face selections at full weight; each key ("face_type",
        /// "mouth_type", "nose_type", "eye_type") must already be in _blendShapesData, or the
        /// indexer throws.
        /// </summary>
        public void ChangeFacePart() {
            ChangeFacePart(_blendShapesData["face_type"], 100);
            ChangeFacePart(_blendShapesData["mouth_type"], 100);
            ChangeFacePart(_blendShapesData["nose_type"], 100);
            ChangeFacePart(_blendShapesData["eye_type"], 100);
        }

        /// <summary>
        /// Fallback resource name for a part whose requested item is missing or "empty"; parts not
        /// listed get "".
        /// </summary>
        public string GetDefaultData(UserData.Part part) {
            switch (part) {
                case UserData.Part.Beard:
                    return "n_beard_1_00";
                case UserData.Part.Suit:
                    return "f_suit_1_00";
                case UserData.Part.Top:
                    return "n_top_1_00";
                case UserData.Part.Bottom:
                    return "n_bottom_1_00";
                case UserData.Part.Hairstyle:
                    return "m_hairstyle_1_00";
                case UserData.Part.Shoe:
                    return "n_shoe_1_00";
                case UserData.Part.Wing:
                    return "n_wing_1_00";
                case UserData.Part.Mask:
                    return "n_mask_1_00";
                case UserData.Part.Eyebrow:
                    return "n_eyebrow_1_00";
                case UserData.Part.Eyelash:
                    return "n_eyelash_1_00";
                case UserData.Part.Headwear:
                    return "n_headwear_1_00";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Picks the animator trigger played when a part is changed outside a room; Suit names
        /// starting with "f" use their own trigger, and unlisted parts get "".
        /// </summary>
        private string GetDressupAnim(UserData.Part part, string partName) {
            switch (part) {
                case UserData.Part.Wing:
                    return "n_checkwing";
                case UserData.Part.Shoe:
                    return "n_checkshoe";
                case UserData.Part.Suit: {
                    if (partName.StartsWith("f")) {
                        return "n_checkfsuit";
                    } else {
                        return "n_checknmsuit";
                    }
                }
                case UserData.Part.Bottom:
                    return "n_checkbottom";
                case UserData.Part.Top:
                    return "n_checktop";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Changes one part at runtime. It updates the empty, hidden and repel bookkeeping, raises
        /// _refreshClothesCountdown once for each change it will start, and then runs
        /// ChangePartStraight for the part and any repel parts it restores. Each of those changes
        /// ends in ApplyHideSet, which lowers the countdown and applies visibility only when it
        /// reaches zero.
        /// </summary>
        public void ChangePart(UserData.Part part, string partName, Dictionary<UserData.ColorKeyEnum, string> colorMap) {
            if (!Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11301")) {
                if (VERSION_11300_PART_SET.Contains(part)) {
                    //Ignore new items on version 11300
                    return;
                }
            }
            
            // Marking the part here is what later lets the past-10805 branch below drop, rather
            // than restore, a repel part the user has changed.
            _modifiedPartSet.Add(part);
            // A Suit change first swaps in renewal repel data. Parts that no longer appear in it
            // are unhidden, and every repel part is then marked modified.
            if (part == UserData.Part.Suit) {
                if (_renewalRepelResourceData.Count > 0) {
                    foreach (UserData.Part key in _repelResourceData.Keys) {
                        if (!_renewalRepelResourceData.ContainsKey(key)) {
                            HidePartSet.Remove(key);
                        }
                    }

                    _repelResourceData = new Dictionary<UserData.Part, string>(_renewalRepelResourceData);
                }

                foreach (UserData.Part key in _repelResourceData.Keys) {
                    _modifiedPartSet.Add(key);
                }
            }
            // An empty item does not load anything; it only hides the slot. It does not raise the
            // countdown, so ApplyHideSet takes it below zero, applies the rules at once and resets
            // it to 0.
            if (partName.Contains("empty")) {
                EmptyPartSet.Add(part);
                ApplyHideSet();
            } else {
                EmptyPartSet.Remove(part);
                
                // Play animation at dress up scene
                if (!_avatar.IsInRoom) {
                    // animName can be "" for parts without a dressup trigger; it is passed on
                    // unchanged.
                    string animName = GetDressupAnim(part, partName);
                    Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(_avatar, animName, false, false, 2, null);
                }
                // When the part is not held by repel data, it is a single change: one increment
                // matched by the one ApplyHideSet at the end of ChangePartStraight.
                if (!_repelResourceData.ContainsKey(part)) {
                    HidePartSet.Remove(part);

                    Interlocked.Increment(ref _refreshClothesCountdown);
                    ChangePartStraight(part, partName, colorMap);

                    // Before version 10805 the hairstyle held by the repel data is reapplied after
                    // every non-repel change; its colour is optional, as for the other repel parts.
                    if (!Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("10805") &&
                        _repelResourceData.ContainsKey(UserData.Part.Hairstyle)) {
                        string hairstyle = _repelResourceData[UserData.Part.Hairstyle];
                        Dictionary<UserData.ColorKeyEnum, string> hairColorMap = new Dictionary<UserData.ColorKeyEnum, string>();
                        if (_repelResourceColorData.TryGetValue(hairstyle, out string hairColor)) {
                            hairColorMap = ParseComposedColor(hairColor);
                        }
                        ChangePartStraight(UserData.Part.Hairstyle, hairstyle, hairColorMap);
                    }
                }
                else {
                    // The part is held by repel data. All repel parts are unhidden and the
                    // countdown is raised once per repel key, because each key below ends in
                    // exactly one ApplyHideSet, either directly or through ChangePartStraight. For
                    // example, with repel keys {Top, Bottom} and a Top change, the count goes up
                    // by 2, and only the second ApplyHideSet applies the rules.
                    HidePartSet.Add(UserData.Part.Suit);
                    // The keys are copied because RemoveFromRepelData edits _repelResourceData
                    // while these loops run.
                    List<UserData.Part> repelKeys = new List<UserData.Part>(_repelResourceData.Keys);
                    foreach (UserData.Part other in repelKeys) {
                        HidePartSet.Remove(other);
                        
                        Interlocked.Increment(ref _refreshClothesCountdown);
                    }

                    // The changed part leaves the repel data before its change starts, so
                    // ApplyHideSet will not hide it again.
                    RemoveFromRepelData(part);
                    ChangePartStraight(part, partName, colorMap);
                    repelKeys.Remove(part);
                    foreach (UserData.Part other in repelKeys) {
                        // Past version 10805, a repel part the user already changed is simply
                        // released from the repel data; its ApplyHideSet call uses up the count
                        // raised for it above.
                        if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("10805") && _modifiedPartSet.Contains(other)) {
                            RemoveFromRepelData(other);
                            ApplyHideSet();
                            continue;
                        }

                        // Otherwise the repel part is restored to its stored resource with its
                        // stored colour, if any, and then released from the repel data.
                        string otherPartName = _repelResourceData[other];
                        Dictionary<UserData.ColorKeyEnum, string> otherColorMap = new Dictionary<UserData.ColorKeyEnum, string>();
                        if (_repelResourceColorData.TryGetValue(otherPartName, out string color)) {
                            otherColorMap = ParseComposedColor(color);
                        }

                        RemoveFromRepelData(other);
                        ChangePartStraight(other, otherPartName, otherColorMap);
                    }
                }
            }
        }

        /// <summary>
        /// Brings the avatar in line with a full user snapshot. It stores the colours, repel data
        /// and blend shape data, then changes each part whose name differs from the snapshot and
        /// only recolours parts whose name matches. It finishes by reapplying face shapes, decal,
        /// eye, body and mouth colours.
        /// </summary>
        public void RefreshAvatar(UserData.UserModeData data) {
            //part color
            AvatarParts avatarParts = _avatar.avatarParts;
            avatarParts.SetPartColor(data.AvatarPartColors);
            avatarParts.SetRepelResourceData(data.RepelResourceDefaults);
            avatarParts.SetBlendShapesData(data.BlendShapesData);
            //variables
            var avatarPartsDic = avatarParts.AvatarPartsDict;
            var avatarPartColors = avatarParts.AvatarPartColors;
            
            Dictionary<UserData.ColorKeyEnum, string> colorMap = new Dictionary<UserData.ColorKeyEnum, string>();

            // In a room, inactive parts are renamed "empty" so the name comparisons below treat
            // them as different. For example, a hidden Top still named "n_top_2" is changed again
            // when the snapshot asks for "n_top_2".
            if (_avatar.IsInRoom) {
                UserData.Part[] keys = avatarPartsDic.Keys.ToArray();
                foreach (UserData.Part part in keys) {
                    if (!avatarPartsDic[part].activeSelf) {
                        avatarPartsDic[part].name = "empty";
                    }
                }
            }

            // The hairstyle is changed or recoloured only when the snapshot has a hairstyle colour
            // entry.
            if (avatarPartColors.TryGetValue(UserData.Part.Hairstyle, out colorMap)) {
                if (!string.Equals(data.Hairstyle, avatarPartsDic[UserData.Part.Hairstyle].name)) {
                    Singleton<AvatarMgr>.Instance.ChangePart(_avatar, data.Hairstyle, UserData.Part.Hairstyle, colorMap);
                }
                else {
                    Singleton<AvatarMgr>.Instance.ChangePartColor(_avatar, UserData.Part.Hairstyle, colorMap);
                }
            }

            if (avatarPartColors.TryGetValue(UserData.Part.Beard, out colorMap)) {
                if (!string.Equals(data.Beard, avatarPartsDic[UserData.Part.Beard].name)) {
                    // A missing beard in the snapshot becomes the "n_beard_empty" item, which
                    // ChangePart treats as empty.
                    string part = string.IsNullOrEmpty(data.Beard) ? "n_beard_empty" : data.Beard;
                    Singleton<AvatarMgr>.Instance.ChangePart(_avatar, part, UserData.Part.Beard, colorMap);
                }
                else {
                    Singleton<AvatarMgr>.Instance.ChangePartColor(_avatar, UserData.Part.Beard, colorMap);
                }
            }
            else {
                // With no beard colours, the beard is emptied; colorMap is null here after the
                // failed TryGetValue, and PostChangePartColor skips null maps.
                Singleton<AvatarMgr>.Instance.ChangePart(_avatar, "n_beard_empty", UserData.Part.Beard, colorMap);
            }

            RefreshPart(avatarPartsDic, data.Top, UserData.Part.Top);
            RefreshPart(avatarPartsDic, data.Bottom, UserData.Part.Bottom);
            RefreshPart(avatarPartsDic, data.Shoe, UserData.Part.Shoe);
            RefreshPart(avatarPartsDic, data.Wing, UserData.Part.Wing);
            RefreshPart(avatarPartsDic, data.Suit, UserData.Part.Suit);
            // The newer parts are refreshed only past target version 11301, matching
            // VERSION_11300_PART_SET.
            if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11301")) {
                RefreshPart(avatarPartsDic, data.Mask, UserData.Part.Mask);
                RefreshPart(avatarPartsDic, data.Headwear, UserData.Part.Headwear);
                RefreshPart(avatarPartsDic, data.Eyebrow, UserData.Part.Eyebrow);
                RefreshPart(avatarPartsDic, data.Eyelash, UserData.Part.Eyelash);
            }

            // The seat is changed only when the snapshot names one that differs from the current
            // seat.
            if (!string.IsNullOrEmpty(data.Seat) && !string.Equals(data.Seat, _avatar.Seat.Name)) {
                Singleton<AvatarMgr>.Instance.ChangePart(_avatar, data.Seat, UserData.Part.Seat, null);
            }

            //face
            Singleton<AvatarMgr>.Instance.ChangeFacePart(_avatar);

            //face decal
            if (!string.Equals(data.FaceDecal, _avatar.Decal.FaceDecal)) {
                // Decals are reloaded only when the face decal name actually changed.
                _avatar.Decal.FaceDecal = data.FaceDecal;
                _avatar.Decal.LoadDecals();
            }
            
            //Eye
            if (avatarPartColors.TryGetValue(UserData.Part.Eye, out colorMap)) {
                // Eye and body colours are applied only when the snapshot has entries for them.
                Singleton<AvatarMgr>.Instance.ChangePartColor(_avatar, UserData.Part.Eye, colorMap);
            }

            // Body
            if (avatarPartColors.TryGetValue(UserData.Part.Body, out colorMap)) {
                Singleton<AvatarMgr>.Instance.ChangePartColor(_avatar, UserData.Part.Body, colorMap);
            }
            
            // Mouth
            {
                // With no mouth entry, the static default is used: white with both intensities at
                // 0.
                if (!avatarPartColors.TryGetValue(UserData.Part.Mouth, out colorMap)) {
                    colorMap = _defaultMouthColor;
                }

                Singleton<AvatarMgr>.Instance.ChangePartColor(_avatar, UserData.Part.Mouth, colorMap);
            }
        }

        /// <summary>
        /// Fallback mouth colour for RefreshAvatar. ChangeMouthColor stores a copy of it, so this
        /// shared static map is never edited.
        /// </summary>
        private static readonly Dictionary<UserData.ColorKeyEnum, string> _defaultMouthColor =
            new Dictionary<UserData.ColorKeyEnum, string>() {
                {UserData.ColorKeyEnum._MouthColor, "#FFFFFF"},
                {UserData.ColorKeyEnum._MouthColorIntensity, "0"},
                {UserData.ColorKeyEnum._MouthSmoothIntensity, "0"}
            };

        /// <summary>
        /// Changes a part only when its slot object's name differs from the requested name. A null
        /// or empty request becomes "empty". An empty request for a slot that is already inactive
        /// returns early, so the slot is not reprocessed.
        /// </summary>
        private void RefreshPart(Dictionary<UserData.Part, GameObject> avatarPartsDic, string partName,
            UserData.Part part, Dictionary<UserData.ColorKeyEnum, string> colorMap = null) {
            //Default cannot be changed back
            if ((string.IsNullOrEmpty(partName) || partName.Contains("empty")) && !avatarPartsDic[part].activeSelf) return;

            if (!string.Equals(partName, avatarPartsDic[part].name)) {
                if (string.IsNullOrEmpty(partName)) {
                    partName = "empty";
                }

                Singleton<AvatarMgr>.Instance.ChangePart(_avatar, partName, part, colorMap);
            }
        }

        /// <summary>
        /// The colour entry is removed first, because it is keyed by the resource name that the
        /// part entry still holds.
        /// </summary>
        private void RemoveFromRepelData(UserData.Part part) {
            if (_repelResourceData.ContainsKey(part)) {
                _repelResourceColorData.Remove(_repelResourceData[part]);
                _repelResourceData.Remove(part);
            }
        }

        /// <summary>
        /// Returns the first UserData.Part value, in enum declaration order, whose lower-case name
        /// equals any underscore-separated segment of the string. For example, "n_top_1_00" gives
        /// Top. When several segments match, the enum order decides, not the segment order; with no
        /// match it returns None.
        /// </summary>
        public UserData.Part GetResPartType(string str) {
            string[] names = str.Split('_');
            foreach (UserData.Part part in System.Enum.GetValues(typeof(UserData.Part))) {
                foreach (string name in names) {
                    if (name.Equals(part.ToString().ToLower())) {
                        return part;
                    }
                }
            }

            return UserData.Part.None;
        }

        /// <summary>
        /// Selects one face, mouth, nose or eye blend shape by exclusive weighting and records the
        /// choice in _blendShapesData. The substring tests run in order, so a type containing both
        /// "face" and "eye" takes the face branch. A type that matches none of them is ignored.
        /// </summary>
        public void ChangeFacePart(string partType, float value = 100) {
            if (partType.Contains("face")) {
                _blendShapesData["face_type"] = partType;
                ChangePartWeight(_faceBlendShapeDic, partType, value);
                // The beard's blend shapes follow face_type, so an active beard is re-weighted
                // after the face changes.
                if (_avatarParts[UserData.Part.Beard].activeSelf) {
                    UpdateBeardBlendShapesDic();
                }
            }
            else if (partType.Contains("mouth")) {
                _blendShapesData["mouth_type"] = partType;
                ChangePartWeight(_mouthBlendShapeDic, partType, value);
            }
            else if (partType.Contains("nose")) {
                _blendShapesData["nose_type"] = partType;
                ChangePartWeight(_noseBlendShapeDic, partType, value);
            }
            else if (partType.Contains("eye")) {
                _blendShapesData["eye_type"] = partType;
                ChangeEyeWeight(partType, value);
                // Eye shapes can affect the current expression, so the pose expression is
                // reapplied.
                RefreshExpression();
            }
        }

        /// <summary>
        /// Routes a colour map to the part-specific setter; any other part gets a plain base-colour
        /// tint on its first renderer.
        /// </summary>
        public void ChangeColor(UserData.Part part, Dictionary<UserData.ColorKeyEnum, string> colorMap) {
            switch (part) {
                case UserData.Part.Hairstyle:
                    ChangeHairColor(colorMap);
                    break;
                case UserData.Part.Body:
                    ChangeSkinColor(colorMap);
                    break;
                case UserData.Part.Eye:
                    ChangeEyesColor(colorMap);
                    break;
                case UserData.Part.Beard:
                    ChangeBeardColor(colorMap);
                    break;
                case UserData.Part.Mouth:
                    ChangeMouthColor(colorMap);
                    break;
                default:
                    ChangePartColor(part, colorMap);
                    break;
            }
        }

        /// <summary>
        /// Empties the shared static material and mesh caches; the instance method below clears the
        /// same static collections.
        /// </summary>
        public static void ClearClothesCache() {
            _clothesMeshCache.Clear();
            _clothesMeshCacheDic.Clear();
            _clothesMatCache.Clear();
            _clothesMatCacheDic.Clear();
        }

        public void ClearAllClothesCache() {
            _clothesMeshCache.Clear();
            _clothesMeshCacheDic.Clear();
            _clothesMatCache.Clear();
            _clothesMatCacheDic.Clear();
        }

        public void SetRepelResourceData(JsonData repelResourceDefaults) {
            ParseRepelResourceData(repelResourceDefaults, _repelResourceData);
        }

        public void SetRenewalRepelResourceData(JsonData repelResourceDefaults) {
            ParseRepelResourceData(repelResourceDefaults, _renewalRepelResourceData);
        }

        /// <summary>
        /// Fills the given map from a JSON array of repel entries, each with "resource_type",
        /// "resource_name", "color" and optionally "dummy_shader_configs". Null input returns
        /// without clearing anything. Dictionary.Add throws if two entries resolve to the same
        /// part, or if two colour matches share a resource name.
        /// </summary>
        private void ParseRepelResourceData(JsonData repelResourceDefaults, Dictionary<UserData.Part, string> repelResourceData) {
            if (repelResourceDefaults == null)
                return;
            // Stored before parsing, so it reflects the last non-null input even if parsing throws
            // later.
            RepelResourceDefaults = repelResourceDefaults;
            repelResourceData.Clear();
            // The colour map is shared by both repel maps, so parsing either one discards colours
            // parsed for the other.
            _repelResourceColorData.Clear();
            for (int i = 0; i < repelResourceDefaults.Count; i++) {
                JsonData repelData = repelResourceDefaults[i];
                string resTypeStr = repelData["resource_type"].ToString();
                string resName = repelData["resource_name"].ToString();
                UserData.Part part = GetResPartType(resTypeStr);
                string color = repelData["color"].ToString();
                // The colour kept is the first item's "shader_value" from each config whose
                // "color" equals the entry's colour; it is later split by ParseComposedColor.
                if (!string.IsNullOrEmpty(color)) {
                    JsonData configs = repelData["dummy_shader_configs"];
                    if (configs != null) {
                        for (int j = 0; j < configs.Count; j++) {
                            if (color.Equals(configs[j]["color"].ToString())) {
                                _repelResourceColorData.Add(resName, configs[j]["dummy_shader_config_items"][0]["shader_value"].ToString());
                            }
                        }
                    }
                }

                repelResourceData.Add(part, resName);
            }
        }

        /// <summary>
        /// Applies each stored colour of the five specially handled parts after the initial build.
        /// Any exception, such as a missing colour key, is logged rather than thrown, so the rest
        /// of PlayerFullItemsComplete still runs.
        /// </summary>
        private void ChangePartColor() {
            try {
                if (_avatarPartColors.ContainsKey(UserData.Part.Hairstyle)) {
                    ChangeHairColor(_avatarPartColors[UserData.Part.Hairstyle]);
                }

                if (_avatarPartColors.ContainsKey(UserData.Part.Body)) {
                    ChangeSkinColor(_avatarPartColors[UserData.Part.Body]);
                }

                if (_avatarPartColors.ContainsKey(UserData.Part.Eye)) {
                    ChangeEyesColor(_avatarPartColors[UserData.Part.Eye]);
                }

                if (_avatarPartColors.ContainsKey(UserData.Part.Beard)) {
                    ChangeBeardColor(_avatarPartColors[UserData.Part.Beard]);
                }

                if (_avatarPartColors.ContainsKey(UserData.Part.Mouth)) {
                    ChangeMouthColor(_avatarPartColors[UserData.Part.Mouth]);
                }
            } catch (System.Exception ex) {
                Singleton<DebugMgr>.Instance.LogError(string.Format("ChangePartColor failed : {0}", ex), "SCRIPT ERROR");
            }
        }

        /// <summary>
        /// Second step of the initial load: resolves the mesh bundle and asset name from the part
        /// name, then loads the mesh asynchronously and instantiates it with the given material.
        /// </summary>
        private void ApplyMesh2Avatar(string partName, Material cacheMatObj) {
            UserData.Part partType = GetResPartType(partName);
            string[] meshNameInfo = AvatarUtil.GetMeshNameInfo(partName);
            string meshName = meshNameInfo[1];
            // Wing meshes may be swapped for their "_plus" variant depending on the scene type
            // (see ChangeSpecificWingMesh).
            meshName = ChangeSpecificWingMesh(meshName);

            string meshAssetBundleName = meshNameInfo[0];

            Singleton<AssetBundleMgr>.Instance.LoadMeshAsync(meshAssetBundleName, meshName, mesh => {
                if (mesh != null) {
                    LoadAvatarClothesSync(mesh, partName, partType, cacheMatObj);
                } else {
                    Singleton<DebugMgr>.Instance.Log(string.Format("LoadMeshAsync: part {0} {1} {2} mat is null", partType, partName, partName), "AVATAR");
                    // A missing mesh restarts the whole load with the part's default name,
                    // beginning again from the material.
                    LoadAvatarClothes(partType, GetDefaultData(partType));
                    Singleton<DebugMgr>.Instance.Log("mesh meshAssetBundleName:" + meshAssetBundleName + " meshName:" + meshName, "AVATAR");
                }
            });
        }

        /// <summary>
        /// Builds the clothes object for a newly loaded part, binds it to the body's bones,
        /// registers it in _avatarParts and counts it as finished.
        /// </summary>
        private void LoadAvatarClothesSync(GameObject mesh, string partName, UserData.Part partType, Material mat) {
            GameObject clothes = Object.Instantiate(mesh);
            // The object is named after the part name; RefreshAvatar and RefreshPart compare
            // against this name to decide whether a part needs changing.
            clothes.name = partName;
            clothes.layer = LayerMask.NameToLayer("UI");
            for (var i = 0; i < clothes.transform.childCount; i++) {
                Transform childT = clothes.transform.GetChild(i);
                childT.gameObject.layer = LayerMask.NameToLayer("UI");
            }

            clothes.transform.parent = _avatar.AvatarTransform;
            clothes.transform.localScale = DefaultScale;
            clothes.transform.localPosition = Vector3.zero;

            SkinnedMeshRenderer[] smrs = clothes.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var smr in smrs) {
                // Every renderer shares the cached material. The colour setters later go through
                // .material, which Unity clones per renderer, so the cached material itself is not
                // tinted.
                smr.sharedMaterial = mat;
            }

            // The clothes keep their own skeleton objects, but their renderers are rebound to the
            // body's bones so they follow its animation.
            BonesReplaceForModel(clothes);
            // Add throws if the slot already exists, so each part is loaded through this path only
            // once.
            _avatarParts.Add(partType, clothes);

            PlayerFullItemsComplete();
        }

        /// <summary>
        /// Counts one finished part load. The expected total is the config length, plus one when
        /// the seat has an available config. Only when the count first equals that total does it
        /// run the one-time setup, in order: blend shape indexing, hiding empty and hidden parts,
        /// beard and face shapes, colours, expression parts and finally the animator.
        /// </summary>
        public void PlayerFullItemsComplete() {
            int id = _avatar.Config.Length;
            //add seat config
            if (AvatarSeat.SeatConfigAvailable(_avatar.Seat.Name)) {
                id++;
            }

            _playerFullItems++;
            // Equality, not >=, makes the setup run at most once, because the count keeps rising
            // after that. This matters because InitBlendShapesDic uses Dictionary.Add.
            if (_playerFullItems == id) {
                InitBlendShapesDic(_avatarBody);

                // Empty parts are merged into the hidden set before any object is deactivated.
                foreach (UserData.Part part in EmptyPartSet) {
                    HidePartSet.Add(part);
                }

                foreach (UserData.Part part in HidePartSet) {
                    if (_avatarParts.ContainsKey(part)) {
                        _avatarParts[part].SetActive(false);
                    }
                }

                // The beard slot must exist by this point, or the indexer throws.
                if (_avatarParts[UserData.Part.Beard].activeSelf) {
                    UpdateBeardBlendShapesDic();
                }

                ChangeFacePart();

                ChangePartColor();
                _avatar.AvatarExpression.InitPartObjectList();
                _avatar.LoadAvatarAnimator(_avatar.AnimatorName);
            }
        }

        /// <summary>
        /// Last step of every runtime part change. It decrements the shared countdown and, once no
        /// changes are pending, rebuilds HidePartSet and sets every slot's active state from it.
        /// </summary>
        private void ApplyHideSet() {
            Interlocked.Decrement(ref _refreshClothesCountdown);
            if (_refreshClothesCountdown > 0) {
                return;
            }

            // Repel parts and empty parts are always hidden.
            foreach (UserData.Part part in _repelResourceData.Keys) {
                HidePartSet.Add(part);
            }

            foreach (UserData.Part part in EmptyPartSet) {
                HidePartSet.Add(part);
            }

            List<UserData.Part> hideKeys = new List<UserData.Part>(HidePartSet);
            // Removable parts stay in the hidden set whatever their repel status. A non-removable
            // part stays hidden only while repel data holds it; for example, a Suit added by
            // ChangePart is released here unless it is removable or still held by repel data.
            foreach (UserData.Part part in hideKeys) {
                if (UserData.RemovablePartSet.Contains(part)) {
                    continue;
                }

                if (!_repelResourceData.ContainsKey(part)) {
                    HidePartSet.Remove(part);
                    continue;
                }
            }

            // Every slot, including the body if it is registered, becomes active exactly when it
            // is not in HidePartSet.
            foreach (var part in _avatarParts) {
                part.Value.SetActive(!HidePartSet.Contains(part.Key));
            }

            // Reset to 0 so that a count taken below zero by extra calls does not carry into the
            // next batch.
            _refreshClothesCountdown = 0;
        }

        /// <summary>
        /// Swaps one existing slot to a new item. It loads the material from the cache or
        /// asynchronously, then hands it to ApplyChange2Avatar; a missing material goes to
        /// ChangePartToDefault. Each path ends in exactly one ApplyHideSet.
        /// </summary>
        private void ChangePartStraight(UserData.Part part, string partName,
            Dictionary<UserData.ColorKeyEnum, string> colorMap) {
            // Version-gated parts still call ApplyHideSet, so the count raised for them is used
            // up.
            if (!Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11301")) {
                if (VERSION_11300_PART_SET.Contains(part)) {
                    ApplyHideSet();
                    return;
                }
            }

            // The slot must already exist from the initial load; the indexer throws otherwise.
            GameObject partObject = _avatarParts[part];
            
            Material cacheMat = GetClothesMatCache(partName);
            if (cacheMat != null) {
                ApplyChange2Avatar(part, partName, partObject, cacheMat, colorMap);
                return;
            }

            Singleton<AssetBundleMgr>.Instance.LoadPartsAsync(partName, partName, mat => {
                if (mat == null) {
                    ChangePartToDefault(part, partName, colorMap);
                } else {
                    CacheClothesMat(mat);
                    ApplyChange2Avatar(part, partName, partObject, mat, colorMap);
                }
            });
        }

        /// <summary>
        /// A missing material or mesh falls back to the part's default once; when that is missing
        /// too, the change only ends.
        /// </summary>
        private void ChangePartToDefault(UserData.Part part, string partName, Dictionary<UserData.ColorKeyEnum, string> colorMap) {
            if (!partName.Equals(GetDefaultData(part))) {
                ChangePartStraight(part, GetDefaultData(part), colorMap);
            } else {
                ApplyHideSet();
            }
        }

        /// <summary>
        /// Loads the mesh for a runtime change and passes it to ChangePartStraightSync. Outside a
        /// room, a slot whose name already equals the mesh name skips the mesh load and only has
        /// its material replaced.
        /// </summary>
        private void ApplyChange2Avatar(UserData.Part part, string partName, GameObject partObject, Material cacheMatObj,
            Dictionary<UserData.ColorKeyEnum, string> colorMap) {
            var nameArr = AvatarUtil.GetMeshNameInfo(partName);
            string meshName = nameArr[1];
            
            if (!_avatar.IsInRoom) {
                if (_avatarParts.ContainsKey(part)) {
                    if (_avatarParts[part].name.Equals(meshName)) {
                        ChangePartStraightSync(null, partObject, part, partName, cacheMatObj, false, colorMap);
                        return;
                    }
                }
            }

            // The wing variant is chosen only when a mesh is actually loaded; the reuse check
            // above compares the unmodified mesh name.
            meshName = ChangeSpecificWingMesh(meshName);

            string meshAssetBundleName = nameArr[0];
            // A missing mesh changes the slot to the part's default, as a missing material does.
            Singleton<AssetBundleMgr>.Instance.LoadMeshAsync(meshAssetBundleName, meshName, obj => {
                if (obj != null) {
                    ChangePartStraightSync(obj, partObject, part, partName, cacheMatObj, true, colorMap);
                } else {
                    Singleton<DebugMgr>.Instance.Log(string.Format("LoadMeshAsync 2: part {0} {1} {2} mat is null", part, partName, partName), "AVATAR");
                    ChangePartToDefault(part, partName, colorMap);
                }
            });
        }

        /// <summary>
        /// Past target version 11000, wing meshes get a "_plus" suffix when GameMgr's scene type is
        /// "4" or "1"; for example, "n_wing_3" becomes "n_wing_3_plus". Otherwise the name is
        /// returned unchanged.
        /// </summary>
        private string ChangeSpecificWingMesh(string meshName) {
            if (!Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11000")) {
                return meshName;
            }
            
            if ((Singleton<GameMgr>.Instance.SceneType.Equals("4") || Singleton<GameMgr>.Instance.SceneType.Equals("1")) && meshName.Contains("wing")) {
                meshName += "_plus";
            }

            return meshName;
        }

        /// <summary>
        /// Applies a colour map after a part change; null or empty maps are skipped, so callers can
        /// pass null for "keep the default look".
        /// </summary>
        private void PostChangePartColor(UserData.Part part, Dictionary<UserData.ColorKeyEnum, string> colorMap) {
            if (colorMap == null || colorMap.Count == 0) {
                return;
            }

            ChangeColor(part, colorMap);
        }

        /// <summary>
        /// Updates the slot object in place: every renderer in the slot gets the material and, when
        /// changeMesh is set, the mesh of the loaded object's first renderer. The object itself
        /// stays, so its bone binding from the initial load is kept.
        /// </summary>
        private void ChangePartStraightSync(GameObject obj, GameObject partObject, UserData.Part part, string partName, Material mat, bool changeMesh, Dictionary<UserData.ColorKeyEnum, string> colorMap) {
            var curSmrs = partObject.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var curSmr in curSmrs) {
                if (changeMesh) {
                    // obj is null only when changeMesh is false, so it is read only inside this
                    // branch.
                    curSmr.sharedMesh = obj.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh;
                }

                curSmr.sharedMaterial = mat;
            }

            // Renamed so that later name comparisons see the new item.
            partObject.name = partName;
            PostChangePartColor(part, colorMap);
            if (part == UserData.Part.Beard) {
                // A new beard mesh brings its own blend shape list, so the list is rebuilt and
                // weighted to the current face type.
                UpdateBeardBlendShapesDic();
            }

            if (part == UserData.Part.Eyelash || part == UserData.Part.Eyebrow) {
                RefreshExpression();
            }

            // Always last, so visibility is applied after the slot holds its new mesh and
            // material.
            ApplyHideSet();
        }

        /// <summary>
        /// Reapplies the expression for the animation now playing, with "_loop" stripped from the
        /// name; for example, "idle_loop" is looked up as "idle".
        /// </summary>
        private void RefreshExpression() {
            string curAnimName = Singleton<AnimMgr>.Instance.GetCurrentAnimationName(_avatar);
            // Replace removes every "_loop" in the name, not only the trailing one.
            if (curAnimName.EndsWith("_loop")) {
                curAnimName = curAnimName.Replace("_loop", "");
            }

            _avatar.AvatarExpression.ChangePoseExpression(curAnimName);
        }

        /// <summary>
        /// Rebinds each renderer of a model to the body's bones by matching names. Each bone takes
        /// the first same-named entry in _allBones, and a bone with no match is left out of the new
        /// array; the root bone is rebound the same way.
        /// </summary>
        public void BonesReplaceForModel(GameObject repModel) {
            SkinnedMeshRenderer[] swappedParts = repModel.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer smr in swappedParts) {
                List<Transform> newBones = new List<Transform>();
                foreach (Transform bone in smr.bones) {
                    foreach (Transform tBone in _allBones) {
                        if (tBone.name == bone.name) {
                            newBones.Add(tBone);
                            break;
                        }
                    }
                }

                smr.bones = newBones.ToArray();
                foreach (Transform tBone in _allBones) {
                    if (tBone.name == smr.rootBone.name) {
                        smr.rootBone = tBone;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Indexes the body's blend shapes by renderer and shape name after all parts are loaded,
        /// filling the per-feature dictionaries that the weight and expression code reads. Past
        /// version 11301, eyelash shapes come from the separate Eyelash part instead of the body's
        /// eyelash renderers.
        /// </summary>
        private void InitBlendShapesDic(GameObject body) {
            //Part.Eye
            SkinnedMeshRenderer[] bodySmrs = body.GetComponentsInChildren<SkinnedMeshRenderer>();
            for (int i = 0; i < bodySmrs.Length; i++) {
                SkinnedMeshRenderer bodySmr = bodySmrs[i];
                // Eye renderers are matched by object name before their blend shapes are read;
                // "eyelash_l" does not contain "eye_l", so eyelashes are not taken as eyes.
                if (bodySmr.gameObject.name.Contains("eye_l")) {
                    LeftEyeSmr = bodySmr;
                }
                else if (bodySmr.gameObject.name.Contains("eye_r")) {
                    RightEyeSmr = bodySmr;
                }

                int blendShapesCount = bodySmr.sharedMesh.blendShapeCount;
                for (int j = 0; j < blendShapesCount; j++) {
                    string blendShapeName = bodySmr.sharedMesh.GetBlendShapeName(j);
                    // On the body renderer, shape names are classified by the first substring that
                    // matches, in the order face, mouth, nose, eye, blink, gape. For example,
                    // "eye_blink_l" goes to the eye dictionary, not the blink one.
                    if (bodySmr.gameObject.name.Contains("body")) {
                        
                        BodySmr = bodySmr;
                        
                        if (blendShapeName.Contains("face")) {
                            _faceBlendShapeDic.Add(blendShapeName, j);
                        }
                        else if (blendShapeName.Contains("mouth")) {
                            _mouthBlendShapeDic.Add(blendShapeName, j);
                        }
                        else if (blendShapeName.Contains("nose")) {
                            _noseBlendShapeDic.Add(blendShapeName, j);
                        }
                        else if (blendShapeName.Contains("eye")) {
                            _eyeBlendShapeDic.Add(blendShapeName, j);
                        }
                        else if (blendShapeName.Contains("blink")) {
                            BodyBlinkBlendShapeDic.Add(blendShapeName, j);
                        }
                        else if (blendShapeName.Contains("gape")) {
                            BodyGapeBlendShapeDic.Add(blendShapeName, j);
                        }
                    }
                    else if (bodySmr.gameObject.name.Contains("eyelash_l")) {
                        LeftEyelashSmr = bodySmr;
                        if (blendShapeName.Contains("blink")) {
                            LeftEyelashBlinkBlendShape = j;
                        }
                        else {
                            _leftEyelashBlendShapeDic.Add(blendShapeName, j);
                        }
                    }
                    else if (bodySmr.gameObject.name.Contains("eyelash_r")) {
                        RightEyelashSmr = bodySmr;
                        if (blendShapeName.Contains("blink")) {
                            RightEyelashBlinkBlendShape = j;
                        }
                        else {
                            _rightEyelashBlendShapeDic.Add(blendShapeName, j);
                        }
                    }
                    else if (bodySmr.gameObject.name.Contains("Tongue")) {
                        // For the tongue and lower teeth, each shape overwrites the stored index,
                        // so the last shape on the renderer is the one kept.
                        TongueSmr = bodySmr;
                        TongueGapeBlendShape = j;
                    }
                    else if (bodySmr.gameObject.name.Contains("Tooth_down")) {
                        ToothDownSmr = bodySmr;
                        ToothDownGapeBlendShape = j;
                    }
                }
            }

            // Past version 11301, eyelashes live on their own part. Its blink_l and blink_r shapes
            // replace the indices found above, and all other shapes go to _eyelashBlendShapeDic.
            // If the part is missing, lip sync is never set up.
            if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11301")) {
                if (!AvatarPartsDict.TryGetValue(UserData.Part.Eyelash, out GameObject eyelashObj)) {
                    Singleton<DebugMgr>.Instance.LogError("Couldn't find gameObject Part.Eyelash", "SCRIPT ERROR");
                    return;
                }

                EyelashSmr = eyelashObj.GetComponentInChildren<SkinnedMeshRenderer>();
                int blendShapesCount = EyelashSmr.sharedMesh.blendShapeCount;
                for (int j = 0; j < blendShapesCount; j++) {
                    string blendShapeName = EyelashSmr.sharedMesh.GetBlendShapeName(j);

                    if (blendShapeName.Contains("blink_l")) {
                        LeftEyelashBlinkBlendShape = j;
                    } else if (blendShapeName.Contains("blink_r")) {
                        RightEyelashBlinkBlendShape = j;
                    } else {
                        _eyelashBlendShapeDic.Add(blendShapeName, j);
                    }
                }
            }
            
            
            // Lip sync is set up last because it needs BodySmr, which was assigned above.
            InitLipSync();
        }

        /// <summary>
        /// Rebuilds the beard's shape index and sets the shape named exactly like the current
        /// face_type to 100, with every other shape at 0. For example, with face_type "face_2",
        /// only the beard's "face_2" shape is on. A beard without a renderer or without shapes
        /// leaves the index empty.
        /// </summary>
        private void UpdateBeardBlendShapesDic() {
            BeardGapeBlendShapeDic.Clear();

            GameObject beardObj = _avatarParts[UserData.Part.Beard];
            var beardSmr = beardObj.GetComponentInChildren<SkinnedMeshRenderer>();

            if (beardSmr == null) {
                return;
            }

            int blendShapesCount = beardSmr.sharedMesh.blendShapeCount;
            if (blendShapesCount == 0) {
                return;
            }

            for (int index = 0; index < blendShapesCount; index++) {
                string blendShapeName = beardSmr.sharedMesh.GetBlendShapeName(index);
                BeardGapeBlendShapeDic.Add(blendShapeName, index);
                // Requires "face_type" in _blendShapesData; the indexer throws otherwise.
                if (blendShapeName.Equals(_blendShapesData["face_type"])) {
                    beardSmr.SetBlendShapeWeight(index, 100);
                }
                else {
                    beardSmr.SetBlendShapeWeight(index, 0);
                }
            }
        }

        /// <summary>
        /// Exclusive selection on the body: the shape named partType gets value and every other
        /// shape in the dictionary gets 0, so an unknown type turns them all off.
        /// </summary>
        private void ChangePartWeight(Dictionary<string, int> blendShapeDic, string partType, float value) {
            foreach (KeyValuePair<string, int> keyValue in blendShapeDic) {
                if (keyValue.Key == partType) {
                    BodySmr.SetBlendShapeWeight(keyValue.Value, value);
                }
                else {
                    BodySmr.SetBlendShapeWeight(keyValue.Value, 0);
                }
            }
        }

        /// <summary>
        /// Applies the eye type exclusively on the body and on the eyelashes. Past version 10805,
        /// the eyelash shape linked to the current pose through ConfigMgr.Anim2Expression is also
        /// driven, so on the left and right eyelash renderers two shapes can be on at once.
        /// </summary>
        private void ChangeEyeWeight(string partType, float value) {
            if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("10805")) {
                string linkedEyelashBlendShapePartType = "";
                if (_avatar != null) {
                    // The linked shape is used only when the current pose has an entry in
                    // Anim2Expression; otherwise it stays "" and nothing extra is set.
                    if (!string.IsNullOrEmpty(_avatar.CurrentPose) &&
                        ConfigMgr.Anim2Expression.ContainsKey(_avatar.CurrentPose)) {
                        linkedEyelashBlendShapePartType =
                            ConfigMgr.Anim2Expression[_avatar.CurrentPose];
                    }
                }

                foreach (KeyValuePair<string, int> keyValue in _eyeBlendShapeDic) {
                    if (keyValue.Key == partType) {
                        BodySmr.SetBlendShapeWeight(keyValue.Value, value);
                    }
                    else {
                        BodySmr.SetBlendShapeWeight(keyValue.Value, 0);
                    }
                }

                if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11301")) {
                    foreach (KeyValuePair<string, int> keyValue in _eyelashBlendShapeDic) {
                        if (keyValue.Key == partType) {
                            EyelashSmr.SetBlendShapeWeight(keyValue.Value, value);
                        }
                        else {
                            EyelashSmr.SetBlendShapeWeight(keyValue.Value, 0);
                        }
                    }
                }
                else {
                    // Before version 11301, eyelashes are the separate left and right body
                    // renderers, each weighted exclusively and then given the linked shape.
                    foreach (KeyValuePair<string, int> keyValue in _leftEyelashBlendShapeDic) {
                        if (keyValue.Key == partType) {
                            LeftEyelashSmr.SetBlendShapeWeight(keyValue.Value, value);
                        }
                        else {
                            LeftEyelashSmr.SetBlendShapeWeight(keyValue.Value, 0);
                        }

                        if (!string.IsNullOrEmpty(linkedEyelashBlendShapePartType)) {
                            if (keyValue.Key == linkedEyelashBlendShapePartType) {
                                LeftEyelashSmr.SetBlendShapeWeight(keyValue.Value, value);
                            }
                        }
                    }

                    foreach (KeyValuePair<string, int> keyValue in _rightEyelashBlendShapeDic) {
                        if (keyValue.Key == partType) {
                            RightEyelashSmr.SetBlendShapeWeight(keyValue.Value, value);
                        }
                        else {
                            RightEyelashSmr.SetBlendShapeWeight(keyValue.Value, 0);
                        }

                        if (!string.IsNullOrEmpty(linkedEyelashBlendShapePartType)) {
                            if (keyValue.Key == linkedEyelashBlendShapePartType) {
                                RightEyelashSmr.SetBlendShapeWeight(keyValue.Value, value);
                            }
                        }
                    }
                }
            }
            else {
                // At version 10805 and below, the same exclusive weighting is used with no
                // pose-linked eyelash shape.
                foreach (KeyValuePair<string, int> keyValue in _eyeBlendShapeDic) {
                    if (keyValue.Key == partType) {
                        BodySmr.SetBlendShapeWeight(keyValue.Value, value);
                    }
                    else {
                        BodySmr.SetBlendShapeWeight(keyValue.Value, 0);
                    }
                }

                foreach (KeyValuePair<string, int> keyValue in _leftEyelashBlendShapeDic) {
                    if (keyValue.Key == partType) {
                        LeftEyelashSmr.SetBlendShapeWeight(keyValue.Value, value);
                    }
                    else {
                        LeftEyelashSmr.SetBlendShapeWeight(keyValue.Value, 0);
                    }
                }

                foreach (KeyValuePair<string, int> keyValue in _rightEyelashBlendShapeDic) {
                    if (keyValue.Key == partType) {
                        RightEyelashSmr.SetBlendShapeWeight(keyValue.Value, value);
                    }
                    else {
                        RightEyelashSmr.SetBlendShapeWeight(keyValue.Value, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the hex in _BaseColor (the indexer throws if it is missing), sets it on every body
        /// material, and stores it as SkinColor and in the Body colour entry, creating that entry
        /// if needed. An invalid hex is logged once per material, and nothing is changed.
        /// </summary>
        private void ChangeSkinColor(Dictionary<UserData.ColorKeyEnum, string> colorMap) {
            string hexColor = colorMap[UserData.ColorKeyEnum._BaseColor];
            // Renderer.materials returns per-renderer material instances, so the colour does not
            // reach other avatars that share the source material.
            Material[] materials = BodySmr.materials;
            for (int i = 0; i < materials.Length; i++) {
                Material material = materials[i];
                if (ColorUtility.TryParseHtmlString(hexColor, out Color color)) {
                    this.SkinColor = color;
                    material.SetColor(UserData.ColorKeyEnum._BaseColor.ToString(), color);
                    if (_avatarPartColors.ContainsKey(UserData.Part.Body)) {
                        _avatarPartColors[UserData.Part.Body][UserData.ColorKeyEnum._BaseColor] = hexColor;
                    } else {
                        _avatarPartColors[UserData.Part.Body] = new Dictionary<UserData.ColorKeyEnum, string> {
                            {UserData.ColorKeyEnum._BaseColor, hexColor}
                        };
                    }
                    
                }
                else {
                    Singleton<DebugMgr>.Instance.LogError(string.Format("ChangePartColor hexColor is error : {0}", hexColor),
                        "SCRIPT ERROR");
                }
            }
        }

        /// <summary>
        /// The part's _BaseColor hex is written to the _EyeMaskColor property on both eye
        /// materials. Both eye renderers must have been found by InitBlendShapesDic.
        /// </summary>
        private void ChangeEyesColor(Dictionary<UserData.ColorKeyEnum, string> colorMap) {
            string hexColor = colorMap[UserData.ColorKeyEnum._BaseColor];
            Material leftEyeMat = LeftEyeSmr.material;
            Material rightEyeMat = RightEyeSmr.material;
            if (ColorUtility.TryParseHtmlString(hexColor, out Color color)) {
                leftEyeMat.SetColor(UserData.ColorKeyEnum._EyeMaskColor.ToString(), color);
                rightEyeMat.SetColor(UserData.ColorKeyEnum._EyeMaskColor.ToString(), color);
                // Unlike the other setters, this does not create a missing Eye entry; the outer
                // indexer throws if there is none.
                _avatarPartColors[UserData.Part.Eye][UserData.ColorKeyEnum._BaseColor] = hexColor;
            }
            else {
                Singleton<DebugMgr>.Instance.LogError(string.Format("ChangePartColor hexColor is error : {0}", hexColor),
                    "SCRIPT ERROR");
            }
        }

        /// <summary>
        /// Generic tint: sets material.color on the part's first renderer and records the hex under
        /// _BaseColor. Missing slots and invalid hex are logged.
        /// </summary>
        private void ChangePartColor(UserData.Part part, Dictionary<UserData.ColorKeyEnum, string> colorMap) {
            string hexColor = colorMap[UserData.ColorKeyEnum._BaseColor];
            if (ColorUtility.TryParseHtmlString(hexColor, out Color color)) {
                if (_avatarParts.ContainsKey(part)) {
                    SkinnedMeshRenderer smr = _avatarParts[part].GetComponentInChildren<SkinnedMeshRenderer>();
                    smr.material.color = color;
                    if (!_avatarPartColors.ContainsKey(part)) {
                        _avatarPartColors[part] = new Dictionary<UserData.ColorKeyEnum, string>();
                    }
                    _avatarPartColors[part][UserData.ColorKeyEnum._BaseColor] = hexColor;
                }
                else {
                    Singleton<DebugMgr>.Instance.LogError("ChangePartColor part is null", "SCRIPT ERROR");
                }
            }
            else {
                Singleton<DebugMgr>.Instance.LogError("ChangePartColor hexColor is error : " + hexColor, "SCRIPT ERROR");
            }
        }

        /// <summary>
        /// Needs both _HairMaskColor and _BaseColor in the map, and both must parse; either failure
        /// is logged with the mask hex only. Both values are written to the hair material and
        /// stored.
        /// </summary>
        private void ChangeHairColor(Dictionary<UserData.ColorKeyEnum, string> colorMap) {
            string hexColorHairMaskColor = colorMap[UserData.ColorKeyEnum._HairMaskColor];
            string hexColorBaseColor = colorMap[UserData.ColorKeyEnum._BaseColor];
            if (ColorUtility.TryParseHtmlString(hexColorHairMaskColor, out Color colorHairMaskColor) &&
                ColorUtility.TryParseHtmlString(hexColorBaseColor, out Color colorBaseColor)) {
                if (_avatarParts.ContainsKey(UserData.Part.Hairstyle)) {
                    SkinnedMeshRenderer smr = _avatarParts[UserData.Part.Hairstyle]
                        .GetComponentInChildren<SkinnedMeshRenderer>();
                    smr.material.SetColor(UserData.ColorKeyEnum._BaseColor.ToString(), colorBaseColor);
                    smr.material.SetColor(UserData.ColorKeyEnum._HairMaskColor.ToString(), colorHairMaskColor);
                    if (_avatarPartColors.ContainsKey(UserData.Part.Hairstyle)) {
                        _avatarPartColors[UserData.Part.Hairstyle][UserData.ColorKeyEnum._HairMaskColor] =
                            hexColorHairMaskColor;
                        _avatarPartColors[UserData.Part.Hairstyle][UserData.ColorKeyEnum._BaseColor] =
                            hexColorBaseColor;
                    }
                    else {
                        _avatarPartColors.Add(UserData.Part.Hairstyle,
                            new Dictionary<UserData.ColorKeyEnum, string>() {
                                {UserData.ColorKeyEnum._HairMaskColor, hexColorHairMaskColor},
                                {UserData.ColorKeyEnum._BaseColor, hexColorBaseColor}
                            });
                    }
                }
                else {
                    Singleton<DebugMgr>.Instance.LogError("ChangePartColor part is null", "SCRIPT ERROR");
                }
            }
            else {
                Singleton<DebugMgr>.Instance.LogError("ChangePartColor hexColor is error : " + hexColorHairMaskColor,
                    "SCRIPT ERROR");
            }
        }

        /// <summary>
        /// Sets the mouth colour and its two float intensities on the body child named "n_body1",
        /// not on BodySmr. The intensities are parsed with float.Parse, which throws on text that
        /// is not a number.
        /// </summary>
        private void ChangeMouthColor(Dictionary<UserData.ColorKeyEnum, string> colorMap) {
            string mouthColorHex = colorMap[UserData.ColorKeyEnum._MouthColor];
            string mouthColorIntensity = colorMap[UserData.ColorKeyEnum._MouthColorIntensity];
            string mouthSmoothIntensity = colorMap[UserData.ColorKeyEnum._MouthSmoothIntensity];
            if (ColorUtility.TryParseHtmlString(mouthColorHex, out Color color)) {
                SkinnedMeshRenderer smr =
                    _avatarBody.transform.Find("n_body1").GetComponent<SkinnedMeshRenderer>();
                Material mat = smr.material;
                mat.SetColor(UserData.ColorKeyEnum._MouthColor.ToString(), color);
                mat.SetFloat(UserData.ColorKeyEnum._MouthColorIntensity.ToString(),
                    float.Parse(mouthColorIntensity));
                mat.SetFloat(UserData.ColorKeyEnum._MouthSmoothIntensity.ToString(),
                    float.Parse(mouthSmoothIntensity));
                // A copy is stored so that later edits to the caller's map, such as the static
                // default, do not alter the recorded colours.
                _avatarPartColors[UserData.Part.Mouth] = new Dictionary<UserData.ColorKeyEnum, string>(colorMap);
            }
            else {
                Singleton<DebugMgr>.Instance.LogError(
                    "ChangeMouthColor mouthColorHex is error : " + mouthColorHex, "SCRIPT ERROR");
            }
        }

        /// <summary>
        /// The beard uses only _HairMaskColor; it is written to the beard material and stored,
        /// creating the entry if needed.
        /// </summary>
        private void ChangeBeardColor(Dictionary<UserData.ColorKeyEnum, string> colorMap) {
            string hexColor = colorMap[UserData.ColorKeyEnum._HairMaskColor];
            if (ColorUtility.TryParseHtmlString(hexColor, out Color color)) {
                if (_avatarParts.ContainsKey(UserData.Part.Beard)) {
                    SkinnedMeshRenderer smr =
                        _avatarParts[UserData.Part.Beard].GetComponentInChildren<SkinnedMeshRenderer>();
                    smr.material.SetColor(UserData.ColorKeyEnum._HairMaskColor.ToString(), color);
                    if (_avatarPartColors.ContainsKey(UserData.Part.Beard)) {
                        _avatarPartColors[UserData.Part.Beard][UserData.ColorKeyEnum._HairMaskColor] = hexColor;
                    }
                    else {
                        _avatarPartColors.Add(UserData.Part.Beard,
                            new Dictionary<UserData.ColorKeyEnum, string>() {
                                {UserData.ColorKeyEnum._HairMaskColor, hexColor}
                            });
                    }
                }
                else {
                    Singleton<DebugMgr>.Instance.LogError("ChangeBeardColor part is null", "SCRIPT ERROR");
                }
            }
            else {
                Singleton<DebugMgr>.Instance.LogError("ChangePartColor hexColor is error : " + hexColor,
                    "SCRIPT ERROR");
            }
        }

        /// <summary>
        /// Adds a material to the shared FIFO cache under its name. A name already present is left
        /// alone, and a full cache first evicts the oldest name from both the queue and the
        /// dictionary, so they stay in step.
        /// </summary>
        private void CacheClothesMat(Material mat) {
            if (_clothesMatCacheDic.ContainsKey(mat.name)) {
                return;
            }
            Singleton<DebugMgr>.Instance.Log(string.Format("CacheMatClothes start name:{0} count {1}", mat.name, _clothesMatCache.Count), "AVATAR");
            // With size 32, adding the 33rd distinct name removes the first one added.
            if (_clothesMatCache.Count >= _clothesCacheSize) {
                _clothesMatCacheDic.Remove(_clothesMatCache.Dequeue());
            }

            _clothesMatCache.Enqueue(mat.name);
            _clothesMatCacheDic.Add(mat.name, mat);
            Singleton<DebugMgr>.Instance.Log(string.Format("CacheMatClothes end count {0}", _clothesMatCache.Count), "AVATAR");
        }

        /// <summary>
        /// Returns the cached material for that name, or null when it is not cached.
        /// </summary>
        private Material GetClothesMatCache(string name) {
            if (_clothesMatCacheDic.ContainsKey(name)) {
                return _clothesMatCacheDic[name];
            }

            return null;
        }

        /// <summary>
        /// Splits a stored repel colour into base and hair mask colours. For example,
        /// "#111111,#222222" gives base "#111111" and mask "#222222", while a single value fills
        /// both keys. Text after a second comma is ignored.
        /// </summary>
        public static Dictionary<UserData.ColorKeyEnum, string> ParseComposedColor(string hexColor) {
            if (hexColor.Contains(",")) {
                string[] subColors = hexColor.Split(',');
                return new Dictionary<UserData.ColorKeyEnum, string>() {
                    {UserData.ColorKeyEnum._BaseColor, subColors[0]},
                    {UserData.ColorKeyEnum._HairMaskColor, subColors[1]},
                };
            }

            return new Dictionary<UserData.ColorKeyEnum, string>() {
                {UserData.ColorKeyEnum._BaseColor, hexColor},
                {UserData.ColorKeyEnum._HairMaskColor, hexColor},
            };
        }

        /// <summary>
        /// Parses a JSON object with "mouthColor", "mouthColorIntensity" and "mouthSmoothIntensity"
        /// into the keys ChangeMouthColor reads.
        /// </summary>
        public static Dictionary<UserData.ColorKeyEnum, string> ParseMouthColor(string hexColor) {
            JsonData colorData = JsonMapper.ToObject(hexColor);
            return new Dictionary<UserData.ColorKeyEnum, string>() {
                {UserData.ColorKeyEnum._MouthColor, colorData["mouthColor"].ToString()},
                {UserData.ColorKeyEnum._MouthColorIntensity, colorData["mouthColorIntensity"].ToString()},
                {UserData.ColorKeyEnum._MouthSmoothIntensity, colorData["mouthSmoothIntensity"].ToString()},
            };
        }

        /// <summary>
        /// Past version 11000, points the avatar's lip sync at the body's AudioSource, if the body
        /// has one, and at BodySmr, then starts it by calling Start directly.
        /// </summary>
        private void InitLipSync() {
            if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11000")) {
                AudioSource audioSource = _avatarBody.GetComponent<AudioSource>();
                if (_avatar.AudioLipSync != null) {
                    if (audioSource != null) {
                        _avatar.AudioLipSync.audioSource = audioSource;
                    }
                    
                    _avatar.AudioLipSync.targetBlendShapeObject = BodySmr;
                    _avatar.AudioLipSync.Start();
                }
            }
        }
    }
}
