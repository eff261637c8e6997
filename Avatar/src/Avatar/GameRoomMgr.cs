/*
 * Runs the seat layer of a voice room. It turns seat JSON into per-seat data, builds one holder
 * prefab instance per seat, creates or refreshes an avatar on each occupied seat, and drives the
 * seat UI for voice state, PK hearts and team colours, gifts, emoticons, talk spines and seat
 * interactions. Data flows SetUserData → CreateModelNode → CreateRoleNodeHolderObj →
 * InstantiateRoleNodeHolder → CreateRoleModel → AvatarMgr.CreateAvatar → AvatarReadyCallback, and
 * the seat dictionaries are all keyed by seat index. Seat layout waits for a shared counter fed by
 * SetGameView and by the holder count, and the native loading screen closes after three counted
 * steps. Atlas sprites go through one FIFO queue with a shared cache. Init must run before the
 * rest, since it finds the canvas, game view and PK background they use.
 */
using LitJson;
using Spine.Unity;
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Framework;
using Avatar;
using DG.Tweening;

namespace Avatar
{
    /// <summary>
    /// Reached through Singleton&lt;GameRoomMgr&gt;, so all seat state lives in this one instance.
    /// The public Dummy* methods take JsonData payloads and read fields by fixed key names;
    /// int.Parse throws on any of those values that is not an integer.
    /// </summary>
    public class GameRoomMgr : Singleton<GameRoomMgr>
    {
        #region const

        /// <summary>
        /// Asset bundle path and asset name of the per-seat holder prefab. ROOMATLAS_PATH is the
        /// atlas that every queued sprite key and the seat-0 "yellow" icon are loaded from.
        /// </summary>
        private const string ROLENODEHOLDER_PATH = "ui/rolenodeholder";
        private const string ROLENODEHOLDER_NAME = "RoleNodeHolder";
        private const string ROOMATLAS_PATH = "atlas/roomatlas";

        private const string CANVAS = "Canvas";

        private const string VOICE_STAGE_BG_2 = "voicestagebg2";
        private const string VOICE_STAGE_BG_1 = "voicestagebg1";
        private const string USEID = "useid";

        //------------------------------------------------------
        private const string HEARTRED = "heartred";  //红色心
        private const string HEARTBLUE = "heartblue"; //蓝色心
        /// <summary>
        /// These paths are looked up with Transform.Find inside one holder instance in
        /// InstantiateRoleNodeHolder, and a slash walks down one level. Where Find returns null,
        /// the chained GetComponent or gameObject throws, except for CPSpine and SeatSpine, which
        /// are checked on the spot, and longUIPos and gamePkheartIcon, which may stay null and are
        /// tested where they are used.
        /// </summary>
        private const string TOPNODEL = "topNodel";
        private const string ROLENAME_NICKNAME = "roleName/nickName";
        private const string VOICESTATEBG = "voicestatebg";
        private const string HEARTPARENTNODE = "heartParentNode";
        private const string HEARTICON = "heartIcon";
        private const string ANIMICON = "animIcon";
        private const string EMOOBJ = "emoobj";
        private const string EMOICON = "emoicon";
        private const string ROLENAME_HEARTTXT = "roleName/heartTxt";
        private const string DOWNNODEL = "downNodel";
        private const string ICON = "icon";
        private const string ADDNODE = "addNode";
        private const string SPINE = "spine";
        private const string UPSEAT = "upseat";
        private const string HOST = "host";
        private const string LOCK = "lock";
        private const string ROLENAME_HOSTTXT = "roleName/hosttxt";
        private const string CPSPINE = "CPSpine";
        private const string SEATSPINE = "SeatSpine";
        private const string SEATSPINEROOT = "SeatSpineRoot";
        private const string LONGUIPOS = "longUIPos";
        private const string GAMEPKHEARTICON = "gamePkheartIcon";
        //------------------------------------------------------

        private const string SPECIALINT_1 = "specialint1";
        /// <summary>
        /// Compared against interaction_id in DummySeatInteraction, together with SPECIALINT_1
        /// above. Any other id is ignored there.
        /// </summary>
        private const string SPECIALINT_2 = "specialint2";
        private const string SPECIALINT_3 = "specialint3";
        private const string SPECIALINT_4 = "specialint4";
        private const string SPECIALINT_5 = "specialint5";
        private const string SPECIALINT_6 = "specialint6";
        private const string SPECIALINT_7 = "specialint7";
        private const string SPECIALINT_8 = "specialint8";

        #endregion


        /// <summary>
        /// Seat index to the UI references of that seat's holder. RoleNodeObj is a struct, so a
        /// change only sticks when a whole entry is written back, as InstantiateRoleNodeHolder
        /// does.
        /// </summary>
        private Dictionary<int, RoleNodeObj> _roleNodeObjDic = new Dictionary<int, RoleNodeObj>();

        /// <summary>
        /// Seat index to extra spine and particle slots. Every holder built here stores a fresh,
        /// empty instance.
        /// </summary>
        private Dictionary<int, RoleNodeInfo> _roleNodeInfoDic = new Dictionary<int, RoleNodeInfo>();

        /// <summary>
        /// Seat index to the latest parsed seat data. Its Count is the number of holders the first
        /// build waits for before it counts as finished.
        /// </summary>
        private Dictionary<int, UserData.UserModeData> _gameRoleModeList = new Dictionary<int, UserData.UserModeData>();

        /// <summary>
        /// Seat index to the created avatar. A seat with no entry has no avatar yet, which
        /// CreateRoleModel uses to choose between creating and refreshing.
        /// </summary>
        private Dictionary<int, BaseAvatar> _baseAvatarDic = new Dictionary<int, BaseAvatar>();

        /// <summary>
        /// Per seat, true while a gift icon animation is running on that seat's single animIcon. A
        /// new gift for a busy seat is dropped rather than overlapped.
        /// </summary>
        private Dictionary<int, bool> _curIndexRoleAnimStateDic = new Dictionary<int, bool>();

        /// <summary>
        /// Per seat, true while an emoticon is on screen. IEHideObj clears it after the display
        /// time.
        /// </summary>
        private Dictionary<int, bool> _emoticonDic = new Dictionary<int, bool>();

        /// <summary>
        /// FIFO of seats whose target-gift animations are running. Each finishing animation clears
        /// the flag of the earliest entry.
        /// </summary>
        private List<int> _targetAnimList = new List<int>();

        /// <summary>
        /// The same FIFO for sender-gift animations, read by IEPlaySendGiftAnim.
        /// </summary>
        private List<int> _sendAnimList = new List<int>();

        /// <summary>
        /// Loaded holder prefab. It stays null until the first load finishes, and
        /// CreateRoleNodeHolderObj checks for that.
        /// </summary>
        private GameObject _roleNodeHolder;

        private Transform _gameView;

        private Transform _gameRoomRoot;

        /// <summary>
        /// Canvas rect height in canvas units, read in SetGameView after the reference resolution
        /// is set.
        /// </summary>
        private float _recHeight;

        /// <summary>
        /// Holders built so far. Rebuilds of an existing seat count too, and the value is compared
        /// with the seat count to detect the end of the first build.
        /// </summary>
        private float _roleNodeHolderNum = 0;//the number of create node holder obj

        /// <summary>
        /// True until GameRoomInitFinishCallBack is emitted. Both places that emit it clear the
        /// flag, so the event goes out once.
        /// </summary>
        private bool _isInitRefreshPanel = true;

        /// <summary>
        /// Seat index to whether that seat may still start an avatar creation. It is set false when
        /// CreateAvatar is called, so a second call during the load does not start another.
        /// </summary>
        private Dictionary<int, bool> _tempCreateList = new Dictionary<int, bool>();

        /// <summary>
        /// Usable game-view height in canvas units: canvas height minus the top and bottom margins.
        /// It is -1 until SetGameView runs.
        /// </summary>
        private float gameviewHeight = -1;

        /// <summary>
        /// Seat-number arrays of the current PK. Outside a PK they are null, which makes talk
        /// spines use skin "B".
        /// </summary>
        private JsonData _red_team;
        private JsonData _blue_team;

        /// <summary>
        /// Number of seats whose member carries user_dummy_info in the last full SetUserData. The
        /// first build is finished once this many avatars exist, or right away when it is zero.
        /// </summary>
        private float _avatarNum = 0;

        /// <summary>
        /// Cached waits reused by the coroutines: _waitTime is 30 s, _waitTime_3 0.3 s, _waitTime_5
        /// 0.5 s, _waitTime_30 3 s, _waitTime_6 0.6 s and _waitTime10 1 s. They are built in
        /// InitCoroutineWaitTime, so any coroutine that uses them needs Init to have run.
        /// </summary>
        WaitForSeconds _waitTime;
        private WaitForSeconds _waitTime_3;
        private WaitForSeconds _waitTime_5;
        private WaitForSeconds _waitTime_30;
        private WaitForSeconds _waitTime_6;
        private WaitForSeconds _waitTime10;

        private GameObject _pkStartBg;

        /// <summary>
        /// Counts the layout preconditions. SetAvatarRoomOffsetPos runs when this reaches 2.
        /// </summary>
        private int _setGameViewPosSchedule = 0;
        /// <summary>
        /// Counts steps toward closing the native loading screen. CloseMelderixLoading acts only
        /// when it equals 3.
        /// </summary>
        private int _closeMelderixLoadSchedule = 0;

        /// <summary>
        /// True from InitCamera until Update first sees the game-room camera's priority change.
        /// </summary>
        private bool _isInitCinemachine = false;

        private CinemachineVirtualCamera _cmGameRoom;
        /// <summary>
        /// Orthographic size last set by AdjustCameraViewport, 6 before that.
        /// SetAvatarRoomOffsetPos reads it to choose its scale reference.
        /// </summary>
        private float _scaleSize = 6;
        private int _previousPriority;

        /// <summary>
        /// User id to seat index, maintained by SetUserData(int, ...). GetUserIndex reads it for
        /// every event that names a user.
        /// </summary>
        private Dictionary<string, int> _userIndexDic = new Dictionary<string, int>();


        /// <summary>
        /// Avatars in the order they first registered. Update's blink loop walks this list.
        /// </summary>
        private List<BaseAvatar> _baseAvatarList = new List<BaseAvatar>();

        private Transform _canvas;

        /// <summary>
        /// Number of occupied seats (non-empty id), adjusted on each seat change in
        /// SetUserData(int, ...).
        /// </summary>
        private float _curAvatarNum = 0;

        /// <summary>
        /// App version parsed as an integer in Init. Versions at or above _appVersion_10502 enable
        /// talk actions and the receive-message check.
        /// </summary>
        private int _appVersion;

        private int _appVersion_10502 = 10502;

        /// <summary>
        /// Volume threshold: DummyTalkSpine ignores any volume below it.
        /// </summary>
        private float _talkMinDecibel = 30;

        /// <summary>
        /// Sprite cache by atlas key, shared by all images. The queue runs one load at a time, so a
        /// key queued twice is fetched once and the second request is served from this cache.
        /// </summary>
        private Dictionary<string, Sprite> _spriteDic = new Dictionary<string, Sprite>();
        private Queue<SpriteInfo> _spriteQueue = new Queue<SpriteInfo>();
        /// <summary>
        /// True while a sprite load is out; the queue then waits for its callback, so sprites
        /// reach each image in the order they were asked for.
        /// </summary>
        private bool _isLoadingSprite = false;

