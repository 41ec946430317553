/*
 * Table of MusicData rows keyed by their string Id, with no added behaviour.
 */
using Ixtarex.Engine.TableLoader;

namespace Game
{
    public class MusicDataCollection : GenericTable< string, MusicData >
    {
    }
}
