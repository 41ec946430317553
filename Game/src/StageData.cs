/*
 * Defines one stage row of a string-keyed table and the table that holds these rows.
 * StageListComponent loads the table, finds rows by Id or Path, picks music from the table named
 * in MusicListTableName, and unlocks stages by TrophiesNeeded.
 */
using Ixtarex.Engine.TableLoader;
using Ixtarex.VSSFramework.Utils;
using System.IO;

namespace Game
{
    public class StageData : GenericElement<string>
    {
        public string Id { get; set; }
        public string LocId { get; set; }
        public string Path { get; set; } //string represents the level address (path)
        public string Image { get; set; }
        public string MusicListTableName { get; set; }
        public MusicDifficulty Difficulty { get; set; }

        public int TrophiesNeeded { get; set; }
        public int WinTrophies { get; set; }
        public int LossTrophies { get; set; }
        [Ixtarex.Engine.ColumnName("StaminaLoss_Miss")]
        public int StaminaLossForMiss { get; set; }
        public int Cost { get; set; }
        public bool Display { get; set; }

        public string RandomBotId { get; set; }

        /// <summary>
        /// StageListComponent.ComputeMaxScores sets this at run time from one randomly picked
        /// music's MaxScore, so it can differ between runs.
        /// </summary>
        public int MaxScore { get; set; }
        
    }

    public class StageDataCollection : GenericTable<string, StageData> { }
}