        public bool GetIsInitRefreshPanel()
        {
            return _isInitRefreshPanel;
        }

        public void InitCamera()
        {
            // m_DefaultBlend is a struct, so the edited copy is written back to the brain.
            CinemachineBlendDefinition definition = UIMgr.Instance.MainCamera.GetComponent<CinemachineBrain>().m_DefaultBlend;
            // A Cut style with zero time makes a change of live virtual camera take effect at
            // once, without a blend.
            definition.m_Style = CinemachineBlendDefinition.Style.Cut;
            definition.m_Time = 0.0f;
            UIMgr.Instance.MainCamera.GetComponent<CinemachineBrain>().m_DefaultBlend = definition;
            CameraMgr.Instance.Init();

            _cmGameRoom = UIMgr.Instance.UIRoot.transform.Find("VircualCamera/CM_GameRoom").GetComponent<CinemachineVirtualCamera>();
            // Update compares against this priority; the first time they differ it schedules
            // IEGetGameViewInfo.
            _previousPriority = _cmGameRoom.Priority;
            _isInitCinemachine = true;

            CameraMgr.Instance.CameraTransform(VirtualCameraType.CM_GameRoom);
        }

        private bool _isCanCloseMelderixLoad = true;
        public bool IsCanCloseMelderixLoad
        {
            get
            {
                return _isCanCloseMelderixLoad;
            }
        }

        /// <summary>
        /// One pending sprite request: the image to fill and the atlas key to put on it.
        /// </summary>
        class SpriteInfo
        {
            public Image Image { get; set; }
            public string Key { get; set; }

            public SpriteInfo(Image image, string key)
            {
                Image = image;
                Key = key;
            }
        }

        /// <summary>
        /// Enqueues the request and starts the queue only when no load is out. Otherwise the
        /// running load's callback carries on with this item in turn.
        /// </summary>
        public void AddSpriteToQueue(Image img, string key)
        {
            var spriteInfo = new SpriteInfo(img, key);
            _spriteQueue.Enqueue(spriteInfo);
            if (!_isLoadingSprite)
            {
                ProcessNextSpriteInQueue();
            }
        }

        /// <summary>
        /// Takes requests in order. A cached key is applied at once and the method recurses to the
        /// next item. A missing key starts one async load and stops until its callback. An empty
        /// queue ends the chain with _isLoadingSprite false, so the next AddSpriteToQueue restarts
        /// it.
        /// </summary>
        private void ProcessNextSpriteInQueue()
        {
            if (_spriteQueue.Count == 0)
            {
                return;
            }

            SpriteInfo spriteInfo = _spriteQueue.Dequeue();

            if (_spriteDic.TryGetValue(spriteInfo.Key, out Sprite sprite))
            {
                spriteInfo.Image.sprite = sprite;
                ProcessNextSpriteInQueue();
            }
            else
            {
                // The load is asynchronous, so the queue waits and resumes from its callback.
                _isLoadingSprite = true;
                AssetBundleMgr.Instance.LoadAllResAsync<Sprite>(ROOMATLAS_PATH, spriteInfo.Key, (Sprite _obj) =>
                {
                    _isLoadingSprite = false;
                    string key = spriteInfo.Key; 
                    _spriteDic[key] = _obj;
                    spriteInfo.Image.sprite = _obj; 
                    ProcessNextSpriteInQueue();
                });
            }
        }

        /// <summary>
        /// Waits one frame, then loads the holder prefab. Once it is stored, asks the native side
        /// for all seats' info and moves the loading progress to AskRoomInfo.
        /// </summary>
        private IEnumerator IELoadRoleNodeHolder()
        {
            yield return null;
            AssetBundleMgr.Instance.LoadResAsync(ROLENODEHOLDER_PATH, ROLENODEHOLDER_NAME,
                (GameObject _obj) =>
                {
                    _roleNodeHolder = _obj;
                  
                    MelderixMgr.Instance.SendNativeMessage("dummy_load_all_seats_info", null);
                    MelderixMgr.Instance.UpdateLoadingProgress(ProgressUtil.AskRoomInfo);

                }
            );
        }

        private void InitCoroutineWaitTime()
        {
            _waitTime = new WaitForSeconds(30);
            _waitTime_3 = new WaitForSeconds(0.3f);
            _waitTime_5 = new WaitForSeconds(0.5f);
            _waitTime_30 = new WaitForSeconds(3);
            _waitTime_6 = new WaitForSeconds(0.6f);
            _waitTime10 = new WaitForSeconds(1.0f);

        }

        public void Init()
        {
            Transform uiRoot = UIMgr.Instance.UIRoot.transform;

            _gameRoomRoot = uiRoot.Find("GameRoomRoot");

            // The holder prefab load starts a frame later through a coroutine, while everything
            // below runs now, so the prefab is not yet there when Init returns.
            CoroutineHelper.instance.DoFunc("LoadSprite", IELoadRoleNodeHolder(),false);

            // int.Parse throws when AppVersion is not a plain integer string, and then the camera
            // and talk manager below are never set up.
            _appVersion = int.Parse(GameMgr.Instance.AppVersion);

            InitCamera();

            RoomTalkMgr.Instance.Init();

            InitCoroutineWaitTime();

            uiRoot.Find("AvatarRoot").gameObject.SetActive(false);

            _canvas = uiRoot.Find(CANVAS);

            GameObject _recHeightObj = _canvas.Find("recheight").gameObject;
            _recHeightObj.SetActive(false);

            _pkStartBg = _canvas.Find("pkStart").gameObject;
            _pkStartBg.SetActive(false);

            
            UIMgr.Instance.LightMultiple.SetActive(true);
            UIMgr.Instance.LightSingle.SetActive(false);

            _gameView = _canvas.Find("gameview");

            // Zero offsets make the game view's rect equal to its anchor rectangle, until
            // SetGameView applies the channel margins.
            RectTransform gameViewReRect = _gameView.GetComponent<RectTransform>();
            gameViewReRect.offsetMax = Vector2.zero;
            gameViewReRect.offsetMin = Vector2.zero;
            _gameView.localPosition = Vector3.zero;


            // The receive-message check is turned on only for app versions 10502 and later.
            if (_appVersion >= _appVersion_10502)
            {
                RoomTalkMgr.Instance.InitCheckReceiveMsg();
            }

            RoomSeatinteraction.Instance.Init(_canvas);
        }

        //设置麦位语音状态图标
        public string SetCurVoiceState(int _n32curStatus)
        {
            // Maps the raw status to an atlas key. Muted states get voicestagebg2, AUDIO_CLOSED
            // gets voicestagebg1, and any other value, including one outside the enum, gives an
            // empty string, which SetVoiceStateInfo treats as hiding the icon.
            VoiceState _curVoiceState = (VoiceState)_n32curStatus;
            string _voiceStateStr = string.Empty;

            switch (_curVoiceState)
            {
                case VoiceState.AUDIO_MUTED:
                case VoiceState.AUDIO_CLOSED_AND_MUTED:
                    _voiceStateStr = VOICE_STAGE_BG_2;
                    break;
                case VoiceState.AUDIO_CLOSED:
                    _voiceStateStr = VOICE_STAGE_BG_1;
                    break;
            }

            return _voiceStateStr;
        }

        /// <summary>
        /// Compares the screen aspect with 9:16 and raises the orthographic size above 6. A taller
        /// screen (ratio below 1) adds (1 - ratio)·6: 1080×2340 gives a ratio of about 0.82 and a
        /// size of about 7.08. A wider or equal screen adds (1 - 1/ratio)/2: 1080×1920 gives size
        /// 6, and 1536×2048 gives a ratio of 1.33 and a size of 6.125.
        /// </summary>
        private void AdjustCameraViewport()
        {
            float _spriteAspect = 9f / 16f; // 您的切片期望的宽高比
            float _screenAspect = (float)Screen.width / Screen.height; // 当前屏幕宽高比

            float _deviceRatio = _screenAspect / _spriteAspect;
            float size;

            if (_deviceRatio < 1)
            {
                size = ((1 - _deviceRatio) * 6);
            }
            else
            {
                float _cropHeight = 1.0f / _deviceRatio;

                size = ((1 - _cropHeight)/2);
            }

            CameraMgr.Instance.SetOrthographicSize(VirtualCameraType.CM_GameRoom, size + 6);

            // This size is kept so that SetAvatarRoomOffsetPos can choose the reference height for
            // the scale.
            _scaleSize = size+6;
        }

        /// <summary>
        /// 设置画布大小（gameview）
        /// </summary>
        /// recHight 画布实际高度
        /// screenHight 模板当前高度
        public void SetGameView()
        {
            // Runs first so that _scaleSize is current before SetAvatarRoomOffsetPos picks its
            // scale reference.
            AdjustCameraViewport();

            int _viewHeight = ChannelMgr.ViewHeight;

            int _offsetBottom = ChannelMgr.OffsetBottom;
            int _offsetTop = ChannelMgr.OffsetTop;
            int _offsetRight = ChannelMgr.OffsetRight;
            int _offsetLeft = ChannelMgr.OffsetLeft;

            GameObject _canvasObj = GameObject.Find(CANVAS);
            CanvasScaler _canvasScaler = _canvasObj.GetComponent<CanvasScaler>();
            // With the reference resolution set to the channel's view size, canvas units depend on
            // that size rather than on the prefab's defaults.
            _canvasScaler.referenceResolution = new Vector2(ChannelMgr.ViewWidth, ChannelMgr.ViewHeight);

            Rect _rect = _canvasObj.GetComponent<RectTransform>().rect;
            _recHeight = _rect.height;


            RectTransform _gameviewRect = _gameView.GetComponent<RectTransform>();
            _gameView.GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f, 0);
            float _screenHeight = _viewHeight;

            // The proportion converts the channel's pixel offsets into canvas units. Example: a
            // view height of 2400 and a canvas height of 1200 give 2, so a 200 px top offset
            // becomes a margin of 100.
            float _proportion = _screenHeight / (_recHeight);

            // offsetMax is measured from the top-right anchor, so insets there are negative, while
            // the left and bottom insets stay positive.
            float right_recMargin = -_offsetRight / _proportion;
            float top_recMargin = -_offsetTop / _proportion;
            float left_recMargin = _offsetLeft / _proportion;
            float bottom_recMargin = _offsetBottom / _proportion;

            _gameviewRect.offsetMax = new Vector2(right_recMargin, top_recMargin);
            _gameviewRect.offsetMin = new Vector2(left_recMargin, bottom_recMargin);

            _setGameViewPosSchedule++;

            // Example: a canvas height of 1200 with margins of 100 at the top and 50 at the bottom
            // leaves a usable height of 1050.
            gameviewHeight = _recHeight - Math.Abs(bottom_recMargin) - Math.Abs(top_recMargin);

