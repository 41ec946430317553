/*
 * Table row pairing a string Id with a DanceStyle read from the Style column.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game
{
    public class DancerStyleDB : GenericElement< string >
    {
        public string Id { get; set; }

        [ColumnName( "Style" )]
        public DanceStyle DanceStyle { get; set; }
    }
}
