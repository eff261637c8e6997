/*
 * Plays per-seat interaction effects on seated avatars in a room: single and couple love spines,
 * thrown gift boxes and bombs, tomatoes and darts. The public entry points check that both seats
 * are occupied, trigger avatar animations through AnimMgr, and then call PlaySeatInteractionSpine.
 * That method plays an effect instance already stored on the seat's role node info, or first loads
 * it from an asset bundle, stores it there and then plays it. Delays run as coroutines through
 * CoroutineHelper and movement as DoTweenMgr tweens, while per-seat boolean dictionaries stop the
 * same effect from overlapping on one seat. Init must run before any effect, and GetSeatBodyNodes
 * must run for a seat before ThrowDart picks bones from the buckets it fills.
 */
using DG.Tweening;
using Framework;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Avatar
{
    /// <summary>
    /// All state lives in fields of this one shared instance and is shared by every seat; anything
    /// that belongs to a single seat is kept in dictionaries keyed by seat index.
    /// </summary>
    public class RoomSeatinteraction : Singleton<RoomSeatinteraction>
    {
        /// <summary>
        /// Bundle path for the gift box, bombs and both love prefabs; CreateSeatSpine swaps in
        /// separate paths for the tomato and boom particle prefabs.
        /// </summary>
        private const string ROLENODEHOLDER_PATH = "ui/rolenodeholder";

        /// <summary>
        /// Cached waits built in InitData so that each coroutine reuses one object instead of
        /// allocating a new one per yield. The number in each name is the delay in tenths of a
        /// second, so this one is 3.0 s and is used by HideDart.
        /// </summary>
        private WaitForSeconds _waitTime_30;

        /// <summary>
        /// 0.5 s, used by MoveSpineEnd and by IEPlaySeatInteractionSpine.
        /// </summary>
        private WaitForSeconds _waitTime_5 ;
        /// <summary>
        /// 1.5 s, the delay before UseLoveSpine shows the single love spine.
        /// </summary>
        private WaitForSeconds _waitTime_15 ;
        /// <summary>
        /// 0.8 s, the delay before HideNodeHostTxtObj hides seat 0's host text during a throw.
        /// </summary>
        private WaitForSeconds _waitTime_8 ;
        /// <summary>
        /// 1.8 s, how long the single love spine stays in place before it flies to the target seat.
        /// </summary>
        private WaitForSeconds _waitTime_18 ;
        /// <summary>
        /// 1.15 s, the delay in IEPlaySendGift between the sender's animation callback and the gift
        /// or bomb throw.
        /// </summary>
        private WaitForSeconds _waitTime_11_5 ;


        /// <summary>
        /// Local positions for love spines: left goes with position type 2 and right with type 3
        /// for couple spines, and the single love spine always uses the centre position.
        /// </summary>
        private Vector3 _loveSpineLeftPos;
        private Vector3 _loveSpineRightPos;
        private Vector3 _loveSpineCenterPos;
        /// <summary>
        /// Used by CreateSeatSpine as the first position of new particle effects, and by
        /// PlayParticleEff when the avatar is not in a chair idle.
        /// </summary>
        private Vector3 _posYDown15;
        /// <summary>
        /// Particle position when the seat's avatar is in a chair idle animation.
        /// </summary>
        private Vector3 _posYDown100;
        /// <summary>
        /// Local end point of every gift and bomb parabola, relative to the spine's parent on the
        /// seat's top node.
        /// </summary>
        private Vector3 _posYDown335ZDown2;
        /// <summary>
        /// Half scale, applied to both love spines each time they are shown.
        /// </summary>
        private Vector3 _scale_05;

        /// <summary>
        /// Material names passed to BaseAvatar.ChangeSeatInterfaceMaterials once a tomato or bomb
        /// particle is near its end.
        /// </summary>
        private const string SEATTOMATOMATERIAL = "seatTomato";

        private const string SEATBOMBMATERIAL = "seatBomb";

        /// <summary>
        /// Parent for new tomato instances; it is only assigned in Init, so tomatoes created before
        /// Init have no parent.
        /// </summary>
        private Transform _canvas;
        /// <summary>
        /// Must be called before any effect runs, because the waits and positions that the
        /// coroutines and the placement code read are only set in InitData.
        /// </summary>
        public void Init(Transform canvas)
        {
            InitData();
            _canvas = canvas;
        }

        /// <summary>
        /// Public so the cached values can be rebuilt on their own; calling it again replaces every
        /// cached wait and vector.
        /// </summary>
        public void InitData()
        {
            _waitTime_30 = new WaitForSeconds(3.0f);
            _waitTime_5 = new WaitForSeconds(0.5f);
            _waitTime_15 = new WaitForSeconds(1.5f);
            _waitTime_8 = new WaitForSeconds(0.8f);
            _waitTime_18 = new WaitForSeconds(1.8f);
            _waitTime_11_5 = new WaitForSeconds(1.15f);

            _loveSpineLeftPos = new Vector3(55, -125.1f, -2f);
            _loveSpineRightPos = new Vector3(-35.7f, -122.1f, -2);
            _loveSpineCenterPos = new Vector3(0, -122.1f, -2);
            _scale_05 = Vector3.one * 0.5f;
            _posYDown15 = new Vector3(0, -15, 0);
            _posYDown100 = new Vector3(0, -100, 0);
            _posYDown335ZDown2 = new Vector3(0f, -335f, -2f);

        }
        /// <summary>
        /// 特效类型
        /// </summary>
        public enum ESEATSPINE
        {
            /// <summary>
            /// Gift box, bombs and the two love types are SkeletonGraphic spines, while tomato and
            /// boom are ParticleSystems. The switches in PlaySeatInteractionSpine,
            /// PlaySeatInterfaceEff and the two getters all rely on this split.
            /// </summary>
            SEATSPINE_GIFTBOX = 1,
            SEATSPINE_BOMBS = 2,
            TOMATOEFF = 3,
            BOOMEFF = 4,
            LOVESPINE = 5,
            CPLOVESPINE = 6,
        }
        /// <summary>
        /// 心动消息的区分状态
        /// </summary>
        Dictionary<int, bool> loveSpinePlayState = new Dictionary<int, bool>();
        /// <summary>
        /// 情侣位心动消息的状态
        /// </summary>
        Dictionary<int, bool> cpLoveSpinePlayState = new Dictionary<int, bool>();
        /// <summary>
        /// Entry point for every effect. If the seat has no instance of this type yet,
        /// CreateSeatSpine loads one and plays it from its load callback; otherwise it plays at
        /// once. The meaning of sendIndex depends on the type: the sender seat for gift and bomb
        /// throws (negative means thrown from a screen edge), the target seat for the single love
        /// spine, and a position type (2 or 3) for the couple love spine.
        /// </summary>
        public void PlaySeatInteractionSpine(int seatIndex, ESEATSPINE type, int sendIndex = -1)
        {
            // Left false for unknown types, so they go to PlaySeatInterfaceEff, whose default
            // branch does nothing.
            bool isNull = false;
            switch (type)
            {
                case ESEATSPINE.SEATSPINE_GIFTBOX:
                case ESEATSPINE.SEATSPINE_BOMBS:
                case ESEATSPINE.LOVESPINE:
                case ESEATSPINE.CPLOVESPINE:
                    var seatInterfaceSpine = this.GetSeatInterfaceSpine(seatIndex, type);
                    // Unity's overloaded == also treats a destroyed instance as null, so a
                    // destroyed effect is loaded and created again.
                    isNull = seatInterfaceSpine == null;
                    break;
                case ESEATSPINE.TOMATOEFF:
                case ESEATSPINE.BOOMEFF:
                    var particle = this.GetSeatInterfaceEff(seatIndex, type);
                    isNull = particle == null;
                    break;
                default:
                    break;
            }

            if (isNull)
            {
                CreateSeatSpine(seatIndex, type, sendIndex);
            }
            else {
                this.PlaySeatInterfaceEff(seatIndex, type, sendIndex);
            }
        }

        /// <summary>
        /// Runs only once the seat's instance exists, either found directly or just created by
        /// CreateSeatSpine's callback.
        /// </summary>
        private void PlaySeatInterfaceEff(int seatIndex, ESEATSPINE type, int sendIndex )
        {
            switch (type)
            {
                case ESEATSPINE.SEATSPINE_GIFTBOX:
                case ESEATSPINE.SEATSPINE_BOMBS:
                    MovePlaySeatInteractionSpine(seatIndex, type, sendIndex);
                    break;
                case ESEATSPINE.TOMATOEFF:
                    PlayParticleEff(type, seatIndex);
                    break;
                case ESEATSPINE.BOOMEFF:
                    PlayParticleEff(type, seatIndex);
                    break;
                case ESEATSPINE.LOVESPINE:
                    PlayLoveSpine(seatIndex, sendIndex, type);
                    break;
                case ESEATSPINE.CPLOVESPINE:
                    PlayLoveSpine(seatIndex, sendIndex, type);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Test-and-set on a per-seat flag. It returns true if the seat is already marked as
        /// playing; otherwise it marks the seat and returns false, and the caller then owns the
        /// flag until MoveSpineEnd, HideObjByDuration or HideCurIndexEff clears it. For example,
        /// the first call for seat 3 adds 3→true and returns false, and a second call before the
        /// flag is cleared returns true.
        /// </summary>
        private bool IsPlayingSpine(Dictionary<int, bool> spineDic, int seatIndex)
        {
            bool playing = false;
            if (spineDic.TryGetValue(seatIndex, out playing))
            {
                if (playing)
                {
                    return true;
                }
                spineDic[seatIndex] = true;
            }
            else
            {
                spineDic.Add(seatIndex, true);
            }
            return false;
        }

        /// <summary>
        /// posType is the sendIndex passed down. For the single love spine it is the target seat
        /// that the spine flies to; for the couple spine it picks the position: 2 is left, 3 is
        /// right, and any other value gives Vector3.zero.
        /// </summary>
        private void PlayLoveSpine(int seatIndex, int posType, ESEATSPINE type)
        {
            GameObject loveSpineObj = null;

            var roleNodeInfo = GameRoomMgr.Instance.GetRoleNodeInfo(seatIndex);
            SkeletonGraphic loveSpine = null;
            if (type == ESEATSPINE.LOVESPINE)
            {
                // The flag is set here, before any delay, so a repeat trigger during the full 1.5
                // + 1.8 + 1 + 0.5 s sequence is ignored.
                bool playing = IsPlayingSpine(loveSpinePlayState, seatIndex);
                if (playing) return;
                loveSpine = roleNodeInfo._loveSpine;
                loveSpineObj = roleNodeInfo._loveSpine.gameObject;
            }
            else if (type == ESEATSPINE.CPLOVESPINE)
            {
                bool playing = IsPlayingSpine(cpLoveSpinePlayState, seatIndex);
                if (playing) return;
                loveSpine = roleNodeInfo._cpLoveSpine;
                loveSpineObj = roleNodeInfo._cpLoveSpine.gameObject;
            }
            // The switch result only matters for the couple spine, because the single love spine
            // overwrites pos with the centre position just below.
            Vector3 pos = Vector3.zero;
            switch (posType)
            {
                case 2:
                    pos = _loveSpineLeftPos;
                    break;
                case 3:
                    pos = _loveSpineRightPos;
                    break;
            }
            if (type == ESEATSPINE.LOVESPINE)
            {
                pos = _loveSpineCenterPos;
                CoroutineHelper.instance.DoFunc("UseLoveSpine", UseLoveSpine(loveSpineObj, pos, loveSpine, posType, seatIndex));
            }
            else
            {
                // ClearTrack followed by SetAnimation restarts the clip from its start, even if
                // the object was already showing it.
                loveSpineObj.transform.localPosition = pos;
                loveSpineObj.transform.localScale = _scale_05;
                loveSpine.AnimationState.ClearTrack(0);
                loveSpineObj.SetActive(true);
                loveSpine.AnimationState.SetAnimation(0, "animation", false);
                // The clip length comes from the skeleton data, not from the track entry, and
                // decides when HideObjByDuration hides the object.
                Spine.Animation SpineAnimation = loveSpine.Skeleton.Data.FindAnimation("animation");
                float duration = 0;
                if (SpineAnimation != null)
                {
                    duration = SpineAnimation.Duration;
                }
                // The couple-heart flag is cleared only by HideObjByDuration, after the clip's
                // length. If the clip is missing, the duration is 0 and the flag clears on the
                // next frame.
                CoroutineHelper.instance.DoFunc("HideObjByDuration", HideObjByDuration(duration, loveSpineObj, seatIndex, type, posType));
            }

        }

        /// <summary>
        /// Timeline: wait 1.5 s, show the spine at the centre at half scale and start its clip,
        /// wait 1.8 s, move it to the target seat's _longUIPos over 1 s with OutQuart, then
        /// MoveSpineEnd hides it 0.5 s after it arrives. The spine is a child of the sender's seat
        /// and flies to endIndex, the target seat.
        /// </summary>
        private IEnumerator UseLoveSpine(GameObject loveSpineObj, Vector3 pos, SkeletonGraphic loveSpine, int endIndex , int seatIndex)
        {
            yield return _waitTime_15;
            loveSpineObj.transform.localPosition = pos;
            loveSpineObj.transform.localScale = _scale_05;
            loveSpine.AnimationState.ClearTrack(0);
            loveSpineObj.SetActive(true);
            loveSpine.AnimationState.SetAnimation(0, "animation", false);
            Spine.Animation SpineAnimation = loveSpine.Skeleton.Data.FindAnimation("animation");
            float duration = 0;
            if (SpineAnimation != null)
            {
                duration = SpineAnimation.Duration;
            }
            // The target seat's nodes are looked up before the 1.8 s wait, so the destination is
            // fixed at this point.
            var roleNodeObjs = GameRoomMgr.Instance.GetRoleNodeObj(endIndex);
            yield return _waitTime_18;
            // DoMove moves to a world position, so the spine crosses to the other seat even though
            // it stays parented to the sender's top node.
            DoTweenMgr.Instance.DoMove(loveSpineObj.transform , roleNodeObjs._longUIPos.position,1f,()=> {
                Framework.CoroutineHelper.instance.DoFunc("MoveSpineEnd", MoveSpineEnd(seatIndex, loveSpineObj));
            }, Ease.OutQuart);
        }

        /// <summary>
        /// Only the single-heart flag is cleared here; the couple heart uses HideObjByDuration.
        /// </summary>
        private IEnumerator MoveSpineEnd(int seatIndex, GameObject loveSpineObj)
        {
            yield return _waitTime_5;
            loveSpinePlayState[seatIndex] = false;
            
            loveSpineObj.SetActive(false);

        }

        /// <summary>
        /// A new WaitForSeconds is built here because the delay is each clip's own length and
        /// cannot use a cached wait.
        /// </summary>
        private IEnumerator HideObjByDuration(float duration, GameObject obj, int seatIndex, ESEATSPINE type, int endIndex)
        {
            yield return new WaitForSeconds(duration);
            cpLoveSpinePlayState[seatIndex] = false;
            obj.SetActive(false);
        }

        /// <summary>
        /// Places, scales and plays the seat's tomato particle (scale 1.5) or bomb particle (scale
        /// 5), lowering it further when the avatar sits in a chair idle. It then switches the
        /// avatar's materials after the particle's main duration minus 1 s; for example, a main
        /// duration of 3 s swaps the materials at 2 s.
        /// </summary>
        private void PlayParticleEff(ESEATSPINE type, int seatIndex)
        {
            var roleNodeInfo = GameRoomMgr.Instance.GetRoleNodeInfo(seatIndex);
            ParticleSystem particle = null;
            string matName = string.Empty;
            switch (type)
            {
                case ESEATSPINE.TOMATOEFF:
                    particle = roleNodeInfo._tomatoParticleEff;
                    matName = SEATTOMATOMATERIAL;
                    particle.transform.localScale = Vector3.one * 1.5f;
                    break;
                case ESEATSPINE.BOOMEFF:
                    particle = roleNodeInfo._bombsParticleEff;
                    particle.transform.localScale = Vector3.one * 5f;
                    matName = SEATBOMBMATERIAL;
                    break;
            }
            // Reached for any type other than tomato and boom, because the switch leaves particle
            // unset.
            if (particle == null)
            {
                return;
            }
            // The avatar's current animation is read at play time, so the height follows the pose
            // at the moment of impact.
            var roleObj = GameRoomMgr.Instance.GetBaseAvatar(seatIndex);
            var currentAnim = AnimMgr.Instance.GetCurrentAnimationName(roleObj);
            if (IsChairIdle(currentAnim))
            {
                particle.gameObject.transform.localPosition = _posYDown100;
            }
            else
            {
                particle.gameObject.transform.localPosition = _posYDown15;
            }
         
            particle.gameObject.SetActive(true);
            // The object is activated before Play, since a particle system on an inactive object
            // does not emit.
            particle.Play();
            float coroutineTime = particle.main.duration - 1f;
            Framework.CoroutineHelper.instance.DoFunc("PlayTomatoShader", PlayTomatoShader(seatIndex, coroutineTime, matName));
        }

        /// <summary>
        /// A prefix match, so any animation whose name starts with one of the two chair idle names
        /// counts. PlayParticleEff and SetTomatoInfo both use it to aim lower at seated poses.
        /// </summary>
        public bool IsChairIdle(string currentAnim) {
            return currentAnim.StartsWith("n_idle_armchair") || currentAnim.StartsWith("n_idle_sidechair");
        }

        /// <summary>
        /// Used for bomb particles as well as tomatoes; name picks the material. The avatar is
        /// looked up again after the wait and skipped if null.
        /// </summary>
        IEnumerator PlayTomatoShader(int seatIndex ,float duration ,string name)
        {
            yield return new WaitForSeconds(duration);
            var baseAvatar = GameRoomMgr.Instance.GetBaseAvatar(seatIndex);
            if (baseAvatar != null)
            {
                baseAvatar.ChangeSeatInterfaceMaterials(name);
            }
        }

        #region 送礼物投掷
        /// <summary>
        /// 播放spine
        /// </summary>
        /// <param name="seatIndex"></param>
        /// <param name="type"></param>
        private void MovePlaySeatInteractionSpine(int seatIndex, ESEATSPINE type, int sendIndex)
        {
            var skeleton = this.GetSeatInterfaceSpine(seatIndex, type);
            if (skeleton == null)
            {
                DebugMgr.Instance.LogError("Spine 为空", "SCRIPT ERROR");
                return;

            }
            if (skeleton.gameObject.activeSelf)
            {
                DebugMgr.Instance.Log("正在播放Spine动画", "AVATAR");
                return;
            }
            // Starts at zero scale and grows to 0.3 over 0.1 s as it leaves, so it does not pop in
            // at full size.
            skeleton.transform.localScale = Vector3.zero;
            DoTweenMgr.Instance.DoLocalScale(skeleton.transform, 0.3f, 0.1f);
            skeleton.gameObject.SetActive(true);
            // timeScale 0 freezes the clip during the flight, and the single LateUpdate call
            // applies that frozen pose at once instead of on the next frame.
            skeleton.timeScale = 0f;
            skeleton.LateUpdate();
            if (sendIndex < 0)
            {
                // The integer overload of Random.Range excludes its maximum, so this gives 1 or 2
                // with equal odds.
                int xRandom = UnityEngine.Random.Range(1, 3);
                if (xRandom == 1)
                {
                    // Screen point (0, -10) is just below the bottom-left corner, and z =
                    // nearClipPlane puts it on the camera's near plane.
                    Vector3 screenPosition = Camera.main.ScreenToWorldPoint(new Vector3(0, -10f, Camera.main.nearClipPlane));
                    skeleton.transform.position = screenPosition;
                }
                else
                {
                    Vector3 screenPosition = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, -10f, Camera.main.nearClipPlane));
                    skeleton.transform.position = screenPosition;
                }
                // The world position set above is read back as a local position, so the curve is
                // built in the parent's local space, which DoLocalPath expects.
                Vector3 localGiftBoxPos = skeleton.transform.transform.localPosition;
                var pathPoints = GenerateParabolicCurve(localGiftBoxPos, _posYDown335ZDown2, 1f);
                // Seat 0 has a host text object that is hidden 0.8 s into the flight;
                // PlaySeatSpineEnd shows it again.
                if (seatIndex == 0)
                {
                    Framework.CoroutineHelper.instance.DoFunc("HideNodeHostTxtObj", HideNodeHostTxtObj());
                }
                DoTweenMgr.Instance.DoLocalPath(skeleton.transform, pathPoints, 1f, () =>
                {
                    MoveFinishCallBack(skeleton, seatIndex, type, sendIndex);
                }, Ease.OutQuad);
            }
            else
            {
                var nodeObj = GameRoomMgr.Instance.GetRoleNodeObj(sendIndex);
                var giftPosStartPos = nodeObj._longUIPos.position;
                // The start is the sender's world position; the next lines keep its local x and y
                // but force local z to -5.
                skeleton.transform.position = giftPosStartPos;
                Vector3 localGiftBoxPos = skeleton.transform.transform.localPosition;
                localGiftBoxPos.z = -5;
                skeleton.transform.transform.localPosition = localGiftBoxPos;
                var pathPoints = GenerateParabolicCurve(localGiftBoxPos, _posYDown335ZDown2, 1f);
                if (seatIndex == 0)
                {
                    Framework.CoroutineHelper.instance.DoFunc("HideNodeHostTxtObj", HideNodeHostTxtObj());
                }
                DoTweenMgr.Instance.DoLocalPath(skeleton.transform, pathPoints, 1f, () =>
                {
                    MoveFinishCallBack(skeleton, seatIndex, type, sendIndex);
                }, Ease.OutQuad);
            }
        }

        /// <summary>
        /// Always targets seat 0's node, which is the only seat whose host text is toggled in this
        /// code.
        /// </summary>
        private IEnumerator HideNodeHostTxtObj()
        {
            yield return _waitTime_8;
            var node = GameRoomMgr.Instance.GetRoleNodeObj(0);
            node._hostTxtObj.SetActive(false);
        }

        /// <summary>
        /// Called when the flight tween ends: unfreezes the spine, restarts its clip once without
        /// looping, and schedules PlaySeatSpineEnd after the clip length.
        /// </summary>
        private void MoveFinishCallBack(SkeletonGraphic skeleton,int seatIndex, ESEATSPINE type, int sendIndex)
        {
            var state = skeleton.AnimationState;
            skeleton.timeScale = 1;
            state.ClearTrack(0);
            var spineAnim = state.SetAnimation(0, "animation", false);
            Spine.Animation SpineAnimation = skeleton.Skeleton.Data.FindAnimation("animation");
            float duration = 0;
            if (SpineAnimation != null)
            {
                duration = SpineAnimation.Duration;
            }
            Framework.CoroutineHelper.instance.DoFunc("PlaySeatSpineEnd", PlaySeatSpineEnd(skeleton ,duration, spineAnim, seatIndex, type, sendIndex));
        }

        /// <summary>
        /// Hides the spine after its clip finishes. Bombs end 1.5 s early and start the seat's boom
        /// particle; for example, a 2.5 s bomb clip hides and explodes after 1.0 s. Hiding the
        /// object frees the seat for the next throw, since MovePlaySeatInteractionSpine skips
        /// active spines.
        /// </summary>
        private IEnumerator PlaySeatSpineEnd(SkeletonGraphic skeleton , float duration ,Spine.TrackEntry trackEntry , int seatIndex, ESEATSPINE type, int sendIndex)
        {
            if (type == ESEATSPINE.SEATSPINE_BOMBS)
            {
                duration -= 1.5f;

            }
            yield return new WaitForSeconds(duration);
            // Moves the finished track back to 0.1 s before the object is hidden.
            trackEntry.TrackTime = 0.1f;
            if (type == ESEATSPINE.SEATSPINE_BOMBS)
            {
                // Goes through the dispatcher, so the boom particle is loaded on its first use for
                // this seat.
                PlaySeatInteractionSpine(seatIndex, ESEATSPINE.BOOMEFF, sendIndex);
            }
            if (seatIndex == 0)
            {
                var node = GameRoomMgr.Instance.GetRoleNodeObj(0);
                node._hostTxtObj.SetActive(true);
            }
            skeleton.gameObject.SetActive(false);
        }

        /// <summary>
        /// 创建spine
        /// </summary>
        /// <param name="seatIndex"></param>
        /// <param name="type"></param>
        private void CreateSeatSpine(int seatIndex, ESEATSPINE type , int sendIndex)
        {
            string abName = string.Empty;
            string abPath  = ROLENODEHOLDER_PATH ;

            switch (type)
            {
                case ESEATSPINE.SEATSPINE_GIFTBOX:
                    abName = "GiftBox";
                    break;
                case ESEATSPINE.SEATSPINE_BOMBS:
                    abName = "Bombs";
                    break;
                case ESEATSPINE.TOMATOEFF:
                    abPath = "ui/tomatovfx";
                    abName = "TomatoVfx";
                    break;
                case ESEATSPINE.BOOMEFF:
                    abPath = "ui/boomvfx";
                    abName = "BoomVfx";
                    break;
                case ESEATSPINE.LOVESPINE:
                case ESEATSPINE.CPLOVESPINE:
                    abName = "Love";
                    break;
                default:
                    break;
            }
            // An unknown type leaves the name empty, so nothing is loaded.
            if (string.IsNullOrEmpty(abName))
            {
                return;
            }
            Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>(abPath, abName, delegate (GameObject _obj)
            {
                if (_obj == null)
                {
                    DebugMgr.Instance.LogError(abPath + "  " + abName + " is Null", "SCRIPT ERROR");
                    return;
                }
                // The seat's nodes are read inside the callback, at load completion, not when the
                // request was made.
                var nodeObjs = GameRoomMgr.Instance.GetRoleNodeObj(seatIndex);
                var roleNodeInfo = GameRoomMgr.Instance.GetRoleNodeInfo(seatIndex);
                GameObject eff = UnityEngine.Object.Instantiate(_obj , nodeObjs._topNodel.transform) ;


                if (type == ESEATSPINE.SEATSPINE_BOMBS)
                {
                    roleNodeInfo._bombsSpine = eff.GetComponent<SkeletonGraphic>();
                }
                else if (type == ESEATSPINE.SEATSPINE_GIFTBOX)
                {
                    roleNodeInfo._giftBoxSpine = eff.GetComponent<SkeletonGraphic>();
                }
                else if (type == ESEATSPINE.BOOMEFF)
                {
                    // Initial placement only; PlayParticleEff sets the position again each time it
                    // plays.
                    eff.transform.localPosition = _posYDown15;
                    roleNodeInfo._bombsParticleEff = eff.GetComponent<ParticleSystem>();
                }
                else if (type == ESEATSPINE.TOMATOEFF)
                {
                    roleNodeInfo._tomatoParticleEff = eff.GetComponent<ParticleSystem>();
                    eff.transform.localPosition = _posYDown15;
                }
                else if (type == ESEATSPINE.LOVESPINE)
                {
                    roleNodeInfo._loveSpine = eff.GetComponent<SkeletonGraphic>();
                }
                else if (type == ESEATSPINE.CPLOVESPINE)
                {
                    roleNodeInfo._cpLoveSpine = eff.GetComponent<SkeletonGraphic>();
                }

                // Hidden before playing because MovePlaySeatInteractionSpine ignores active spines
                // and activates the object itself, and the love paths show it after their own
                // delays.
                eff.SetActive(false);
                PlaySeatInterfaceEff(seatIndex, type, sendIndex);
            });
        }

        /// <summary>
        /// 获取座位的Spine
        /// </summary>
        /// <param name="seatIndex"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private SkeletonGraphic GetSeatInterfaceSpine(int seatIndex, ESEATSPINE type)
        {
            var roleNodeInfo = GameRoomMgr.Instance.GetRoleNodeInfo(seatIndex);
            if (type == ESEATSPINE.SEATSPINE_BOMBS)
            {
                return roleNodeInfo._bombsSpine;
            }
            else if (type == ESEATSPINE.SEATSPINE_GIFTBOX)
            {
                return roleNodeInfo._giftBoxSpine;
            }
            else if (type == ESEATSPINE.LOVESPINE)
            {
                return roleNodeInfo._loveSpine;
            }
            else if (type == ESEATSPINE.CPLOVESPINE)
            {
                return roleNodeInfo._cpLoveSpine;
            }
            return null;
        }

        /// <summary>
        /// Particle counterpart of GetSeatInterfaceSpine: null for spine types and when no instance
        /// has been created.
        /// </summary>
        private ParticleSystem GetSeatInterfaceEff(int seatIndex, ESEATSPINE type)
        {
            var roleNodeInfo = GameRoomMgr.Instance.GetRoleNodeInfo(seatIndex);
            if (type == ESEATSPINE.BOOMEFF)
            {
                return roleNodeInfo._bombsParticleEff;
            }
            else if (type == ESEATSPINE.TOMATOEFF)
            {
                return roleNodeInfo._tomatoParticleEff;
            }
            return null;
        }
        #endregion

        #region 获取身体节点
        /// <summary>
        /// Rebuilds the seat's bone buckets from the children of the avatar's n_body_1/Hips, which
        /// start at depth 0. The avatar must have that path.
        /// </summary>
        public void GetSeatBodyNodes(int seatIndex, BaseAvatar avatar)
        {
            // The seat's buckets are scanned anew, so a previous avatar's bones are dropped.
            _childNodesDic.Remove(seatIndex);
            var avatarGobj = avatar.GetGameObject();
            Transform hips = avatarGobj.transform.Find("n_body_1/Hips").transform;
            FindChildNodes(seatIndex, hips, 0);
        }


        /// <summary>
        /// Every transform visited by FindChildNodes is appended here, for all seats and all calls.
        /// </summary>
        List<Transform> _childNodes = new List<Transform>();
        /// <summary>
        /// Seat index → bucket → bones. ThrowDart chooses a bucket and picks a random bone in it.
        /// Bucket 1 holds shallow nodes, 2 holds nodes under an UpLeg hips child, 3 nodes under a
        /// Spine hips child, and 4 nodes under a Neck.
        /// </summary>
        Dictionary<int , Dictionary<int , List<Transform>>> _childNodesDic = new Dictionary<int, Dictionary<int, List<Transform>>>();
        /// <summary>
        /// Depth-first walk that sorts each descendant into a bucket. A node goes to bucket 1 when
        /// its depth is below maxDepth; otherwise the hips child above it, or a Neck found on the
        /// way up, decides whether it goes to bucket 2, 3 or 4. For example, Hips→LeftUpLeg puts
        /// LeftUpLeg (depth 0) in bucket 1, and its child LeftLeg (depth 1) has LeftUpLeg at the
        /// top, so it goes to bucket 2.
        /// </summary>
        public void FindChildNodes(int index, Transform parent, int depth)
        {
            // Local to one call, so once a child raises it to 5, it stays 5 for that child's later
            // siblings.
            int maxDepth = 1;
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);


                _childNodes.Add(child);


                Transform firstParent = null;
                bool haveSpine = false;
                // Walks at most depth ancestors upward, starting from the parent. A Neck stops the
                // walk with no change, while an ancestor named exactly Spine raises maxDepth to 5
                // so its descendants down to depth 4 stay in bucket 1.
                for (int j = 0; j < depth; j++)
                {
                    if (firstParent == null)
                    {
                        firstParent = child.parent;
                    }
                    else
                    {
                        firstParent = firstParent.parent;
                    }

                    if (string.Compare(firstParent.name, "Neck") == 0)
                    {

                        break;
                    }

                    if (string.Compare(firstParent.name, "Spine") == 0) {
                        haveSpine = true;
                        break;
                    }
                }
                if (haveSpine) {
                    maxDepth = 5;
                }
                if (depth < maxDepth)
                {
                    if (!_childNodesDic.ContainsKey(index))
                    {
                        Dictionary<int, List<Transform>> indexDic = new Dictionary<int, List<Transform>>();
                        _childNodesDic.Add(index, indexDic);
                        List<Transform> transforms = new List<Transform>();
                        _childNodesDic[index].Add(1, transforms);
                    }

                    if (_childNodesDic[index][1].Count < 1)
                    {
                        _childNodesDic[index][1] = new List<Transform>();
                    }
                    _childNodesDic[index][1].Add(child);
                  
                }
                else
                {
                    // After depth steps up, finalParent is the hips child at depth 0 above this
                    // node, unless a Neck is met first, in which case it is that Neck.
                    Transform finalParent = null;
                    for (int j = 0; j < depth; j++)
                    {
                        if (finalParent == null)
                        {
                            finalParent = child.parent;
                        }
                        else
                        {
                            finalParent = finalParent.parent;
                        }

                        if (finalParent.name == "Neck")
                        {
                            break;
                        }
                    }
                    if (finalParent != null)
                    {

                        // Darts are parented to these bones by SetDartInfo, and an instance's name
                        // contains "Dart" from its asset. Returning ends this whole call, so the
                        // siblings after it and their subtrees are not scanned either.
                        if (child.name.Contains("Dart"))
                        {
                            return;
                        }

                        // The checks run in order. Neck contains neither UpLeg nor Spine, so it
                        // only matches the third test; nodes under any other top ancestor go to no
                        // bucket.
                        if (finalParent.name.Contains("UpLeg"))
                        {
                            AddChildNodeDic(index, 2, child);
                        }
                        else if (finalParent.name.Contains("Spine"))
                        {
                            AddChildNodeDic(index, 3, child);
                        }
                        else if (string.Compare(finalParent.name, "Neck") == 0)
                        {
                            AddChildNodeDic(index, 4, child);
                        }
                    }
                }


                // 递归调用自身处理子节点的子节点
                if (child.childCount > 0)
                {
                    FindChildNodes(index, child, depth + 1);
                }

            }

        }

        /// <summary>
        /// Picks a random bone from the seat's bucket, or returns null if the bucket was never
        /// filled; the integer Range covers every index from 0 to Count-1.
        /// </summary>
        private Transform GetRangeParentNode(int seatindex, int type)
        {
            List<Transform> nodes = null;
            if (_childNodesDic[seatindex].TryGetValue(type, out nodes))
            {
                int index = UnityEngine.Random.Range(0, nodes.Count);
                return nodes[index];
            }
            return null;
        }

        /// <summary>
        /// Creates the seat's dictionary and the bucket on first use, then appends the bone.
        /// </summary>
        private void AddChildNodeDic(int index, int type, Transform child)
        {
            if (!_childNodesDic.ContainsKey(index))
            {
                _childNodesDic.Add(index, new Dictionary<int, List<Transform>>());
                List<Transform> transforms = new List<Transform>();
                _childNodesDic[index].Add(type, transforms);
            }

            if (!_childNodesDic[index].ContainsKey(type))
            {
                _childNodesDic[index].Add(type, new List<Transform>());
            }

            _childNodesDic[index][type].Add(child);

        }

        #endregion

        #region Dart Manager
        /// <summary>
        /// Dart pool shared by all seats; a dart is free again once HideDart has deactivated it.
        /// </summary>
        List<GameObject> _seatDart = new List<GameObject>();
        private GameObject GetSeatDart()
        {
            for (int i = 0; i < _seatDart.Count; i++)
            {
                if (!_seatDart[i].activeSelf)
                    return _seatDart[i];

            }
            return null;
        }


        /// <summary>
        /// Creation stops once the pool holds 30 darts: 29 is not greater than the limit, so the
        /// 30th is still made.
        /// </summary>
        int dartMaxNum = 29;

        GameObject _dartObj;
        /// <summary>
        /// 创建飞标
        /// </summary>
        /// <param name="seatIndex"></param>
        /// <param name="parent"></param>
        public void CreateDart(int seatIndex, Transform parent)
        {
            GameObject obj = GetSeatDart();
            if (obj == null)
            {
                if (_seatDart.Count > dartMaxNum)
                {
                    return;
                }
                if (_dartObj == null)
                {
                    Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>("ui/dark", "Dart", delegate (GameObject _obj)
                    {
                        if (_obj == null)
                        {
                            DebugMgr.Instance.LogError("ui/dark  Dart is Null", "SCRIPT ERROR");
                            return;
                        }
                        _dartObj = _obj;
                        obj = UnityEngine.Object.Instantiate(_dartObj);
                        _seatDart.Add(obj);

                        SetDartInfo(obj, parent, seatIndex);
                    });
                }
                else
                {
                    obj = UnityEngine.Object.Instantiate(_dartObj);
                    _seatDart.Add(obj);
                    SetDartInfo(obj, parent, seatIndex);
                }
            }
            else
                SetDartInfo(obj, parent, seatIndex);


        }

        /// <summary>
        /// Moves the dart under the chosen bone and shows it. The local position, scale and
        /// rotation are all set after SetParent, so the dart's previous placement has no effect.
        /// Both ranges use the integer overload: x tilt runs from -30 to 29 degrees and the y turn
        /// from 120 to 239.
        /// </summary>
        private void SetDartInfo(GameObject obj, Transform parent, int seatIndex)
        {
            var trs = obj.transform;
            trs.SetParent(parent);
            obj.SetActive(true);
            trs.localPosition = Vector3.zero;
            trs.localScale = Vector3.one * 2.5f;
            float randomX = UnityEngine.Random.Range(-30, 30);
            float randomZ = UnityEngine.Random.Range(120, 240);

            trs.localRotation = Quaternion.Euler(randomX, randomZ, 0);

            // The coroutine name includes the seat index; each dart hides itself 3 s after being
            // placed.
            CoroutineHelper.instance.DoFunc($"HideDart{seatIndex}", HideDart(obj));

        }

        /// <summary>
        /// The dart stays parented to the bone while hidden; SetDartInfo moves it to a new bone on
        /// reuse.
        /// </summary>
        IEnumerator HideDart(GameObject obj)
        {
            yield return _waitTime_30;
            obj.SetActive(false);
        }


        /// <summary>
        /// Rolls 1 to 10: 1–4 picks bucket 1 (40%), 5–6 bucket 2, 7–8 bucket 3 and 9–10 bucket 4
        /// (20% each). A missing bucket is logged, but CreateDart is still called with a null
        /// parent.
        /// </summary>
        public void ThrowDart(int seatIndex)
        {
            int randomIndex = UnityEngine.Random.Range(1, 11);

            DebugMgr.Instance.Log(randomIndex.ToString(), "AVATAR");
            Transform parent = null;
            if (randomIndex < 5)
            {
                parent = GetRangeParentNode(seatIndex, 1);

            }
            else if (randomIndex < 7)
            {
                parent = GetRangeParentNode(seatIndex, 2);
            }
            else if (randomIndex < 9)
            {
                parent = GetRangeParentNode(seatIndex, 3);
            }
            else
            {
                parent = GetRangeParentNode(seatIndex, 4);
            }
            if (parent == null)
            {
                DebugMgr.Instance.LogError("Parent is Null" + randomIndex.ToString(), "SCRIPT ERROR");
            }
            this.CreateDart(seatIndex, parent);
        }
        #endregion

        /// <summary>
        /// Tomato pool shared by all seats; inactive entries are reused by GetTomatoes.
        /// </summary>
        List<GameObject> _tomatoesLst = new List<GameObject>();

        /// <summary>
        /// Per-seat flag allowing one tomato in flight per seat. It is set in ThrowTomatoes and
        /// cleared when the tween ends, when the load fails or when the seat has no target.
        /// </summary>
        Dictionary<int, bool> playTomatoState = new Dictionary<int, bool>();
        private GameObject GetTomatoes()
        {
            for(int i = 0; i < _tomatoesLst.Count; i++)
            {
                if (!_tomatoesLst[i].activeSelf)
                {
                    return _tomatoesLst[i];
                }
            }
            return null;
        }

        GameObject _tomatoes;
        /// <summary>
        /// Claims the seat's flag, or returns if a tomato is already flying at it, then reuses a
        /// free tomato or creates one under _canvas. The prefab is cached in _tomatoes; because the
        /// cache is assigned before the null check, a failed load leaves it null and the next throw
        /// loads again.
        /// </summary>
        public void ThrowTomatoes(int seatIndex)
        {
            bool tomatoState = false;
            if (playTomatoState.TryGetValue(seatIndex, out tomatoState))
            {
                if (tomatoState) return;
                playTomatoState[seatIndex] = true;
            }
            else
            {
                playTomatoState.Add(seatIndex, true);
            }

            var tomatoes = GetTomatoes();
            if (tomatoes == null)
            {
                if (_tomatoes == null)
                {
                    Singleton<AssetBundleMgr>.Instance.LoadResAsync<GameObject>("ui/tomatoes", "Tomatoes", delegate (GameObject _obj)
                    {
                        _tomatoes = _obj;
                        if (_obj == null)
                        {
                            DebugMgr.Instance.LogError("Tomatoes is Null", "SCRIPT ERROR");
                            // Nothing flies, so the seat takes the next tomato.
                            playTomatoState[seatIndex] = false;
                            return;
                        }
                        GameObject newTomatoes = UnityEngine.Object.Instantiate(_tomatoes, _canvas);

                        _tomatoesLst.Add(newTomatoes);
                        SetTomatoInfo(newTomatoes, seatIndex);
                    });
                }
                else
                {
                    GameObject newTomatoes = UnityEngine.Object.Instantiate(_tomatoes, _canvas);

                    _tomatoesLst.Add(newTomatoes);
                    SetTomatoInfo(newTomatoes, seatIndex);
                }
               
            }
            else
            {
                SetTomatoInfo(tomatoes, seatIndex);
            }
        }

        /// <summary>
        /// Caches each seat's _topNodel transform on its first throw and keeps it from then on. A
        /// destroyed cached transform compares equal to null and takes the missing-target branch.
        /// </summary>
        Dictionary<int, Transform> _seatRoleEyeTrs = new Dictionary<int, Transform>();
        /// <summary>
        /// Launches a tomato from a random x between -400 and 399, far below and in front of the
        /// canvas, at scale 3. It moves to the seat target's world position, 0.2 lower (1.2 lower
        /// in a chair idle), over 0.5 s with OutQuart while shrinking to scale 1. On arrival it
        /// plays the seat's tomato particle, hides itself and clears the seat's flag.
        /// </summary>
        private void SetTomatoInfo(GameObject tomatoes, int seatIndex)
        {
            tomatoes.SetActive(true);
            int xPos = UnityEngine.Random.Range(-400, 400);
            tomatoes.transform.localPosition = new Vector3(xPos, -2000, -15000);
            tomatoes.transform.localScale = Vector3.one * 3;
            Transform target = null;
            

            if (!_seatRoleEyeTrs.ContainsKey(seatIndex))
            {
                target = GameRoomMgr.Instance.GetRoleNodeObj(seatIndex)._topNodel.transform;
                _seatRoleEyeTrs.Add(seatIndex, target);

            }
            else
            {
                target = _seatRoleEyeTrs[seatIndex];
            }
            if (target == null)
            {
                // The tomato goes back to the pool unthrown.
                tomatoes.SetActive(false);
                playTomatoState[seatIndex] = false;
                DebugMgr.Instance.Log("Tomato Target Pos Is Null", "AVATAR");
                return;
            }

            var targetPos = target.position;
            targetPos.y -= 0.2f;
            var roleObj = GameRoomMgr.Instance.GetBaseAvatar(seatIndex);
            var currentAnim = AnimMgr.Instance.GetCurrentAnimationName(roleObj);
            DebugMgr.Instance.Log("currentAnim:"+currentAnim,"AVATAR");
            if (IsChairIdle(currentAnim))
            {
                targetPos.y-=1;
            }

            DoTweenMgr.Instance.DoMove(tomatoes.transform, targetPos, 0.5f, ()=> {
                PlaySeatInteractionSpine(seatIndex, ESEATSPINE.TOMATOEFF);
                tomatoes.SetActive(false);
                playTomatoState[seatIndex] = false;
            }, Ease.OutQuart);


            DoTweenMgr.Instance.DoLocalScale(tomatoes.transform , 1f, 0.5f);

        }

        /// <summary>
        /// Returns false without calling AnimMgr when the seat has no avatar; otherwise returns
        /// whatever AnimMgr's seat animation call reports.
        /// </summary>
        private bool PlayInteractionAnim(int seatIndex, string trigger, bool interrupt = false, bool feedback = false, int priority = 5, Action action = null)
        {
            var roleObj = GameRoomMgr.Instance.GetBaseAvatar(seatIndex);
            if (roleObj == null) return false;
            return AnimMgr.Instance.PlaySeatInteractionAnim(roleObj, trigger , interrupt,  feedback, priority, action);
        }


        /// <summary>
        /// Returns true when either seat's user data has an empty id, which the special
        /// interactions treat as a reason to stop. The sender is checked first.
        /// </summary>
        public bool PlayerLeaveSeat(int sendIndex , int targetIndex)
        {
            var  sendUserData = GameRoomMgr.Instance.GetUserDataByIndex(sendIndex );
            if (string.IsNullOrEmpty(sendUserData.id))
            {
                return true;

            }

            var targetUserData = GameRoomMgr.Instance.GetUserDataByIndex(targetIndex );

            if (string.IsNullOrEmpty(targetUserData.id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 心动
        /// </summary>
        /// <param name="sendIndex"></param>
        /// <param name="targetIndex"></param>
        public void PlaySpecialint_1(int sendIndex, int targetIndex)
        {
            var isNull = PlayerLeaveSeat(sendIndex, targetIndex);
            if (isNull) return;

           bool state = PlayInteractionAnim(sendIndex, "n_admire_draw_heart",false,false,5,null);
            if (state==true)
                PlaySeatInteractionSpine(sendIndex, ESEATSPINE.LOVESPINE, targetIndex);
        }

        /// <summary>
        /// cp 心动
        /// </summary>
        /// <param name="targetIndex"></param>
        /// <param name="sendIndex"></param>
        public void PlaySpecialint_2(int targetIndex, int sendIndex)
        {
            var isNull = PlayerLeaveSeat(sendIndex, targetIndex);
            if (isNull) return;

            var sendPos = GameRoomMgr.Instance.GetModeNodePosByIndex(sendIndex);
            var targetPos =  GameRoomMgr.Instance.GetModeNodePosByIndex(targetIndex);

            string sendAnim = sendPos.x > targetPos.x ? "n_hand_heart_gesture_l" : "n_hand_heart_gesture_r";
            string targetAnim = targetPos.x > sendPos.x ? "n_hand_heart_gesture_l" : "n_hand_heart_gesture_r";
            BaseAvatar sendAvatar = GameRoomMgr.Instance.GetBaseAvatar(sendIndex);

            bool sendPlay = false;
            bool targetPlay = false;
            if (sendAvatar != null)
            {
                sendPlay = AnimMgr.Instance.CurAnimIsPlaying(sendAvatar, 5);
            }

            BaseAvatar targetAvatar = GameRoomMgr.Instance.GetBaseAvatar(targetIndex);
            if (targetAvatar != null)
            {
                targetPlay = AnimMgr.Instance.CurAnimIsPlaying(targetAvatar, 5);
            }
      
            if (sendPlay || targetPlay)
            {
                DebugMgr.Instance.Log($"sendPlay:{sendPlay} targetPlay:{targetPlay}", "AVATAR");
                return;
            }
            this.PlayInteractionAnim(sendIndex, sendAnim, false , false , 5 , null);
            this.PlayInteractionAnim(targetIndex, targetAnim, false , false , 5 , null);
            Framework.CoroutineHelper.instance.DoFunc("IEPlaySeatInteractionSpine", IEPlaySeatInteractionSpine(sendPos , targetPos, sendIndex, targetIndex));
        }

        /// <summary>
        /// Runs 0.5 s after both gestures start. The seat with the larger x gets type 3 (right
        /// position) and the other type 2; for example, sender x 2 and target x -1 give the sender
        /// 3 and the target 2.
        /// </summary>
        IEnumerator IEPlaySeatInteractionSpine(Vector3 sendPos , Vector3 targetPos, int sendIndex, int targetIndex)
        {
            yield return _waitTime_5;
            int sendType = sendPos.x > targetPos.x ? 3 : 2;
            int targettype = targetPos.x > sendPos.x ? 3 : 2;

            PlaySeatInteractionSpine(sendIndex, ESEATSPINE.CPLOVESPINE, sendType);
            PlaySeatInteractionSpine(targetIndex, ESEATSPINE.CPLOVESPINE, targettype);
        }

        /// <summary>
        /// 送礼
        /// </summary>
        /// <param name="targetIndex"></param>
        /// <param name="sendIndex"></param>
        public void PlaySpecialint_3(int targetIndex, int sendIndex)
        {
            var isNull = PlayerLeaveSeat(sendIndex, targetIndex);
            if (isNull) return;

            Spine.Unity.SkeletonGraphic nodeSpine = GetSeatInterfaceSpine(targetIndex, ESEATSPINE.SEATSPINE_GIFTBOX);
            if (nodeSpine != null)
                if (nodeSpine.gameObject.activeSelf)
                {
                    return;
                }
            PlayInteractionAnim(sendIndex, "n_drop_bombs",false, false, 5, () => {
                Framework.CoroutineHelper.instance.DoFunc("IEPlaySendGift", IEPlaySendGift(targetIndex, ESEATSPINE.SEATSPINE_GIFTBOX , sendIndex));
            });
        }

        /// <summary>
        /// Shared by gift and bomb throws; type selects which spine flies, and sendIndex is the
        /// start seat.
        /// </summary>
        IEnumerator IEPlaySendGift(int targetIndex, ESEATSPINE type, int sendIndex)
        {
            yield return _waitTime_11_5;
            this.PlaySeatInteractionSpine(targetIndex, type, sendIndex);
        }


        /// <summary>
        /// 炸弹
        /// </summary>
        /// <param name="targetIndex"></param>
        /// <param name="sendIndex"></param>
        public void PlaySpecialint_4(int targetIndex, int sendIndex)
        {
            var isNull = PlayerLeaveSeat(sendIndex, targetIndex);
            if (isNull) return;

            Spine.Unity.SkeletonGraphic nodeSpine = GetSeatInterfaceSpine(targetIndex, ESEATSPINE.SEATSPINE_BOMBS);
            if (nodeSpine != null)
                if (nodeSpine.gameObject.activeSelf)
                {
                    return;
                }
            PlayInteractionAnim(sendIndex, "n_drop_bombs", false, false, 5, () => {
                Framework.CoroutineHelper.instance.DoFunc("IEPlaySendGift", IEPlaySendGift(targetIndex, ESEATSPINE.SEATSPINE_BOMBS,sendIndex));
            });
        }

        /// <summary>
        /// 投掷特效贝塞尔曲线
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="duration"></param>
        /// <returns></returns>
        private Vector3[] GenerateParabolicCurve(Vector3 start, Vector3 end, float duration)
        {
            Vector3 controlPoint = (start + end) / 2f + Vector3.up * 500f; // 添加一个上升的控制点，使轨迹成为抛物线
            int steps = Mathf.CeilToInt(duration * 60f); // 根据帧率计算步数（假设60帧/秒）
            Vector3[] trajectory = new Vector3[steps + 1];

            for (int i = 0; i <= steps; i++)
            {
                float t = (float)i / steps;

                // 二次贝塞尔公式
                float inverseT = 1 - t;
                float t2 = t * t;
                float inverseT2 = inverseT * inverseT;
                trajectory[i] = inverseT2 * start + 2 * inverseT * t * controlPoint + t2 * end;
            }

            return trajectory;
        }


        /// <summary>
        /// Clears the seat's love flags without adding new keys, and hides every effect instance
        /// stored for the seat. Tomato flags, darts and coroutines that are still waiting are left
        /// as they are.
        /// </summary>
        public void HideCurIndexEff(int seatIndex)
        {
            if (loveSpinePlayState.ContainsKey(seatIndex))
            {
                loveSpinePlayState[seatIndex] = false;
            }
            if (cpLoveSpinePlayState.ContainsKey(seatIndex))
            {
                cpLoveSpinePlayState[seatIndex] = false;
            }

            var roleNodeInfo = GameRoomMgr.Instance.GetRoleNodeInfo(seatIndex);
            if (roleNodeInfo._giftBoxSpine != null)
                roleNodeInfo._giftBoxSpine.gameObject.SetActive(false);
            if (roleNodeInfo._bombsSpine != null)
                roleNodeInfo._bombsSpine.gameObject.SetActive(false);

            if (roleNodeInfo._loveSpine != null)
                roleNodeInfo._loveSpine.gameObject.SetActive(false);

            if (roleNodeInfo._cpLoveSpine != null)
                roleNodeInfo._cpLoveSpine.gameObject.SetActive(false);



            if (roleNodeInfo._bombsParticleEff != null)
                roleNodeInfo._bombsParticleEff.gameObject.SetActive(false);
            if (roleNodeInfo._tomatoParticleEff != null)
                roleNodeInfo._tomatoParticleEff.gameObject.SetActive(false);
            


        }
    }
}
