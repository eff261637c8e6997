/*
 * Drives an avatar's facial expressions by setting blend-shape weights on a fixed set of face part
 * meshes. An animation name is looked up in ConfigMgr.Anim2Expression. On a hit, every
 * "n_expression" blend shape is zeroed, the matching one is set to 100 and the blink cap is taken
 * from config. On a miss, the expression shapes are cleared and the default blink cap is restored.
 * An action expression is temporary: a coroutine waits for the action's length and then reapplies
 * the expression of the avatar's current pose. InitPartObjectList must run before any change call,
 * because the change methods only touch parts in that list.
 */
using Framework;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 角色表情管理类
/// </summary>
namespace Avatar
{
    public class AvatarExpression
    {
        /// <summary>
        /// Avatar whose parts, blink state and current pose are read and driven. It is set once, in
        /// the constructor.
        /// </summary>
        private BaseAvatar _avatar;
        /// <summary>
        /// Handle of the pending coroutine that restores the pose expression after an action. It is
        /// null when nothing is pending, and the coroutine resets it to null when it finishes.
        /// </summary>
        private Coroutine _changeExpressionCoroutine;
        
        // 包含眨眼expression资源，且允许闭眼的部件集合
        private List<GameObject> _partObjectList = new List<GameObject>();
        /// <summary>
        /// True lets the eye blink. The switch is false while the current expression closes that
        /// eye according to config, and ClearExpression sets it back to true.
        /// </summary>
        private bool _leftEyeBlinkSwitch = true;
        private bool _rightEyeBlinkSwitch = true;

        public bool LeftEyeBlinkSwitch => _leftEyeBlinkSwitch;
        public bool RightEyeBlinkSwitch => _rightEyeBlinkSwitch;

        public AvatarExpression(BaseAvatar avatar)
        {
            _avatar = avatar;
        }

        // 初始化包含眨眼expression资源，且允许闭眼的部件集合
        public void InitPartObjectList()
        { 
            // The list is appended to without being cleared first, so calling this method again
            // adds the parts a second time.
            Transform bodyTransform = _avatar.avatarParts.AvatarBody.transform;
            _partObjectList.Add(bodyTransform.Find("n_body1").gameObject);
            _partObjectList.Add(bodyTransform.Find("n_Tongue_1").gameObject);
            _partObjectList.Add(bodyTransform.Find("n_Tooth_down_1").gameObject);

            // Above target version "11301", the eyebrow and eyelash are separate part objects from
            // the parts dictionary, each added only if present. Otherwise they are four left and
            // right children of the body.
            if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("11301"))
            {
                Dictionary<UserData.Part, GameObject> dictAvatarParts = _avatar.avatarParts.AvatarPartsDict;
                if (dictAvatarParts.ContainsKey(UserData.Part.Eyebrow))
                {
                    _partObjectList.Add(dictAvatarParts[UserData.Part.Eyebrow]);
                }
                if (dictAvatarParts.ContainsKey(UserData.Part.Eyelash))
                {
                    _partObjectList.Add(dictAvatarParts[UserData.Part.Eyelash]);
                }
            }
            else
            {
                _partObjectList.Add(bodyTransform.Find("n_eyebrow_l_1").gameObject);
                _partObjectList.Add(bodyTransform.Find("n_eyebrow_r_1").gameObject);
                _partObjectList.Add(bodyTransform.Find("n_eyelash_l_1").gameObject);
                _partObjectList.Add(bodyTransform.Find("n_eyelash_r_1").gameObject);
            }
        }

        // 播放Pose，改变表情
        public void ChangePoseExpression(string pose)
        {
            // A pose expression stays until the next change; no restore timer is started.
            ChangeExpressionByAnim(pose);
        }
        
        // 播放Action，改变表情
        public void ChangeActionExpression(string action)
        {
            ChangeExpressionByAnim(action);
            // 获取动作的时长
            float actionLength = Singleton<AnimMgr>.Instance.GetAnimationLengthByName(_avatar, action);
            // Stopping the previous restore makes each new action restart the timer. For example,
            // if a 2 s action is followed 1 s later by a 3 s action, only the second restore runs,
            // at 4 s.
            if(_changeExpressionCoroutine != null)
            {
                CoroutineHelper.instance.StopCoroutine("ChangePoseExpression", _changeExpressionCoroutine);
            }
            _changeExpressionCoroutine = CoroutineHelper.instance.DoFunc("ChangePoseExpression", ChangePoseExpressionEnd(actionLength), false);
        }

