/*
 * Attaches a karaoke microphone prop to an avatar, as either a hand-held model bound to the avatar
 * or a standing model placed beside it. Load first fetches the shared microphone material, then
 * chooses a loader by name, and each loader fetches the mesh asynchronously before building the
 * prop. PropGameObject and CurrentMicrophoneType are shared by both loaders and CancelMicrophone,
 * and decide what gets replaced when a new load finishes.
 */
using System;
using UnityEngine;

namespace Avatar
{
    public class KaraokeMicrophone :BaseAvatarProp
    {
        /// <summary>
        /// None after CancelMicrophone; set to Handled or Standing only once the matching mesh
        /// callback has built the prop.
        /// </summary>
        public MicroPhoneType CurrentMicrophoneType;

        public override void Load(BaseAvatar avatar,string microphoneName,bool init = false)
        {
            // The material is loaded before any mesh; if it is missing, an error is logged and
            // reported and nothing is created, so any existing prop stays.
            Singleton<AssetBundleMgr>.Instance.LoadPropAsync("microphone", "microphone", delegate (Material mat)
            {
                if (mat == null)
                {
                    Singleton<DebugMgr>.Instance.Log("Prop not exist microphone","AVATAR");
                    Singleton<MelderixMgr>.Instance.SendTemplateErrorMessage(Constant.NO_RESOURCE_CODE, Constant.NO_RESOURCE_DESC);
                }
                else
                {
                    // Names outside the hand-held list, including unknown ones, go to the standing
                    // loader.
                    MicroPhoneType type = GetTypeByName(microphoneName);

                    if (type == MicroPhoneType.Handled)
                    {
                        LoadHandledMicrophoneMesh(avatar,microphoneName, mat);
                    }
                    else
                    {
                        LoadStandingMicrophoneMesh(avatar, microphoneName, mat);
                    }
                }
            });
        }

        public void CancelMicrophone()
        {
            // Destroy is deferred to the end of the frame, so PropGameObject still refers to the
            // old object until then.
            GameObject.Destroy(PropGameObject);

            // Resetting to None lets a later standing load pass the check in
            // LoadStandingMicrophoneMesh.
            CurrentMicrophoneType = MicroPhoneType.None;
        }

        private void LoadStandingMicrophoneMesh(BaseAvatar avatar, string microPhoneName, Material mat)
        {
            Singleton<AssetBundleMgr>.Instance.LoadMeshAsync("microphone", microPhoneName, delegate (GameObject meshObj)
            {
                // Builds a new standing prop only if there is none or the current one is not
                // standing; if a standing prop already exists, the loaded mesh is ignored, even
                // under a different name.
                if(PropGameObject == null || CurrentMicrophoneType != MicroPhoneType.Standing)
                {
                    if(CurrentMicrophoneType == MicroPhoneType.Handled)
                    {
                        // DestroyImmediate rather than Destroy so the old hand-held prop is gone
                        // before its replacement is parented in the same frame.
                        GameObject.DestroyImmediate(PropGameObject);
                    }

                    // If the avatar transform is gone by the time the mesh arrives, nothing is
                    // created, though an earlier hand-held prop has already been destroyed.
                    if (avatar.AvatarTransform == null)
                        return;

                    GameObject microphoneObj = GameObject.Instantiate(meshObj);
                    microphoneObj.layer = LayerMask.NameToLayer("UI");

                    // The standing prop is a sibling of the avatar, not a child, so it does not
                    // follow the avatar's own transform.
                    microphoneObj.transform.parent = avatar.AvatarTransform.parent;
                    microphoneObj.transform.localScale = avatar.avatarParts.DefaultScale;
                    microphoneObj.transform.localPosition = Vector3.zero;
                    microphoneObj.transform.Rotate(0, 180f, 0);

                   

                    // World-space shift applied after zeroing the local position, so it is
                    // measured from the parent's origin: 3.4 units down and 1.4 units back along
                    // world Z.
                    microphoneObj.transform.position -= new Vector3(0, 3.4f, 1.4f);
                    Singleton<DebugMgr>.Instance.Log(string.Format("LoadStandingMicrophoneMesh avatar.AvatarTransform:{0}  microphoneObj.transform{1}", avatar.AvatarTransform.position, microphoneObj.transform.position), "AVATAR");
                    PropGameObject = microphoneObj;
                    MeshFilter mf = PropGameObject.GetComponentInChildren<MeshFilter>();
                    mf.sharedMesh = meshObj.GetComponentInChildren<MeshFilter>().sharedMesh;
                    MeshRenderer mr = PropGameObject.GetComponentInChildren<MeshRenderer>();
                    mr.sharedMaterial = mat;
                    this.Enabled = true;
                    Name = microPhoneName;

                   
                    CurrentMicrophoneType = MicroPhoneType.Standing;

                    // The collider is sized in the prop's local units and only added to standing
                    // props.
                    BoxCollider boxCollider =  microphoneObj.AddComponent<BoxCollider>();
                    boxCollider.size = new Vector3(0.39f, 1.81f, 0.15f);
                    boxCollider.center = new Vector3(0.01f, 0.9f, 0.3f);
                   
                }
                
            });
        }

        private void LoadHandledMicrophoneMesh(BaseAvatar avatar, string microPhoneName, Material mat)
        {
            Singleton<AssetBundleMgr>.Instance.LoadMeshAsync("microphone", microPhoneName, delegate (GameObject meshObj)
            {
                // Any earlier prop is destroyed here; Destroy is deferred to the end of the frame,
                // so it coexists briefly with the new one.
                if (PropGameObject != null)
                {
                    GameObject.Destroy(PropGameObject);
                }

                // Unlike the standing path, there is no type check, so every hand-held load
                // replaces whatever prop exists.
                GameObject microphoneObj = GameObject.Instantiate(meshObj);
                microphoneObj.layer = LayerMask.NameToLayer("UI");

                // Parented directly to the avatar transform so it moves with the avatar.
                microphoneObj.transform.parent = avatar.AvatarTransform;
                microphoneObj.transform.localScale = avatar.avatarParts.DefaultScale;
                microphoneObj.transform.localPosition = Vector3.zero;
                microphoneObj.transform.localEulerAngles = new Vector3(0, 180, 0);

                avatar.avatarParts.BonesReplaceForModel(microphoneObj);


                PropGameObject = microphoneObj;
                SkinnedMeshRenderer mesh = PropGameObject.GetComponentInChildren<SkinnedMeshRenderer>();
                mesh.sharedMesh = meshObj.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh;

                if(mesh == null)
                {
                    mesh = PropGameObject.GetComponentInChildren<SkinnedMeshRenderer>();
                }

                mesh.sharedMaterial = mat;
                this.Enabled = true;
                Name = microPhoneName;

                CurrentMicrophoneType = MicroPhoneType.Handled;
            });
        }

        private MicroPhoneType GetTypeByName(string name)
        {
           
            if (ConfigMgr.HandledMicrophoneList.Contains(name))
            {
                return MicroPhoneType.Handled;
            }

            return MicroPhoneType.Standing;
        }

        public enum MicroPhoneType
        {
            /// <summary>
            /// With None at -1, Handled is 0 and Standing is 1.
            /// </summary>
            None = -1,
            Handled,
            Standing,
        }
    }
}
