/*
 * Decides whether an avatar animation or pose may play, using a per-avatar priority and whether
 * the current layer-0 clip is an idle clip. A request first checks that the Animator has a
 * parameter with the trigger or pose name, and may report a 404 or 400 error to the host. It
 * cancels any pending delayed animation or pose. It then lets the avatar's seat handle the request
 * before the avatar plays it itself. The delay, stop and name/length helpers simply forward to the
 * avatar or read its Animator.
 */
using System.Linq;
using System;
using UnityEngine;
using Avatar;

public class AnimMgr : Singleton<AnimMgr>
{
    //动画优先级
    public enum ANIM_PRIORITY
    {
        /// <summary>
        /// Higher values win: a request with a higher priority than the avatar's current one always
        /// interrupts.
        /// </summary>
        ANIM_INTERACTION = 5,                                                // 交互动作
        ANIM_PKACTION = 4,                                                   // pk动作
        ANIM_MANUAL_OPERATION = 3,                                           // 手动操作动作
        ANIM_AUTOMATIC_OPERATION = 2,                                        // 自动操作动作
        ANIM_TALK = 1,                                                       // 说话动作
        /// <summary>
        /// Lowest value and the default for general animations and pose changes.
        /// </summary>
        ANIM_POS = 0                                                         // 上下麦等POS动作
    };

    public void Init()
    {
        DebugMgr.Instance.Log("AnimMgr Init", "AVATAR");
        // Unbinds before binding so that repeated Init calls never leave listeners registered
        // twice.
        UnsubscribeEventListener();
        InitEventListener();
        DebugMgr.Instance.Log("AnimMgr Init end", "AVATAR");
    }

    /** 初始化事件绑定 **/
    void InitEventListener()
    {
    }

    /** 解绑事件 **/
    void UnsubscribeEventListener()
    {
    }

    //播放说话动作
    public void PlayRoleTalkAnimByTrigger(BaseAvatar avatar, string trigger, System.Action action, int priority = (int)ANIM_PRIORITY.ANIM_TALK)
    {
        // 查找当前playanimator是否有名字为trigger的动画
        AnimatorControllerParameter[] parameters = avatar.Animator.parameters;
        // A missing trigger returns silently; no error is sent to the host.
        if (!parameters.Any(param => param.name == trigger))
        {
            return;
        }

        Animator animator = avatar.GetGameObject().GetComponentInChildren<Animator>();
        AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(0);

        // Interrupt and feedback are off, so a talk animation starts only if the current clip is
        // idle or the priority outranks the avatar's current one; the callback is invoked right
        // after a successful call.
        if (PlayRoleAnimByTrigger(avatar, trigger, false, false, priority))
        {
            action?.Invoke();
        }
    }

    //播放动画,座位的交互动作时
    public bool PlaySeatInteractionAnim(BaseAvatar avatar, string trigger, bool interrupt = false, bool feedback = false, int priority = (int)ANIM_PRIORITY.ANIM_INTERACTION, System.Action action = null)
    {

        // Same rules as PlayRoleAnimByTrigger, but the default priority is the highest, so it
        // interrupts anything ranked below ANIM_INTERACTION.
        return PlayRoleAnimByTrigger(avatar, trigger, interrupt, feedback, priority, action);
    }

    /** 判断当前播放的是姿态还是交互动作 **/
    public bool CurAnimIsPlaying(BaseAvatar avatar, int priority = (int)ANIM_PRIORITY.ANIM_POS)
    {
        // Returns false when the given priority outranks the current one; otherwise true when the
        // current clip is not an n_idle_ clip. Example: current priority 2 in a talk clip, asked
        // with 0, returns true.
        if (priority > avatar.CurPlayAnimPriority)
        {
            return false;
        }
        string curAnimName = GetCurrentAnimationName(avatar);
        return !curAnimName.StartsWith("n_idle_");
    }

