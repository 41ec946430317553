/*
 * Renaming strategies: default, incrementing the smallest, Guid-based, or no rename.
 */
namespace Ixtarex.Engine
{
    public enum RenameMode
    {
        Default,
        IncrementSmallest,
        Guid,
        NoRename
    }
}
