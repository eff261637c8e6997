/*
 * Takes a screenshot by rendering a dedicated camera into an offscreen 1080x1920 texture, saving
 * it as screenshot.png under the persistent data path, and sending that path to the native side as
 * JSON under "screen_shot_file_path". The camera is fetched from UIMgr on first use and cached. If
 * no camera can be found, an empty path is sent in place of the file path.
 */
using LitJson;
using UnityEngine;

namespace Avatar
{
/// <summary>
/// 截图工具类
/// </summary>
public static class CameraShot
{
    private static Camera _shotCamera = null;
    private static int _pictureWidth = 1080;
    private static int _pictureHeight = 1920;
    
    /// <summary>
    /// 判断对象是否存在
    /// </summary>
    /// <returns>true:存在,false:不存在</returns>
    static bool IsShotCameraExists()
    {
        // A null lookup is not cached, so it is retried on the next call.
        if (_shotCamera != null) return true;
        
        _shotCamera = Singleton<UIMgr>.Instance.GetShotCamera();
        return _shotCamera != null;
    }
    /// <summary>
    /// 截图（Texture2D to Png）
    /// </summary>
    public static void Shot()
    {
        var data = new JsonData();
        if (IsShotCameraExists() == false)
        {
            Singleton<DebugMgr>.Instance.LogError("ShotCamera is null", "SCRIPT ERROR");
            data["file_path"] = "";
            Singleton<MelderixMgr>.Instance.SendNativeMessage("screen_shot_file_path", data);
            return;
        }
        
        var rt = new RenderTexture(_pictureWidth, _pictureHeight, 24, RenderTextureFormat.ARGB32);
        _shotCamera.targetTexture = rt;
        _shotCamera.enabled = true;
        _shotCamera.Render();
        _shotCamera.enabled = false;
        _shotCamera.targetTexture = null;

        var tex = new Texture2D(_pictureWidth, _pictureHeight, TextureFormat.RGBA32, false);
        var saveTexture = RenderTexture.GetTemporary(_pictureWidth, _pictureHeight, 0, RenderTextureFormat.ARGB32);
        // ReadPixels reads from whatever render texture is active, so the copy is made active
        // before reading.
        Graphics.Blit(rt, saveTexture);
        RenderTexture.active = saveTexture;
        tex.ReadPixels(new Rect(0, 0, saveTexture.width, saveTexture.height), 0, 0);
        tex.Apply();
        var filePath = Singleton<MelderixMgr>.Instance.PersistentDataPath + "/screenshot.png";
        // The same file name is used for every shot, so each one overwrites the last.
        System.IO.File.WriteAllBytes(filePath, tex.EncodeToPNG());
        // Cleared and released before the textures are destroyed, so no temporary texture is left
        // active.
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(saveTexture);
        UnityEngine.Object.Destroy(rt);
        UnityEngine.Object.Destroy(tex);

        data["file_path"] = filePath;
        Singleton<MelderixMgr>.Instance.SendNativeMessage("screen_shot_file_path", data);
    }
}
}
