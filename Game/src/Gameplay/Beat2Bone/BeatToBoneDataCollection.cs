/*
 * Declares a string-keyed table row pairing an id with a bone name and a mirror bone name, plus
 * the table type holding those rows.
 */
using Ixtarex.Engine.TableLoader;

namespace Game.Gameplay.Beat2Bone
{
    public class BeatToBoneData : GenericElement<string>
    {
        public string Id { get; set; }
        public string BoneName { get; set; }
        public string MirrorBoneName { get; set; }

    }

    public class BeatToBoneDataCollection : GenericTable<string, BeatToBoneData>
    {
    }
}
