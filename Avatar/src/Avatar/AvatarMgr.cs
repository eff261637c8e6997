/*
 * Builds and edits avatars through one singleton. CreateAvatar copies a user record's colours,
 * blend shapes, pose, seat, decal, hidden parts and scale onto a new BaseAvatar, then asks it to
 * load its clothing parts. The Change methods send later edits to the avatar's parts or to its
 * seat. Mouth opening is driven by a decibel value mapped onto 0–100, and a coroutine closes the
 * mouth again 0.2 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using Framework;
using UnityEngine;
namespace Avatar
{
    public class AvatarMgr : Singleton<AvatarMgr>
    {
        public BaseAvatar CreateAvatar(UserData.UserModeData data, float scaleValue, System.Action<BaseAvatar> OnAvatarReadyAction = null)
        {
            // Every setting below is assigned before the part list is handed to
            // avatar.CreateAvatar at the end.
            var avatar = new BaseAvatar();
            var avatarPart = avatar.avatarParts;
            avatarPart.SetPartColor(data.AvatarPartColors);
            avatar.SetDefaultScale(Vector3.one * scaleValue);
            avatarPart.SetBlendShapesData(data.BlendShapesData);
            avatar.OnAvatarReadyAction = OnAvatarReadyAction;
            avatar.Index = data.index;
            avatar.CurrentPose = data.Pose;
            avatar.Seat.Name = data.Seat;
            avatar.Decal.FaceDecal = data.FaceDecal;

            // A null or empty AnimatorName leaves the avatar's own default animator name in place.
            if (!string.IsNullOrEmpty(data.AnimatorName))
            {
                avatar.AnimatorName = data.AnimatorName;
            }

            if (data.HidePartSet != null)
            {
                avatarPart.HidePartSet = data.HidePartSet;
                // HidePartSet is shared by reference, but EmptyPartSet gets its own copy, so later
                // edits to one set do not show in the other.
                avatarPart.EmptyPartSet = new HashSet<UserData.Part>(data.HidePartSet);
            }

            avatarPart.SetRepelResourceData(data.RepelResourceDefaults);

            // Slot order is fixed: hairstyle, top, bottom, shoe, beard, suit, mask, eyebrow,
            // eyelash, headwear, wing. A missing wing is replaced by the named empty-wing
            // resource.
            avatar.CreateAvatar(
                new string[] {
                    data.Hairstyle,
                    data.Top,
                    data.Bottom,
                    data.Shoe,
                    data.Beard,
                    data.Suit,
                    data.Mask,
                    data.Eyebrow,
                    data.Eyelash,
                    data.Headwear,
                    string.IsNullOrEmpty(data.Wing)? "n_wing_empty": data.Wing
                }
            );
            return avatar;
        }

        public void ChangePart(BaseAvatar avatar, string partName, UserData.Part partType,
            Dictionary<UserData.ColorKeyEnum, string> colorMap)
        {
            // Seats are not avatar parts. They go to avatar.Seat, and colorMap is ignored for
            // them.
            if (partType == UserData.Part.Seat)
            {
                avatar.Seat.Change(avatar, partName);
                return;
            }
            avatar.avatarParts.ChangePart(partType, partName, colorMap);
        }

        public void ChangePartColor(BaseAvatar avatar, UserData.Part part, Dictionary<UserData.ColorKeyEnum, string> colorMap)
        {
            avatar.avatarParts.ChangeColor(part, colorMap);
        }

        public void ChangeFacePart(BaseAvatar avatar, string resourceName, float value = 100f)
        {
            avatar.avatarParts.ChangeFacePart(resourceName, value);
        }

        public void ChangeFacePart(BaseAvatar avatar)
        {
            avatar.avatarParts.ChangeFacePart();
        }

        /// <summary>
        /// 张嘴
        /// </summary>
        /// <param name="avatar"></param>
        /// <param name="value"></param>
        /// <param name="gapeMin">从什么分贝才播放张嘴动作(0-100)</param>
        /// <param name="gapeMax">最大分贝</param>
        private const int _gapeMin = 70;
        private const int _gapeMax = 100;

        public void AvatarGape(BaseAvatar avatar,float value, int gapeMin = _gapeMin, int gapeMax = _gapeMax)
        {
            float valueN = 0f;

            // Maps value linearly from gapeMin..gapeMax onto 0..100 and clamps values outside that
            // range. With the defaults 70 and 100, a value of 85 gives (15 / 30) * 100 = 50. Equal
            // bounds never reach the division, because every value then falls into one of the
            // first two branches.
            if (value <= gapeMin)
            {
                valueN = 0f;
            }
            else if (value >= gapeMax)
            {
                valueN = 100f;
            }
            else
            {
                valueN = ((value - gapeMin) / (gapeMax - gapeMin)) * 100f;
            }

            avatar.Gape(valueN);
            // Schedules the coroutine below, which sets the gape back to 0 after 0.2 seconds.
            CoroutineHelper.instance.DoFunc("AvatarGapeExit", AvatarGapeExit(avatar), false);
        }

        /// <summary>
        /// WaitForSeconds follows Unity's scaled game time, so the delay stretches when the time
        /// scale is lowered.
        /// </summary>
        IEnumerator AvatarGapeExit(BaseAvatar avatar)
        {
            yield return new WaitForSeconds(0.2f);
            avatar.Gape(0f);
        }

        /// <summary>
        /// 播放眨眼动作
        /// </summary>
        /// <param name="avatar"></param>
        public void AvatarBlinkAction(BaseAvatar avatar)
        {
            avatar.BlinkAction(avatar.AvatarExpression.LeftEyeBlinkSwitch, avatar.AvatarExpression.RightEyeBlinkSwitch);
        }
    }
}
