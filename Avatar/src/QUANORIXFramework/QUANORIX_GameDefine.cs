/*
 * Names shared with the art assets. Callers use each member's ToString(), so a member name is
 * exactly the material property, body asset or blend shape name it stands for.
 */
namespace QUANORIXFramework
{
public static class QUANORIX_GameDefine
{
    /// <summary>
    /// 材质属性名
    /// </summary>
    public enum RendererMaterialProperty
    {
        _LiveryMap,                 // 脸部贴花贴图
        _liverMetallic,             // 脸部贴花金属度
    }

    /// <summary>
    /// 身体资源名, also the asset bundle name under "avatar/"
    /// </summary>
    public enum AvatarBodyName
    {
        n_body_1,
    }

    /// <summary>
    /// 身体上的 BlendShape 名
    /// </summary>
    public enum BlendShapeName
    {
        blink_l,                    // 左眼眨眼
        blink_r,                    // 右眼眨眼
        gape_01,                    // 张嘴
        gape_02,
    }
}
}
