/*
 * Pairs point-cut data with an unsigned delay that defaults to 1, with constructors that build the
 * PointCutData from a location plus either a JSON string or any object to serialize.
 */
namespace Ixtarex.Engine
{
    public class PointCutTrigger
    {
        public uint Delay { get; set; }
        public PointCutData PointCut { get; private set; }

        public PointCutTrigger(PointCutData pointCut, uint delay = 1)
        {
            PointCut = pointCut;
            Delay = delay;
        }

        public PointCutTrigger()
        {
        }
        public PointCutTrigger(string location, string jsonData, uint delay = 1) : this(new PointCutData(location, jsonData), delay)
        {
        }
        public PointCutTrigger(string location, object data, uint delay = 1) : this(new PointCutData(location, data), delay)
        {
        }
    }
}
