/*
 * Applies a face decal texture to the avatar's body material. A named decal is loaded
 * asynchronously and, once it arrives, written into the first material of the body's n_body1
 * renderer. FaceDecal records the last decal actually applied, so LoadDecals can reapply it.
 */
using System;
using System.Linq;

using QUANORIXFramework;

using DG.Tweening;

using LitJson;

using UnityEngine;
using UnityEngine.Networking;

namespace Avatar
{
    public class AvatarDecal
    {
        public string FaceDecal;

        private BaseAvatar _avatar;

        public AvatarDecal(BaseAvatar avatar)
        {
            _avatar = avatar;
        }

        public void LoadDecals()
        {
            LoadFaceDecal(FaceDecal);
        }


        public void LoadFaceDecal(string decal)
        {
            // A null or empty name, or any name containing "empty", clears the livery texture at
            // once without a load.
            if (string.IsNullOrEmpty(decal) || decal.Contains("empty"))
            {
                SetFaceTexture(decal,null);
                FaceDecal = decal;
                return;
            }

            Singleton<AssetBundleMgr>.Instance.LoadDecalAsync(decal, decal, texture =>
            {
                // A failed load gives null and leaves both the texture and FaceDecal as they were.
                if (texture != null)
                {
                    SetFaceTexture(decal, texture);
                    FaceDecal = decal;
                }
            });
        }


        private void SetFaceTexture(string decal, Texture texture)
        {
            SkinnedMeshRenderer smr = _avatar.avatarParts.AvatarBody.transform.Find("n_body1").GetComponent<SkinnedMeshRenderer>();

            smr.materials[0].SetTexture(QUANORIX_GameDefine.RendererMaterialProperty._LiveryMap.ToString(), texture);

            smr.materials[0].SetFloat(QUANORIX_GameDefine.RendererMaterialProperty._liverMetallic.ToString(),0.2f);
        }
    }
}
