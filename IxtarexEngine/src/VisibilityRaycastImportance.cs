/*
 * Ray cast importance levels, from High at 0 down to Low at 2.
 */
namespace Ixtarex.Engine
{
    public enum VisibilityRayCastImportance
    {
        High,
        Medium,
        Low
    }
}
