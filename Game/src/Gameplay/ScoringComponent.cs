/*
 * Tracks per-player scores and a run of scored notes during a match, driven by events from the
 * level's GameplayManagerComponent. OnStart subscribes four handlers and OnStop removes them. A
 * gameplay start clears scores and streak, and each beat result updates the streak and adds points
 * through AddScore, which raises ScoreChanged. When gameplay ends, the profile's score is saved,
 * the better of it and the stage's stored best is posted, victory histories are updated, and
 * per-type and per-judgement totals for the human-side player go out as an analytics event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Analytics;
using Game.Graphics;
using Game.Player;
using Game.Town;
using Ixtarex.Engine;

namespace Game.Gameplay
{
    /// <summary>
	/// Keeps track of the player score
    /// </summary>
    [Component("Game/Scoring", true)]
    public class ScoringComponent : Component
    {
        /// <summary>
        /// Score per player
        /// </summary>
        public Dictionary<string, int> ScoreByPlayer { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// Cached in OnStart; read at game end to pick the reported player on a draw.
        /// </summary>
        private GameplayManagerComponent gameplayManager;

        /// <summary>
        /// Consecutive valid scoring results; reset by invalid results, character switches and
        /// gameplay start, and sent as Notes in ScoreChanged.
        /// </summary>
        private int currentNotesStreak = 0;
        public int NotesStreak { get { return currentNotesStreak; } }

        /// <summary>
        /// A public delegate field; AddScore invokes it after every change, so handlers see the
        /// updated total.
        /// </summary>
        public EventHandler<ScoreChangedEventArgs> ScoreChanged;

        #region Scene Behavior
        public override void OnStart()
        {
            base.OnStart();


            // With no manager in the level components no handler is attached, and scores change
            // only through direct AddScore calls.
            gameplayManager = World.LevelComponents.GetComponent<GameplayManagerComponent>();
            if(gameplayManager != null)
            {
                gameplayManager.OnBeatActionUpdated += Gameplay_OnBeatActionUpdated;
                gameplayManager.OnCharacterSwitched += Gameplay_OnCharacterSwitched;
                gameplayManager.OnGameplayEnded += GameplayManager_OnGameplayEnded;
                gameplayManager.OnGameplayStarted += GameplayManager_OnGameplayStarted;
            }
        }

        public override void OnStop()
        {
            base.OnStop();
       
            // Looks the manager up again instead of using the cached field; handlers are removed
            // only if this lookup finds one.
            var gameplayManager = World.LevelComponents.GetComponent<GameplayManagerComponent>();
            if (gameplayManager != null)
            {
                gameplayManager.OnBeatActionUpdated -= Gameplay_OnBeatActionUpdated;
                gameplayManager.OnCharacterSwitched -= Gameplay_OnCharacterSwitched;
                gameplayManager.OnGameplayEnded -= GameplayManager_OnGameplayEnded;
                gameplayManager.OnGameplayStarted -= GameplayManager_OnGameplayStarted;
            }
        }


        private void GameplayManager_OnGameplayStarted(object sender, EventArgs e)
        {
            // A new dictionary rather than a cleared one, so any reference held to the old
            // ScoreByPlayer keeps the last match's scores.
            ScoreByPlayer = new Dictionary<string, int>();
            currentNotesStreak = 0;
        }
        #endregion

        #region Score Handlers

        /// <summary>
        /// A valid result with positive score extends the streak, a valid zero-score result leaves
        /// it, an invalid one resets it; points are added whenever the score is positive, even if
        /// invalid. Example: streak 3 and an invalid result scoring 50 give streak 0 and +50. The
        /// streak changes before AddScore, so ScoreChanged carries the new value. Null results are
        /// ignored.
        /// </summary>
        private void Gameplay_OnBeatActionUpdated(object sender, BeatActionGameplayEventArgs e)
        {
            BeatActionResult result = e.BeatActionEvent.Result;
            if (result != null)
            {
                if (result.IsValid)
                {
                    if (result.Score > 0) currentNotesStreak++;
                }
                else
                {
                    currentNotesStreak = 0;
                }
                if (result.Score > 0) AddScore(e.Player.Id, result.Score);
            }
        }

        /// <summary>
        /// Switching characters breaks the streak but keeps accumulated scores.
        /// </summary>
        public void Gameplay_OnCharacterSwitched(object sender, CharacterSwitchEventArgs e)
        {
            currentNotesStreak = 0;
        }

        /// <summary>
        /// Does nothing unless both the stage list and the profile are found; the saved score is
        /// the one stored under the profile's FedId.
        /// </summary>
        private void GameplayManager_OnGameplayEnded(object sender, GameplayEndedEventArgs e)
        {
            var stageListComponents = World.SceneComponents.GetComponent<StageListComponent>();
            var charactersComponents = World.SceneComponents.GetComponent<CharactersComponent>();
            var profileComponent = World.GetProfileComponent();

            if(stageListComponents != null && profileComponent != null)
            { 
                int newScore = GetScore(profileComponent.FedId);

                // The result saved with the score comes from GetGameResult, matching the winner's
                // Id against FedId.
                profileComponent.SetScore(stageListComponents.CurrentStageId, stageListComponents.CurrentMusicId, newScore, GetGameResult(profileComponent.FedId, e));

                // Posts the higher of the stage's stored best and this score: best 1200 with new
                // 1500 posts 1500, while a lower new score reposts 1200.
                var StageBestScore = stageListComponents.GetCurrentStageBestScore(profileComponent.FedId);
                StageBestScore = StageBestScore > newScore ? StageBestScore : newScore;
                
                profileComponent.PostScore(stageListComponents.CurrentStageId, StageBestScore);

                // Records the outcome in the stage's per-song history and in the selected dancer's
                // history.
                float stageWinrate = profileComponent.StagesData[stageListComponents.CurrentStageId].UpdateVictoryHistory(stageListComponents.CurrentMusicId, e);
                float dancerWinrate = profileComponent.UpdateDancerVictoryHistory(charactersComponents.SelectedCharacterId, e);

                int songWins = profileComponent.StagesData[stageListComponents.CurrentStageId].GetSongWins(stageListComponents.CurrentMusicId);
                int songLosses = profileComponent.StagesData[stageListComponents.CurrentStageId].GetSongLosses(stageListComponents.CurrentMusicId);
            
                // Analytics describe the human-side player: the manager's Player on a draw,
                // otherwise whichever of winner or loser has IsPlayer set.
                Player targetPlayer = e.IsDraw ? gameplayManager.Player : e.Winner.IsPlayer ? e.Winner : e.Loser;

                var targetInputData = targetPlayer.PlayerInputData;
                var targetActionData = targetPlayer.PlayerActionData;

                // Overall per-judgement totals, then per beat type (swipe, hold, hit), plus stage,
                // song, characters and match id; playerWonDuel is false whenever Winner is null.
                var endDuelEvent = new Dictionary<string, object>
                {
                    { "missedTotal", targetInputData[BeatActionResult.ResultType.MISS].TotalResult },
                { "badTotal", targetInputData[BeatActionResult.ResultType.BAD].TotalResult },
                { "goodTotal", targetInputData[BeatActionResult.ResultType.GOOD].TotalResult },
                { "greatTotal", targetInputData[BeatActionResult.ResultType.GREAT].TotalResult },
                { "perfectTotal", targetInputData[BeatActionResult.ResultType.PERFECT].TotalResult },
                { "beatsTotal", targetPlayer.TotalBeats },

                { "swipeMissTotal", targetActionData[BeatAction.BeatType.SWIPE].ResultTotals[BeatActionResult.ResultType.MISS] },
                { "swipeBadTotal", targetActionData[BeatAction.BeatType.SWIPE].ResultTotals[BeatActionResult.ResultType.BAD] },
                { "swipeGoodTotal", targetActionData[BeatAction.BeatType.SWIPE].ResultTotals[BeatActionResult.ResultType.GOOD] },
                { "swipeGreatTotal", targetActionData[BeatAction.BeatType.SWIPE].ResultTotals[BeatActionResult.ResultType.GREAT] },
                { "swipePerfectTotal", targetActionData[BeatAction.BeatType.SWIPE].ResultTotals[BeatActionResult.ResultType.PERFECT] },
                { "swipeTotal", targetActionData[BeatAction.BeatType.SWIPE].TotalActions },

                { "holdMissTotal", targetActionData[BeatAction.BeatType.HOLD].ResultTotals[BeatActionResult.ResultType.MISS] },
                { "holdBadTotal", targetActionData[BeatAction.BeatType.HOLD].ResultTotals[BeatActionResult.ResultType.BAD] },
                { "holdGoodTotal", targetActionData[BeatAction.BeatType.HOLD].ResultTotals[BeatActionResult.ResultType.GOOD] },
                { "holdGreatTotal", targetActionData[BeatAction.BeatType.HOLD].ResultTotals[BeatActionResult.ResultType.GREAT] },
                { "holdPerfectTotal", targetActionData[BeatAction.BeatType.HOLD].ResultTotals[BeatActionResult.ResultType.PERFECT] },
                { "holdTotal", targetActionData[BeatAction.BeatType.HOLD].TotalActions },

                { "hitMissTotal", targetActionData[BeatAction.BeatType.HIT].ResultTotals[BeatActionResult.ResultType.MISS] },
                { "hitBadTotal", targetActionData[BeatAction.BeatType.HIT].ResultTotals[BeatActionResult.ResultType.BAD] },
                { "hitGoodTotal", targetActionData[BeatAction.BeatType.HIT].ResultTotals[BeatActionResult.ResultType.GOOD] },
                { "hitGreatTotal", targetActionData[BeatAction.BeatType.HIT].ResultTotals[BeatActionResult.ResultType.GREAT] },
                { "hitPerfectTotal", targetActionData[BeatAction.BeatType.HIT].ResultTotals[BeatActionResult.ResultType.PERFECT] },
                { "hitTotal", targetActionData[BeatAction.BeatType.HIT].TotalActions },
                    { "venueID", stageListComponents.CurrentStageId },
                    { "songID", stageListComponents.CurrentMusicId },
                    { "playerCharacterID", charactersComponents.SelectedCharacterId },
                    { "opponentCharacterID", charactersComponents.NextOpponentId },
                    { "playerWonDuel", e.Winner?.IsPlayer == true },
                    { "matchID", GameplayDuelManagerComponent.MatchID }
                };
                GameTrackingComponent.TrackEvent("endDuel", endDuelEvent);
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Missing ids start at 0: on an empty map AddScore("a", 100) stores 100 and a second
        /// AddScore("a", 40) gives 140. Negative values are accepted and lower the total.
        /// </summary>
        public void AddScore(string id, int value)
        {
            if (!ScoreByPlayer.ContainsKey(id))
            {
                ScoreByPlayer[id] = 0;
            }

            ScoreByPlayer[id] += value;

            ScoreChanged?.Invoke(this, new ScoreChangedEventArgs(ScoreByPlayer[id], NotesStreak, id));
        }


        /// <summary>
        /// Unknown ids score 0 instead of throwing.
        /// </summary>
        public int GetScore(string id)
        {
            if(!ScoreByPlayer.ContainsKey(id))
            {
                return 0;
            }

            return ScoreByPlayer[id];
        }

        /// <summary>
        /// A draw is checked first; otherwise only an exact Id match with the winner counts as WIN.
        /// </summary>
        public GameResult GetGameResult(string playerId, GameplayEndedEventArgs e)
        {
            if (e.IsDraw) return GameResult.DRAW;
            return e.Winner.Id == playerId ? GameResult.WIN : GameResult.LOSE;
        }

        public GameResult GetGameResultByScore(string playerId)
        {
            int score = GetScore(playerId);
            // With no other entry FirstOrDefault yields a default pair, so the rival counts as 0;
            // with several others, the first in enumeration order is used.
            int rivalScore = ScoreByPlayer.Where(x => x.Key != playerId).FirstOrDefault().Value;

            // Example: 900 against 700 gives 200 and WIN; 0 against no rival gives 0 and DRAW.
            int result = score - rivalScore;

            if (result < 0)
            {
                return GameResult.LOSE;
            }

            if (result > 0)
            {
                return GameResult.WIN;
            }


            return GameResult.DRAW;
        }
        #endregion
    }
}
