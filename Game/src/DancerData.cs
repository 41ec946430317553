/*
 * Plain table row describing one dancer, read through GenericElement<string>. It only stores
 * values, such as localisation ids, the name of its stats table, a dance style and whether it can
 * serve as a bot.
 */
using Ixtarex.Engine.TableLoader;

namespace Game
{
    public class DancerData : GenericElement<string>
    {
        public string Id { get; set; }
        public string LocId { get; set; }
        public string DescLocId { get; set; }
        public string Template { get; set; }
        public string StatsTableName { get; set; }
        public string Avatar { get; set; }
        public DanceStyle DanceStyle { get; set; }
        public string AnimationDico { get; set; }
        public int TrophiesUnlock { get; set; }

        public bool UseAsBot { get; set; }

        public DancerData()
        {
        }
    }
}
