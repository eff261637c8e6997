/*
 * Attaches a seat prop to an avatar and keeps the avatar's seated poses in step with it. Loading
 * fetches the material and then the mesh asynchronously, retries once with the default
 * "p_chair_1_00" seat when an asset is missing, and creates or reuses a single PropGameObject
 * under the avatar. Removal can be deferred through the named coroutine "DelayRemoveSeat", which
 * Change and ChangePose stop before loading a seat so a pending removal cannot destroy the new
 * one. Seated poses are those prefixed "n_idle_armchair" or "n_idle_sidechair", and ChangePose
 * inserts stand or sit clips when moving between them and other poses.
 */
using UnityEngine;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Framework;
using System;

namespace Avatar
{
    public class AvatarSeat : BaseAvatarProp
    {
        /// <summary>
        /// Null until the first mesh load completes, then replaced from ConfigMgr.Prop2PoseDic by
        /// mesh name, or by an empty list when there is no entry; ChangePose treats an empty list
        /// as allowing every seated pose.
        /// </summary>
        public List<string> AvailablePoseList = null;

        /// <summary>
        /// Remove waits _delayWhenSeated (1.5 s) when the current animation is seated, and
        /// _delayWhenStand (0.5 s) when it is a sit or stand transition, before destroying the seat
        /// object.
        /// </summary>
        public const float _delayWhenStand = 0.5f;
        const float _delayWhenSeated = 1.5f;

        float _animationCrossFadeDuration = 0.1f;

        /// <summary>
        /// 加载拥有资源
        /// </summary>
        public override void Load(BaseAvatar avatar, string seatName, bool initRole = false)
        {
            // The seat name serves as both bundle and asset name for the material; the mesh is
            // requested only after the material arrives, inside LoadMesh.
            Singleton<AssetBundleMgr>.Instance.LoadPropAsync(seatName, seatName, mat =>
            {
                // 材质没获取到，资源异常
                if (mat == null)
                {
                    if ("p_chair_1_00".Equals(seatName))
                    {
                        // Reached only when the default seat itself is missing, so the retry chain
                        // ends here; initRole still counts this item as complete.
                        Name = string.Empty;

                        Singleton<DebugMgr>.Instance.Log("Material not exist " + seatName, "AVATAR");
                        // 告诉Unity错误信息 
                        Singleton<MelderixMgr>.Instance.SendTemplateErrorMessage(Constant.NO_RESOURCE_CODE, Constant.NO_RESOURCE_DESC);
                        // 服装显示完成数累加 
                        if (initRole)
                        {
                            avatar.avatarParts.PlayerFullItemsComplete();
                        }
                    }
                    else
                    {
                        // One retry with the default seat; if that also fails, the branch above
                        // ends the chain instead of recursing again.
                        Load(avatar, "p_chair_1_00", initRole);
                    }
                }
                else
                {
                    LoadMesh(avatar, seatName, mat, initRole);
                }
            });
        }

        /// <summary>
        /// Change calls Load without initRole, so a seat swap never counts toward role
        /// initialisation.
        /// </summary>
        public override void Change(BaseAvatar avatar, string seat)
        {
            // 换上了"空"的设施
            if (seat.Contains("empty"))
            {
                Remove(avatar);
            }
            else
            {
                if (!avatar.IsInRoom && !IsSeated(Singleton<AnimMgr>.Instance.GetCurrentAnimationName(avatar)))
                {
                    Singleton<AnimMgr>.Instance.PlayRoleAnimByTrigger(avatar, "n_checkstandseat", false, false);
                }
                // 如果有待移除的座椅则停止移除协程
                Framework.CoroutineHelper.instance.StopAllCoroutine("DelayRemoveSeat");
                // 已有座椅，并处于坐下动作则检查待切换姿势是否与座椅匹配
                if (Enabled && IsSeated(avatar.CurrentPose))
                {
                    // Runs before Load because the mesh arrives asynchronously; the pose is
                    // corrected against the incoming seat's configured poses, not the current one.
                    CheckPoseBySeat(avatar, seat);
                }

                Load(avatar, seat);
            }
        }