            // On the second arrival the layout runs and the counter is reset.
            // InstantiateRoleNodeHolder adds to this same counter when the holders are complete.
            if (_setGameViewPosSchedule == 2)
            {
                _setGameViewPosSchedule = 0;
                SetAvatarRoomOffsetPos();
            }
        }

        private void SetAvatarRoomOffsetPos()
        {
            float _halfHeight = gameviewHeight / 2;

            // skewypos is placed half the usable height below the game view's local position, plus
            // 20 units, and marks the line the lowest seat is aligned to.
            Transform skewyposTrans = _canvas.Find("skewypos").transform;

            _gameView = _canvas.Find("gameview").transform;

            Vector3 _svPos = _gameView.localPosition;

            _svPos.y -= _halfHeight;

            _svPos.y += 20.0f;

            skewyposTrans.localPosition = _svPos;

            Vector3 _gameViewPosition = _gameView.position;

            // The scale is reset to 1 before the children are placed, so the world positions below
            // are not affected by the scale from an earlier pass.
            _gameRoomRoot.localScale = Vector3.one;

            Vector3 _skewyposPosition = skewyposTrans.position;

            _gameViewPosition.z = 0;

            _gameRoomRoot.position = _gameViewPosition;
        
            // The reference height depends on the camera size: above 7 it is 1100, above 6.5 it is
            // 1150, otherwise 1200. Example: a size of 7.08 and a usable height of 1050 give
            // 1050/1100 ≈ 0.95. Heights above the reference are clamped to a scale of 1.
            float scaleNum = 1200.0f;


            if (_scaleSize > 7)
            {
                scaleNum = 1100.0f;
            }
            else if (_scaleSize > 6.5f)
            {
                scaleNum = 1150.0f;
            }

            float _scaleValue = gameviewHeight / (scaleNum);

            _scaleValue = Mathf.Min(1.0f, _scaleValue);


            // The i-th child of the root is placed at the configured position of seat i, so the
            // child order must match the seat indices. The lowest configured y is tracked for the
            // alignment below.
            float _minSeatY = float.MaxValue;
            Transform[] _rootChildTrans = new Transform[_gameRoomRoot.childCount];
            List<Vector3> _posArr = new List<Vector3>();
            for (int i = 0; i < _rootChildTrans.Length; i++)
            {
                Vector3 _pos = GetModeNodePosByIndex(i);
                _posArr.Add(_pos);
                _minSeatY = Mathf.Min(_pos.y, _minSeatY);
                _rootChildTrans[i] = _gameRoomRoot.GetChild(i);
            }

            // The game-view terms cancel, leaving skewypos.y minus the lowest seat's y: the shift
            // that puts the lowest seat on the skewypos line.
            float _offsetYValue = _skewyposPosition.y - (_minSeatY + _gameViewPosition.y) + _gameViewPosition.y;

            for (int i = 0; i < _rootChildTrans.Length; i++)
            {
                Vector3 _tempPos = _posArr[i];
                Vector3 _pos = new Vector3(_tempPos.x, _tempPos.y + _offsetYValue, _tempPos.z);
                _rootChildTrans[i].position = _pos;
            }



            // Scaling the root pulls its children toward it. The root is then lowered by offset·(1
            // - scale), the part of the shift the scale removed; for example, an offset of 3 and a
            // scale of 0.8 lower it by 0.6.
            _gameRoomRoot.localScale = Vector3.one * _scaleValue;

            float _resetOffsetNum = _offsetYValue * _scaleValue;
            float _resetOffset = _offsetYValue - _resetOffsetNum;
            Vector3 _gamePos = _gameViewPosition;
            _gamePos.y -= _resetOffset;
            _gameRoomRoot.position = _gamePos;


            // Downloads start after each layout pass, right after the loading check.
            _closeMelderixLoadSchedule++;
            CloseMelderixLoading();

            DownloadMgr.Instance.StartDownload();
        }

        private void InstantiateRoleNodeHolder(int key, Vector3 pos)
        {


            GameObject _nodeObj;

            string _name = ROLENODEHOLDER_NAME;
            string _curIndex = string.Format("Seat_{0}", key);

            // A seat built before reuses its holder object. Its inner node was renamed Seat_{key}
            // at the end of that build, so the lookup uses that name instead of RoleNodeHolder.
            if (_roleNodeObjDic.TryGetValue(key, out RoleNodeObj oldRore))
            {

                _name = _curIndex;
                _nodeObj = oldRore._nodeObj.gameObject;
            }
            else
            {
                _nodeObj = GameObject.Instantiate(_roleNodeHolder, _gameRoomRoot);
            }

            _nodeObj.transform.name = _curIndex;
            // A fresh struct replaces the old entry, so every reference below is looked up again,
            // and the CP spine lists start null and are rebuilt.
            RoleNodeObj roleNodeObj = new RoleNodeObj();

            roleNodeObj._nodeObj = _nodeObj.transform;
            Transform currentInstanceTransform = _nodeObj.transform.Find(_name);


            //base
            roleNodeObj._topNodel = currentInstanceTransform.Find(TOPNODEL).gameObject;
            GameObject _topNodelObj = roleNodeObj._topNodel;

            roleNodeObj._roleNickText = currentInstanceTransform.Find(ROLENAME_NICKNAME).GetComponent<Text>();

            roleNodeObj._voiceStatebg = roleNodeObj._roleNickText.transform.Find(VOICESTATEBG).GetComponent<Image>();
            roleNodeObj._voiceStatebg.gameObject.SetActive(false);
            // The nickname and voice icon start hidden. CreateRoleModel shows them when the seat
            // is occupied.
            roleNodeObj._roleNickText.gameObject.SetActive(false);

            roleNodeObj._heartParentNode = _topNodelObj.transform.Find(HEARTPARENTNODE).gameObject;

            roleNodeObj._heartIcon = roleNodeObj._heartParentNode.transform.Find(HEARTICON).GetComponent<Image>();

            roleNodeObj._gamePkHeartIcon = roleNodeObj._heartParentNode.transform.Find(GAMEPKHEARTICON);

            roleNodeObj._animIcon = _topNodelObj.transform.Find(ANIMICON);
            roleNodeObj._animIcon.gameObject.SetActive(false);

            roleNodeObj._emoObj = _topNodelObj.transform.Find(EMOOBJ).gameObject;
            roleNodeObj._emoIcon = roleNodeObj._emoObj.transform.Find(EMOICON).GetComponent<Image>();
            roleNodeObj._emoObj.SetActive(false);

            roleNodeObj._heartTxt =
              currentInstanceTransform.Find(ROLENAME_HEARTTXT).GetComponent<TextMeshProUGUI>();


            // With the heart text moved under the heart node, SetActive on that node shows or
            // hides the icon and the number together.
            roleNodeObj._heartTxt.transform.SetParent(roleNodeObj._heartParentNode.transform);
            roleNodeObj._heartParentNode.SetActive(false);
            // Every seat starts with the red heart sprite, applied in turn through the queue.
            AddSpriteToQueue(roleNodeObj._heartIcon, HEARTRED);


            roleNodeObj._downNodel = currentInstanceTransform.Find(DOWNNODEL);
            Transform _downNodel = roleNodeObj._downNodel;

            roleNodeObj._downNodeIcon = _topNodelObj.transform.Find(ICON).GetComponent<Image>();

            roleNodeObj._addNode = _downNodel.transform.Find(ADDNODE).GetComponent<SkeletonGraphic>();

            roleNodeObj._spineObj = _downNodel.transform.Find(SPINE).gameObject;

            roleNodeObj._spine = roleNodeObj._spineObj.GetComponent<SkeletonGraphic>();

            roleNodeObj._upSeat = _downNodel.transform.Find(UPSEAT).GetComponent<SkeletonGraphic>();
            roleNodeObj._upSeat.gameObject.SetActive(false);


            roleNodeObj._host = _topNodelObj.transform.Find(HOST).gameObject;
            // The host marker and host text get fixed local positions here, which replace the
            // prefab's values.
            roleNodeObj._host.transform.localPosition = new Vector3(0, -344.0f, -3.0f);

            roleNodeObj._lockObj = _topNodelObj.transform.Find(LOCK).gameObject;

            roleNodeObj._hostTxtObj = currentInstanceTransform.Find(ROLENAME_HOSTTXT).gameObject;
            roleNodeObj._hostTxtObj.transform.localPosition = new Vector3(14, -618, -500);
            // Only seat 0 shows the host marker and host text, and only seat 0 gets the yellow
            // icon below.
            roleNodeObj._hostTxtObj.SetActive(key == 0);

            roleNodeObj._host.SetActive(key == 0);

            Transform _cpSpineTrans = currentInstanceTransform.Find(CPSPINE);
            if (_cpSpineTrans != null)
            {
                _cpSpineTrans.transform.localPosition = new Vector3(0, -2.0f, -3.0f);
                roleNodeObj._cpSpineGroup = _cpSpineTrans.gameObject;

                // Expects children spine_1 to spine_4 under CPSpine. Index j in both lists matches
                // spine_{j+1}, and all four start hidden.
                for (int j = 0; j < 4; j++)
                {
                    if (roleNodeObj._cPSpineObj == null)
                    {
                        roleNodeObj._cPSpineObj = new List<GameObject>();
                    }

                    roleNodeObj._cPSpineObj.Add(_cpSpineTrans.Find(string.Format("spine_{0}", j + 1)).gameObject);
                    roleNodeObj._cPSpineObj[j].SetActive(false);
                    var cppSpine = roleNodeObj._cPSpineObj[j].GetComponent<SkeletonGraphic>();
                    if (roleNodeObj._cPSpine == null)
                    {
                        roleNodeObj._cPSpine = new List<SkeletonGraphic>();

                    }

                    roleNodeObj._cPSpine.Add(cppSpine);
                }
            }

            Transform seatSpineTrans = currentInstanceTransform.Find(SEATSPINE);

            if (seatSpineTrans != null)
            {
                seatSpineTrans.transform.localPosition = new Vector3(0, -2.5f, -3.0f);
                roleNodeObj._seatSpineGroup = seatSpineTrans.gameObject;
                Transform t = seatSpineTrans.Find(SEATSPINEROOT);
                roleNodeObj._seatSpineRoot = t.GetComponent<SkeletonGraphic>();
            }

            roleNodeObj._longUIPos = currentInstanceTransform.Find(LONGUIPOS);


            if (key == 0)
            {
                CoroutineHelper.instance.DoFunc("SetDownNodeIcon", SetDownNodeIcon(roleNodeObj._downNodeIcon),false);

            }

            currentInstanceTransform.name = _curIndex;
            _roleNodeObjDic[key] = roleNodeObj;
            RoleNodeInfo roleNodeInfo = new RoleNodeInfo();

            _roleNodeInfoDic[key] = roleNodeInfo;

            _nodeObj.transform.localPosition = pos;

            _roleNodeHolderNum++;

            // The shared progress value rises by one per holder but stops at 100.
            if (ProgressUtil.CreateRolePos < 100)
            {
                ProgressUtil.CreateRolePos++;
            }

            MelderixMgr.Instance.UpdateLoadingProgress(ProgressUtil.CreateRolePos);

            // Once the holders reach the seat count, this adds one to both counters, and the
            // layout runs here if SetGameView has already reported. The test is >=, so any holder
            // built after that point adds again.
            if (_roleNodeHolderNum >= _gameRoleModeList.Count)
            {
                _setGameViewPosSchedule++;

                _closeMelderixLoadSchedule++;

                if (_setGameViewPosSchedule == 2)
                {
                    SetAvatarRoomOffsetPos();
                }

                // With zero expected avatars, the finish event is emitted here. Clearing
                // _isInitRefreshPanel keeps AvatarReadyCallback from emitting it again.
                if (_avatarNum == 0)
                {
                    _isInitRefreshPanel = false;
                    // 直接调用回调方法
                    EventMgr.Instance.Emit("GameRoomInitFinishCallBack", null);
                }
            }

            // The seat's model is created a frame later under a coroutine name unique to the seat.
            // _gameRoleModeList must already hold this key, or the indexer throws.
            CoroutineHelper.instance.DoFunc(string.Format("IECreateRoleModel_{0}",key), IECreateRoleModel(_gameRoleModeList[key]),false);

        }

