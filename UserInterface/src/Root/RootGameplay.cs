/*
 * Builds the in-game UI root, a stack of layers for the debug grid, HUD, gameplay, menus and
 * popups, and ties it to the gameplay manager's life cycle. When added to the stage it either
 * starts at once or waits for play mode or the manager's ready event. Start then hooks the started
 * and ended events and starts the manager if the sequencer has not begun. A started game shows the
 * HUD and an optional background video. An ended game pushes a ResultScreen whose restart and exit
 * events lead to Restart or to the main menu, while the back button pops menus or asks to forfeit.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Media;
using Game.Gameplay.Components.Menus;
using Game.Gameplay;
using System;
using UserInterface.Controls.Menus;
using UserInterface.Controls.Menus.Debug;
using UserInterface.Controls.Menus.Popups;
using UserInterface.Controls.Menus.Popups.Content;
using UserInterface.GameExtensions;
using UserInterface.Root.Layers;
using UserInterface.Services;

namespace UserInterface.Root
{
    public class RootGameplay : Ixtarex.UILib.Controls.Containers.UIRoot
    {
        #region Private fields

        private Game.Gameplay.SequencerComponent sequencerComponent;
        /// <summary>
        /// Resolved through GetComponent with the backing field passed by reference; the result can
        /// be null, so every caller checks it.
        /// </summary>
        private Game.Gameplay.SequencerComponent SequencerComponent => this.GetComponent(ref sequencerComponent);

        private GameplayManagerComponent gameplayManager;
        private GameplayManagerComponent GameplayManager => this.GetComponent(ref gameplayManager);
        private PositionDebugDisplay debugDrawLayer;
        private HUD hud;

        private GameplayLayer gameplayLayer;

        private MenusLayer menusLayer;

        private PopupLayer popupLayer;

        private Video videoPlayer;

        /// <summary>
        /// Set while the forfeit prompt is open so further back presses do not open a second one;
        /// cleared once the prompt is answered.
        /// </summary>
        private bool isExitPromptShown = false;

        #endregion

        #region Public properties

        /// <summary>
        /// Falls back to None when no gameplay manager is found.
        /// </summary>
        public GameModeType GameMode => GameplayManager?.GameMode ?? GameModeType.None;
        #endregion

        #region Methods
        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            Name = "RootGameplay";

            // When the scene is in play mode and gameplay is already ready, start

            if (Stage.World.PlayMode == PlayMode.Playing && GameplayManager?.IsReady == true)
                Start();
            else
            {
                // Otherwise wait: a switch to play mode with a ready manager, or the manager's own
                // ready event, calls Start later, and Start's remove-then-add keeps the two paths
                // from hooking twice.
                Stage.World.PlayModeChanged += OnPlayModeChanged;

                if (GameplayManager != null)
                    GameplayManager.OnGameplayReady += GameplayManager_OnGameplayReady;
            }
        }

        private void GameplayManager_OnGameplayReady(object sender, EventArgs e)
        {
            Start();
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            Stage.World.PlayModeChanged -= OnPlayModeChanged;

            if (GameplayManager != null)
            {
                GameplayManager.OnGameplayReady -= GameplayManager_OnGameplayReady;
                GameplayManager.OnGameplayStarted -= GameplayManager_OnStartGame;
                GameplayManager.OnGameplayEnded -= GameplayManager_OnEndGame;
            }
            // A result screen still on the stack holds this root's handlers, so they are detached
            // here and cannot fire after removal.
            var resultScoreScreen = MenuStack.GetMenuByType<ResultScreen>();

            if (resultScoreScreen != null)
            {
                resultScoreScreen.Pop -= ResultScreen_Pop;
                resultScoreScreen.Restart -= OnRestart;
                resultScoreScreen.Exit -= OnExit;
            }
        }

        protected override void AddLayers()
        {
            base.AddLayers();

            // Layers are added in this order; the HUD stays hidden until a game starts, and the
            // grid follows the debug switch.
            debugDrawLayer = AddLayer<PositionDebugDisplay>();
            hud = AddLayer<HUD>();
            gameplayLayer = AddLayer<GameplayLayer>();
            menusLayer = AddLayer<MenusLayer>();
            popupLayer = AddLayer<PopupLayer>();

            hud.Visible = false;
            debugDrawLayer.Visible = DebugSwitches.DisplayViewportGrid;
        }

        /// <summary>
        /// Can be reached from several paths, such as stage add, play mode change and the ready
        /// event, so each handler is removed before being added, leaving exactly one subscription.
        /// </summary>
        public void Start()
        {
            if (GameplayManager != null)
            {
                // Listen to game started and ended events
                GameplayManager.OnGameplayStarted -= GameplayManager_OnStartGame;
                GameplayManager.OnGameplayEnded -= GameplayManager_OnEndGame;


                GameplayManager.OnGameplayStarted += GameplayManager_OnStartGame;
                GameplayManager.OnGameplayEnded += GameplayManager_OnEndGame;

                // Start gameplay when a sequencer exists and has not started yet

                if (SequencerComponent != null && !SequencerComponent.SequencerStarted)
                    GameplayManager?.Start();
            }
        }
        #endregion

        #region Event Delegates
        private void OnPlayModeChanged(object sender, PlayModeChangedEventArgs e)
        {
            // Starts only when the manager is also ready; otherwise the ready event hooked in
            // OnAddedToStage calls Start later.
            if (e.PlayMode == PlayMode.Playing && GameplayManager?.IsReady == true)
                Start();
        }

        private void GameplayManager_OnStartGame(object sender, EventArgs e)
        {
            // Start HUD

            hud.OnStart();


            // A player left from an earlier start is removed before a new one may be made, so
            // restarts never stack two videos.
            if (videoPlayer != null)
                RemoveChild(videoPlayer);

            if (DebugSwitches.ShowWellerexGameplayVideo)
            {
                videoPlayer = new Video();
                // Inserted at index 0, the bottom of this root's children in display-list order,
                // beneath the layers added earlier.
                AddChildAt(videoPlayer, 0);

                StartVideo();
            }

            // Re-read on every start, so a changed switch applies without rebuilding the layers.
            debugDrawLayer.Visible = DebugSwitches.DisplayViewportGrid;
        }


        private void StartVideo(object param = null)
        {
            videoPlayer.Path = "./Videos/Gameplay_PortraitMode.ogg";
            // Sized and placed to cover the local viewport.
            videoPlayer.Width = LocalViewport.Width;
            videoPlayer.Height = LocalViewport.Height;
            videoPlayer.X = LocalViewport.X;
            videoPlayer.Y = LocalViewport.Y;

            videoPlayer.Seek(-46);
            videoPlayer.Resume();
        }

        private void GameplayManager_OnEndGame(object sender, Game.Gameplay.GameplayEndedEventArgs e)
        {
            // End HUD

            hud.OnEnd();

            // End Gameplay
            var resultScoreScreen = MenuStack?.Push(typeof(ResultScreen), new object[] { e }) as ResultScreen;

            // These hooks are undone in ResultScreen_Pop, or in OnRemovedFromStage if the root
            // leaves the stage while the screen is still stacked.
            resultScoreScreen.Pop += ResultScreen_Pop;
            resultScoreScreen.Restart += OnRestart;
            resultScoreScreen.Exit += OnExit;
        }

        /// <summary>
        /// Mirrors Start, hooking the handlers again, but asks the manager to Restart rather than
        /// Start.
        /// </summary>
        private void OnRestart(object sender, EventArgs e)
        {
            if (GameplayManager != null)
            {
                // Listen to game started and ended events
                GameplayManager.OnGameplayStarted -= GameplayManager_OnStartGame;
                GameplayManager.OnGameplayEnded -= GameplayManager_OnEndGame;

                GameplayManager.OnGameplayStarted += GameplayManager_OnStartGame;
                GameplayManager.OnGameplayEnded += GameplayManager_OnEndGame;

                // Restart gameplay when a sequencer exists and has not started yet

                if (SequencerComponent != null && !SequencerComponent.SequencerStarted)
                    GameplayManager?.Restart();
            }
        }

        private void OnExit(object sender, EventArgs e)
        {
            ExitGameplay();
        }

        public void ExitGameplay()
        {
            // Both steps are null-conditional: music is stopped through the level's
            // GameplayVssManagerComponent, then the main menu is opened, and a missing component
            // simply skips its step.
            this.Stage?.World.LevelComponents.GetComponent<Game.Gameplay.GameplayVssManagerComponent>()?.StopMusic();
            this.GetComponent<MainSWFComponent>()?.GoToMainMenu(Game.Gameplay.Components.Menus.MenuLevel.MenuName.Main);
        }

        /// <summary>
        /// Returns true when the press was handled. Example: with two menus stacked, a press pops
        /// one; with one menu, the first press opens the forfeit prompt, and a second press while
        /// it is open returns false and falls through.
        /// </summary>
        protected override bool OnBackButton()
        {
            if (MenuStack.Count > 1)
            {
                MenuStack.Pop();
                return true;
            }
            else if (!isExitPromptShown)
            {
                isExitPromptShown = true;

                this.Confirm("Forfeit battle?", OnConfirmExit, "YES", "NO");
                return true;
            }

            return false;
        }

        private void OnConfirmExit(object sender, Prompt.PromptEventArgs e)
        {
            // Cleared whatever the answer, and the handler is detached from this prompt so it runs
            // only once.
            isExitPromptShown = false;

            (sender as Prompt).Confirm -= OnConfirmExit;

            if (e.Confirmed)
            {
                // A forfeit during the battle ends it as a loss, as the Lose cheat does, and the
                // menus come back once that result is recorded; with no battle running it leaves.
                if (GameplayManager?.IsSequencerStarted == true)
                {
                    // Swapping the handler means the loss raised by VerbLose pushes no result
                    // screen and goes to ExitGameplay instead.
                    GameplayManager.OnGameplayEnded -= GameplayManager_OnEndGame;
                    GameplayManager.OnGameplayEnded += GameplayManager_OnForfeitEnded;
                    GameplayManager.VerbLose();
                }
                else
                    ExitGameplay();
            }
        }

        private void GameplayManager_OnForfeitEnded(object sender, Game.Gameplay.GameplayEndedEventArgs e)
        {
            // Detaches itself so it handles just this one forfeit; the normal end handler is
            // hooked again by the next Start or restart.
            GameplayManager.OnGameplayEnded -= GameplayManager_OnForfeitEnded;
            ExitGameplay();
        }

        private void ResultScreen_Pop(object sender, EventArgs e)
        {
            // The popped screen's three handlers are removed so it no longer reaches this root.
            var resultScoreScreen = sender as ResultScreen;

            resultScoreScreen.Pop -= ResultScreen_Pop;
            resultScoreScreen.Restart -= OnRestart;
            resultScoreScreen.Exit -= OnExit;
        }
        #endregion
    }
}