        /// <summary>
        /// From a seated idle, the stand clip is cross-faded in with zero duration and the trigger
        /// is delayed by that clip's length, e.g. a 1.2 s clip fires the trigger after 1.2 s. First
        /// throws InvalidOperationException if the controller has no such clip; false means no
        /// seated idle was playing and nothing was done here.
        /// </summary>
        public override bool PlayRoleAnimByTrigger(BaseAvatar avatar, string currentAnim, string trigger, Action action)
        {
            if (currentAnim.StartsWith("n_idle_armchair"))
            {
                var stand = avatar.Animator.runtimeAnimatorController.animationClips.First(x => x.name.Equals("n_armchair_stand"));
                avatar.Animator.CrossFade("n_armchair_stand", 0);
                Singleton<AnimMgr>.Instance.PlayAnimByTriggerDelay(avatar, trigger, stand.length, action);
                return true;
            }
            else if (currentAnim.StartsWith("n_idle_sidechair"))
            {
                var stand = avatar.Animator.runtimeAnimatorController.animationClips.First(x => x.name.Equals("n_sidechair_stand"));
                avatar.Animator.CrossFade("n_sidechair_stand", 0);
                Singleton<AnimMgr>.Instance.PlayAnimByTriggerDelay(avatar, trigger, stand.length, action);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 切换姿势
        /// </summary>
        /// <returns>是否中断原姿势（坐椅切换姿势）</returns>
        public override bool ChangePose(BaseAvatar avatar, string pose, string currentAnim)
        {
            // 1. 座椅不可用或姿势无绑定座椅时生效替换为固有座椅
            if (IsSeated(pose))
            {
                // The seat is unusable when avatar.Seat is disabled or its non-empty pose list
                // excludes the pose; e.g. list ["n_idle_armchair_1"] with pose "n_idle_armchair_2"
                // loads the seat mapped to that pose.
                if (!avatar.Seat.Enabled || AvailablePoseList.Count > 0 && !AvailablePoseList.Contains(pose))
                {
                    // The indexer throws KeyNotFoundException when the seated pose has no entry in
                    // Pose2SeatDic.
                    var seat = ConfigMgr.Pose2SeatDic[pose];
                    // A removal still pending would destroy the seat loaded here.
                    Framework.CoroutineHelper.instance.StopAllCoroutine("DelayRemoveSeat");
                    Load(avatar, seat);

                    avatar.ChangePose(pose, _animationCrossFadeDuration, true, 0);

                    // Reports the substituted seat so the native side's selection matches what is
                    // loaded.
                    JsonData data = new JsonData();
                    data["type_code"] = "seat".ToUpper();
                    data["resource_name"] = seat;
                    Singleton<MelderixMgr>.Instance.SendNativeMessage("select_special_resource", data);

                    return true;
                }
            }
            // 待切换姿势及当前有坐椅时均提前进行降坐
            if (currentAnim.StartsWith("n_idle_armchair") && !IsSeated(pose))
            {
                var stand = avatar.Animator.runtimeAnimatorController.animationClips.First(x => x.name.Equals("n_armchair_stand"));
                avatar.Animator.CrossFade("n_armchair_stand", _animationCrossFadeDuration);
                avatar.CurrentPose = pose;
                Singleton<AnimMgr>.Instance.ChangePoseDelay(avatar, pose, stand.length, _animationCrossFadeDuration);
                return true;
            }
            else if (currentAnim.StartsWith("n_idle_sidechair") && !IsSeated(pose))
            {
                var stand = avatar.Animator.runtimeAnimatorController.animationClips.First(x => x.name.Equals("n_sidechair_stand"));
                avatar.Animator.CrossFade("n_sidechair_stand", _animationCrossFadeDuration);
                avatar.CurrentPose = pose;
                Singleton<AnimMgr>.Instance.ChangePoseDelay(avatar, pose, stand.length, _animationCrossFadeDuration);
                return true;
            }
            else if (!IsSeated(currentAnim) && pose.StartsWith("n_idle_armchair"))
            {
                avatar.ChangeComposedPose("n_armchair_sit", pose);
                return true;
            }
            else if (!IsSeated(currentAnim) && pose.StartsWith("n_idle_sidechair"))
            {
                avatar.ChangeComposedPose("n_sidechair_sit", pose);
                return true;
            }
            // 坐整个状态下进行姿势变换
            else if (IsSeated(currentAnim) && IsSeated(pose))
            {
                avatar.ChangePose(pose, _animationCrossFadeDuration, true, 0);
                return true;
            }
            // Reached only when neither pose nor currentAnim is seated, since every other
            // combination returns true above.
            return false;
        }

        /// <summary>
        /// GetMeshNameInfo yields the bundle name at index 0 and the mesh name at index 1. The
        /// failure handling mirrors Load, but its fallback restarts from the material load.
        /// </summary>
        void LoadMesh(BaseAvatar avatar, string seatName, Material mat, bool initRole)
        {
            var meshNameInfo = AvatarUtil.GetMeshNameInfo(seatName);
            var bundleName = meshNameInfo[0];
            var meshName = meshNameInfo[1];
            Singleton<AssetBundleMgr>.Instance.LoadMeshAsync(bundleName, meshName, meshObj =>
            {
                if (meshObj == null)
                {
                    if ("p_chair_1_00".Equals(seatName))
                    {
                        Name = string.Empty;

                        Singleton<DebugMgr>.Instance.Log("Material not exist " + seatName, "AVATAR");
                        // 告诉Unity错误信息 
                        Singleton<MelderixMgr>.Instance.SendTemplateErrorMessage(Constant.NO_RESOURCE_CODE, Constant.NO_RESOURCE_DESC);
                        // 服装显示完成数累加 
                        if (initRole)
                        {
                            avatar.avatarParts.PlayerFullItemsComplete();
                        }
                    }
                    else
                    {
                        Load(avatar, "p_chair_1_00", initRole);
                    }
                }
                else
                {
                    // The first load instantiates the object; later loads only swap the shared
                    // mesh, keeping the existing transform and layer.
                    if (PropGameObject == null)
                    {
                        var newObj = UnityEngine.Object.Instantiate(meshObj);
                        newObj.layer = LayerMask.NameToLayer("UI"); // 为兼容场景中Avatar渲染使用ShowInRoom中UI类型相机，设置物体层
                        newObj.transform.parent = avatar.AvatarTransform;
                        newObj.transform.localScale = avatar.avatarParts.DefaultScale;
                        newObj.transform.localPosition = Vector3.zero;
                        newObj.transform.localEulerAngles = new Vector3(0, 180, 0); // 保证坐椅与Avatar朝向一致

                        PropGameObject = newObj;
                    }
                    else
                    {
                        var meshFilter = PropGameObject.GetComponentInChildren<MeshFilter>();
                        meshFilter.sharedMesh = meshObj.GetComponentInChildren<MeshFilter>().sharedMesh;
                    }
                    var meshRenderer = PropGameObject.GetComponentInChildren<MeshRenderer>();
                    // The material is applied on both paths, so a reused object takes the new
                    // seat's material as well.
                    meshRenderer.sharedMaterial = mat;
                
                    // Enabled and Name change only after mesh and material are in place, so a
                    // failed load leaves the previous state.
                    Enabled = true;
                    Name = seatName;

                    // 1.1 加载匹配姿势（暂为配置文件）
                    if (!ConfigMgr.Prop2PoseDic.TryGetValue(meshName, out AvailablePoseList))
                    {
                        AvailablePoseList = new List<string>();
                    }

                    if (initRole)
                    {
                        avatar.avatarParts.PlayerFullItemsComplete();
                    }
                }
            });
        }

        /// <summary>
        /// Enabled is cleared at once, whatever the pose. When the avatar holds a seated pose, the
        /// native side is told the pose is now "n_idle_1".
        /// </summary>
        void Remove(BaseAvatar avatar)
        {
            Enabled = false;
            // 取消座椅涉及姿势变更
            if (IsSeated(avatar.CurrentPose))
            {
                JsonData data = new JsonData();
                data["type_code"] = "pose".ToUpper();
                data["resource_name"] = "n_idle_1";
                Singleton<MelderixMgr>.Instance.SendNativeMessage("select_special_resource", data);

                var poseToGo = "n_idle_1";
                var currentPose = Singleton<AnimMgr>.Instance.GetCurrentAnimationName(avatar);
                // While seated or in a sit/stand transition, the object outlives the pose change
                // so the avatar is not left sitting on nothing; otherwise it is destroyed
                // immediately.
                if (IsSeated(currentPose) || IsInteracted(currentPose))
                {
                    Singleton<AnimMgr>.Instance.ChangePose(avatar, poseToGo, 0);
                    float delayDestroySeat = IsSeated(currentPose) ? _delayWhenSeated : _delayWhenStand;
                    // This coroutine name is what Change and ChangePose stop to cancel a pending
                    // removal.
                    Framework.CoroutineHelper.instance.DoFunc("DelayRemoveSeat", DelayRemoveSeat( delayDestroySeat), false);
                }
                else
                {
                    avatar.ChangePose(poseToGo, 0, false, 0);

                    RemoveActually();
                }
            }
            else
                RemoveActually();
        }

        void RemoveActually()
        {
            // Name becomes null here, whereas a failed default load sets it to an empty string.
            Name = null;
            UnityEngine.Object.Destroy(PropGameObject);
            PropGameObject = null;
        }

        /// <summary>
        /// Without a Prop2PoseDic entry the current pose is kept. Otherwise a pose outside the list
        /// is replaced by the list's first entry, and an empty configured list makes poseList[0]
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        void CheckPoseBySeat(BaseAvatar avatar, string seat)
        {
            var meshName = AvatarUtil.GetMeshNameInfo(seat)[1];
            if (!ConfigMgr.Prop2PoseDic.TryGetValue(meshName, out List<string> poseList))
            {
                poseList = new List<string>();
            }
            else if(!poseList.Contains(avatar.CurrentPose))
            {
                var pose = poseList[0];
                JsonData data = new JsonData();
                data["type_code"] = "pose".ToUpper();
                data["resource_name"] = pose;
                Singleton<MelderixMgr>.Instance.SendNativeMessage("select_special_resource", data);

                var currentPose = Singleton<AnimMgr>.Instance.GetCurrentAnimationName(avatar);
                // An avatar already seated or finishing a sit cross-fades over 0.1 s; any other
                // animation snaps to the new pose.
                if (IsSeated(currentPose) || currentPose.EndsWith("chair_sit"))
                {
                    avatar.ChangePose(pose, _animationCrossFadeDuration, true, 0);
                }
                else
                    avatar.ChangePose(pose, 0, false, 0);
    
            }
        }

        /// <summary>
        /// Started only by Remove; if stopped by name before the delay ends, the seat object
        /// survives.
        /// </summary>
        IEnumerator DelayRemoveSeat(float delay)
        {
            yield return new WaitForSeconds (delay);
            RemoveActually();
        }

        /// <summary>
        /// Prefix test only, so any suffix counts, e.g. "n_idle_armchair_3"; a null pose throws
        /// NullReferenceException.
        /// </summary>
        public static bool IsSeated(string pose)
        {
            return pose.StartsWith("n_idle_armchair") || pose.StartsWith("n_idle_sidechair");
        }

        /// <summary>
        /// Matches sit and stand transition clips by suffix, e.g. "n_armchair_sit" or
        /// "n_sidechair_stand".
        /// </summary>
        static bool IsInteracted(string pose)
        {
            return pose.EndsWith("chair_sit") || pose.EndsWith("chair_stand");
        }

        /// <summary>
        /// False for null, empty, or any name containing "empty", the same substring Change treats
        /// as a request to remove the seat.
        /// </summary>
        public static bool SeatConfigAvailable(string seatName)
        {
            return !string.IsNullOrEmpty(seatName) && !seatName.Contains("empty");
        }
    }
}
