/// <summary>
/// Vritual类型（兼容保留之前float和强制转换为int的CameraWorkEnum）
/// </summary>
public enum VirtualCameraType
{
    CM_Feature = 0, // 特写视角
    CM_SitFaceFeature = 1, // 坐姿头像编辑 /  20180823 修改为坐姿全身编辑
    CM_WholeBody = 2, //全身编辑
    CM_Preview = 3, // 全身视角-预览模式 / 20180823 修改为更多形象（之前预览模式时全身）
    CM_Init = 4, // 初始视角
    CM_FaceFeature = 5, // 头像特写视角
    CM_GameRoom = 6, // 进入游戏
    CM_Profile = 7, // 单人归属
}
