/*
 * Holds one match participant's id, character, dancer links and its running results. AddResult is
 * the single entry point for a judged beat. It updates the per-turn hit counts and score keyed by
 * CurrentTurn, the per-result and per-action analytics totals, and TotalBeats. The two analytics
 * dictionaries are built lazily on first read, seeded with the listed result and beat types. The
 * Calculate methods later turn their counts into percentages in place for DeltaDNA events.
 */
using System.Collections.Generic;
using System.Linq;
namespace Game.Gameplay
{
    public class Player
    {
        public string Id { get; set; }
        public bool IsPlayer { get; set; } = true;
        public int Index { get; set; }
        public bool Active { get; set; } = false;
        public GameplayCharacterComponent CharacterComponent { get; set; }
        public DancerInfo DancerInfo { get; set; }
        /// <summary>
        /// DancerData is null whenever DancerInfo is unset, rather than throwing.
        /// </summary>
        public DancerData DancerData => DancerInfo?.Specs;

        public Game.Player.PlayerProfileComponent Profile { get; set; }

        private string avatar;
        /// <summary>
        /// A null or empty avatar falls back to the ghost texture path, so readers never get an
        /// empty value.
        /// </summary>
        public string Avatar { get => !string.IsNullOrEmpty(avatar) ? avatar : "./Menus/Textures/Loaded/AvatarGhost.png"; set => avatar = value; }

        private string displayedName;
        /// <summary>
        /// The local player always shows "YOU", whatever name was set; others show their set name,
        /// or their Id when none was set, so a bot with no fake user name shows "bot".
        /// </summary>
        public string DisplayedName { get => IsPlayer ? "YOU" : !string.IsNullOrEmpty(displayedName) ? displayedName : Id; set => displayedName = value; }

        public float Stamina { get; set; }

        // STATS ----
        public Dictionary<BeatActionResult.ResultType, DeltaDNAInputData> PlayerInputData
        {
            get
            {
                // The map is created on first read and then reused; it has one entry for each of
                // the six listed result types, and each entry is given the four beat types.
                if(playerInputData==null) // Create it only when its being used
                {
                    BeatAction.BeatType[] act = { BeatAction.BeatType.HIT, BeatAction.BeatType.DRAG, BeatAction.BeatType.HOLD, BeatAction.BeatType.SWIPE };
                    playerInputData = new Dictionary<BeatActionResult.ResultType, DeltaDNAInputData>()
                    {
                        { BeatActionResult.ResultType.NONE, new DeltaDNAInputData(BeatActionResult.ResultType.NONE, act) },
                        { BeatActionResult.ResultType.MISS, new DeltaDNAInputData(BeatActionResult.ResultType.MISS, act) },
                        { BeatActionResult.ResultType.BAD, new DeltaDNAInputData(BeatActionResult.ResultType.BAD, act) },
                        { BeatActionResult.ResultType.GOOD, new DeltaDNAInputData(BeatActionResult.ResultType.GOOD, act) },
                        { BeatActionResult.ResultType.GREAT, new DeltaDNAInputData(BeatActionResult.ResultType.GREAT, act) },
                        { BeatActionResult.ResultType.PERFECT, new DeltaDNAInputData(BeatActionResult.ResultType.PERFECT, act) },
                    };
                }
                return playerInputData;
            }
        }
        public Dictionary<BeatAction.BeatType, DeltaDNAActionData> PlayerActionData
        {
            get
            {
                // The map is created lazily in the same way, with one entry per beat type, and
                // each entry is given the six result types.
                if (playerActionData == null) // Create it only when its being used
                {
                    BeatActionResult.ResultType[] beat = { BeatActionResult.ResultType.NONE, BeatActionResult.ResultType.MISS, BeatActionResult.ResultType.BAD, BeatActionResult.ResultType.GOOD, BeatActionResult.ResultType.GREAT, BeatActionResult.ResultType.PERFECT };
                    playerActionData = new Dictionary<BeatAction.BeatType, DeltaDNAActionData>()
                    {
                        { BeatAction.BeatType.HIT, new DeltaDNAActionData(BeatAction.BeatType.HIT, beat) },
                        { BeatAction.BeatType.HOLD, new DeltaDNAActionData(BeatAction.BeatType.HOLD, beat) },
                        { BeatAction.BeatType.SWIPE, new DeltaDNAActionData(BeatAction.BeatType.SWIPE, beat) },
                        { BeatAction.BeatType.DRAG, new DeltaDNAActionData(BeatAction.BeatType.DRAG, beat) },
                    };
                }
                return playerActionData;
            }
        }

