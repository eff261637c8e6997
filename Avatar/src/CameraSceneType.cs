/// <summary>
/// Camera scene ids, numbered differently from the matching VirtualCameraType members.
/// </summary>
public enum CameraSceneType
{
    init = 0,
    sit_face_feature = 1,
    feature = 2,
    preview = 3,
    whole_body = 4
};
