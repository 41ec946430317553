/*
 * Whether a scene node serves the game, the editor, or either.
 */
namespace Ixtarex.Engine
{
    public enum SceneNodeUsageType
    {
        Any,
        Game,
        Editor,
    }
}