        /// <summary>
        /// These backing fields stay null until their properties are read, so setting
        /// playerInputData back to null makes the next read start a fresh set of totals.
        /// </summary>
        private Dictionary<BeatActionResult.ResultType, DeltaDNAInputData> playerInputData = null;
        /// <summary>
        /// TotalBeats counts every AddResult call since the last reset and is the denominator for
        /// the per-result percentages.
        /// </summary>
        public float TotalBeats { get; private set; } = 0;
        private Dictionary<BeatAction.BeatType, DeltaDNAActionData> playerActionData = null;
        /// <summary>
        /// Amount of trophies this player has currently
        /// </summary>
        public int Trophies { get; set; } = 0;
        /// <summary>
        /// Dictionary of turn and hit results (We can use this to retrieve in which stage did the player track the most % of perfect hits, streaks, etc)
        /// </summary>
        public Dictionary<int, Dictionary<BeatActionResult.ResultType, int>> ResultsHitsCountByTurn { get; set; } = new Dictionary<int, Dictionary<BeatActionResult.ResultType, int>>();
        /// <summary>
        /// Dictionary of turn and score
        /// </summary>
        public Dictionary<int, int> ScoreByTurn { get; set; } = new Dictionary<int, int>();
        /// <summary>
        /// Current turn we are in ( Zero-Based Index )
        /// </summary>
        public int CurrentTurn { get; set; } = 0;


        public Player()
        {
        }

        public Player(string id)
        {
            Id = id;
        }

        /// <summary>
        /// Records one judged beat in every tally at once, so the counts, the analytics and the
        /// score stay in step. Entries for CurrentTurn are created on first use, so a caller only
        /// has to advance CurrentTurn between turns.
        /// </summary>
        public void AddResult(BeatActionResult resultType, BeatAction.BeatType actionType)
        {
            // Sanity check
            if (!ResultsHitsCountByTurn.ContainsKey(CurrentTurn))
            {
                ResultsHitsCountByTurn[CurrentTurn] = new Dictionary<BeatActionResult.ResultType, int>();
            }

            Dictionary<BeatActionResult.ResultType, int> resultDictionary = ResultsHitsCountByTurn[CurrentTurn]; // Shorthand

            //Add a counter
            if (!resultDictionary.ContainsKey(resultType.Type))
            {
                resultDictionary[resultType.Type] = 0;
            }
            // Increment results count
            resultDictionary[resultType.Type]++;

            // Input Data ---
            PlayerInputData[resultType.Type].TotalResult++;
            // A GOOD on a SWIPE, for example, adds one to GOOD's TotalResult and to its SWIPE
            // count, then below adds one to SWIPE's TotalActions and to its GOOD count.
            PlayerInputData[resultType.Type].ActionTotals[actionType]++;

            // Action Data ---
            PlayerActionData[actionType].TotalActions++;
            PlayerActionData[actionType].ResultTotals[resultType.Type]++;

            // BeatTotals
            TotalBeats++;


            // Sanity check		
            if (!ScoreByTurn.ContainsKey(CurrentTurn))
            {
                ScoreByTurn[CurrentTurn] = 0;
            }

            // The turn's score is the sum of the Score carried by each result recorded during that
            // turn.
            ScoreByTurn[CurrentTurn] += resultType.Score;
        }