        private IEnumerator IECreateRoleModel(UserData.UserModeData userModeData)
        {
            yield return null;
            CreateRoleModel(userModeData,false);
        }

        private IEnumerator SetDownNodeIcon(Image IconImg)
        {
            yield return null;
            // Loads the seat-0 icon straight from the atlas, outside the sprite queue and its
            // cache.
            AssetBundleMgr.Instance.LoadAllResAsync<Sprite>(
                ROOMATLAS_PATH, "yellow",
                (Sprite _obj) =>
                {
                    IconImg.sprite = _obj;
                }
            );
        }

        /// <summary>
        /// If the prefab is not loaded yet, loads it and builds the holder in the callback. Each
        /// call that arrives before the first load finishes starts its own load and stores its
        /// result in _roleNodeHolder.
        /// </summary>
        public void CreateRoleNodeHolderObj(int key, Vector3 pos)
        {
            if (_roleNodeHolder == null)
            {
                AssetBundleMgr.Instance.LoadResAsync(ROLENODEHOLDER_PATH, ROLENODEHOLDER_NAME,
                    (GameObject _obj) =>
                    {
                        _roleNodeHolder = _obj;
                        InstantiateRoleNodeHolder(key, pos);
                    }
                );
            }
            else
            {
                InstantiateRoleNodeHolder(key, pos);
            }

        }
        /// <summary>
        /// Single-seat update. It parses the "seat" object the same way as the full SetUserData,
        /// stores it, and builds or refreshes only that seat.
        /// </summary>
        public void SetUserDataByIndex(JsonData jsonData)
        {
            string _jsonString = jsonData["seat"].ToJson();

            JsonData _json = JsonMapper.ToObject(_jsonString);

            UserData.UserModeData data = JsonMapper.ToObject<UserData.UserModeData>(_jsonString);
            data.index = int.Parse(_json["index"].ToString());
            data.userJson = _json;
            data.id = "";
            // A seat without a member keeps an empty id and a Useid of -1. An empty id marks an
            // empty seat throughout this class.
            data.Useid = -1;
            if (_json.Keys.Contains("member"))
            {
                JsonData _member = _json["member"];
                data.id = _member["uid"].ToString();
                if (_member.Keys.Contains(USEID))
                {
                    // A useid key holding an empty string leaves Useid at -1.
                    if (!string.IsNullOrEmpty(_member[USEID].ToString()))
                    {
                        data.Useid = int.Parse(_member[USEID]?.ToString());
                    }
                }

                if (_member.Keys.Contains("user_dummy_info"))
                {
                    JsonData user_dummy_info = _member["user_dummy_info"];

                    if (user_dummy_info.Keys.Contains("repel_resource_defaults"))
                    {
                        data.RepelResourceDefaults = user_dummy_info["repel_resource_defaults"];
                    }

                    // AnalysisUserData returns the data object to use from here on, so its result
                    // replaces data.
                    data = UserMgr.Instance.AnalysisUserData(user_dummy_info, data);
                }

            }

            // A pose animation is requested only when the seat already had data and its Useid or
            // Pose changed. Example: Useid going from 5 to 7 animates, and the same Useid with a
            // new Pose also animates. A seat seen for the first time never animates.
            bool bfPlayPosAnim = false;

            if (_gameRoleModeList.ContainsKey(data.index))
            {
                bfPlayPosAnim = _gameRoleModeList[data.index].Useid != data.Useid;

                if (!bfPlayPosAnim)
                {
                    if (_gameRoleModeList[data.index].Pose != data.Pose)
                    {
                        bfPlayPosAnim = true;
                    }
                }
            }

            SetUserData(data.index, data);

            CreateModelNodeByUserModeData(data, bfPlayPosAnim);

        }

        /// <summary>
        /// 设置麦位语音状态
        /// </summary>
        public void SetVoiceStateInfo(int index, int status)
        {

            // An unknown seat yields a default RoleNodeObj with null fields, so the seat's holder
            // must exist before this call.
            var _roleObj = GetRoleNodeObj(index);

            string _voiceState = SetCurVoiceState(status);

            if (!string.IsNullOrEmpty(_voiceState))
            {
                // A non-empty key loads the icon through the queue. The icon is visible only for
                // the muted or closed states.
                AddSpriteToQueue(_roleObj._voiceStatebg, _voiceState);
            }

            _roleObj._voiceStatebg.gameObject.SetActive(!string.IsNullOrEmpty(_voiceState));

        }


        public float GetCurAvatarNum()
        {
            return _curAvatarNum;
        }

        /// <summary>
        /// Full refresh from the "seats" array. It resets and recounts _avatarNum, stores each seat
        /// through SetUserData(int, ...), then builds or refreshes every stored seat. Seats absent
        /// from this array keep their older entry in _gameRoleModeList.
        /// </summary>
        public void SetUserData(JsonData jsonData)
        {

            _avatarNum = 0;

            string _jsonString = jsonData["seats"].ToJson();

            JsonData _json = JsonMapper.ToObject(_jsonString);

            int count = _json.Count;

            for (int i = 0; i < count; i++)
            {
                string _jsonStr = _json[i].ToJson();

                UserData.UserModeData data = JsonMapper.ToObject<UserData.UserModeData>(_jsonStr);
                data.userJson = _json[i];
                data.index = int.Parse(_json[i]["index"].ToString());
                data.id = "";
                data.Useid = -1;
                if (_json[i].Keys.Contains("member"))
                {
                    JsonData _member = _json[i]["member"];
                    if (_member.Keys.Contains(USEID))
                    {
                        if (!string.IsNullOrEmpty(_member[USEID].ToString()))
                        {
                            data.Useid = int.Parse(_member[USEID].ToString());
                        }
                    }

                    data.id = _member["uid"].ToString();

                    if (_member.Keys.Contains("user_dummy_info"))
                    {
                        JsonData user_dummy_info = _member["user_dummy_info"];

                        if (user_dummy_info.Keys.Contains("repel_resource_defaults"))
                        {
                            data.RepelResourceDefaults = user_dummy_info["repel_resource_defaults"];
                        }

                        // _avatarNum counts only members that carry user_dummy_info; these are the
                        // avatars the first build waits for.
                        _avatarNum++;
                        data = UserMgr.Instance.AnalysisUserData(user_dummy_info, data);
                    }
                }

                DebugMgr.Instance.Log(string.Format("userdata.useid  {0}", data.Useid), "AVATAR");

                SetUserData(data.index, data);

            }

            CreateModelNode();

        }

        /// <summary>
        /// Stores one seat and keeps _curAvatarNum and _userIndexDic in step. Example: seat 4 going
        /// from an empty id to "123" adds 1, from "123" to an empty id subtracts 1, and from "123"
        /// to "456" leaves the count alone, hides the seat's effects and drops "123" from the map
        /// if it still points at 4.
        /// </summary>
        public void SetUserData(int index, UserData.UserModeData data)
        {
            if (_gameRoleModeList.TryGetValue(index, out var oldUserModeData))
            {
                if (string.IsNullOrEmpty(oldUserModeData.id) && !string.IsNullOrEmpty(data.id))
                {
                    _curAvatarNum++;
                }
                else if (!string.IsNullOrEmpty(oldUserModeData.id) && string.IsNullOrEmpty(data.id))
                {
                    _curAvatarNum--;
                }

                // string.Compare is non-zero on any change of id, including from or to an empty
                // one.
                if (string.Compare(_gameRoleModeList[index].id , data.id) != 0)
                {
                    RoomSeatinteraction.Instance.HideCurIndexEff(index);
                    // The old occupant no longer sits here, unless the mapping already moved on.
                    if (!string.IsNullOrEmpty(oldUserModeData.id) && _userIndexDic.TryGetValue(oldUserModeData.id, out int oldIndex) && oldIndex == index)
                    {
                        _userIndexDic.Remove(oldUserModeData.id);
                    }
                }

                _gameRoleModeList[index] = data;
            }
            else
            {
                if (!string.IsNullOrEmpty(data.id))
                {
                    _curAvatarNum++;
                }

                _gameRoleModeList.Add(index, data);
            }

            if (!string.IsNullOrEmpty(data.id))
            {
                // A user's entry goes when another occupant, or nobody, takes the seat (above).
                _userIndexDic[data.id] = index;
            }

            // Every seat update, an empty seat included, is passed on to DownloadMgr.
            DownloadMgr.Instance.RecordUserPartsInfo(_gameRoleModeList[index]);

        }

        public UserData.UserModeData GetUserDataByIndex(int index)
        {
            if (_gameRoleModeList.TryGetValue(index, out var data))
            {
                return data;
            }
            return default;
        }

        /// <summary>
        /// Seat config strings hold x_y_z. Parsing with en-US culture keeps '.' as the decimal
        /// point whatever the device locale, and a part that fails to parse becomes 0; for example
        /// "1.5_-2_0" gives (1.5, -2, 0). A missing seat is reported and returns Vector3.zero. A
        /// string with fewer than three parts throws IndexOutOfRangeException.
        /// </summary>
        public Vector3 GetModeNodePosByIndex(int index)
        {

            if (!ConfigMgr.SeatCfgDic.ContainsKey(index))
            {
                DebugMgr.Instance.LogReportError(string.Format("GetModeNodePosByIndex index:{0}", index), "SCRIPT ERROR");
                return Vector3.zero;
            }

            string posXYStr = ConfigMgr.SeatCfgDic[index];

            string[] posStr = posXYStr.Split('_');

            CultureInfo _culture = new CultureInfo("en-US");


            _ = float.TryParse(posStr[0], NumberStyles.Float, _culture, out float _posX);

            _ = float.TryParse(posStr[1], NumberStyles.Float, _culture, out float _posY);

            _ = float.TryParse(posStr[2], NumberStyles.Float, _culture, out float _posZ);

            return new Vector3(_posX, _posY, _posZ);
        }

