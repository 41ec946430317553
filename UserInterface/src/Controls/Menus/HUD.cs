/*
 * Runs the in-game HUD layer, which holds a combo counter, a player-turn banner and the players'
 * status bars. It starts itself when it is added to the stage after the sequencer has started, and
 * stops itself whenever it is removed. While active, it listens to the gameplay manager and
 * scoring component for beat, score and character-switch events. Each character switch replays a
 * fade-and-scale banner that names whose turn it is. It also hands itself to the beat feedback
 * component as the display object that feedback is drawn on.
 */
using System;
using Ixtarex.Engine.UI.FlashDesigner.Display;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Designer;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Animation.Plugin;
using Ixtarex.UILib.Controls.Buttons;
using Ixtarex.UILib.Controls.Containers;
using Ixtarex.UILib.Controls.Dialogs;
using Ixtarex.UILib.Controls.Core;
using UserInterface.GameExtensions;
using UserInterface.Controls.Overlays.HUD;
using UserInterface.Controls.Buttons.Base;
using UserInterface.Controls.Buttons;
using Game.Gameplay;


namespace UserInterface.Controls.Menus
{
    [UIDesignerAttribute("D:\\Jenkins\\workspace\\DanceOff_release\\based553\\UserInterface\\Controls\\Menus\\HUD.cs", "", 21)]
    [UIAssetAttribute("./Menus/Templates/HUD.ui")]
    public class HUD : UILayer
    {
        #region Desginer Variables
        ComboCounter ComboCounter;
        BaseSprite PlayerTurn;
        PlayersStatusBars PlayersStatusBars;
        #endregion

        /// <summary>
        /// Each component accessor below fetches its component through GetComponent, with the
        /// backing field passed by ref.
        /// </summary>
        ScoringComponent scoring;
        ScoringComponent Scoring => (this as DisplayObject).GetComponent(ref scoring);

        global::Game.Gameplay.Components.BeatFeedback.BeatFeedbackComponent beatFeedbackComponent;
        global::Game.Gameplay.Components.BeatFeedback.BeatFeedbackComponent BeatFeedbackComponent => (this as DisplayObject).GetComponent(ref beatFeedbackComponent);

        SequencerComponent sequencer;
        SequencerComponent Sequencer => (this as DisplayObject).GetComponent(ref sequencer);

        GameplayManagerComponent gameplayManager;
        GameplayManagerComponent GameplayManager => (this as DisplayObject).GetComponent(ref gameplayManager);

        /// <summary>
        /// Gate for every combo-counter update in the handlers below; while it is false, the
        /// counter stays hidden at zero as OnStart left it.
        /// </summary>
        bool enableComboCounter = false;

        #region Init Methods
        public HUD()
        {
        }

        
        /// <summary>
        /// Resets the widgets to their starting state and then plays the first turn banner;
        /// AddListeners runs first so that events raised from here on reach the handlers.
        /// </summary>
        public void OnStart()
        {
            AddListeners();
            PlayerTurn.Visible = false;
            Visible = true;
            ComboCounter.ComboCount = 0;
            ComboCounter.Hide();
            ComboCounter.Visible = false;
            PlayersStatusBars.Start();
            ShowPlayerTurn();
        }

        public void OnEnd()
        {
            RemoveListeners();
            Visible = false;
            PlayersStatusBars.End();
        }

        /// <summary>
        /// If the sequencer has not started yet, nothing is initialised here, so OnStart must then
        /// be called from elsewhere.
        /// </summary>
        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            if (GameplayManager?.IsSequencerStarted ?? false)
            {
                OnStart();
            }
        }