        /// <summary>
        /// Calculate the averages for this player results. Its used for DeltaDNA Events
        /// </summary>
        /// <param name="clearTotals"></param>
        /// <returns></returns>
        public Dictionary<BeatActionResult.ResultType, DeltaDNAInputData> CalculateAverageInputResults(bool clearTotals = true)
        {
            Dictionary<BeatActionResult.ResultType, DeltaDNAInputData> copy = null;
            // With no beats recorded, the method returns null and leaves all totals untouched, so
            // it never divides by a zero TotalBeats.
            if (TotalBeats > 0)
            {
                List<BeatActionResult.ResultType> keys = PlayerInputData.Keys.ToList();
                foreach (BeatActionResult.ResultType k in keys)
                {
                    List<BeatAction.BeatType> actKeys = PlayerInputData[k].ActionTotals.Keys.ToList();
                    // Result types with no hits skip the inner division, so their action counts
                    // are never divided by zero; their TotalResult still becomes 0 percent below.
                    if (PlayerInputData[k].TotalResult > 0)
                    {
                        foreach (BeatAction.BeatType a in actKeys)
                        {
                            // Each action count is replaced by its share of that result's total,
                            // times 100.
                            PlayerInputData[k].ActionTotals[a] = (PlayerInputData[k].ActionTotals[a] / (PlayerInputData[k].TotalResult)) * 100;
                        }
                    }
                    // With 8 beats of which 4 were GOOD, GOOD's TotalResult becomes 4 / 8 * 100 =
                    // 50.
                    PlayerInputData[k].TotalResult = (PlayerInputData[k].TotalResult / TotalBeats) * 100;

                }
                // The returned map is the same object the percentages were written into.
                copy = PlayerInputData;
                // With clearTotals, the caller keeps the percentages while the next read of
                // PlayerInputData rebuilds zeroed counts; without it, the stored map keeps
                // percentages in place of counts.
                if (clearTotals)
                {
                    // Start a fresh set so the returned averages are kept intact
                    playerInputData = null;
                    TotalBeats = 0;
                }
            }
            return copy;
        }

        public Dictionary<BeatAction.BeatType, DeltaDNAActionData> CalculateAverageActionResults()
        {
            // The conversion happens in place and resets neither this map nor TotalBeats, so the
            // map holds percentages after the call; beat types with no actions keep their raw
            // counts.
            Dictionary<BeatAction.BeatType, DeltaDNAActionData> copy = PlayerActionData;
            List<BeatAction.BeatType> keys = PlayerActionData.Keys.ToList();
            foreach (BeatAction.BeatType k in keys)
            {
                if (PlayerActionData[k].TotalActions > 0)
                {
                    List<BeatActionResult.ResultType> resultKeys = PlayerActionData[k].ResultTotals.Keys.ToList();
                    foreach (BeatActionResult.ResultType r in resultKeys)
                    {
                        PlayerActionData[k].ResultTotals[r] = (PlayerActionData[k].ResultTotals[r] / (PlayerActionData[k].TotalActions)) * 100;
                    }
                }
            }
            return copy;
        }

        /// <summary>
        /// Zeroes the input counts and TotalBeats on the existing map, leaving PlayerActionData and
        /// the per-turn results untouched; reading PlayerInputData here creates the map if it was
        /// null.
        /// </summary>
        public void ClearPlayerInputData()
        {
            List<BeatActionResult.ResultType> keys = PlayerInputData.Keys.ToList();
            TotalBeats = 0;
            foreach (BeatActionResult.ResultType k in keys)
            {
                PlayerInputData[k].TotalResult = 0;
                List<BeatAction.BeatType> actKeys = PlayerInputData[k].ActionTotals.Keys.ToList();                
                foreach (BeatAction.BeatType a in actKeys)
                { 
                    PlayerInputData[k].ActionTotals[a] = 0;
                }
                
            }
        }

        // We can modify this function if we want to calculate a different range of turns (Example what did this player get in turns 3 to 10?)
        public int GetScoreByTurn(int turn = -1)
        {
            // Any negative turn, including the default -1, means the current turn; a turn with no
            // recorded results scores 0.
            if (turn < 0) turn = CurrentTurn;
            return ScoreByTurn.ContainsKey(turn) ? ScoreByTurn[turn] : 0;
        }
    }
}
