/*
 * Drives the karaoke stage scene by reacting to named EventMgr events, most of which carry LitJson
 * payloads. The handlers swap the on-stage avatar, play its animations and microphone props, fire
 * stage effects and light-beam triggers, and set the background image, video and camera. Init
 * registers the handlers, runs Awake to show KtvRoot and start the asynchronous effect loads, then
 * initializes the camera, and Dispose removes the same handlers. Fields such as _currentAvatar,
 * userState, curDefaultActionType and isPlayEnteringOrLeaveAnim carry state between handlers and
 * the delayed coroutines that finish entrances, exits and action fallbacks. Every frame, Update
 * blinks the avatar and feeds it lip-sync values from ConfigMgr.KtvPcmDataList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Cinemachine;
using DG.Tweening;
using Framework;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Avatar
{
    /// <summary>
    /// A BaseView whose Init, Awake, Update and Dispose overrides set up, drive and tear down the
    /// karaoke stage.
    /// </summary>
    public class KaraokeRoomView : BaseView
    {
        //プレイヤーのAvatar
        private BaseAvatar _currentAvatar;
        /// <summary>
        /// Holds the avatar that is walking off, so DelayDestroy can still remove it after
        /// _currentAvatar has been replaced by the next player.
        /// </summary>
        private BaseAvatar _exitAvatar;

        //カラオケ用マイク
        private KaraokeMicrophone _karaokeMicrophone;
        /// <summary>
        /// Read by CreateNewAvatar to choose the seated layout with microphone_2 or the standing
        /// layout with microphone_1. It is also reported to the native side as is_seated before
        /// each avatar is created.
        /// </summary>
        private bool _currentAvatarSeated = false;
        /// <summary>
        /// Becomes true when a fade-in entrance runs and false after a switch with has_next false.
        /// CreateNewAvatar fires light_beam_enter only while it is false and passes it as the
        /// switch_avatar bool, so a replacement avatar does not replay the beam's entrance.
        /// </summary>
        private bool _avatarOnStage = false;
        
        //KtvRootのTransformオブジェクト
        private Transform _ktvRootTransform;

        //KtvRoot内のエフェクト
        private GameObject _combo5Effect;
        /// <summary>
        /// Each effect field stays null until its asynchronous load in InitEffect completes.
        /// ActivateEffect skips null, so an effect event that arrives earlier shows nothing.
        /// </summary>
        private GameObject _combo10Effect;
        private GameObject _combo15Effect;
        private GameObject _combo20Effect;
        private GameObject _firstCoolEffect;
        private GameObject _firstBravoEffect;
        private GameObject _lightBeam;
        private GameObject _enterEffect;
        /// <summary>
        /// The four gift effects are loaded only when IsHigherTargetVersion("11100") is true at
        /// init, and are deactivated on load so they appear only when played; otherwise they stay
        /// null.
        /// </summary>
        private GameObject _effe_ktv_gift_1;
        private GameObject _effe_ktv_gift_2;
        private GameObject _effe_ktv_gift_3;
        private GameObject _effe_ktv_gift_4;

        //ktvアニメーション
        private Animator _lightBeamAnimator;
        
        //ステージ背景
        private GameObject _backGround;
        /// <summary>
        /// _backGround and _backGroundImg are assigned only in the iPhone branch of Awake; the
        /// background handlers write to them.
        /// </summary>
        private Image _backGroundImg;
        
        //Ktv イベント
        private float enterOffsetZValue = 4f;//アバター入場オフセット値

        //アバター
        private Vector3 _avatarEnterOffset = new Vector3(-8.069f, -3.3f, 4f);
        /// <summary>
        /// The end offset (0, -3.3, -1.8) is the DoMove target at the end of a fade-in entrance,
        /// and its Y and Z are added straight to the spawn position when an avatar appears without
        /// fade-in.
        /// </summary>
        private Vector3 _avatarEndOffset = new Vector3(0f, -3.3f, -1.8f);
        /// <summary>
        /// Target handed to DoMove 0.2 s after the leave clip starts, for a 4 s linear walk-off.
        /// </summary>
        private Vector3 _avatarLeaveOffset = new Vector3(16f,-3.3f,-3f);
        /// <summary>
        /// Scale passed to AvatarMgr.CreateAvatar for every avatar this view creates.
        /// </summary>
        private float _localScale = 4f;

        /// <summary>
        /// Asset bundle from which InitEffect loads each stage-effect prefab.
        /// </summary>
        private string _assetBundleName = "ktv_effect/ktv_effect";

        //AudioLipSync
        private int readPcmDataCount = 5;
        private int samplerate = 32000;
        private int channelCount = 1;
        private string filePath = "";
        /// <summary>
        /// Position in ConfigMgr.KtvPcmDataList of the next lip-sync frame. ReadPcmData advances it
        /// by one per frame while singing and wraps it to 0; nothing here resets it when singing
        /// stops.
        /// </summary>
        private int ktvListIndex = 0;
        private float[] floatArray = null;
        private List<string> floatList = null;
        /// <summary>
        /// Set to en-US in Init, so ReadPcmData parses '.' as the decimal separator whatever the
        /// device locale.
        /// </summary>
        private CultureInfo _culture = null;
        /// <summary>
        /// Set only by the avatar_singing event. It decides whether ReadPcmData cycles recorded
        /// lip-sync data or sends silence.
        /// </summary>
        private bool _isSinging = false;
        private string _ktvPcmData = "";
        /// <summary>
        /// A single 0 value fed to AudioLipSync on each frame while not singing.
        /// </summary>
        private float[] _stopSinging = new float[1];

        //播放进场退场等动作，禁止玩家交互操作
        private bool isPlayEnteringOrLeaveAnim = false;
        /// <summary>
        /// Copies has_next from the latest switch. Avatar-creation callbacks read it when they run
        /// and hide the new avatar if it is false.
        /// </summary>
        private bool isHaveDummyData = false;
        /// <summary>
        /// Values match the integer user_state field in event payloads and are cast directly, so 1
        /// is the host and 2 a participant. Any other integer gives a value that matches neither
        /// the host nor the participant branch.
        /// </summary>
        enum USER_STATE
        {
            STATE_NOMO = 0,
            STATE_HOST = 1,
            STATE_PARTICIPANT = 2,
        }
        /// <summary>
        /// SwitchAvatar and RefreshAvatar reset this to STATE_NOMO before reading user_state, but
        /// DoAction only overwrites it when the key is present.
        /// </summary>
        private USER_STATE userState = USER_STATE.STATE_NOMO;
       

        /// <summary>
        /// Handles of running coroutines, kept so that a new entrance or action can stop the
        /// pending one before scheduling its own; otherwise a stale timer would later fire its
        /// animation over the new one.
        /// </summary>
        private Coroutine CPlayWavingGestureEnter;
        private Coroutine _playDoActionCoroutine;
        private Coroutine _resetAvatarAnimPriorityCoroutine;
        
        //默认动作类型
        private int curDefaultActionType = 0;
        
        #region initialized
        /// <summary>
        /// イベントリスナーの初期化
        /// </summary>
        private void InitEventListener()
        {
            //Dummy
            Singleton<EventMgr>.Instance.AddListener("dummy_do_action", DoAction);
            // The event names and handlers here must match UnsubscribeEventListener entry for
            // entry, or a handler outlives Dispose.
            Singleton<EventMgr>.Instance.AddListener("dummy_switch_pose", SwitchPos);
            Singleton<EventMgr>.Instance.AddListener("dummy_switch_avatar", SwitchAvatar);

            //StageEffect
            Singleton<EventMgr>.Instance.AddListener("play_stage_effect", PlayStageEffect);

            //Background Dummy〈背景
            Singleton<EventMgr>.Instance.AddListener("dummy_voice_room_basic_data", DummyRoomData);
            // Initial and updated room data both go through DummyRoomData, so each update reloads
            // the background.
            Singleton<EventMgr>.Instance.AddListener("dummy_update_voice_room_data", DummyRoomData);
            
            // GameViewInfoCallBack sends dummy_voice_room_basic_data in turn, the same event name
            // DummyRoomData listens for.
            Singleton<EventMgr>.Instance.AddListener("mg_gameviewinfo_callback", GameViewInfoCallBack);
            Singleton<EventMgr>.Instance.AddListener("ktv_update_dummy_bg_color", SetCameraBgColor);

            Singleton<EventMgr>.Instance.AddListener("RoleClickEvent", RoleClickEvent);
            Singleton<EventMgr>.Instance.AddListener("refresh_avatar", RefreshAvatar);
            // ktv_pcm_data carries base64 audio for PcmData, while the per-frame lip sync in
            // Update reads ConfigMgr.KtvPcmDataList.
            Singleton<EventMgr>.Instance.AddListener("ktv_pcm_data", PcmData);
            Singleton<EventMgr>.Instance.AddListener("dummy_state", ShowAvatar);
            
            Singleton<EventMgr>.Instance.AddListener("avatar_singing", IsAvatarSinging);
        }

        /// <summary>
        /// Order matters here. _culture must exist before Update parses lip-sync data, and the
        /// listeners are registered before Awake sends ktv_init_finish and requests the game view
        /// info, so handlers are in place for anything sent in reply.
        /// </summary>
        public override void Init()
        {
            _culture = new CultureInfo("en-US");
            _karaokeMicrophone = new KaraokeMicrophone();
            InitEventListener();
            Awake();
            Singleton<CameraMgr>.Instance.Init();
        }
        #endregion

        #region methods
        /// <summary>
        /// Blinking and lip sync run only with an avatar on stage, and lip sync only when that
        /// avatar has an AudioLipSync. InputMgr's click handling runs every frame, even on an empty
        /// stage.
        /// </summary>
        public override void Update()
        {
            if (_currentAvatar != null)
            {
                Singleton<AvatarMgr>.Instance.AvatarBlinkAction(_currentAvatar);
                if (_currentAvatar.AudioLipSync != null)
                {
                    ReadPcmData();
                }
            }

            Singleton<InputMgr>.Instance.HandleRoleClickEvent();
        }


        /// <summary>
        /// 画面の初期化
        /// </summary>
        public override void Awake()
        {
            // Whole Unix milliseconds, so the cost logged below stays right across a second boundary.
            long curMills = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Singleton<DebugMgr>.Instance.Log($"start KTV init start {DateTimeOffset.UtcNow.Millisecond}","AVATAR");
            
            // On iPhone the KTV background is drawn by the Canvas image: its mask is shown,
            // pkStart is hidden, and the image is enabled while its object stays inactive until
            // SetKtvBackgroundSize turns it on. Other platforms hide the whole Canvas, leaving
            // _backGround and _backGroundImg unassigned.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _backGround = GameObject.Find("GameRoot/Canvas/BackgroundImg/Background").gameObject;
                var bgMask = _backGround.transform.Find("backgroundMask");
                if (bgMask!=null)
                {
                    bgMask.gameObject.SetActive(true);
                }
                _backGroundImg = _backGround.GetComponent<Image>();
                Singleton<MelderixMgr>.Instance.GetGameViewInfo();
                GameObject.Find("pkStart").SetActive(false);
                _backGroundImg.enabled = true;
                _backGround.SetActive(false); 
            }
            else
            {
                GameObject.Find("Canvas").gameObject.SetActive(false);
            }
            
            // GameRoot also holds other rooms, so their light and root are switched off and
            // KtvRoot is shown. _ktvRootTransform must be set before InitEffect parents effects to
            // it.
            GameObject.Find("Light_multiple").gameObject.SetActive(false);
            GameObject.Find("GameRoomRoot").gameObject.SetActive(false);
            _ktvRootTransform = GameObject.Find("GameRoot").transform.Find("KtvRoot").transform;
            _ktvRootTransform.gameObject.SetActive(true);
            
            // The native side is told the view is ready, and loading is closed, before the effect
            // prefabs finish loading, so early stage-effect events can meet null effect fields.
            Singleton<MelderixMgr>.Instance.SendNativeMessage("ktv_init_finish");

            Singleton<MelderixMgr>.Instance.CloseLoading();
            InitEffect();
            long endMills = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Singleton<DebugMgr>.Instance.Log($"start KTV init end {endMills} cost {endMills - curMills} mills","AVATAR");
        }

        /// <summary>
        /// 画面のロード完了時の初期化処理
        /// </summary>
        private void InitEffect()
        {
            // Each load is asynchronous. Its callback instantiates the prefab as a child of
            // KtvRoot and stores it, in whatever order the loads finish. These effects keep their
            // prefab's active state, and ActivateEffect's off-on toggle replays them later.
            Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>(_assetBundleName,"EnterEffect", (mesh) =>
            {
                _enterEffect = Object.Instantiate(mesh, _ktvRootTransform);
            });
            
            Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>(_assetBundleName,"Combo5", (mesh) =>
            {
                _combo5Effect = Object.Instantiate(mesh, _ktvRootTransform);
            });
            
            Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>(_assetBundleName,"Combo10", (mesh) =>
            {
                _combo10Effect = Object.Instantiate(mesh, _ktvRootTransform);
            });
            
            Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>(_assetBundleName,"Combo15", (mesh) =>
            {
                _combo15Effect = Object.Instantiate(mesh, _ktvRootTransform);
            });
            
            Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>(_assetBundleName,"Combo20", (mesh) =>
            {
                _combo20Effect = Object.Instantiate(mesh, _ktvRootTransform);
            });
            
            Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>(_assetBundleName,"FirstCool", (mesh) =>
            {
                _firstCoolEffect = Object.Instantiate(mesh, _ktvRootTransform);
            });
            
            Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>(_assetBundleName,"FirstBravo", (mesh) =>
            {
                _firstBravoEffect = Object.Instantiate(mesh, _ktvRootTransform);
            });
            // Gift effects depend on the same IsHigherTargetVersion("11100") check that selects
            // the animation paths below.
            if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11100"))
            {
                Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>(_assetBundleName,"effe_ktv_gift_1", (mesh) =>
                {
                    _effe_ktv_gift_1 = Object.Instantiate(mesh, _ktvRootTransform);
                    _effe_ktv_gift_1.SetActive(false);
                });
                Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>(_assetBundleName,"effe_ktv_gift_2", (mesh) =>
                {
                    _effe_ktv_gift_2 = Object.Instantiate(mesh, _ktvRootTransform);
                    _effe_ktv_gift_2.SetActive(false);
                });
                Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>(_assetBundleName,"effe_ktv_gift_3", (mesh) =>
                {
                    _effe_ktv_gift_3 = Object.Instantiate(mesh, _ktvRootTransform);
                    _effe_ktv_gift_3.SetActive(false);
                });
                Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>(_assetBundleName,"effe_ktv_gift_4", (mesh) =>
                {
                    _effe_ktv_gift_4 = Object.Instantiate(mesh, _ktvRootTransform);
                    _effe_ktv_gift_4.SetActive(false);
                });
            }
            
            // LightBeam already exists under KtvRoot and is found synchronously, so its Animator
            // is ready before any switch or combo event. Elsewhere it receives light_beam_enter,
            // light_beam_leave, the Combo triggers, the switch_avatar bool and a direct jump to
            // its loop state.
            _lightBeam = _ktvRootTransform.Find("LightBeam").gameObject;
            _lightBeamAnimator = _lightBeam.GetComponent<Animator>();
        }

        #endregion

        #region stage_method
        /// <summary>
        ///アバター切り替え
        /// </summary>
        private void SwitchAvatar(string eventName, object udata)
        {
            Singleton<DebugMgr>.Instance.Log("SwitchAvatar 1","AVATAR");
            JsonData playerData = (JsonData) udata;
            Singleton<DebugMgr>.Instance.Log("SwitchAvatar 2 "+playerData.ToJson(),"AVATAR");
            // user_state and dummy_singing_state are optional and fall back to STATE_NOMO and 0.
            // has_next and fade_in must be present as JSON booleans for the casts to succeed.
            userState = USER_STATE.STATE_NOMO;
            int dummy_singing_state = 0;
            bool has_next = (bool) playerData["has_next"];
            isHaveDummyData = has_next;
            bool fade_in = (bool) playerData["fade_in"];
            if (playerData.Keys.Contains("user_state"))
            {
                // user_state is parsed from the JSON value's string form, so both "2" and 2 give
                // STATE_PARTICIPANT.
                int curState = int.Parse(playerData["user_state"].ToString());//当前麦上玩家的角色  1:主持人  2:联唱嘉宾
                userState = (USER_STATE)curState;
            }
            if (playerData.Keys.Contains("dummy_singing_state"))
            {
                dummy_singing_state =int.Parse(playerData["dummy_singing_state"].ToString());//dummy_singing_state  0 未在演唱   1演唱中
            }
            Singleton<DebugMgr>.Instance.Log($"SwitchAvatar user_state {userState}","AVATAR");
            // An existing avatar is moved to _exitAvatar to play its exit. The flag blocks actions
            // and clicks until DelayDestroy clears it 2 seconds later.
            if (_currentAvatar != null)
            {
                _exitAvatar = _currentAvatar;
                _lightBeamAnimator.SetTrigger("light_beam_leave");
                isPlayEnteringOrLeaveAnim = true;
                if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11100"))
                {
                    if (_exitAvatar != null)
                    {
                        if (_exitAvatar.Animator != null)
                        {
                            // The leave clip restarts from time 0 on layer 0. The walk-off tween
                            // begins 0.2 s into the clip and lasts 4 s, heading toward
                            // _avatarLeaveOffset.
                            _exitAvatar.Animator.Play("n_ktv_stand_leave_2", 0, 0f);
                            //延迟0.2秒 DOMove  offset 
                            CoroutineHelper.instance.DoFunc("MoveAvatar", MoveAvatar(0.2f, _exitAvatar.GetGameObject().transform,
                                _avatarLeaveOffset), false);
                        }
                    }
                }
                else
                {
                    Singleton<DebugMgr>.Instance.Log("SwitchAvatar 老版本1 =》","AVATAR");
                    //老版本切Avatar 离场动作
                    Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(_exitAvatar, "n_ktv_stand_leave_1");
                }
                
                // Runs on both version paths, so the exiting avatar is destroyed 2 s later even
                // while a new avatar is already entering.
                CoroutineHelper.instance.DoFunc("DelayDestroy", DelayDestroy(_exitAvatar, 2), false);
            }
            
            // The new avatar is created at once, alongside the one still exiting.
            if (has_next)
            {
                var userData = new UserData.UserModeData();
                userData = Singleton<UserMgr>.Instance.AnalysisUserData(playerData["user_dummy_info"], userData);
                userData.Seat = null;
                CreateNewAvatar(userData, fade_in, dummy_singing_state);
            }
            else
            {
                // With no next player the stage is emptied. The microphone is removed and
                // _avatarOnStage goes false, so the next fade-in entrance fires light_beam_enter
                // again.
                _karaokeMicrophone.CancelMicrophone();
                _currentAvatar = null;
                _avatarOnStage = has_next;
            }
            Singleton<DebugMgr>.Instance.Log("SwitchAvatar 3","AVATAR");
        }

        /// <summary>
        /// Waits so the leave clip has started before the avatar moves, then tweens the transform
        /// over 4 s with linear easing and no completion callback.
        /// </summary>
        IEnumerator MoveAvatar(float waittime , Transform avatar, Vector3 pos)
        {
            yield return new WaitForSeconds(waittime);
            Singleton<DoTweenMgr>.Instance.DoMove(avatar, pos, 4, null, Ease.Linear);
            
        }

        /// <summary>
        /// 异常中切回KTV刷新Avatar数据
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="udata"></param>
        private void RefreshAvatar(string eventName, object udata)
        {
            // Resyncs the stage. Under the version check it can reset the microphone and idle
            // animation at the end of a song, and in every case it can rebuild the avatar's parts
            // from user_dummy_info.
            JsonData refreshData = (JsonData)udata;
            Singleton<DebugMgr>.Instance.Log($"RefreshAvatar "+refreshData.ToJson(),"AVATAR");
            if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11100"))
            {
                userState = USER_STATE.STATE_NOMO;
                if (refreshData.Keys.Contains("user_state"))
                {
                    int curState = int.Parse(refreshData["user_state"].ToString());//当前麦上玩家的角色  1:主持人  2:联唱嘉宾
                    userState = (USER_STATE)curState;
                }

                // end_of_song 1 gives the avatar microphone_1 without the init flag and sets
                // curDefaultActionType to 1, so later actions fall back to the role's idle rather
                // than to singing.
                if (refreshData.Keys.Contains("end_of_song"))
                {
                    int end_of_song = int.Parse(refreshData["end_of_song"].ToString());
                    if (end_of_song == 1)//一曲结束
                    {
                        // An empty stage has no avatar to give the hand microphone to.
                        if (userState != USER_STATE.STATE_NOMO && _currentAvatar != null)
                        {
                            _karaokeMicrophone.CancelMicrophone();
                            Singleton<DebugMgr>.Instance.Log($"_karaokeMicrophone.CLoad 2  microphone_1", "AVATAR");
                            _karaokeMicrophone.Load(_currentAvatar, "microphone_1", false);
                            curDefaultActionType = 1;
                            Singleton<DebugMgr>.Instance.Log($"set curDefaultActionType :{curDefaultActionType}","AVATAR");
                            if (userState == USER_STATE.STATE_HOST)
                            {
                                Singleton<DebugMgr>.Instance.Log("PlayAnimByTrigger =>8 n_idle_5_start","AVATAR");
                                Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(_currentAvatar, "n_idle_5_start");
                            }
                            else if (userState == USER_STATE.STATE_PARTICIPANT)
                            {
                                Singleton<DebugMgr>.Instance.Log("PlayAnimByTrigger =>9 n_idle_ktv_stand_2_1","AVATAR");
                                Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(_currentAvatar, "n_idle_ktv_stand_2_1");
                            }
                        }
                    }
                }
            }

            // An empty stage has no avatar to refresh.
            if (refreshData.Keys.Contains("user_dummy_info") && _currentAvatar != null)
            {
                // Seat is cleared as in SwitchAvatar before the parts are rebuilt from the new
                // user data.
                var userData = new UserData.UserModeData();
                userData = Singleton<UserMgr>.Instance.AnalysisUserData(refreshData["user_dummy_info"], userData);
                userData.Seat = null;
                _currentAvatar.avatarParts.RefreshAvatar(userData);
            }
        }

        /// <summary>
        /// ポーズ切り替え
        /// </summary>
        void SwitchPos(string eventName, object udata)
        {
            // resource_name is the pose id handed to AnimMgr.ChangePose, with 2 as its third
            // argument.
            JsonData poseData = (JsonData) udata;
            var poseId = poseData["resource_name"].ToString();
            Singleton<AnimMgr>.Instance.ChangePose(_currentAvatar, poseId, 2);
        }

        /// <summary>
        /// Duration动作播放完毕后播放默认动作
        /// </summary>
        /// <param name="ActionLength"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        IEnumerator PlayDoAction(float ActionLength, string action)
        {
           // Started from DoAction's animation callback with the clip's measured length, so the
           // fallback fires once that clip has run. DoAction stops any earlier instance first.
           yield return new WaitForSeconds(ActionLength);
           Singleton<DebugMgr>.Instance.Log($"curDefaultActionType {curDefaultActionType}","AVATAR");
            // Nothing further is played after the singing clip.
            if (action == "f_ktv_slow_01")
            {
                yield break;
            }

            if (_currentAvatar == null)
            {
                Singleton<DebugMgr>.Instance.Log("_currentAvatar is Null","AVATAR");
                yield break;
            }
           // curDefaultActionType is 1 after an entrance or the end of a song (idle by role), 2
           // while singing (back to f_ktv_slow_01), and 0 before any avatar has set it (nothing is
           // played). Example: a host with type 1 whose action clip is 2.5 s long goes to
           // n_idle_5_start 2.5 s later. STATE_NOMO with type 1 gets no fallback.
           if (curDefaultActionType == 1)
            {
                if (userState == USER_STATE.STATE_HOST)
                {
                    Singleton<DebugMgr>.Instance.Log("PlayAnimByTrigger =>1 n_idle_5_start","AVATAR");
                    Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(_currentAvatar, "n_idle_5_start");
                }
                else if (userState == USER_STATE.STATE_PARTICIPANT)
                {
                    Singleton<DebugMgr>.Instance.Log("PlayAnimByTrigger =>2 n_idle_ktv_stand_2_1","AVATAR");
                    Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(_currentAvatar, "n_idle_ktv_stand_2_1");
                }
            }
            else if (curDefaultActionType == 2)
            {
                Singleton<DebugMgr>.Instance.Log("PlayAnimByTrigger =>3 f_ktv_slow_01","AVATAR");
                Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(_currentAvatar, "f_ktv_slow_01");
            }
           
               
        }

        /// <summary>
        /// Dummyアクションに応じた処理
        /// </summary>
        private void DoAction(string eventName, object udata)
        {
            // Between the start of an entrance or exit and the coroutine that clears the flag,
            // actions are dropped rather than queued.
            if (isPlayEnteringOrLeaveAnim)
            {
                Singleton<DebugMgr>.Instance.Log($"DoAction 入场中:{isPlayEnteringOrLeaveAnim}","AVATAR");
                return;
            }
            JsonData actionData = (JsonData) udata;
            Singleton<DebugMgr>.Instance.Log("DoAction "+actionData.ToJson(),"AVATAR");

            // Unlike SwitchAvatar, a missing user_state keeps the previous role.
            if (actionData.Keys.Contains("user_state"))
            {
                int curState = int.Parse(actionData["user_state"].ToString());//当前麦上玩家的角色  1:主持人  2:联唱嘉宾
                userState = (USER_STATE)curState;
            }
            // Ordinary actions use priority 3, and the singing action drops to 2 under the version
            // check. The value goes to AnimMgr, and ResetAvatarAnimPriority later resets the
            // avatar's CurPlayAnimPriority to 0.
            int _actionPriority = 3;
            string action = actionData["resource_name"].ToString();
            
            //新版本需要单独处理动作
            if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11100"))
            {
                #region 单独处理动作
                // Starting to sing swaps in microphone_2 and makes singing the default, so
                // PlayDoAction's fallback after later actions returns to f_ktv_slow_01.
                if (action == "f_ktv_slow_01")//播放唱歌动作  麦克风设置为唱歌状态
                {
                    _karaokeMicrophone.CancelMicrophone();
                    Singleton<DebugMgr>.Instance.Log($"_karaokeMicrophone.CLoad 3 microphone_2", "AVATAR");
                    _karaokeMicrophone.Load(_currentAvatar, "microphone_2");
                    curDefaultActionType = 2; 
                    _actionPriority = 2;
                    Singleton<DebugMgr>.Instance.Log($"set curDefaultActionType :{curDefaultActionType}","AVATAR");
                }
                #endregion
            }
            Singleton<DebugMgr>.Instance.Log($"DoAction action {action} actionPriority{_actionPriority}","AVATAR");
            // The callback repeats the version check, measures the clip by name and schedules
            // PlayDoAction for that length.
            Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(_currentAvatar, action, false, false, _actionPriority, () =>
            {
                if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11100"))
                {
                    //获取动画时长
                    float ActionLength = Singleton<AnimMgr>.Instance.GetAnimationLengthByName(_currentAvatar, action);
                    Singleton<DebugMgr>.Instance.Log($"ActionLength: {ActionLength}","AVATAR");
                    //下次播放switch动画时要先把协程停掉 否则会覆盖掉switch动画
                    if (_playDoActionCoroutine != null)
                    {
                        CoroutineHelper.instance.StopCoroutine("PlayDoAction", _playDoActionCoroutine);
                    }
                    //播放完动作后播放switch动画 作为动作过度
                    _playDoActionCoroutine = CoroutineHelper.instance.DoFunc("PlayDoAction", PlayDoAction(ActionLength,action), false);
                }

            });

        }
        #endregion
       
        #region effect_method
        /// <summary>
        /// ステージエフェクト再生
        /// </summary>
        private void PlayStageEffect(string eventName, object udata)
        {
            // resource_name selects the effect; names that the switch below does not list are
            // ignored.
            JsonData data = (JsonData) udata;
            var effectName = data["resource_name"].ToString();
            PlayStageEffect(effectName);
        }

        /// <summary>
        /// ワード表示、ライトアニメーション再生
        /// </summary>
        /// <param name="effectName"></param>
        private void PlayStageEffect(string effectName)
        {
            // Combo effects also fire the LightBeam Animator trigger of the matching name.
            // first_cool, first_bravo and the gift effects only replay their own object.
            switch (effectName)
            {
                case "combo_5":
                    ActivateEffect(_combo5Effect);
                    _lightBeamAnimator.SetTrigger("Combo5");
                    break;
                case "combo_10":
                    ActivateEffect(_combo10Effect);
                    _lightBeamAnimator.SetTrigger("Combo10");
                    break;
                case "combo_15":
                    ActivateEffect(_combo15Effect);
                    _lightBeamAnimator.SetTrigger("Combo15");
                    break;
                case "combo_20":
                    ActivateEffect(_combo20Effect);
                    _lightBeamAnimator.SetTrigger("Combo20");
                    break;
                case "first_cool":
                    ActivateEffect(_firstCoolEffect);
                    break;
                case "first_bravo":
                    ActivateEffect(_firstBravoEffect);
                    break;
                case "effe_ktv_gift_1":
                    ActivateEffect(_effe_ktv_gift_1);
                    break;
                case "effe_ktv_gift_2":
                    ActivateEffect(_effe_ktv_gift_2);
                    break;
                case "effe_ktv_gift_3":
                    ActivateEffect(_effe_ktv_gift_3);
                    break;
                case "effe_ktv_gift_4":
                    ActivateEffect(_effe_ktv_gift_4);
                    break;
            }
        }

        /// <summary>
        /// エフェクト有効化
        /// ※ツリーなどの一部エフェクトは現状複数エフェクトでの使用が不可
        /// </summary>
        /// <param name="gameObject"></param>
        private void ActivateEffect(GameObject gameObject)
        {
            // Turning the object off and then on restarts components that begin on enable, even if
            // it is already showing, so a repeated event replays the effect from the start. An
            // effect that is still loading or was never loaded is null and is skipped.
            gameObject?.SetActive(false);
            gameObject?.SetActive(true);
        }
        #endregion

        #region avatar_method
        /// <summary>
        /// Builds the next player's avatar with the ktvAnimator controller, then sets its
        /// microphone, position, entrance animation and pose in the creation callback. init is true
        /// only when no avatar was on stage, because SwitchAvatar keeps the old reference until
        /// this call replaces it. Role and singing state come from userState and from
        /// dummy_singing_state as set by SwitchAvatar.
        /// </summary>
        private void CreateNewAvatar(UserData.UserModeData userData, bool fadeIn, int dummy_singing_state)
        {
            userData.Seat = null;
            var microPhoneName = _currentAvatarSeated ? "microphone_2" : "microphone_1";
            bool init = _currentAvatar == null;
            userData.AnimatorName = "ktvAnimator";
            var resetData = new JsonData();
            resetData["is_seated"] = _currentAvatarSeated;
            // is_seated is sent before creation, so the native side learns which layout the new
            // avatar uses.
            Singleton<MelderixMgr>.Instance.SendNativeMessage("ktv_role_status", resetData);
            if (_currentAvatarSeated)
            {
                ActivateEffect(_enterEffect);
                _lightBeamAnimator.SetTrigger("light_beam_enter");
                // The seated branch always replays the enter effect and the light-beam entrance.
                // It picks n_idle_ktv_sit_1 for fade-in and n_idle_ktv_sit_2 otherwise.
                _currentAvatar = Singleton<AvatarMgr>.Instance.CreateAvatar(userData, _localScale, (avatar) =>
                {
                    // isHaveDummyData is read when the callback runs. If a later switch has
                    // reported has_next false by then, the avatar stays hidden.
                    if (!isHaveDummyData)
                    {
                        avatar.GetGameObject().SetActive(false);
                    }
                    Singleton<DebugMgr>.Instance.Log($"_karaokeMicrophone.CLoad 4 {microPhoneName}","AVATAR");
                    // Any previous microphone is cancelled before the new one loads, so only one
                    // stays attached.
                    _karaokeMicrophone.CancelMicrophone();
                    _karaokeMicrophone.Load(avatar, microPhoneName, init);
                    // A seated avatar drops by the enter offset's Y (-3.3) and is pushed back by
                    // enterOffsetZValue (4) on Z, so it lands at (0, -3.3, 4) relative to where it
                    // spawned.
                    avatar.GetGameObject().transform.position += new Vector3(0, _avatarEnterOffset.y, enterOffsetZValue);
                    
                    if (fadeIn)
                    {
                        avatar.ChangePose("n_idle_ktv_sit_1");
                    }
                    else
                    {
                        avatar.ChangePose("n_idle_ktv_sit_2");
                    }
                    // The seated layout passes 30 to InitGape, where the standing layout passes
                    // 70.
                    avatar.InitGape(30);
                });
            }
            else
            {
                _currentAvatar = Singleton<AvatarMgr>.Instance.CreateAvatar(userData, _localScale, (avatar) =>
                {
                    if (!isHaveDummyData)
                    {
                        avatar.GetGameObject().SetActive(false);
                    }

                  

                    Singleton<DebugMgr>.Instance.Log($"_karaokeMicrophone.CLoad 5 {microPhoneName}","AVATAR");
                    _karaokeMicrophone.CancelMicrophone();
                    _karaokeMicrophone.Load(avatar, microPhoneName, init);
                    //入场动画
                    if (fadeIn)
                    {
                        // Fade-in places the avatar at the enter offset, (-8.069, -3.3, 4) from
                        // its spawn position, before it moves toward the end offset.
                        avatar.GetGameObject().transform.position += _avatarEnterOffset;
                        // light_beam_enter fires only on an empty stage. switch_avatar tells the
                        // beam whether this entrance replaces another avatar.
                        if (!_avatarOnStage)
                        {
                            _lightBeamAnimator.SetTrigger("light_beam_enter");
                        }
                        _lightBeamAnimator.SetBool("switch_avatar", _avatarOnStage);
                        _avatarOnStage = true;
                        ActivateEffect(_enterEffect);
                        //玩家发送播放动作
                        if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11100"))
                        {
                            Singleton<DebugMgr>.Instance.Log("Constant.N_KTV_STAND_ENTER_2 =>","AVATAR");
                            Singleton<DebugMgr>.Instance.Log("PlayAnimByTrigger =>4 n_ktv_stand_enter_2","AVATAR");
                            //1.正常状态需要先播放挥手动作,挥手动态完成播放正式动作（例如f_ktv_slow_01唱歌动作）
                            Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(avatar, "n_ktv_stand_enter_2", true, false, 3);
                            // A pending follow-up from an earlier entrance is stopped so it cannot
                            // play its trigger over this one.
                            if (CPlayWavingGestureEnter != null)
                            {
                                CoroutineHelper.instance.StopCoroutine("PlayWavingGestureEnter", CPlayWavingGestureEnter);
                            }

                            // Trigger played when the 1.47 s wait ends: the host gets emcee_idel,
                            // and a participant or no role gets n_waving_gesture_enter.
                            // dummy_singing_state 1 overrides both with f_ktv_slow_01,
                            // microphone_2 and curDefaultActionType 2.
                            string triggerName = "n_waving_gesture_enter";
                            Singleton<DebugMgr>.Instance.Log($"user_state {userState}","AVATAR");
                            curDefaultActionType = 1;
                            if (userState == USER_STATE.STATE_HOST)
                            {
                                triggerName = "emcee_idel";
                            }
                            else if (userState == USER_STATE.STATE_PARTICIPANT)
                            {
                                triggerName = "n_waving_gesture_enter";
                            }

                            if (dummy_singing_state == 1)
                            {
                                triggerName = "f_ktv_slow_01";
                                curDefaultActionType = 2;
                                _karaokeMicrophone.CancelMicrophone();
                                Singleton<DebugMgr>.Instance.Log($"_karaokeMicrophone.CLoad 6 microphone_2", "AVATAR");
                                _karaokeMicrophone.Load(_currentAvatar, "microphone_2");
                            }
                            
                            // Blocks actions and clicks until PlayWavingGestureEnter clears the
                            // flag after 1.47 s.
                            isPlayEnteringOrLeaveAnim = true;
                            //等待挥手动画播放播放完 再继续播放其他动作
                            CPlayWavingGestureEnter = CoroutineHelper.instance.DoFunc("PlayWavingGestureEnter",PlayWavingGestureEnter(avatar, triggerName), false);
                            
                         
                            // The 2 s linear tween toward _avatarEndOffset runs while the enter
                            // clip plays; its completion callback is empty.
                            Singleton<DoTweenMgr>.Instance.DoMove(avatar.GetGameObject().transform, _avatarEndOffset, 2,
                            () =>
                            {
                             }, Ease.Linear);
                        }
                        else
                        {
                            //老版动画
                            Singleton<DebugMgr>.Instance.Log("PlayAnimByTrigger =>5 n_ktv_stand_enter_1","AVATAR");
                            // On this path the enter clip plays at priority 3.
                            // ResetAvatarAnimPriority then waits for the clip's measured length
                            // before clearing both the flag and the priority.
                            Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(avatar, "n_ktv_stand_enter_1", true, false, 3);
                            //获取动画时长
                            float ActionLength = Singleton<AnimMgr>.Instance.GetAnimationLengthByName(avatar, "n_ktv_stand_enter_1");
                            if (_resetAvatarAnimPriorityCoroutine != null)
                            {
                                CoroutineHelper.instance.StopCoroutine("_resetAvatarAnimPriorityCoroutine", _resetAvatarAnimPriorityCoroutine);
                            }

                            isPlayEnteringOrLeaveAnim = true;
                            //进场播放完动画后需要把动画优先级还原 不然无法执行之后的其他动作
                            _resetAvatarAnimPriorityCoroutine = CoroutineHelper.instance.DoFunc("ResetAvatarAnimPriority",ResetAvatarAnimPriority(ActionLength,avatar), false);
                        }
                    }
                    else
                    {
                        if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11100"))
                        {
                            // Without fade-in the avatar appears straight at the resting spot,
                            // with (0, -3.3, -1.8) added to its spawn position, and plays the
                            // role's idle or the singing loop.
                            avatar.GetGameObject().transform.position +=
                                new Vector3(0, _avatarEndOffset.y, _avatarEndOffset.z);
                            string defaultTriggerName = "n_idle_ktv_stand_2_1";
                            if (userState == USER_STATE.STATE_HOST)
                            {
                                defaultTriggerName = "n_idle_5_start";
                            }
                            else if (userState == USER_STATE.STATE_PARTICIPANT)
                            {
                                defaultTriggerName = "n_idle_ktv_stand_2_1";
                            }

                            curDefaultActionType = 1;
                            if (dummy_singing_state == 1)
                            {
                                _karaokeMicrophone.CancelMicrophone();
                                Singleton<DebugMgr>.Instance.Log($"_karaokeMicrophone.CLoad 1  microphone_2", "AVATAR");
                                _karaokeMicrophone.Load(_currentAvatar, "microphone_2");
                                defaultTriggerName = "f_ktv_slow_01";
                                curDefaultActionType = 2;
                            }
                            Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(avatar, defaultTriggerName);
                        }
                        else
                        {
                            // (0, -3.3, 4) is added here, and the light beam jumps to its loop
                            // state on layer 0, skipping its entrance.
                            avatar.GetGameObject().transform.position += new Vector3(0, _avatarEnterOffset.y, enterOffsetZValue);
                            _lightBeamAnimator.Play("loop", 0);
                        }
                    }
                    // Applied after the triggers above for every standing avatar; the seated
                    // branch sets its own sit pose instead.
                    avatar.ChangePose("n_idle_ktv_stand_1");
                    avatar.InitGape(70);
                });
            }
            // Set on the reference that CreateAvatar returned, without waiting for the creation
            // callback.
            _currentAvatar.IsInRoom = true;
        }

        /// <summary>
        /// Until the priority returns to 0, actions passed to AnimMgr at lower priority than the
        /// entrance cannot take over.
        /// </summary>
        IEnumerator ResetAvatarAnimPriority(float time , BaseAvatar avatar)
        {
            yield return new WaitForSeconds(time);
            isPlayEnteringOrLeaveAnim = false;
            avatar.CurPlayAnimPriority = 0;
        }
        /// <summary>
        /// The fixed 1.47 s wait comes before the role's trigger. The flag is cleared before the
        /// null check, so input is released either way.
        /// </summary>
        IEnumerator PlayWavingGestureEnter(BaseAvatar avatar ,string triggerName)
        {
            yield return new WaitForSeconds(1.47f);
            Singleton<DebugMgr>.Instance.Log("PlayWavingGestureEnter "+triggerName,"AVATAR");
            Singleton<DebugMgr>.Instance.Log("PlayAnimByTrigger =>7 "+triggerName,"AVATAR");
            isPlayEnteringOrLeaveAnim = false;
            if (avatar != null)
            {
                Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(avatar, triggerName);
            }
        }

        /// <summary>
        /// A click reaches the native side as dummy_click_seat only when an avatar is present and
        /// is not entering or leaving. The other cases only log.
        /// </summary>
        private void RoleClickEvent(string eventName, object udata)
        {
            if (_currentAvatar == null)
            {
                Singleton<DebugMgr>.Instance.Log("RoleClickEvent _currentAvatar is Null","AVATAR");
            }
            else
            {
                if (isPlayEnteringOrLeaveAnim)
                {
                    Singleton<DebugMgr>.Instance.Log("角色正在入场或离场，不让点击","AVATAR");
                    return;
                }
                Singleton<MelderixMgr>.Instance.SendNativeMessage("dummy_click_seat");
            }
        }
        #endregion
       
        #region background_method

        /// <summary>
        /// リモートコンフィグカメラの背景色初期化
        /// </summary>
        private void SetCameraBgColor(string eventName, object udata)
        {
            // color is optional. When present it is parsed as an HTML color string such as #FF8800
            // and set as the main camera's background color.
            JsonData data = (JsonData) udata;
            Singleton<DebugMgr>.Instance.Log("SetCameraBgColor jsondata "+data.ToJson(),"AVATAR");
            if (data.Keys.Contains("color"))
            {
                var bgColor = data["color"].ToString();
                Camera.main.backgroundColor = HexToColor(bgColor);
            }
        }
        
        /// <summary>
        /// Wraps ColorUtility.TryParseHtmlString, which reads forms such as #RRGGBB, #RRGGBBAA and
        /// named colors.
        /// </summary>
        private Color HexToColor(string hex)
        {
            Color color;
            ColorUtility.TryParseHtmlString(hex, out color);
            return color;
        }

        /// <summary>
        /// 背景初始化
        /// </summary>
        private void DummyRoomData(string eventName, object udata)
        {
            // A normal_bg that does not start with http is a path relative to the game folder; a
            // missing key leaves it empty, which takes the local path and only logs an error. Any
            // http or https value goes to VideoMgr, and once it is ready the image is shown,
            // dynamic_bg plays as video if given, and the background is resized.
            JsonData data = (JsonData) udata;
            string normal_bg = "";
            string dynamic_bg = "";
            if (data.Keys.Contains("normal_bg"))
            {
                normal_bg = data["normal_bg"].ToString();
            }

            if (!normal_bg.StartsWith("http"))
            {
                SetImageSpriteByLocalPath(normal_bg);
            }
            else
            {
                if (data.Keys.Contains("dynamic_bg"))
                {
                    dynamic_bg = data["dynamic_bg"].ToString();
                }
                Singleton<DebugMgr>.Instance.Log("normal_bg "+normal_bg,"AVATAR");
                if (!String.IsNullOrEmpty(normal_bg))
                {
                    Singleton<VideoMgr>.Instance.SetBackGround(normal_bg, () =>
                    {
                        Singleton<VideoMgr>.Instance.ShowBackgroundImage(true);
                        if (!String.IsNullOrEmpty(dynamic_bg))
                        {
                            Singleton<DebugMgr>.Instance.Log("dynamic_bg "+dynamic_bg,"AVATAR");
                            Singleton<VideoMgr>.Instance.PlayVideo(dynamic_bg);
                        }
                        SetKtvBackgroundSize();
                    }, "background2");
                }

                Singleton<DebugMgr>.Instance.Log("DummyRoomData=>2","AVATAR");

            }
        }

        /// <summary>
        /// SUDからビューのサイズ情報取得
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="udata"></param>
        private void GameViewInfoCallBack(string eventName, object udata)
        {
            // Applies the safe area first, then asks the native side for
            // dummy_voice_room_basic_data, the event DummyRoomData handles, so the background is
            // sized after the view info is known.
            Singleton<ChannelMgr>.Instance.SetSafeAreaConfig();
            Singleton<MelderixMgr>.Instance.SendNativeMessage("dummy_voice_room_basic_data");
        }

        /// <summary>
        /// KTV背景サイズ、テクスチャ設定
        /// </summary>
        private void SetKtvBackgroundSize()
        {
            // Shows the background at its image's native size, pins it to the top center and
            // scales it so its width matches ChannelMgr.ViewWidth. Example: a ViewWidth of 1080
            // with a 720-wide image gives scale 1.5. The same scale goes to the VideoPlayer, so
            // the image and the video line up.
            _backGround.SetActive(true);
            RectTransform _rect = _backGround.GetComponent<RectTransform>();
            Vector2 _anchorMin = new Vector2(0.5f, 1);
            Vector2 _anchorMax = new Vector2(0.5f, 1);
            _rect.GetComponent<Image>().SetNativeSize();
            // The size is read after SetNativeSize but before the anchors change, then written
            // back as sizeDelta. With both anchors at one point, sizeDelta equals the rect size,
            // so the native dimensions survive the re-anchoring.
            float width = _rect.rect.width;
            float height = _rect.rect.height;
            SetAnchor(_rect, _anchorMin, _anchorMax);
            _rect.sizeDelta = new Vector2(width, height);
            // With the anchor and the pivot both at the top center, a zero position puts the
            // image's top edge on its parent's top edge.
            _rect.anchoredPosition = new Vector2(0, 0);
            CanvasScaler canvasScaler = GameObject.Find("Canvas").GetComponent<CanvasScaler>();
            // The canvas reference resolution follows the view size, and the scale is ViewWidth
            // divided by the native width measured above.
            canvasScaler.referenceResolution = new Vector2(ChannelMgr.ViewWidth, ChannelMgr.ViewHeight);
            float scale = ChannelMgr.ViewWidth / width;
            Singleton<DebugMgr>.Instance.Log($" ChannelMgr.ViewWidth {ChannelMgr.ViewWidth}   ChannelMgr.ViewHeight{ChannelMgr.ViewHeight} width{width} height{height} scale{scale}","AVATAR");
            GameObject.Find("VideoPlayer").transform.localScale = Vector3.one * scale;
            _rect.transform.localScale = Vector3.one * scale;
        }

        /// <summary>
        /// 背景テクスチャをローカルパスから設定する
        /// </summary>
        /// <param name="_path">本地路径</param>
        private void SetImageSpriteByLocalPath(string _path)
        {
            // A null or empty path is logged as an error and leaves the current sprite in place.
            if (string.IsNullOrEmpty(_path))
            {
                Singleton<DebugMgr>.Instance.LogError("KaraokeRoomView SetImageSpriteByLocalPath _path:"+_path,"SCRIPT ERROR");
                return;
            }
            // Relative paths resolve against MelderixGamePath; Path.Combine returns _path
            // unchanged if it is already rooted.
            string path = System.IO.Path.Combine(Singleton<MelderixMgr>.Instance.MelderixGamePath, _path);
            Singleton<DebugMgr>.Instance.Log("SetImageSpriteByLocalPath path:"+path,"AVATAR");
            Texture2D texture2d = LoadTextureFromFile(path);
             if (texture2d == null)
             {
                 return;
             }
             // The sprite covers the whole texture, pivots at its center and uses 100 pixels per
             // unit. The background is then resized to the new native size.
             _backGroundImg.sprite = Sprite.Create(texture2d, new Rect(0, 0, texture2d.width, texture2d.height), new Vector2(0.5f, 0.5f), 100);
             SetKtvBackgroundSize();
        }
    
        /// <summary>
        /// ローカルパスからテクスチャ作成
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private Texture2D LoadTextureFromFile(string path)
        {
            // The 2x2 size is only a placeholder, since a successful LoadImage replaces the
            // texture's size and contents with the decoded image. Any exception, such as a missing
            // file, is logged and gives null, so the caller keeps the old background.
            try
            {
                byte[] fileData = System.IO.File.ReadAllBytes(path);
                Texture2D texture = new Texture2D(2,2);
                texture.LoadImage(fileData);
                return texture;
            }
            catch (System.Exception)//不支持的格式会有图片丢失提示不做处理
            {
                Singleton<DebugMgr>.Instance.LogError("KaraokeRoomView LoadTextureFromFile path:"+path,"SCRIPT ERROR");
                return null;
            }
        }


        /// <summary>
        /// アンカー設定
        /// </summary>
        /// <param name="element"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        private void SetAnchor(RectTransform element, Vector2 min, Vector2 max)
        {
            //pivotはcanvasの中で親である arch0の座標でもある
            element.anchorMin = min;
            // The pivot is set to the top center whatever min and max are passed.
            element.anchorMax = max;
            element.pivot = new Vector2(0.5f,1f);
        }
        #endregion

        #region destroy_method
        /// <summary>
        /// Remove退室時のアバター削除処理
        /// </summary>
        /// <param name="delay"></param>
        IEnumerator DelayDestroy(BaseAvatar avatar, float delay)
        {
            // Called with the exiting avatar and a 2 s delay. It re-enables input, tells the
            // native side ktv_role_exit with status 1, and removes the avatar. Deactivating before
            // Destroy hides the avatar at once, because Destroy takes effect only at the end of
            // the frame.
            yield return new WaitForSeconds(delay);
            isPlayEnteringOrLeaveAnim = false;
            JsonData data = new JsonData();
            data["status"] = 1;
            Singleton<MelderixMgr>.Instance.SendNativeMessage("ktv_role_exit", data);
            var avatarObj = avatar.GetGameObject();
            avatarObj.SetActive(false);
            Object.Destroy(avatarObj);
        }
        /// <summary>
        /// Mirrors InitEventListener name for name, so no handler stays registered after Dispose.
        /// </summary>
        private void UnsubscribeEventListener()
        {
            Singleton<EventMgr>.Instance.RemoveListener("dummy_do_action", DoAction);
            Singleton<EventMgr>.Instance.RemoveListener("dummy_switch_pose", SwitchPos);
            Singleton<EventMgr>.Instance.RemoveListener("dummy_switch_avatar", SwitchAvatar);

            Singleton<EventMgr>.Instance.RemoveListener("play_stage_effect", PlayStageEffect);

            Singleton<EventMgr>.Instance.RemoveListener("dummy_voice_room_basic_data", DummyRoomData);
            Singleton<EventMgr>.Instance.RemoveListener("dummy_update_voice_room_data", DummyRoomData);
            
            Singleton<EventMgr>.Instance.RemoveListener("mg_gameviewinfo_callback", GameViewInfoCallBack);
            Singleton<EventMgr>.Instance.RemoveListener("ktv_update_dummy_bg_color", SetCameraBgColor);

            Singleton<EventMgr>.Instance.RemoveListener("RoleClickEvent", RoleClickEvent);
            Singleton<EventMgr>.Instance.RemoveListener("refresh_avatar", RefreshAvatar);
            Singleton<EventMgr>.Instance.RemoveListener("ktv_pcm_data", PcmData);
            Singleton<EventMgr>.Instance.RemoveListener("dummy_state", ShowAvatar);
            
            Singleton<EventMgr>.Instance.RemoveListener("avatar_singing", IsAvatarSinging);
        }

        #endregion
        /// <summary>
        /// state "1" sets the main camera's culling mask to -1 (every layer), so the stage renders.
        /// Any other value sets 0, and the camera draws no layers.
        /// </summary>
        private void ShowAvatar(string eventName, object udata)
        {
            JsonData playerData = (JsonData) udata;
            string state = playerData["state"].ToString();
            if (state.Equals("1"))
            {
                Singleton<UIMgr>.Instance.MainCamera.GetComponent<Camera>().cullingMask = -1;
            }
            else
            {
                Singleton<UIMgr>.Instance.MainCamera.GetComponent<Camera>().cullingMask = 0;
            }
        }

        /// <summary>
        /// 设置dummy嘴型   前端收到该消息
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="udata"></param>
        private void PcmData(string eventName, object udata)
        {
            // Expects a data key holding base64 text.
            JsonData pcmData = (JsonData) udata;
            string data = pcmData["data"].ToString();
            byte[] wavBytes = Convert.FromBase64String(data);
            // Each decoded chunk goes straight to ConvertPCMData. Invalid base64 makes Convert
            // throw a FormatException.
            ConvertPCMData(wavBytes);
        }
        /// <summary>
        /// Reads each pair of bytes as a signed 16-bit sample in the platform's byte order through
        /// BitConverter and divides it by 32768, giving values in [-1, 1). An odd trailing byte is
        /// dropped by the integer division. Example on a little-endian device: bytes 0x00 0x40 form
        /// 16384 and give 0.5, and 0x00 0x80 form -32768 and give -1.
        /// </summary>
        public void ConvertPCMData(byte[] pcmData)
        {
            // 用于存储转换后的单精度浮点数
            float[] floatData = new float[pcmData.Length / 2]; // 每两个字节代表一个short类型
        
            for (int i = 0; i < pcmData.Length / 2; i++)
            {
                // 将两个字节组合成一个short类型
                short shortValue = BitConverter.ToInt16(pcmData, i * 2);
            
                // 将short类型转换为单精度浮点数
                floatData[i] = shortValue / 32768f; // 除以短整型的最大值，将值缩放到-1到1的范围
            }
            
            CalculateSpectrum(floatData);
        }

        public void CalculateSpectrum(float[] pcmData)
        {
        }

        public void WritePcmData(string data)
        {
            File.WriteAllText(filePath, data + "\n", Encoding.UTF8);
        }

        byte[] Combine(byte[] first, byte[] second)
        {
            byte[] ret = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }

        /// <summary>
        /// 判断唱歌还是不唱，然后给dummy嘴型 启用
        /// </summary>
        private void ReadPcmData()
        {
            // Called from Update once per frame while the avatar has an AudioLipSync, so one entry
            // of ConfigMgr.KtvPcmDataList is used per frame and the list loops. Each entry is
            // pipe-separated numbers, and an item that fails to parse is logged and stays 0.
            // Example: "0.1|0.25|x" gives [0.1, 0.25, 0].
            if (_isSinging)
            {
                _ktvPcmData = ConfigMgr.KtvPcmDataList[ktvListIndex];
                String[] dataList = _ktvPcmData.Split('|');
                float[] floats = new float[dataList.Length];
                for (int i = 0; i < dataList.Length; i++)
                {
                    if (float.TryParse(dataList[i], NumberStyles.Float, _culture, out float result))
                    {
                        floats[i] = result;
                    }
                    else
                    {
                        Singleton<DebugMgr>.Instance.Log("Unable to parse string :" + dataList[i],"AVATAR");
                    }
                }
            
                _currentAvatar.AudioLipSync.ReadPcmData(floats);
                // Wraps to 0 after the last entry, so a three-entry list is read 0, 1, 2, 0, 1 and
                // so on.
                ktvListIndex++;
                if (ktvListIndex >= ConfigMgr.KtvPcmDataList.Count)
                {
                    ktvListIndex = 0;
                }
            }
            else
            {
                // When not singing, the single zero goes out each frame and the index does not
                // advance, so singing resumes where it stopped.
                _currentAvatar.AudioLipSync.ReadPcmData(_stopSinging);
            }
        }

        /// <summary>
        /// is_singing "1" starts the recorded lip-sync cycle and "0" stops it; any other value
        /// leaves it as it was.
        /// </summary>
        private void IsAvatarSinging(string eventName, object udata)
        {
            JsonData dataJson = (JsonData) udata;
            string state = dataJson["is_singing"].ToString();
            if (state.Equals("1"))
            {
                _isSinging = true;
            }else if (state.Equals("0"))
            {
                _isSinging = false;
            }
        }

        /// <summary>
        /// Removes every listener registered in Init, then clears the AvatarParts clothes cache.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeEventListener();
            AvatarParts.ClearClothesCache();
        }
    }
}