        /// <summary>
        /// A seat that has a holder is refreshed at once. Otherwise the config position is checked
        /// first: a zero vector, which GetModeNodePosByIndex returns for a missing seat, is
        /// reported instead of building a holder, and a seat configured exactly at the origin is
        /// treated the same way.
        /// </summary>
        private void CreateModelNodeByUserModeData(UserData.UserModeData data, bool bfPlayPosAnim)
        {
            if (_roleNodeObjDic.ContainsKey(data.index))
            {
                CreateRoleModel(data, bfPlayPosAnim);
            }
            else
            {
                Vector3 pos = GetModeNodePosByIndex(data.index);

                if (pos == Vector3.zero)
                {
                    DebugMgr.Instance.LogReportError(string.Format("CreateModelNodeByUserModeData data json {0}  {1}",
                        data.index,
                        data.userJson.ToJson()), "SCRIPT ERROR");
                }
                else
                    CreateRoleNodeHolderObj(data.index, pos);
            }
        }

        /// <summary>
        /// Goes over every stored seat: seats with a holder get their model refreshed, the others
        /// get a holder built. Unlike the single-seat path, no zero-position check is made here.
        /// </summary>
        private void CreateModelNode()
        {

            foreach (var _pair in _gameRoleModeList)
            {
                if (_roleNodeObjDic.ContainsKey(_pair.Value.index))
                {
                    CreateRoleModel(_pair.Value);
                }
                else
                {
                    int key = _pair.Value.index;
                    Vector3 pos = GetModeNodePosByIndex(key);

                    CreateRoleNodeHolderObj(key, pos);
                }
            }
        }

        /// <summary>
        /// Returns a copy of the struct. An unknown seat yields one with every field null.
        /// </summary>
        public RoleNodeObj GetRoleNodeObj(int key)
        {
            if (_roleNodeObjDic.TryGetValue(key, out var oldRore))
            {
                return oldRore;
            }

            return default;
        }

        /// <summary>
        /// An unknown seat gets a new RoleNodeInfo that is not stored, so anything set on it is
        /// lost.
        /// </summary>
        public RoleNodeInfo GetRoleNodeInfo(int key)
        {
            if (_roleNodeInfoDic.TryGetValue(key, out var roleNodeInfo))
            {
                return roleNodeInfo;
            }
            return new RoleNodeInfo();
        }

        //PK 开始
        public void SetRoleCamp(JsonData jsondata)
        {
            // Every heart is first reset to red. Then red-team seats get the red heart and the
            // pink icon, and blue-team seats the blue heart and the blue icon. The FIFO queue
            // applies them in that order, so the team sprites end up on top, and seats in neither
            // team keep their current icon.
            _pkStartBg.SetActive(true);
            _red_team = jsondata["red_team"];
            _blue_team = jsondata["blue_team"];



            foreach (var _pair in _roleNodeObjDic)
            {
                AddSpriteToQueue(_pair.Value._heartIcon, HEARTRED);
            }

            QueueSpritesForTeam(_red_team, HEARTRED, "pink");
            QueueSpritesForTeam(_blue_team, HEARTBLUE, "blue");

        }

        /// <summary>
        /// Team entries are seat numbers, parsed with int.Parse. An unknown seat yields a
        /// RoleNodeObj with null fields.
        /// </summary>
        private void QueueSpritesForTeam(JsonData teamData, string heartSprite, string otherSprite)
        {
            for (int i = 0; i < teamData.Count; i++)
            {
                var nodeObj = GetRoleNodeObj(int.Parse(teamData[i].ToString()));
                AddSpritesToQueue(nodeObj, heartSprite, otherSprite);
            }
        }

        private void AddSpritesToQueue(RoleNodeObj nodeObj, string heartSprite, string otherSprite)
        {
            AddSpriteToQueue(nodeObj._heartIcon, heartSprite);
            AddSpriteToQueue(nodeObj._downNodeIcon, otherSprite);
        }

        public void SetRoleHeart(JsonData jsondata)
        {
            DebugMgr.Instance.Log("jsondata: " + jsondata.ToJson(), "AVATAR");

            if (jsondata.Keys.Contains("seat_heart_values"))
            { 
                int pk_status = int.Parse(jsondata["status"].ToString());

                JsonData jsonArray = jsondata["seat_heart_values"];
                // Array position i is taken as the seat index, so the array has to list seats in
                // order starting at 0.
                for (int i = 0; i < jsonArray.Count; i++)
                {
                    JsonData seat_heart_values = jsonArray[i];
                    if (seat_heart_values.Keys.Contains("heart_value"))
                    {
                        string _heart_value = seat_heart_values["heart_value"]?.ToString();
                        RoleNodeObj _nodeObj = GetRoleNodeObj(i);
                        _nodeObj._heartTxt.text = _heart_value;
                        string id = GetUserDataByIndex(i).id;
                        if (!string.IsNullOrEmpty(id))
                        {
                            // Newer clients read display_type, and values other than "0", "1" and
                            // "2" fall back to "0". Status 2 hides the heart and shows the group,
                            // with the PK star only for type "2". Status 1 hides the star and
                            // shows the heart: red for "0", blue for "1", and the current sprite
                            // kept for "2". Any other status changes no visibility.
                            if (ChannelMgr.Instance.IsHigherTargetVersion("10900"))
                            {
                                string _display_type = "0";
                                if (seat_heart_values.Keys.Contains("display_type"))
                                {
                                    _display_type = seat_heart_values["display_type"].ToString();
                                }

                                if (!_display_type.Equals("0") && !_display_type.Equals("1") && !_display_type.Equals("2"))
                                {
                                    DebugMgr.Instance.Log("display_type error: " + _display_type, "AVATAR");
                                    _display_type = "0";
                                }
                                if (pk_status == 2)
                                {
                                    if (_nodeObj._gamePkHeartIcon != null)
                                    {
                                        DebugMgr.Instance.Log("star ", "AVATAR");
                                        _nodeObj._gamePkHeartIcon.gameObject.SetActive(_display_type.Equals("2"));
                                        _nodeObj._heartIcon.gameObject.SetActive(false);
                                        _nodeObj._heartParentNode.SetActive(true);
                                      
                                    }
                                    else
                                    {
                                        DebugMgr.Instance.Log("no star", "AVATAR");
                                        _nodeObj._heartIcon.gameObject.SetActive(false);
                                        _nodeObj._heartParentNode.SetActive(true);
                                    }

                                }
                                else if (pk_status == 1)
                                {
                                    if (_nodeObj._gamePkHeartIcon != null)
                                    {
                                        _nodeObj._gamePkHeartIcon.gameObject.SetActive(false);
                                    }


                                    RoleNodeObj _downNodel = _roleNodeObjDic[i];
                                    if (_display_type.Equals("0"))
                                    {

                                        AddSpriteToQueue(_downNodel._heartIcon, HEARTRED);
                                    }
                                    else if (_display_type.Equals("1"))
                                    {

                                        AddSpriteToQueue(_downNodel._heartIcon, HEARTBLUE);
                                    }

                                    _nodeObj._heartIcon.gameObject.SetActive(true);
                                    _nodeObj._heartParentNode.SetActive(true);
                                }
                            }
                            else
                            {
                                // Older clients ignore display_type: status 2 hides the heart
                                // group and status 1 shows it.
                                if (pk_status == 2)
                                {
                                    _nodeObj._heartIcon.gameObject.SetActive(false);
                                    _nodeObj._heartParentNode.SetActive(false);
                                }
                                else if (pk_status == 1)
                                {
                                    _nodeObj._heartIcon.gameObject.SetActive(true);
                                    _nodeObj._heartParentNode.SetActive(true);
                                }
                            }
                        }
                        else
                        {
                            // An empty seat hides its heart group whatever the status, although
                            // its text was already set above.
                            _nodeObj._heartParentNode.SetActive(false);
                        }
                    }
                }
            }
        }

        //PK 结束
        public void DummyEndPk()
        {
            _pkStartBg.SetActive(false);
            // The teams end with the PK, so talk spines go back to skin "B".
            _red_team = null;
            _blue_team = null;
            // Ends the PK on every holder: it clears the heart text, queues the white icon, puts
            // the talk spine back to skin "B" and hides the heart group.
            foreach (var _pair in _roleNodeObjDic)
            {
                var roleNodeObj = _pair.Value;
                roleNodeObj._heartTxt.text = "";
                AddSpriteToQueue(roleNodeObj._downNodeIcon, "white");
                SetSpineBySkinName(roleNodeObj._spine, "B");

                roleNodeObj._heartParentNode.SetActive(false);
            }
        }

        /// <summary>
        /// Sets both the initial skin, which SkeletonGraphic uses when it is reinitialised, and the
        /// live skin. Resetting the slots to setup pose then makes the attachments come from the
        /// new skin.
        /// </summary>
        private void SetSpineBySkinName(SkeletonGraphic spine, string SkinName)
        {
            spine.initialSkinName = SkinName;
            spine.Skeleton.SetSkin(SkinName);
            spine.Skeleton.SetSlotsToSetupPose();
        }

        /// <summary>
        /// Shows a seat as empty. Status 3 shows the lock instead of the add node, and any other
        /// status shows the add node. The name, voice icon, heart group, talk spine and any avatar
        /// on the seat are hidden, and the seat's CP coroutine is stopped.
        /// </summary>
        private void HandleBlankBodyData(UserData.UserModeData data, RoleNodeObj roleNode, int status)
        {
            roleNode._lockObj.SetActive(status == 3);
            roleNode._addNode.gameObject.SetActive(status != 3);
            roleNode._heartParentNode.SetActive(false);
            roleNode._spine.gameObject.SetActive(false);
            roleNode._roleNickText.text = "";
            roleNode._roleNickText.gameObject.SetActive(false);
            roleNode._voiceStatebg.gameObject.SetActive(false);
            int index = data.index;
            if (_baseAvatarDic.TryGetValue(index, out var avatar))
            {

                avatar.GetGameObject().SetActive(false);
            }

            SeatEffect.Instance.StopCPCoroutine(roleNode, index);
        }

