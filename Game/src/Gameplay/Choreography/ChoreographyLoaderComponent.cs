/*
 * Loads a table that maps each dance style to a move table, then resolves choreography data by
 * chaining table names: the style row names the moves table, a move names its variations table,
 * and a variation names its beats table. OnCreate must run first, because GetChoreographyMove
 * reads the style table that OnCreate loads. If Database is null, that table is never loaded.
 * GetChoregraphyBeatId turns elapsed time and tempo into a beat index, and that index can then be
 * used with the beat lookups.
 */
using System;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

namespace Game.Gameplay.Choreography
{
    [Component("Game/ChoreographyLoader", false)]
    public class ChoreographyLoaderComponent : TableComponent
    {
        public string ChoreographiesTableName { get; set; } = "Choreographies";

        private ChoreographiesDataCollection choreographies;

        protected override void OnCreate()
        {
            base.OnCreate();

            // Without a database the style table is not fetched, and the field stays null.
            if (Database != null)
                choreographies = GetTable<ChoreographiesDataCollection>(ChoreographiesTableName);
        }

        public ChoreographyMoveData GetChoreographyMove(DanceStyle danceStyle, int moveId)
        {
            // A negative move id returns null before any table is touched.
            if (moveId < 0) return null;

            var choreographyData = choreographies[danceStyle];
            // The style indexer returns null when the style has no row, so a missing style gives
            // null rather than an exception.
            if (choreographyData == null)
            {
                return null;
            }

            var moves = GetTable<ChoreographyMovesDataCollection>(choreographyData.TableName);
            // Moves are matched by their MoveId column with a linear scan rather than by table
            // key, and FirstOrDefault gives null when no row matches.
            var elm = moves.FirstOrDefault(x => x.MoveId == moveId);

            return elm;
        }

        public ChoreographyMoveVariationData GetVariation(ChoreographyMoveData move, int variationId)
        {
            var variations = GetTable<ChoreographyMoveVariationsDataCollection>(move.VariationsTableName);
            // variationId is used directly as the integer key of the variations table.
            return variations[variationId];
        }

        public ChoreographyBeatData GetChoreographyBeat(ChoreographyMoveData move, int variationId, int beatId)
        {
            // Resolves the variation first, because only the variation row holds the name of its
            // beats table.
            var variationData = GetVariation(move, variationId);
            var beats = GetTable<ChoreographyBeatsDataCollection>(variationData.BeatsTableName);

            return beats[beatId];
        }
        
        /// <summary>
        /// Overload for a caller that already holds the variation, which skips the variations table
        /// lookup.
        /// </summary>
        public ChoreographyBeatData GetChoreographyBeat(ChoreographyMoveVariationData variation, int beatId)
        {
            var beats = GetTable<ChoreographyBeatsDataCollection>(variation.BeatsTableName);
            return beats[beatId];
        }

        public int GetChoregraphyBeatId(float beginTime, float currentTime, int bpm)
        {
            // 60000 divided by bpm gives the length of one beat in milliseconds, so both times are
            // expected in milliseconds.
            float beatTime = 60000f / bpm;
            var delta = currentTime - beginTime;
            // Rounds to the nearest beat, for example bpm 120 gives 500 ms per beat and a delta of
            // 1240 ms gives 2.48, which becomes beat 2. Math.Round rounds halves to even, so 2.5
            // also becomes 2. A currentTime before beginTime gives a negative beat id.
            var beatID = (int) Math.Round(delta / beatTime);

            return beatID;
        }
    }

    public class ChoreographyData : GenericElement<string>
    {
        public string Id { get; set; }
        public string TableName { get; set; }
    }

    public class ChoreographiesDataCollection : GenericTable<string, ChoreographyData>
    {
        public ChoreographyData this[DanceStyle ds]
        {
            get 
            { 
                // The enum's name from ToString is the string key of the style table.
                if(HasKey(ds.ToString()))
                    return this.Table[ds.ToString()]; 

                return null;
            }
            set 
            { 
                // The setter adds a row or replaces the existing one for that style name, with no
                // key check.
                this.Table[ds.ToString()] = value; 
            }
        }
    }

    public class ChoreographyMoveData : GenericElement<string>
    {
        public string Id { get; set; }
        public int MoveId { get; set; }

        public string VariationsTableName { get; set; }
    }

    public class ChoreographyMovesDataCollection : GenericTable<string, ChoreographyMoveData> { }

    public class ChoreographyMoveVariationData : GenericElement<int>
    {
        public int Id { get; set; }
        public int DifficultyCoefficient { get; set; }

        public string BeatsTableName { get; set; }
    }

    public class ChoreographyMoveVariationsDataCollection : GenericTable<int, ChoreographyMoveVariationData> { }

    public class ChoreographyBeatData : GenericElement<int>
    {
        public int Id { get; set; }
        public string BoneId { get; set; }
        public BeatAction.BeatType Type { get; set; }
        public float Param { get; set; }
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
    }

    public class ChoreographyBeatsDataCollection : GenericTable<int, ChoreographyBeatData> { }
}
