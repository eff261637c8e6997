/*
 * Builds and drives one avatar. CreateAvatar keeps the non-empty config entries, makes an inactive
 * root object and starts the body load, sharing one static body asset across avatars.
 * LoadAvatarAnimator then gives the loaded body its own copy of a cached animator controller,
 * activates the root and fires OnAvatarReadyAction once. After that, poses, triggers, blinking,
 * mouth shapes and timed body-material effects act on the Animator and on renderers held by
 * avatarParts, so those calls need the body and animator in place first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework;
using DG.Tweening;
using QUANORIXFramework;
using LitJson;
using LipSync;
using UnityEngine;

namespace Avatar
{
    public class BaseAvatar
    {
        public Animator Animator;

        public bool IsInRoom = false;
        public Action<BaseAvatar> OnAvatarReadyAction = null;

        public string AnimatorName = "animator";

        /// <summary>
        /// Blink state: _isBlink true means closing and false means opening. _blinkValue is the
        /// current weight, and _blinkMaxTime is the idle seconds before the next blink, 4 for the
        /// first and then 5 to 7.
        /// </summary>
        private bool _isBlink = true;
        private float _blinkValue = 0;
        private float _maxBlinkValue = Constant.DefaultMaxBlinkValue;
        private float _blinkIntervalTime = 0;
        private float _blinkMaxTime = 4;

        /// <summary>
        /// Holds one entry per Bool parameter of the current controller and tracks which pose flag
        /// is set; it is cleared when a different animator is loaded.
        /// </summary>
        private Dictionary<string, bool> _idleAnimationBool = new Dictionary<string, bool>();

        /// <summary>
        /// Shared by every avatar: a controller loaded once by name is reused, and each avatar
        /// instantiates its own copy of it.
        /// </summary>
        private static Dictionary<string, RuntimeAnimatorController> _animatorControllerCache =
            new Dictionary<string, RuntimeAnimatorController>();

        public int Index;


        public AvatarParts avatarParts;
        public AvatarSeat Seat;
        public AvatarDecal Decal;
        public AvatarExpression AvatarExpression;

        public string CurrentPose;

        private GameObject _avatar;
        public Transform AvatarTransform
        {
            get { return _avatarTransform; }
        }
        private Transform _avatarTransform;

        private string[] _config;
        public string[] Config
        {
            get { return _config; }
        }

        private int _curPlayAnimPriority = 0;

        /// <summary>
        /// Current play anim priority
        /// </summary>
        public int CurPlayAnimPriority { get { return _curPlayAnimPriority; } set { _curPlayAnimPriority = value; } }


        public void SetMaxBlinkValue(float maxBlinkValue)
        {
            _maxBlinkValue = maxBlinkValue;
        }

        public BaseAvatar()
        {
            avatarParts = new AvatarParts(this);
            Seat = new AvatarSeat();
            Decal = new AvatarDecal(this);
            AvatarExpression = new AvatarExpression(this);
            AudioLipSync = new AudioLipSync();
        }

        /// <summary>
        /// 获取模型对象
        /// </summary>
        /// <returns></returns>
        public GameObject GetGameObject()
        {
            return _avatar;
        }

        /// <summary>
        /// 设置角色的默认缩放
        /// </summary>
        /// <param name="scale"></param>
        public void SetDefaultScale(Vector3 scale)
        {
            avatarParts.DefaultScale = scale;
        }

        private static GameObject _bodyCache;

        /// <summary>
        /// Create an avatar with specific config
        /// </summary>
        /// <param name="config"></param>
        public void CreateAvatar(string[] config)
        {
            Singleton<DebugMgr>.Instance.Log($"CreateAvatar:{JsonMapper.ToJson(config)}",DebugMgr.DebugType.AVATAR);

            // remove empty strings
            _config = config.Where(x => !string.IsNullOrEmpty(x)).ToArray();

            // create the avatar
            _avatar = new GameObject();
            _avatar.name = "avatar";
            _avatar.layer = LayerMask.NameToLayer("UI");
            // The root is kept hidden until LoadAvatarAnimatorSync activates it once the animator
            // is set up.
            _avatar.SetActive(false);

            _avatarTransform = _avatar.transform;



            // The seat loads only when the name already set on Seat has an available config;
            // otherwise the avatar is built without it.
            if (AvatarSeat.SeatConfigAvailable(Seat.Name))
            {
                Seat.Load(this, Seat.Name, true);
            }

            LoadAvatar();
        }

        /// <summary>
        /// 加载模型
        /// </summary>
        public void LoadAvatar()
        {
            // The first body load stores its result in the static _bodyCache, so later avatars
            // load synchronously from it. Avatars created while that first load is still pending
            // each start their own asynchronous load.
            if (_bodyCache != null)
            {
                avatarParts.LoadBodySync(_bodyCache, QUANORIX_GameDefine.AvatarBodyName.n_body_1.ToString(), UserData.Part.Body);
            }
            else
            {
                Singleton<AssetBundleMgr>.Instance.LoadBodyAsync(QUANORIX_GameDefine.AvatarBodyName.n_body_1.ToString(), QUANORIX_GameDefine.AvatarBodyName.n_body_1.ToString(), (GameObject obj) =>
                {
                    _bodyCache = obj;

                    avatarParts.LoadBodySync(obj, QUANORIX_GameDefine.AvatarBodyName.n_body_1.ToString(), UserData.Part.Body);
                });
            }
        }

        public void LoadAvatarAnimator(string animatorName)
        {
            Singleton<DebugMgr>.Instance.Log("LoadAvatarAnimator " + animatorName + " start", DebugMgr.DebugType.AVATAR);


            // Asking for the controller already on the Animator, compared by the Animator's name,
            // does nothing and keeps the current bool state.
            if (Animator != null && animatorName.Equals(Animator.name))
            {
                return;
            }
            _idleAnimationBool.Clear();

            RuntimeAnimatorController runtimeAC;
            if (_animatorControllerCache.TryGetValue(animatorName, out runtimeAC))
            {
                LoadAvatarAnimatorSync(runtimeAC);
            }
            else
            {
                Singleton<AssetBundleMgr>.Instance.LoadResAsync<RuntimeAnimatorController>(
                    "animation/animator", animatorName, (RuntimeAnimatorController obj) =>
                    {
                        // Stored by name before use, so the next request for the same controller
                        // skips the asset load.
                        _animatorControllerCache[animatorName] = obj;
                        LoadAvatarAnimatorSync(obj);
                    });
            }
        }

        private void LoadAvatarAnimatorSync(RuntimeAnimatorController obj)
        {
            // Without a body there is no Animator to set, so the call returns silently, the root
            // stays inactive and OnAvatarReadyAction is not fired.
            if (avatarParts.AvatarBody == null)
            {
                return;
            }

            Animator = avatarParts.AvatarBody.GetComponentInChildren<Animator>();


            // Instantiating a copy keeps parameter changes on this avatar from reaching the cached
            // controller that other avatars copy from.
            Animator.runtimeAnimatorController = UnityEngine.Object.Instantiate(obj);


            foreach (var param in Animator.parameters)
            {
                if (param.type == AnimatorControllerParameterType.Bool)
                {
                    _idleAnimationBool[param.name] = false;
                }
            }

            _avatar.SetActive(true);
            OnAvatarReadyAction?.Invoke(this);
            // Cleared after firing, so the ready callback runs once per assignment even if another
            // animator is loaded later.
            OnAvatarReadyAction = null;
        }

        #region 播放动画
        /// <summary>
        /// Play an animation by trigger
        /// </summary>
        /// <param name="triggerName"></param>
        public void PlayAnimByTrigger(string triggerName, Action action)
        {
            // Needs Animator set by LoadAvatarAnimatorSync. The trigger name also selects the
            // action expression, and the callback runs right after the trigger is set, not when
            // the animation ends.
            Animator.SetTrigger(triggerName);
            AvatarExpression.ChangeActionExpression(triggerName);

            action?.Invoke();
        }

        /// <summary>
        /// 延时播放动画
        /// </summary>
        /// <param name="trigger"></param>
        /// <param name="delaySecond"></param>
        public void PlayAnimByTriggerDelay(BaseAvatar avatar, string trigger, float delaySecond = 1, Action action = null)
        {
            // Runs the delayed trigger on the given avatar, which need not be this one. Only the
            // latest handle is kept, so StopAnimDelayCoroutine stops only the most recent delayed
            // trigger.
            _delayAnimCoroutine = CoroutineHelper.instance.DoFunc("DelayPlayAnimByTrigger", DelayPlayAnimByTrigger(avatar, trigger, delaySecond, action));
        }
        private UnityEngine.Coroutine _delayAnimCoroutine;

        private UnityEngine.Coroutine _delayPoseCoroutine;

        private System.Collections.IEnumerator DelayPlayAnimByTrigger(BaseAvatar avatar, string trigger, float delaySecond, Action action)
        {
            yield return new WaitForSeconds(delaySecond);
            avatar.PlayAnimByTrigger(trigger, action);
        }

        /// <summary>
        ///停止延时的播放动画协程
        /// </summary>
        public void StopAnimDelayCoroutine()
        {
            CoroutineHelper.instance.StopCoroutine("DelayPlayAnimByTrigger", _delayAnimCoroutine);
        }

        /// <summary>
        /// Play a pose, add blendMode
        /// </summary>
        /// <param name="poseName"></param>
        public void ChangePose(string poseName, float fadeDuration = 0.0f, bool crossFade = true, int priority = 0)
        {
            // A play with priority above 3 blocks pose changes while AnimMgr reports it still
            // playing. Once it has ended, any pose replaces it whatever its priority, and the
            // stored priority is reset. Example: after priority 5, ChangePose with priority 0
            // returns early until that playback finishes.
            if (_curPlayAnimPriority > 3)
            {
                if (Singleton<AnimMgr>.Instance.CurAnimIsPlaying(this, 3))
                {
                    return;
                }
            }
            _curPlayAnimPriority = priority;
            // Keys are copied first because the dictionary is written inside the loop. Every bool
            // is turned off so that only the new pose flag stays set.
            var boolNames = _idleAnimationBool.Keys.ToArray();
            for (int i = 0; i < boolNames.Length; i++)
            {

                _idleAnimationBool[boolNames[i]] = false;
                Animator.SetBool(boolNames[i], false);
            }
            if (crossFade)
            {
                Animator.CrossFade(poseName, fadeDuration);
            }
            // poseName is added to _idleAnimationBool if absent, so later pose changes reset it
            // too.
            Animator.SetBool(poseName, true);

            _idleAnimationBool[poseName] = true;

            CurrentPose = poseName;
            AvatarExpression.ChangePoseExpression(poseName);
        }
        /// <summary>
        /// 延时切换动作
        /// </summary>
        /// <param name="pose"></param>
        /// <param name="delaySecond"></param>
        /// <param name="fadeDuration"></param>
        public void ChangePoseDelay(BaseAvatar avatar, string pose, float delaySecond = 1, float fadeDuration = 0)
        {

            // As with the delayed trigger, only the latest handle is kept for
            // StopPoseDelayCoroutine. The pose change goes through ChangePose with default
            // priority 0 and crossfade on.
            _delayPoseCoroutine = CoroutineHelper.instance.DoFunc("DelayChangePose", DelayChangePose(avatar, pose, delaySecond, fadeDuration));
        }
        private System.Collections.IEnumerator DelayChangePose(BaseAvatar avatar, string pose, float delaySecond, float fadeDuration)
        {
            yield return new WaitForSeconds(delaySecond);
            avatar.ChangePose(pose, fadeDuration);
        }
        /// <summary>
        ///停止延时的切换协程
        /// </summary>
        public void StopPoseDelayCoroutine()
        {
            CoroutineHelper.instance.StopCoroutine("DelayChangePose", _delayPoseCoroutine);
        }

        /// <summary>
        /// Unlike ChangePose, this crosses instantly into the state poseName while a separate bool,
        /// poseParam, marks the pose. It checks no priority, and CurrentPose becomes poseParam.
        /// </summary>
        public void ChangeComposedPose(string poseName, string poseParam)
        {
            var boolNames = _idleAnimationBool.Keys.ToArray();
            for (int i = 0; i < boolNames.Length; i++)
            {
                _idleAnimationBool[boolNames[i]] = false;
                Animator.SetBool(boolNames[i], false);
            }

            Animator.CrossFade(poseName, 0.0f);
            Animator.SetBool(poseParam, true);

            _idleAnimationBool[poseParam] = true;
            CurrentPose = poseParam;
            AvatarExpression.ChangePoseExpression(poseParam);
        }

        private float _velocityBlink = 0f;
        public AudioLipSync AudioLipSync;

        public void Blink(float value, bool leftEye, bool rightEye)
        {
            if (leftEye)
            {

                // BodyBlinkBlendShapeDic maps a blend shape name to its index on BodySmr, so both
                // blink names must be present.
                avatarParts.BodySmr.SetBlendShapeWeight(avatarParts.BodyBlinkBlendShapeDic[QUANORIX_GameDefine.BlendShapeName.blink_l.ToString()], value);


                // Which eyelash renderer takes the weight depends on ChannelMgr's version check.
                // One branch writes to the shared eyelash renderer and the other to a renderer per
                // eye, each using that eye's own blend shape index.
                if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11301"))
                {
                    //新版本
                    avatarParts.EyelashSmr.SetBlendShapeWeight(avatarParts.LeftEyelashBlinkBlendShape, value);
                }
                else
                {
                    //老版本
                    avatarParts.LeftEyelashSmr.SetBlendShapeWeight(avatarParts.LeftEyelashBlinkBlendShape, value);
                }


            }
            if (rightEye)
            {


                avatarParts.BodySmr.SetBlendShapeWeight(avatarParts.BodyBlinkBlendShapeDic[QUANORIX_GameDefine.BlendShapeName.blink_r.ToString()], value);
                if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11301"))
                {
                    //新版本
                    avatarParts.EyelashSmr.SetBlendShapeWeight(avatarParts.RightEyelashBlinkBlendShape, value);
                }
                else
                {
                    //老版本
                    avatarParts.RightEyelashSmr.SetBlendShapeWeight(avatarParts.RightEyelashBlinkBlendShape, value);
                }

            }
        }

        /// <summary>
        /// Called once per frame. It advances the idle timer by Time.deltaTime and does nothing
        /// until the timer passes _blinkMaxTime.
        /// </summary>
        public void Blink(bool leftEye, bool rightEye)
        {
            // 间隔时间
            _blinkIntervalTime += Time.deltaTime;

            if (_blinkIntervalTime > _blinkMaxTime)
            {
                if (_isBlink)
                {
                    // Closing phase: SmoothDamp with a 0.04 s smooth time moves the weight towards
                    // _maxBlinkValue. It hands over to opening once within 0.1 of that value,
                    // because SmoothDamp only approaches its target.
                    _blinkValue = Mathf.SmoothDamp(_blinkValue, _maxBlinkValue, ref _velocityBlink, 0.04f);

                    Blink(_blinkValue, leftEye, rightEye);

                    if (_blinkValue > _maxBlinkValue - 0.1)
                    {
                        _isBlink = false;

                    }

                }
                else
                {
                    // Opening aims at -1 rather than 0 so the weight actually crosses zero and the
                    // cycle can end, which resets the timer and picks a new pause.
                    _blinkValue = Mathf.SmoothDamp(_blinkValue, -1, ref _velocityBlink, 0.05f);
                    Blink(_blinkValue, leftEye, rightEye);
                    if (_blinkValue < 0)
                    {
                        _isBlink = true;
                        // reset time when a blink cycle finish
                        _blinkIntervalTime = 0;

                        // The int overload excludes the upper bound, so the next pause is 5, 6 or
                        // 7 seconds.
                        _blinkMaxTime = UnityEngine.Random.Range(5, 8);

                    }

                }
            }


        }

        public void BlinkAction(bool leftEye, bool rightEye)
        {
            Blink(leftEye, rightEye);
        }



        /// <summary>
        /// 初始化嘴型
        /// </summary>
        /// <param name="value"></param>
        public void InitGape(float value)
        {

            // Sets the tongue and lower teeth gape shapes only; Gape handles the body and beard.
            avatarParts.TongueSmr.SetBlendShapeWeight(avatarParts.TongueGapeBlendShape, value);
            avatarParts.ToothDownSmr.SetBlendShapeWeight(avatarParts.ToothDownGapeBlendShape, value);
        }

        /// <summary>
        /// 角色张嘴函数
        /// </summary>
        /// <param name="value"></param>
        public void Gape(float value)
        {
            //BlendShape Gape 是角色说话时候的张嘴动作

            avatarParts.BodySmr.SetBlendShapeWeight(avatarParts.BodyGapeBlendShapeDic[QUANORIX_GameDefine.BlendShapeName.gape_01.ToString()], value);
            // Body gape shapes are looked up without a check, so both names must be in
            // BodyGapeBlendShapeDic.
            avatarParts.BodySmr.SetBlendShapeWeight(avatarParts.BodyGapeBlendShapeDic[QUANORIX_GameDefine.BlendShapeName.gape_02.ToString()], value);

            // if has beard， set BlendShape
            if (avatarParts.AvatarPartsDict.TryGetValue(UserData.Part.Beard, out GameObject beard))
            {
                // Hidden beards are skipped. A beard mesh with no blend shapes ends the method,
                // and each gape index is written only when it is present in
                // BeardGapeBlendShapeDic.
                if (beard.activeSelf)
                {
                    var skin = beard.GetComponentInChildren<SkinnedMeshRenderer>();
                    if (skin.sharedMesh.blendShapeCount == 0)
                    {
                        // some beard model does not have gape blendShape
                        return;
                    }

                    //以下做处理防止胡子没有设置BlendShape
                    if (avatarParts.BeardGapeBlendShapeDic.ContainsKey(QUANORIX_GameDefine.BlendShapeName.gape_01.ToString()))
                    {
                        skin.SetBlendShapeWeight(avatarParts.BeardGapeBlendShapeDic[QUANORIX_GameDefine.BlendShapeName.gape_01.ToString()], value);
                    }
                    if (avatarParts.BeardGapeBlendShapeDic.ContainsKey(QUANORIX_GameDefine.BlendShapeName.gape_02.ToString()))
                    {
                        skin.SetBlendShapeWeight(avatarParts.BeardGapeBlendShapeDic[QUANORIX_GameDefine.BlendShapeName.gape_02.ToString()], value);
                    }
                }
            }

        }
        #endregion



        /// <summary>
        /// 修改角色表情
        /// </summary>
        /// <param name="materialName"></param>
        public void ChangeSeatInterfaceMaterials(string materialName)
        {
            var mate = avatarParts.BodySmr.materials;
            Material material;

            // The first call snapshots the body materials as the normal set that
            // RestoreHeadMaterial puts back; later calls keep that first snapshot.
            if (normalBodyMaterial == null)
            {
                normalBodyMaterial = new Material[mate.Length];
                for (int i = 0; i < mate.Length; i++)
                {
                    normalBodyMaterial[i] = mate[i];

                }
            }

            // Effect materials are cached by name. On the asynchronous path, the materials array
            // read above is the one modified when the load completes.
            if (_seatInterfaceEffDic.TryGetValue(materialName, out material))
            {
                SetBodySmrMaterial(material, mate);
            }
            else
            {
                Singleton<AssetBundleMgr>.Instance.LoadResAsync<Material>("avatar/" + QUANORIX_GameDefine.AvatarBodyName.n_body_1.ToString(), materialName, (Material _mat) =>
                  {
                      // The same effect may be asked for again before its first load ends.
                      _seatInterfaceEffDic[materialName] = _mat;
                      SetBodySmrMaterial(_mat, mate);
                  });
            }
        }

        private void SetBodySmrMaterial(Material _mat, Material[] mate)
        {
            // The effect takes the avatar's skin colour and replaces only the first material slot;
            // the other slots keep what was read in ChangeSeatInterfaceMaterials.
            _mat.SetColor(UserData.ColorKeyEnum._BaseColor.ToString(), avatarParts.SkinColor);
            mate[0] = _mat;
            avatarParts.BodySmr.materials = mate;

            // The fade and the restore run together: the fade lasts duration seconds, while the
            // restore waits 2 seconds and then puts the normal materials back.
            CoroutineHelper.instance.DoFunc("SetMatLifecycle", SetMatLifecycle(_mat));

            // An earlier effect's restore is dropped, so it cannot cut this one short.
            CoroutineHelper.instance.StopCoroutine("RestoreHeadMaterial", _restoreHeadCoroutine);
            _restoreHeadCoroutine = CoroutineHelper.instance.DoFunc("RestoreHeadMaterial", RestoreHeadMaterial());
        }

        private UnityEngine.Coroutine _restoreHeadCoroutine;


        public float duration = 0.3f; // 持续时间，单位：秒
        private float timer = 0f;

        /// <summary>
        /// 逐渐设置材质效果
        /// </summary>
        /// <param name="mater"></param>
        /// <returns></returns>
        System.Collections.IEnumerator SetMatLifecycle(Material mater)
        {
            // Each fade keeps its own timer, so overlapping effects each fade over the full duration.
            float timer = 0f;

            // Fades _lifecycle linearly from 1 to 0.1 over duration. Example with duration 0.3: at
            // 0.15 s, t is 0.5 and the value is 0.55; on the last frame t is clamped to 1 and 0.1
            // is written.
            while (timer < duration)
            {
                // 更新计时器
                timer += Time.deltaTime;

                // 计算插值系数
                float t = Mathf.Clamp01(timer / duration);

                // 使用Mathf.Lerp进行插值计算
                float interpolatedValue = Mathf.Lerp(1f, 0.1f, t);

                mater.SetFloat("_lifecycle", interpolatedValue);
                // 等待下一帧
                yield return null;
            }


        }

        /// <summary>
        /// 回复到正常的材质
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator RestoreHeadMaterial()
        {
            yield return new WaitForSeconds(2f);//等待动态表情播放完再重置
            // Assigns the snapshot taken by the first effect call, bringing back every original
            // slot, including slot 0.
            avatarParts.BodySmr.materials = normalBodyMaterial;

        }

        private Dictionary<string, Material> _seatInterfaceEffDic = new Dictionary<string, Material>();
        private Material[] normalBodyMaterial = null;
    }
}