        public void CreateRoleModel(UserData.UserModeData data, bool isPlayChangePos = false)
        {
            int index = data.index;
            // status is read from the seat JSON with int.Parse, for empty and occupied seats
            // alike.
            int status = int.Parse(data.userJson["status"].ToString());
            RoleNodeObj roleNode = GetRoleNodeObj(index);

            if (string.IsNullOrEmpty(data.id))
            {
                HandleBlankBodyData(data, roleNode, status);
            }
            else
            {
                roleNode._addNode.gameObject.SetActive(false);

                roleNode._lockObj.SetActive(false);

                roleNode._upSeat.gameObject.SetActive(false);

                bool isDicNull = !_baseAvatarDic.ContainsKey(index);

                // The first call for a seat with no avatar starts the creation and clears the
                // seat's flag. Calls that come before AvatarReadyCallback registers the avatar
                // find the flag false and no avatar, and return early without setting the name or
                // voice state. Once the avatar exists, its parts are refreshed and
                // SetBaseAvatarDic settles visibility and pose after 0.5 s.
                if (!_tempCreateList.ContainsKey(index))
                {
                    _tempCreateList.Add(index, true);
                }

                if (_tempCreateList[index] & isDicNull)
                {
                    _tempCreateList[index] = false;

                    AvatarMgr.Instance.CreateAvatar(data, 2.0f, AvatarReadyCallback);
                }
                else if (!isDicNull)
                {
                    RefreshAvatarModel(data.index, data);

                    CoroutineHelper.instance.DoFunc("SetBaseAvatarDic", SetBaseAvatarDic(data, isPlayChangePos),false);
                }
                else
                {
                    DebugMgr.Instance.Log(string.Format("CreateRoleModel return {0}  {1}", isDicNull, _tempCreateList[index]), "AVATAR");
                    return;
                }


                string nickName = "";

                if (data.userJson.Keys.Contains("member"))
                {
                    JsonData member = data.userJson["member"];

                    if (member.Keys.Contains("nick"))
                    {
                        nickName = member["nick"].ToString();
                    }
                }

                // The Arabic check runs on the full name. The name is then cut to 8 characters
                // plus "...", so "Christopherson" becomes "Christop...", and an Arabic name goes
                // through ArabicFixUtil after the cut.
                bool isArabic = ContainsArabic(nickName);
                nickName = GetStrMaxLength(nickName, 8);

                if (isArabic)
                {
                    nickName = ArabicFixUtil.Instance.GetArabicLag(nickName);
                }
                roleNode._roleNickText.text = nickName;
                roleNode._roleNickText.gameObject.SetActive(true);

                // CP effects and the voice icon are applied after the name, for both new and
                // refreshed avatars.
                SeatEffect.Instance.CPEff(data, roleNode, index);

                SetVoiceStateInfo(index, status);

            }
        }

