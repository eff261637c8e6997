/*
 * Base for avatar props with a name, an enabled flag and a game object. Load and Change do nothing
 * here, and the animation and pose hooks return false until a subclass overrides them.
 */
using LitJson;

using UnityEngine;

namespace Avatar
{
    public class BaseAvatarProp
    {
        public string Name;
        public bool Enabled = false;

        public GameObject PropGameObject;

        public virtual void Load(BaseAvatar avatar, string propName, bool init)
        {

        }

        public virtual void Change(BaseAvatar avatar, string propName)
        {

        }

        public virtual bool PlayRoleAnimByTrigger(BaseAvatar avatar, string currentAnim, string trigger, System.Action action)
        {
            return false;
        }

        public virtual bool ChangePose(BaseAvatar avatar, string pose, string currentAnim)
        {
            return false;
        }
    }
}
