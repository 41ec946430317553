/*
 * Table of DancerStyleDB rows keyed by their string Id, with no added behaviour.
 */
using Ixtarex.Engine.TableLoader;

namespace Game
{
    public class DancerStylesDBCollection : GenericTable< string, DancerStyleDB >
    {
    }
}