        // 根据动画改变表情
        private void ChangeExpressionByAnim(string animation)
        {
            string expression = null;
            if (ConfigMgr.Anim2Expression.TryGetValue(animation, out expression))
            {
                ChangeSpecificExpression(expression);
                // Expression2BlinkValue is indexed without a check, so every expression in
                // Anim2Expression needs a blink entry or this throws KeyNotFoundException.
                _avatar.SetMaxBlinkValue(ConfigMgr.Expression2BlinkValue[expression]);
            }
            else
            {
                // Animations with no mapped expression clear the face rather than keeping the
                // previous expression.
                ClearExpression();
                _avatar.SetMaxBlinkValue(Constant.DefaultMaxBlinkValue);
            }
        }

        // 修改角色表情
        private void ChangeSpecificExpression(string expression)
        {
            foreach (GameObject partObject in _partObjectList)
            {
                // Both switches depend only on the expression, so each part sees the same values.
                _leftEyeBlinkSwitch = !ConfigMgr.LeftEyeClosedExpression.Contains(expression);
                _rightEyeBlinkSwitch = !ConfigMgr.RightEyeClosedExpression.Contains(expression);

                SkinnedMeshRenderer mesh = partObject.GetComponentInChildren<SkinnedMeshRenderer>();
                if(mesh != null)
                {
                    int index = -1;
                    // Zeroes every "n_expression" shape and remembers the index whose name equals
                    // the expression exactly. The configured expression names therefore have to be
                    // full blend-shape names.
                    for (int i = 0; i < mesh.sharedMesh.blendShapeCount; i++)
                    {
                        string blendShapeName = mesh.sharedMesh.GetBlendShapeName(i);
                        if (blendShapeName.StartsWith("n_expression"))
                        {
                            if (blendShapeName.Equals(expression))
                            {
                                index = i;
                            }
                            mesh.SetBlendShapeWeight(i, 0);
                        }
                        // Above target version "10805", the "gape" shape is reset along with the
                        // expression shapes.
                        if (Singleton<ChannelMgr>.Instance.IsHigherTargetVersion("10805"))
                        {
                            if (blendShapeName.Equals("gape"))
                            {
                                mesh.SetBlendShapeWeight(i, 0);
                            }
                        }
                    }
                    // A part lacking this expression's shape keeps all of its expression shapes at
                    // zero.
                    if (index == -1) continue;

                    mesh.SetBlendShapeWeight(index, 100);
                    // Blink gets the inverted switches, so an eye that the expression closes is
                    // passed as true.
                    _avatar.Blink(0, !_leftEyeBlinkSwitch, !_rightEyeBlinkSwitch);
                }
            }
        }

        // 清空角色表情
        private void ClearExpression()
        {
            _leftEyeBlinkSwitch = true;
            _rightEyeBlinkSwitch = true;

            foreach (GameObject partObject in _partObjectList)
            {
                if (partObject == null) continue;
                SkinnedMeshRenderer mesh = partObject.GetComponentInChildren<SkinnedMeshRenderer>();
                if (mesh != null)
                {
                    for (int i = 0; i < mesh.sharedMesh.blendShapeCount; i++)
                    {
                        if (mesh.sharedMesh == null) continue;
                        string blendShapeName = mesh.sharedMesh.GetBlendShapeName(i);
                        if (blendShapeName.StartsWith("n_expression"))
                        {
                            mesh.SetBlendShapeWeight(i, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Started through DoFunc. It reapplies the current pose's expression through the same
        /// lookup, so a pose with no mapping clears the face. It then drops the handle so the next
        /// action has nothing to stop.
        /// </summary>
        private IEnumerator ChangePoseExpressionEnd(float ActionLength)
        {
            yield return new WaitForSeconds(ActionLength);
            ChangeExpressionByAnim(_avatar.CurrentPose);
            _changeExpressionCoroutine = null;    
        }
    }
}
