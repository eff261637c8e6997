/*
 * Keeps a name-keyed registry of the scene's Cinemachine virtual cameras and switches between them
 * by priority. Init clears the registry and refills it from the scene, so it must run before any
 * switching call. ShotCutDummy maps a scene-type string, and SwitchCategoryCamera maps a part-type
 * string plus the avatar's seated state, to a VirtualCameraType. CameraTransform then raises that
 * camera's priority above all others. The orthographic setters reach into the same registry and
 * leave it unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;


namespace Avatar
{
    public class CameraMgr : Singleton<CameraMgr>
    {
        /// <summary>
        /// Matching is case-sensitive and exact, so "hair" falls through to the whole-body camera.
        /// </summary>
        HashSet<string> _featureCamParts = new HashSet<string>() { "HAIR", "BEARD"}; //二级界面摄像机需要照到的配件Type
        HashSet<string> _faceFeatureCamParts = new HashSet<string>() { "FACE", "MOUTH", "NOSE", "EYE", "FACEDECAL", "EYELASH", "EYEBROW", "HEADWEAR" , "MASK" }; //三级界面摄像机需要照到的配件Type
        /// <summary>
        /// Keys are GameObject names, which must equal VirtualCameraType names for lookups by enum
        /// to find them.
        /// </summary>
        Dictionary<string, CinemachineVirtualCamera> _virtualCameraDic = new Dictionary<string, CinemachineVirtualCamera>();
        public void Init()
        {
            Singleton<DebugMgr>.Instance.Log("CameraMgr Init", "AVATAR");
            // Clearing first lets Init be called again after a scene change without duplicate-key
            // errors from entries already present.
            Dispose();
            CinemachineVirtualCamera[] cameras = GameObject.FindObjectsOfType<CinemachineVirtualCamera>();
            // This runs before the loop, so it reports the size after clearing, not the number of
            // cameras found.
            Singleton<DebugMgr>.Instance.Log(string.Format("init CameraMgr-virtualCameraDic , virtualCameraDic.Count = {0}", _virtualCameraDic.Count), "AVATAR");
            foreach (var camera in cameras)
            {
                // Dictionary.Add throws if two virtual cameras share a name, which aborts the rest
                // of the registration.
                _virtualCameraDic.Add(camera.name, camera);
            }
        }

        //镜头转向切换
        public void ShotCutDummy(string type)
        {
            // Each branch compares against the enum member's name, so the string must match
            // exactly; an unmatched type changes no camera.
            if (type == CameraSceneType.preview.ToString())
            {
                CameraTransform(VirtualCameraType.CM_Preview);
            }
            else if (type == CameraSceneType.whole_body.ToString())
            {
                CameraTransform(VirtualCameraType.CM_WholeBody);
            }
            else if (type == CameraSceneType.init.ToString())
            {
                CameraTransform(VirtualCameraType.CM_Init);
            }
            else if (type == CameraSceneType.feature.ToString())
            {
                CameraTransform(VirtualCameraType.CM_Feature);
            }
            else if (type == CameraSceneType.sit_face_feature.ToString())
            {
                CameraTransform(VirtualCameraType.CM_SitFaceFeature);
            }
        }

        /// <summary>
        /// 切分页面，切换摄像机
        /// </summary>
        /// <param name="type"></param>
        public void SwitchCategoryCamera(string type, BaseAvatar avatar)
        {
            Singleton<DebugMgr>.Instance.Log("SwitchCategoryCamera type " + type, "AVATAR");
            // Seated avatars use one sitting camera for both part groups, e.g. "EYE" while seated
            // picks CM_SitFaceFeature, standing picks CM_FaceFeature; any type in neither set,
            // including an unknown one, picks CM_WholeBody.
            if (_featureCamParts.Contains(type))
            {
                if (AvatarSeat.IsSeated(avatar.CurrentPose))
                { //坐姿
                    CameraTransform(VirtualCameraType.CM_SitFaceFeature);
                }
                else
                    CameraTransform(VirtualCameraType.CM_Feature);
            }
            else if (_faceFeatureCamParts.Contains(type))
            {
                if (AvatarSeat.IsSeated(avatar.CurrentPose))
                { //坐姿
                    CameraTransform(VirtualCameraType.CM_SitFaceFeature);
                }
                else
                    CameraTransform(VirtualCameraType.CM_FaceFeature);
            }
            else
            {
                CameraTransform(VirtualCameraType.CM_WholeBody);
            }
        }

        /// <summary>
        /// 镜头转向切换
        /// </summary>
        /// <param name="cameraType">镜头名称(预览,全身看镜,初始,发型)</param>
        public void CameraTransform(VirtualCameraType cameraType)
        {
        
            // Every registered camera is touched: the match gets 1 and all others 0, so
            // Cinemachine blends to the single highest. If no name matches, all end at 0.
            foreach (KeyValuePair<string, CinemachineVirtualCamera> item in _virtualCameraDic)
            {
                if (item.Key.Equals(cameraType.ToString()))
                {
                    item.Value.Priority = 1;
                }
                else
                {
                    item.Value.Priority = 0;
                }
            }
        }

        public void SetOrthographicSize(VirtualCameraType cameraType, float value)
        {
            // An unregistered camera type is silently ignored.
            if (_virtualCameraDic.ContainsKey(cameraType.ToString()))
            {
                // m_Lens is a field, so assigning its member writes straight into the camera's
                // lens settings.
                _virtualCameraDic[cameraType.ToString()].m_Lens.OrthographicSize = value;
            }
        }

        public void SetOrthographicPosition(VirtualCameraType cameraType, Vector3 pos)
        {
            if (_virtualCameraDic.ContainsKey(cameraType.ToString()))
            {
                // The position is relative to the camera's parent, not world space.
                _virtualCameraDic[cameraType.ToString()].transform.localPosition = pos;
            }
        }

        /// <summary>
        /// Only empties the registry; the camera objects themselves stay in the scene.
        /// </summary>
        public void Dispose()
        {
            if (_virtualCameraDic != null)
            {
                if (_virtualCameraDic.Count > 0)
                {
                    _virtualCameraDic.Clear();
                }
            }
            Singleton<DebugMgr>.Instance.Log("CameraMgr Dispose", "AVATAR");
        }
    }
}