    /** 播放动画 **/
    public bool PlayRoleAnimByTrigger(BaseAvatar avatar, string trigger, bool interrupt = false, bool feedback = false, int priority = (int)ANIM_PRIORITY.ANIM_POS, System.Action action = null)
    {
        //查找当前playanimator是否有名字为trigger的动画
        AnimatorControllerParameter[] parameters = avatar.Animator.parameters;
        // A missing trigger fails before any state changes, reporting 404 only when feedback is
        // requested.
        if (!parameters.Any(param => param.name == trigger))
        {
            if (feedback)
            {
                MelderixMgr.Instance.SendTemplateErrorMessage(Constant.NO_RESOURCE_CODE, Constant.NO_RESOURCE_DESC);
            }
            return false;
        }
        // Only a strictly higher priority forces interruption; an equal one does not.
        if (priority > avatar.CurPlayAnimPriority)
        {
            interrupt = true;
        }

        //Check animation is playing or not. Will feedback when not existed
        string curAnimName = GetCurrentAnimationName(avatar);
        // Example: avatar at ANIM_TALK (1) in a non-idle clip. A request at 3 was forced to
        // interrupt and plays, while another request at 1 without interrupt fails with 400.
        if (!interrupt && !curAnimName.StartsWith("n_idle_"))
        {
            if (feedback)
            {
                MelderixMgr.Instance.SendTemplateErrorMessage(Constant.UNAVAILABLE_STATUS_CODE, Constant.UNAVAILABLE_STATUS_DESC);
            }
            return false;
        }

        // Set after the idle check, so a request rejected with 400 leaves the running priority.
        avatar.CurPlayAnimPriority = priority;

        // Cancels a pending delayed trigger so it cannot fire over this animation.
        StopAnimDelayCoroutine(avatar);

        //动作是在坐下状态状态下播放，则播放坐下动作
        if (avatar.Seat.PlayRoleAnimByTrigger(avatar, curAnimName, trigger, action))
        {
            // A true result means the seat took over, so the avatar's own trigger is not fired.
            return true;
        }

        //姿态下播放普通动作
        avatar.PlayAnimByTrigger(trigger, action);
        return true;
    }

    /** 更改人物姿态 **/
    public void ChangePose(BaseAvatar avatar, string pose, int priority = (int)ANIM_PRIORITY.ANIM_POS)
    {
        // Runs first, even if the pose turns out missing, so a queued delayed pose cannot
        // overwrite this change.
        StopPoseDelayCoroutine(avatar);

        AnimatorControllerParameter[] parameters = avatar.Animator.parameters;
        if (!parameters.Any(param => param.name == pose))
        {
            // Here a missing pose always reports 404, with no feedback flag, and falls back to
            // n_idle_1 at the same priority.
            MelderixMgr.Instance.SendTemplateErrorMessage(Constant.NO_RESOURCE_CODE, Constant.NO_RESOURCE_DESC);
            avatar.ChangePose("n_idle_1", priority: priority);
            return;
        }

        string curAnimName = GetCurrentAnimationName(avatar);
        //修改姿态是在坐下状态状态下播放，则播放坐下动作
        if (avatar.Seat.ChangePose(avatar, pose, curAnimName))
        {
            // The seat took over the pose change, so the avatar's own ChangePose is skipped.
            return;
        }

        // Unlike PlayRoleAnimByTrigger, pose changes never compare priorities and never check for
        // an idle clip.
        avatar.ChangePose(pose,priority: priority);
    }

    /** 延时更改Pose **/
    public void ChangePoseDelay(BaseAvatar avatar, String pose, float delaySecond = 1f, float fadeDuration = 0.0f)
    {
        avatar.ChangePoseDelay(avatar, pose, delaySecond, fadeDuration);
    }

    /** 停止pose的延时播放 **/
    public void StopPoseDelayCoroutine(BaseAvatar avatar)
    {
        avatar.StopPoseDelayCoroutine();
    }

    /** 延时播放动效 */
    public void PlayAnimByTriggerDelay(BaseAvatar avatar, string trigger, float delaySecond = 1f, Action action = null)
    {
        avatar.PlayAnimByTriggerDelay(avatar, trigger, delaySecond, action);
    }

    /** 停止动画延时播放 **/
    public void StopAnimDelayCoroutine(BaseAvatar avatar)
    {
        avatar.StopAnimDelayCoroutine();
    }

    public string GetCurrentAnimationName(BaseAvatar avatar)
    {
        Animator animator = avatar.GetGameObject().GetComponentInChildren<Animator>();
        AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(0);
        // With no clip on layer 0, the avatar's stored pose name stands in as the current
        // animation.
        if (clipInfo.Length == 0)
        {
            return avatar.CurrentPose;
        }
        // Only the first clip of layer 0 counts; this name is what the n_idle_ checks above test.
        return clipInfo[0].clip.name;
    }

    public float GetAnimationLengthByName(BaseAvatar avatar, string animationName)
    {
        Animator animator = avatar.GetGameObject().GetComponentInChildren<Animator>();
        // Compares every clip in the controller by exact name and returns its length in seconds,
        // or 0 when none matches.
        AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
        foreach (AnimationClip clip in clips)
        {
            if (clip.name == animationName)
            {
                return clip.length;
            }
        }
        return 0;
    }

    internal void Dispose()
    {
        // Only unbinding is needed here; a later Init binds again.
        UnsubscribeEventListener();
    }
}
