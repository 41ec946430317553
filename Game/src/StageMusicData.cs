/*
 * Row type for a stage's music table: StageListComponent picks a row by Weight and uses its
 * MusicId.
 */
using Ixtarex.Engine.TableLoader;
using Ixtarex.Util;

namespace Game
{
    public class StageMusicData : GenericElement<string>
    {
        public string Id { get; set; }
        public string LocId { get; set; }
        public string MusicId { get; set; }

        public int Weight { get; set; }
    }

    public class StageMusicDataCollection : GenericTable<string, StageMusicData> { }
}