        /// <summary>
        /// Returns true as soon as any character lies in U+0600–U+06FF, the Unicode Arabic block.
        /// An empty name returns false.
        /// </summary>
        public bool ContainsArabic(string nickName)
        {
            char minUnicodeRange = '\u0600';
            char maxUnicodeRange = '\u06FF';

            foreach (var c in nickName)
            {
                if (c >= minUnicodeRange && c <= maxUnicodeRange)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs 0.5 s after a refresh and then reads the seat again. If the seat was emptied
        /// meanwhile, it is shown as blank and the avatar hidden. Otherwise the avatar is shown
        /// and, when a pose change was requested and Pose is set, the pose is played.
        /// _baseAvatarDic must still hold the seat.
        /// </summary>
        private IEnumerator SetBaseAvatarDic(UserData.UserModeData data, bool isPlayChangePos)
        {
            yield return _waitTime_5;

            int index = data.index;
            GameObject temp = _baseAvatarDic[index].GetGameObject();

            UserData.UserModeData indexdata = GetUserDataByIndex(index);


            if (string.IsNullOrEmpty(indexdata.id))
            {
                DebugMgr.Instance.Log("indexdata body is null", "AVATAR");
                RoleNodeObj tempnode = GetRoleNodeObj(index);
                int curStatus = int.Parse(indexdata.userJson["status"].ToString());

                HandleBlankBodyData(indexdata, tempnode, curStatus);
                temp.SetActive(false);

                yield break;
            }

            temp.SetActive(true);

            if (string.IsNullOrEmpty(data.Pose))
            {
                yield break;
            }
            DebugMgr.Instance.Log(string.Format("isPlayChangePos:{0}", isPlayChangePos), "AVATAR");
            if (isPlayChangePos)
            {
                var _baseAvatar = _baseAvatarDic[data.index];
                Singleton<AnimMgr>.Instance.ChangePose(_baseAvatar, data.Pose, 3);
            }

        }

        /// <summary>
        /// Cuts to length characters and adds "..." only when the string is longer. A string of
        /// exactly length characters is returned as it is. The default is 10; CreateRoleModel
        /// passes 8.
        /// </summary>
        private string GetStrMaxLength(string _str, int length = 10)
        {
            if (_str.Length > length)
            {
                return _str.Substring(0, length) + "...";
            }

            return _str;
        }

        /// <summary>
        /// Called by AvatarMgr once a seat's avatar is built. The seat comes from baseAvatar.Index,
        /// and its data is read again because the seat may have changed while the avatar was
        /// loading.
        /// </summary>
        private void AvatarReadyCallback(BaseAvatar baseAvatar)
        {
            int key = baseAvatar.Index;

            Singleton<RoomSeatinteraction>.Instance.GetSeatBodyNodes(key, baseAvatar);

            UserData.UserModeData data = GetUserDataByIndex(key);


            GameObject _instance = baseAvatar.GetGameObject();
            baseAvatar.InitGape(100);

            // Replacing a seat's entry updates only the dictionary; _baseAvatarList gains an
            // avatar only when its seat registers for the first time.
            if (_baseAvatarDic.ContainsKey(key))
            {
                _baseAvatarDic[key] = baseAvatar;
            }
            else
            {
                _baseAvatarDic.Add(key, baseAvatar);
                _baseAvatarList.Add(baseAvatar);
            }

            if (string.IsNullOrEmpty(data.id))
            {
                DebugMgr.Instance.Log("indexdata body is null", "AVATAR");
                RoleNodeObj tempnode = GetRoleNodeObj(key);
                int curStatus = int.Parse(data.userJson["status"].ToString());

                HandleBlankBodyData(data, tempnode, curStatus);
                _instance.SetActive(false);
            }
            else
            {
                // The avatar becomes a child of the seat's holder with unit scale and a small
                // upward offset, so it moves and scales with the seat layout.
                Transform _trans = _instance.transform;
                _trans.SetParent(_roleNodeObjDic[key]._nodeObj);
                _trans.localScale = Vector3.one;
                _trans.localPosition = new Vector3(0, 0.03f, 0);
                _instance.SetActive(true);



                if (_isInitRefreshPanel)
                {
                    // Example: with _avatarNum at 3, the event fires when the third avatar
                    // registers. The flag keeps it to a single emission.
                    if (_baseAvatarDic.Count >= _avatarNum)
                    {
                        // 直接调用回调方法
                        EventMgr.Instance.Emit("GameRoomInitFinishCallBack", null);
                        _isInitRefreshPanel = false;
                    }
                }

                // Replays the avatar's current pose once it is placed and visible.
                Singleton<AnimMgr>.Instance.ChangePose(baseAvatar, baseAvatar.CurrentPose);


            }

        }

        public void LoadBackgroundFinish()
        {
            // This is one of the three steps CloseMelderixLoading waits for. The check itself only runs
            // from the layout pass, so a background that finishes last does not close loading by
            // itself.
            _closeMelderixLoadSchedule++;
            DebugMgr.Instance.Log("背景加载完成", "AVATAR");
        }

        public void CloseMelderixLoading()
        {
            DebugMgr.Instance.Log(string.Format("CloseMelderixLoading {0}  {1}", _isCanCloseMelderixLoad, _closeMelderixLoadSchedule), "AVATAR");

            if (_isCanCloseMelderixLoad)
            {
                // Loading closes only on the third step: once from the layout pass, once from the
                // holder-count branch, and once from LoadBackgroundFinish. _isCanCloseMelderixLoad
                // makes this happen only once.
                if (_closeMelderixLoadSchedule == 3)
                {
                    _isCanCloseMelderixLoad = false;
                    DebugMgr.Instance.Log("close melderix loading", "AVATAR");
                    // The PK background is sized and the 30-second loop is started together with
                    // closing the loading screen.
                    SetPkBG();
                    MelderixMgr.Instance.CloseLoading();

                    CoroutineHelper.instance.DoFunc("ExecuteEvery30Seconds", ExecuteEvery30Seconds(),false);
                }
            }


        }

      
        /// <summary>
        /// Every 30 s forces a garbage collection and replays anima_J on each seat's add node. The
        /// loop never ends; it is started from CloseMelderixLoading, whose flag lets that start
        /// happen once.
        /// </summary>
        IEnumerator ExecuteEvery30Seconds()
        {
            while (true)
            {
                GC.Collect();

                PlayAddNodeSpineAni(null);

                yield return _waitTime;
            }
        }

        /*
         * 改变PK开始的背景大小
         */
        public void SetPkBG()
        {
            // Scales the PK background to the view width against 1080, or to the height against
            // 2340 when the width-based height would come out short, and never below 1. Example:
            // 1080×2400 gives 1 by width; 2340 is less than 2400, so the scale becomes about
            // 1.026. 720×1600 gives about 0.684 and is raised to 1.
            int viewWidth = ChannelMgr.ViewWidth;
            int viewHeight = ChannelMgr.ViewHeight;
            float scale = viewWidth / 1080f;
            // 增加条件判断，确保背景图片不会被屏幕顶出来
            if (2340f * scale < viewHeight)
            {
                // 图片修改
                scale = viewHeight / 2340f;
            }
            scale = Mathf.Max(scale, 1.0f);
            DebugMgr.Instance.Log($"ViewWidth {viewWidth}  ViewHeight{viewHeight} SetPkBG {scale} width:{_pkStartBg.transform.GetComponent<RectTransform>().rect.width}height: {_pkStartBg.transform.GetComponent<RectTransform>().rect.height} ", "AVATAR");
            _pkStartBg.transform.localScale = Vector3.one * scale;

            // 设置 X 轴为固定值 
            Vector2 minAnchor = new Vector2(0.5f, 1f);
            // A top-centre anchor and pivot pin the background to the top edge, so scaling grows
            // it downward and to both sides.
            Vector2 maxAnchor = new Vector2(0.5f, 1f);
            SetAnchor(_pkStartBg.GetComponent<RectTransform>(), minAnchor, maxAnchor);
        }

        /// <summary>
        /// The pivot is always set to top-centre, whatever anchors are passed in.
        /// </summary>
        private void SetAnchor(RectTransform element, Vector2 min, Vector2 max)
        {
            element.anchorMin = min;
            element.anchorMax = max;
            element.pivot = new Vector2(0.5f, 1f);
        }
        /// <summary>
        /// 更改头像
        /// </summary>
        /// <param name="userIndex"></param>
        /// <param name="data"></param>
        public void RefreshAvatarModel(int userIndex, UserData.UserModeData data)
        {
            // 根据 Index 获取引用的方法
            BaseAvatar baseAvatar = GetBaseAvatar(userIndex);
            // A seat without an avatar only logs. Otherwise the avatar is marked as in the room
            // and its parts are refreshed from data.
            if (baseAvatar == null)
            {
                DebugMgr.Instance.Log("位置上没有对应的玩家", "AVATAR");
                return;
            }
            baseAvatar.IsInRoom = true;

            baseAvatar.avatarParts.RefreshAvatar(data);

        }

        /*
         * 热更刷新更换头像
         */
        public void HotfixRefreshAvatarModel(int userIndex, UserData.UserModeData data)
        {
            // 根据 Index 获取引用的方法
            BaseAvatar baseAvatar = GetBaseAvatar(userIndex);
            if (baseAvatar == null)
            {
                DebugMgr.Instance.Log("位置上没有对应的玩家", "AVATAR");
                return;
            }
            DebugMgr.Instance.Log("HotfixRefreshAvatarModel data.userJson : " + data.userJson.ToJson(), "AVATAR");
            // Unlike RefreshAvatarModel, this clears the avatar's cached clothes and reloads its
            // face decals from data before refreshing the parts.
            AvatarParts _avatarParts = baseAvatar.avatarParts;
            _avatarParts.ClearAllClothesCache();
            baseAvatar.IsInRoom = true;
            baseAvatar.Decal.FaceDecal = data.FaceDecal;
            baseAvatar.Decal.LoadDecals();

            // 调用方法替换对应部分
            _avatarParts.RefreshAvatar(data);
        }

        /// <summary>
        /// Passes the avatar's stored colours for the part, or null when it has none. partType
        /// defaults to None.
        /// </summary>
        public void ChangeClothesPart(string partName, BaseAvatar baseAvatar, UserData.Part partType = UserData.Part.None)
        {
            if (baseAvatar == null)
            {
                DebugMgr.Instance.Log("位置上没有对应的玩家", "AVATAR");
                return;
            }
            //通过分区函数改变
            Dictionary<UserData.Part, Dictionary<UserData.ColorKeyEnum, string>> partColor = baseAvatar.avatarParts.AvatarPartColors;
            Dictionary<UserData.ColorKeyEnum, string> colorDic = partColor.ContainsKey(partType) ? partColor[partType] : null;
            Singleton<AvatarMgr>.Instance.ChangePart(baseAvatar, partName, partType, colorDic);

        }

        public BaseAvatar GetBaseAvatar(int key)
        {
            if (_baseAvatarDic.TryGetValue(key, out var oldBaseAvatar))
            {

                return oldBaseAvatar;
            }

            return null;
        }

        /// <summary>
        /// Clears the static clothes cache that AvatarParts shares across all avatars.
        /// </summary>
        public void Dispose()
        {
            AvatarParts.ClearClothesCache();
        }

        /// <summary>
        /// Plays the named action on the sender's avatar. A feedback of 1 becomes true, and
        /// priority defaults to 0 when absent. An unknown user or a seat without an avatar does
        /// nothing.
        /// </summary>
        public void DummyDoAction(JsonData jsondata)
        {
            string _actionId = jsondata["resource_name"].ToString();
            string _userId = jsondata["user_id"].ToString();
            int _n32userIndex = GetUserIndex(_userId);
            int feedback = int.Parse(jsondata["feedback"].ToString());

            int priority = 0;
            if (jsondata.Keys.Contains("priority"))
            {
                priority = int.Parse(jsondata["priority"].ToString());
            }

            if (_n32userIndex >= 0)
            {
                BaseAvatar baseAvatar = GetBaseAvatar(_n32userIndex);
                if (baseAvatar == null)
                {
                    return;
                }
                Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(baseAvatar, _actionId, false, feedback == 1, priority);
            }
        }

        /// <summary>
        /// Returns the user's seat, or -1 when the user has no seat. Callers test for index &gt;=
        /// 0.
        /// </summary>
        public int GetUserIndex(string userid)
        {
            int curIndex = -1;

            if (_userIndexDic.TryGetValue(userid, out var index))
            {
                return index;
            }

            DebugMgr.Instance.Log("GetUserIndex 2", "AVATAR");

            return curIndex;
        }

       
        /// <summary>
        /// The sender plays the send tween on its own seat, and each target id plays the target
        /// tween on its seat; unknown users are skipped. Both tweens use the seat's one animIcon
        /// and the per-seat busy flag, so a seat already animating skips the new gift.
        /// </summary>
        public void DummySeatGiftAnimation(JsonData jsondata)
        {
            string _userId = jsondata["sender_id"].ToString();
            string _iconUrl = jsondata["icon_url"].ToString();

            int index = GetUserIndex(_userId);

            if (index >= 0)
            {
                var _roleNodeObj = GetRoleNodeObj(index);
                PlaySendGiftTween(_iconUrl, index, _roleNodeObj._animIcon);
            }

            var targetIds = jsondata["target_ids"];
            for (int i = 0; i < targetIds.Count; i++)
            {
                string _targetUserId = targetIds[i].ToString();
                index = GetUserIndex(_targetUserId);

                if (index >= 0)
                {
                    var _roleNodeObj = GetRoleNodeObj(index);
                    PlayTargetGiftTween(_iconUrl, index, _roleNodeObj._animIcon);
                }
            }
        }

        /// <summary>
        /// Loads the icon from the URL. Once it is there, the icon is made transparent at 0.8 scale
        /// and fades in, grows to 1 and runs three chained vertical moves before
        /// IEPlayTargetTweenAnim ends it.
        /// </summary>
        public void PlayTargetGiftTween(string url, int index, Transform trs)
        {
            if (!_curIndexRoleAnimStateDic.ContainsKey(index))
            {
                _curIndexRoleAnimStateDic.Add(index, false);
            }

            if (_curIndexRoleAnimStateDic[index])
            {
                return;
            }

            UIMgr.Instance.SetImgByUrl(url, trs.GetComponent<Image>(), () =>
            {
                _curIndexRoleAnimStateDic[index] = true;

                trs.gameObject.SetActive(true);
                trs.transform.localScale = Vector3.one * 0.8f;
                trs.transform.localPosition = new Vector3(0, 2, 0);

                Image img1 = trs.GetComponent<Image>();
                img1.color = new Color(1, 1, 1, 0);


                DoTweenMgr.Instance.DoFade(img1,1,0.12f);

                DoTweenMgr.Instance.DoLocalScale(trs,1,0.2f);
                DoTweenMgr.Instance.DoLocalMoveY(trs,0.2f,-166,()=>
                {
                    DoTweenMgr.Instance.DoLocalMoveY(trs,0.2f,-30,()=>
                    {
                        DoTweenMgr.Instance.DoLocalMoveY(trs,0.2f,30,()=>
                        {
                            CoroutineHelper.instance.DoFunc("IEPlayTargetTweenAnim", IEPlayTargetTweenAnim(trs, index));
                        });
                    });
                });

            }, "", true);
        }

        /// <summary>
        /// After 0.6 s, the icon pops to 1.2 and shrinks to 0. The flag cleared is that of the
        /// earliest entry in _targetAnimList, which is this seat when the animations end in the
        /// order they began.
        /// </summary>
        IEnumerator IEPlayTargetTweenAnim(Transform trs, int index)
        {
            _targetAnimList.Add(index);

            yield return _waitTime_6;
            DoTweenMgr.Instance.DoLocalScale(trs,1.2f,0.2f,()=>
            {
                DoTweenMgr.Instance.DoLocalScale(trs,0,0.2f,()=>
                {
                    
                    int indexTemp = _targetAnimList[0];
                    _curIndexRoleAnimStateDic[indexTemp] = false;
                    _targetAnimList.RemoveAt(0);
                });
            });
        }

        /// <summary>
        /// Loads the icon from the URL, then shows it opaque at y -180 from zero scale, grows it to
        /// 1, pops it to 1.2 and settles it back to 1 before IEPlaySendGiftAnim ends it.
        /// </summary>
        public void PlaySendGiftTween(string url, int index, Transform trs)
        {
            if (!_curIndexRoleAnimStateDic.ContainsKey(index))
            {
                _curIndexRoleAnimStateDic.Add(index, false);
            }

            if (_curIndexRoleAnimStateDic[index])
            {
                return;
            }

            UIMgr.Instance.SetImgByUrl(url, trs.GetComponent<Image>(), () =>
            {
                _curIndexRoleAnimStateDic[index] = true;
                trs.GetComponent<Image>().color = Color.white;
                trs.gameObject.SetActive(true);
                trs.localPosition = new Vector3(0, -180, 0);
                trs.localScale = Vector3.zero;
                DoTweenMgr.Instance.DoLocalScale(trs,1,0.2f,()=>
                {
                    DoTweenMgr.Instance.DoLocalScale(trs, 1.2f, 0.12f, () =>
                    {
                        DoTweenMgr.Instance.DoLocalScale(trs, 1, 0.08f, () =>
                        {

                            CoroutineHelper.instance.DoFunc("IEPlaySendGiftAnim", IEPlaySendGiftAnim(trs, index));
                        });
                    });

                });
            }, "", true);
        }

        /// <summary>
        /// After 0.6 s, the icon moves, fades out while moving again, and is hidden. The flag
        /// cleared is that of the earliest entry in _sendAnimList.
        /// </summary>
        IEnumerator IEPlaySendGiftAnim(Transform trs, int index)
        {
            _sendAnimList.Add(index);


            yield return _waitTime_6;

            DoTweenMgr.Instance.DoLocalMoveY(trs,0.4f,-28f,()=>
            {
                Image img1 = trs.GetComponent<Image>();
                DoTweenMgr.Instance.DoFade(img1,0,0.2f);

                DoTweenMgr.Instance.DoLocalMoveY(trs,0.2f,220,()=>
                {
                    int curIndex = _sendAnimList[0];
                    _curIndexRoleAnimStateDic[curIndex] = false;
                    _sendAnimList.RemoveAt(0);

                    trs.gameObject.SetActive(false);
                });
            });
        }

        /// <summary>
        /// One emoticon per seat at a time: any that arrive during the 3 s display are dropped. The
        /// flag is keyed by the index from GetUserIndex and is set before the image loads.
        /// </summary>
        public void DummyPlayEmoticon(JsonData data)
        {
            string _userId = data["user_id"].ToString();
            string _emoticonUrl = data["emoticon_url"].ToString();

            int _userIndex = GetUserIndex(_userId);

            if (!_emoticonDic.ContainsKey(_userIndex))
            {
                _emoticonDic.Add(_userIndex, false);
            }
            if (_emoticonDic[_userIndex])
            {
                return;
            }

            _emoticonDic[_userIndex] = true;

            if (_userIndex >= 0)
            {
                RoleNodeObj tempnode = GetRoleNodeObj(_userIndex);

                UIMgr.Instance.SetImgByUrl(_emoticonUrl, tempnode._emoIcon, () =>
                {
                    tempnode._emoObj.SetActive(true);
                    CoroutineHelper.instance.DoFunc("IEHideObj",IEHideObj(tempnode._emoObj, _userIndex));
                }, "", false);
            }
        }

        /// <summary>
        /// After 3 s, hides the emoticon and frees the seat for the next one.
        /// </summary>
        IEnumerator IEHideObj(GameObject obj, int userindex)
        {
            yield return _waitTime_30;

            obj.SetActive(false);
            _emoticonDic[userindex] = false;
        }

        /// <summary>
        /// Only an empty seat shows the up-seat spine and plays anima_G on it once; an occupied
        /// seat ignores the request. CreateRoleModel hides the spine again when the seat fills.
        /// </summary>
        public void DummyShowGuide(JsonData data)
        {
            string _seat_index = data["seat_index"].ToString();
            int index = int.Parse(_seat_index);

            var _userModeData = GetUserDataByIndex(index);

            if (string.IsNullOrEmpty(_userModeData.id))
            {
                var _roleNodeObj = GetRoleNodeObj(index);
                _roleNodeObj._upSeat.gameObject.SetActive(true);
                _roleNodeObj._upSeat.AnimationState.SetAnimation(0, "anima_G", false);
            }
        }

        /// <summary>
        /// Volumes below _talkMinDecibel are ignored before any seat lookup is done.
        /// </summary>
        public void DummyTalkSpine(JsonData data)
        {
            string _userId = data["user_id"].ToString();
            string _volume = data["volume"].ToString();

            float volume = float.Parse(_volume);

            if (volume < _talkMinDecibel)
            {
                return;
            }

            int index = GetUserIndex(_userId);

            if (index >= 0)
            {
                // Example: seat 3 listed in the red team gets skin "S", listed only in the blue
                // team gets "I", and in neither team or outside a PK gets "B".
                string SkinName = "B";

                string userTempIndexStr = index.ToString();

                bool isInTeam = false;

                // 判断座位号是否在红队的JSON数组里
                if (_red_team != null)
                {
                    isInTeam = IsSeatInTeam(_red_team, userTempIndexStr);
                }
                // Red membership is checked first, so a seat listed in both teams gets
                // skin "S".
                if (isInTeam)
                {
                    SkinName = "S";
                    isInTeam = false;
                }

                if (string.Compare(SkinName, "B") == 0)
                {
                    if (_blue_team != null)
                    {
                        isInTeam = IsSeatInTeam(_blue_team, userTempIndexStr);
                    }
                    if (isInTeam)
                    {
                        SkinName = "I";
                    }
                }

                BaseAvatar _baseAvatar = GetBaseAvatar(index);
                if (_baseAvatar == null)
                {
                    return;
                }

                // The talk action needs app version 10502 or later; the mouth gape runs on every
                // version.
                if(_appVersion >= _appVersion_10502)
                {
                    RoomTalkMgr.Instance.PlayTalkAction(_baseAvatar, volume, index);
                }

                AvatarMgr.Instance.AvatarGape(_baseAvatar, volume);

                RoleNodeObj tempnode = GetRoleNodeObj(index);

                if (!tempnode._spineObj.activeSelf)
                {
                    tempnode._spineObj.SetActive(true);
                }

                // Reapplying the skin and reinitialising restarts the talk spine on each call, and
                // IEHideSpine hides it 1 s later.
                SetSpineBySkinName(tempnode._spine, SkinName);
                tempnode._spine.Initialize(true);

                CoroutineHelper.instance.DoFunc("IEHideSpine",IEHideSpine(tempnode._spineObj, index));

            }
        }

        /// <summary>
        /// True when the team's JSON array lists the seat number.
        /// </summary>
        private bool IsSeatInTeam(JsonData team, string seat)
        {
            for (int i = 0; i < team.Count; i++)
            {
                if (team[i].ToString() == seat) return true;
            }
            return false;
        }

        /// <summary>
        /// Hides the talk spine 1 s after it started.
        /// </summary>
        IEnumerator IEHideSpine(GameObject obj, int userIndex)
        {
            yield return _waitTime10;

            obj.SetActive(false);

        }


        /// <summary>
        /// Restarts anima_J on track 0 of every seat's add-node spine without looping, including
        /// seats whose add node is hidden.
        /// </summary>
        public void PlayAddNodeSpineAni(object obj)
        {
            foreach (var item in _roleNodeObjDic.Values)
            {
                item._addNode.AnimationState.SetAnimation(0, "anima_J", false);
            }

        }

        /// <summary>
        /// Blinks each listed avatar whose object is active, then watches the game-room camera
        /// until its priority first changes.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < _baseAvatarList.Count; i++)
            {
                if (_baseAvatarList[i].GetGameObject().activeSelf)
                {
                    AvatarMgr.Instance.AvatarBlinkAction(_baseAvatarList[i]);
                }
            }

            if (_isInitCinemachine)
            {
                // The first priority change after InitCamera asks for game-view info 0.3 s later.
                // Clearing _isInitCinemachine makes this check happen once.
                if (_cmGameRoom.Priority != _previousPriority)
                {
                    DebugMgr.Instance.Log("Safe zone start", "AVATAR");

                    CoroutineHelper.instance.DoFunc("IEGetGameViewInfo", IEGetGameViewInfo());

                    _isInitCinemachine = false;
                    _previousPriority = _cmGameRoom.Priority;
                }
            }

        }

        IEnumerator IEGetGameViewInfo()
        {
            yield return _waitTime_3;

            MelderixMgr.Instance.GetGameViewInfo();
        }

        /// <summary>
        /// Seat of the last long click. It is set even when the click is later rejected for a
        /// missing node or an empty seat.
        /// </summary>
        private int _longClickIndex = -1;

        /// <summary>
        /// str is the seat index as text. The click needs a 10700 or newer client, a longUIPos node
        /// and an occupied seat; then the node's screen position is sent to the native side.
        /// </summary>
        public void RoleLongClick(string str)
        {
            bool _isHigh = ChannelMgr.Instance.IsHigherTargetVersion("10700");

            if (!_isHigh)
            {
                DebugMgr.Instance.Log("请升级到高版本", "AVATAR");
                return;
            }

            _longClickIndex = int.Parse(str);

            RoleNodeObj _nodeObj = GetRoleNodeObj(_longClickIndex);

            if (_nodeObj._longUIPos == null)
            {
                DebugMgr.Instance.Log("longUIPos is Null", "AVATAR");
                return;
            }

            UserData.UserModeData _userModeData = GetUserDataByIndex(_longClickIndex);

            if (string.IsNullOrEmpty(_userModeData.id))
            {
                DebugMgr.Instance.Log("长按麦位没人", "AVATAR");
                return;
            }

            // Unity screen y grows upward from the bottom, and subtracting it from ViewHeight
            // measures it from the top instead. Example: a ViewHeight of 2400 and a screen y of
            // 600 give 1800.
            Vector3 _positionVec = Camera.main.WorldToScreenPoint(_nodeObj._longUIPos.position);
            _positionVec.y = ChannelMgr.ViewHeight - _positionVec.y;

            JsonData _jSdata = new JsonData();
            _jSdata["location_x"] = _positionVec.x;
            _jSdata["location_y"] = _positionVec.y;
            _jSdata["seat_index"] = _longClickIndex;
            // target_id is sent as an integer, so the user id must parse with int.Parse.
            _jSdata["target_id"] = int.Parse(_userModeData.id);

            DebugMgr.Instance.Log($"dummy_location: data {_jSdata.ToJson()}", "AVATAR");
            MelderixMgr.Instance.SendNativeMessage("dummy_long_click", _jSdata);
        }



        /// <summary>
        /// Resolves the sender and target user ids to seats (-1 when unknown) and dispatches by
        /// interaction_id. SPECIALINT_1 passes (sender, target), SPECIALINT_2 to 4 pass (target,
        /// sender), and 5 to 8 use only the target.
        /// </summary>
        public void DummySeatInteraction(JsonData data)
        {
            bool _isHigh = ChannelMgr.Instance.IsHigherTargetVersion("10700");

            if (!_isHigh)
            {
                return;
            }

            DebugMgr.Instance.Log("DummySeatInteraction " + data.ToJson(), "AVATAR");


            string _id = data["interaction_id"].ToString();
            string _send_id = data["send_id"].ToString();
            string _target_ids = data["target_id"].ToString();

            int _curSendIndex = GetUserIndex(_send_id);
            int _curTargetIndex = GetUserIndex(_target_ids);

            switch (_id)
            {
                case SPECIALINT_1:
                    {
                        RoomSeatinteraction.Instance.PlaySpecialint_1(_curSendIndex, _curTargetIndex);
                        return;
                    }
                case SPECIALINT_2:
                    {
                        RoomSeatinteraction.Instance.PlaySpecialint_2(_curTargetIndex,_curSendIndex);
                        return;
                    }
                case SPECIALINT_3:
                    {
                        RoomSeatinteraction.Instance.PlaySpecialint_3(_curTargetIndex, _curSendIndex);
                        return;
                    }
                case SPECIALINT_4:
                    {
                        RoomSeatinteraction.Instance.PlaySpecialint_4(_curTargetIndex, _curSendIndex);
                        return;
                    }
                case SPECIALINT_5:
                    {
                        RoomSeatinteraction.Instance.ThrowDart(_curTargetIndex);
                        return;
                    }
                case SPECIALINT_6:
                    {
                        RoomSeatinteraction.Instance.ThrowTomatoes(_curTargetIndex);
                        return;
                    }
                case SPECIALINT_7:
                    {
                        RoomSeatinteraction.Instance.PlaySeatInteractionSpine(_curTargetIndex, RoomSeatinteraction.ESEATSPINE.SEATSPINE_GIFTBOX);
                        return;
                    }
                case SPECIALINT_8:
                    {
                        RoomSeatinteraction.Instance.PlaySeatInteractionSpine(_curTargetIndex, RoomSeatinteraction.ESEATSPINE.SEATSPINE_BOMBS);
                        return;
                    }
            }
        }

        /// <summary>
        /// Per-seat slots for interaction spines and particle effects. Each holder gets an empty
        /// one, and GetRoleNodeInfo hands out the stored instance so other code can fill it.
        /// </summary>
        public class RoleNodeInfo
        {
            public SkeletonGraphic _giftBoxSpine;
            public SkeletonGraphic _bombsSpine;

            public SkeletonGraphic _loveSpine;

            public SkeletonGraphic _cpLoveSpine;

            public ParticleSystem _bombsParticleEff;

            public ParticleSystem _tomatoParticleEff;
        }

        /// <summary>
        /// References into one seat's holder. A copy shares the same Unity objects, so changing an
        /// object through a copy affects the seat, but reassigning a field of a copy does not
        /// update _roleNodeObjDic.
        /// </summary>
        public struct RoleNodeObj
        {
            public Transform _nodeObj;
            public GameObject _topNodel;
            public Transform _downNodel;
            public Image _downNodeIcon;
            public TextMeshProUGUI _heartTxt;
            public GameObject _heartParentNode;
            public Image _heartIcon;
            public SkeletonGraphic _addNode;
            public Text _roleNickText;
            public Image _voiceStatebg;
            public Transform _animIcon;
            public GameObject _emoObj;
            public Image _emoIcon;
            public SkeletonGraphic _spine;
            public GameObject _spineObj;
            public SkeletonGraphic _upSeat;
            public GameObject _host;
            public GameObject _hostTxtObj;
            public GameObject _lockObj;
            public GameObject _cpSpineGroup;
            public List<SkeletonGraphic> _cPSpine;
            public List<GameObject> _cPSpineObj;
            public GameObject _seatSpineGroup;
            public SkeletonGraphic _seatSpineRoot;
            public Transform _longUIPos;
            public Transform _gamePkHeartIcon;
        }

        //接口透传类型
        private enum VoiceState
        {
            /// <summary>
            /// Values are cast from the raw status integer, so their order has to match the
            /// numbering the status uses. Only the three AUDIO_ states pick an icon in
            /// SetCurVoiceState.
            /// </summary>
            INIT,       //初始化
            APPLY,      //用户上mic，等待服务端（MS）回复（此状态mic是锁着的）
            ON,         //正常
            CLOSED,     //用户本人不干扰
            FORBID,     //当前位置被封号
            AUDIO_MUTED,               //开启免提模式
            AUDIO_CLOSED,              // 关闭电脑喇叭模式
            AUDIO_CLOSED_AND_MUTED     // 关闭免提且关闭电脑喇叭
        }
    }
}
