/*
 * Scene node culling modes: static, dynamic visible, and dynamic hidden.
 */
namespace Ixtarex.Engine
{
    public enum SceneNodeCullMode
    {
        Static,
        DynamicVisible,
        DynamicHidden
    }
}
