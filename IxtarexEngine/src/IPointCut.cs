/*
 * Assembly-internal contract that receives a PointCutTrigger through TriggerPointCut.
 */
namespace Ixtarex.Engine
{
    internal interface IPointCut
    {
        void TriggerPointCut(PointCutTrigger pointCutTrigger);
    }
}