        /// <summary>
        /// OnEnd runs on every removal, even when OnStart never ran; RemoveListeners null-checks
        /// each component so that this does not throw.
        /// </summary>
        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            OnEnd();
        }

        /// <summary>
        /// Each event is unsubscribed before it is subscribed, so repeated OnStart calls still
        /// leave one handler per event. GameplayManager is dereferenced without a null check and
        /// must exist.
        /// </summary>
        void AddListeners()
        {
            GameplayManager.OnBeatActionUpdated -= OnBeatActionUpdated;
            GameplayManager.OnBeatActionUpdated += OnBeatActionUpdated;

            if (Scoring != null)
            {
                Scoring.ScoreChanged -= OnScoreUpdate;
                Scoring.ScoreChanged += OnScoreUpdate;
            }

            if (BeatFeedbackComponent != null)
            {
                // A plain delegate assignment replaces any previous requester; RemoveListeners
                // clears it again.
                BeatFeedbackComponent.HUDRequest = OnHUDRequest;
            }

            GameplayManager.OnCharacterSwitched -= OnCharacterSwitch;
            GameplayManager.OnCharacterSwitched += OnCharacterSwitch;

            
        }

        void RemoveListeners()
        {
            if (GameplayManager != null)
            {
                GameplayManager.OnBeatActionUpdated -= OnBeatActionUpdated;
                GameplayManager.OnCharacterSwitched -= OnCharacterSwitch;
            }

            if (Scoring != null)
            {
                Scoring.ScoreChanged -= OnScoreUpdate;
            }

            if (BeatFeedbackComponent != null)
            {
                BeatFeedbackComponent.HUDRequest = null;
            }
        }

        public override void UpdateLayout()
        {
            base.UpdateLayout();
            // Puts the pivot at the centre of the local viewport; for example, X=0, Y=0, 1920x1080
            // gives a pivot of (960, 540), so scaling happens around the middle of the screen.
            Pivot = new Ixtarex.Engine.Vector2(LocalViewport.X + LocalViewport.Width * 0.5f, LocalViewport.Y + LocalViewport.Height * 0.5f);
        }

        #endregion

        void OnScoreUpdate(object sender, ScoreChangedEventArgs e)
        {
            if (enableComboCounter)
            {
                ComboCounter.ComboCount = e.NotesStreak;
            }
        }

        void OnBeatActionUpdated(object sender, BeatActionGameplayEventArgs e)
        {
            // The streak is read from Scoring only once the beat action has finished.
            if (e.BeatActionEvent.Action.IsFinished && enableComboCounter)
            {
                ComboCounter.ComboCount = Scoring.NotesStreak;
            }
        }

        /// <summary>
        /// A NONE result creates no overlay; otherwise the box is added as a child only when its
        /// own ShowResult accepts the type.
        /// </summary>
        void ShowResult(global::Game.Gameplay.BeatActionResult result)
        {
            if (result.Type != global::Game.Gameplay.BeatActionResult.ResultType.NONE)
            {
                var box = Create<global::UserInterface.Controls.Overlays.HUD.BeatActionResult>();

                if (box.ShowResult(result.Type))
                    AddChild(box);
            }
        }


        void ShowPlayerTurn()
        {
            var currentPlayer = GameplayManager.CurrentPlayer;
            // The banner says "GET READY!" on the human player's turn; otherwise it shows the
            // opponent's name followed by "'S TURN".
            string msg = currentPlayer.IsPlayer ? "GET READY!" : this.GetPlayerName(this.GetOpponent()) + "'S TURN";

            var t = (PlayerTurn.GetChildByName("TextField") as Textfield);
            t.Text = msg;

            PlayerTurn.Visible = true;
            // The banner starts transparent at 90% width and tweens to full width and opacity over
            // 500 with a quintic ease-out, then chains into HidePlayerTurn.
            PlayerTurn.Alpha = 0;
            PlayerTurn.ScaleX = 0.9f;
            var delay = 500f;

            AutoAlphaPlugin.Activate();

            Tween.To(PlayerTurn, delay, new TweenProperties() { Ease = Quintic.EaseOut, OnComplete = HidePlayerTurn }, new { scaleX = 1f, alpha = 1f });
        }

        void HidePlayerTurn(object obj)
        {
            // Waits 50 after the intro ends, then fades the banner out over 1000; Visible is left
            // true and only alpha drops.
            Tween.To(PlayerTurn, 1000, new TweenProperties() { Ease = Quintic.EaseIn, Delay = 50f }, new { alpha = 0f });
        }
        

        


        void OnCharacterSwitch(object sender, CharacterSwitchEventArgs e)
        {
            if (enableComboCounter)
            {
                ComboCounter.Hide();
            }

            ShowPlayerTurn();
        }

        /// <summary>
        /// Given to the beat feedback component as its HUD request delegate, so the component can
        /// reach this layer.
        /// </summary>
        DisplayObject OnHUDRequest()
        {
            return this;
        }
    }
}
