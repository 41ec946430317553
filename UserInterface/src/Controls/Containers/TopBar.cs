/*
 * Runs the top bar, which stays invisible until the local player's profile is loaded and then
 * fades in showing that profile's trophy count. Being added to the stage sets alpha to 0 and
 * starts an asynchronous wait for the profile component, cancelled by either the level token or
 * removal from the stage. When the wait completes the bar redraws, tweens to full alpha over 1000
 * ms and follows profile stage-data updates. The added and removed handlers swap each other in, so
 * only one is attached at a time and the cycle repeats on each re-add.
 */
using System;

namespace UserInterface.Controls.Containers
{
    using System.Threading;
    using System.Threading.Tasks;
    using Game;
    using Game.Player;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Layout;
    using Ixtarex.Engine.UI.Sprites;
    using Ixtarex.Engine.UI.Animation;
    using Ixtarex.Engine.UI.Animation.Easing;
    using Ixtarex.OnlinePlatform;
    using Ixtarex.Util;

    [UIAsset("./Menus/Templates/Controls/Containers/TopBar.ui")]
    public class TopBar : ContainerControl
    {
        private NineSliceSprite BackgroundSprite;
        private ContainerControl TrophiesCount;

        public bool IsShown { get; set; } = true;

        /// <summary>
        /// Set only while WaitProfile is running, so removal from the stage can cancel that wait;
        /// null otherwise.
        /// </summary>
        protected CancellationTokenSource cancellationTokenSource = null;

        public TopBar() : base()
        {
            AddedToStage += OnAddedToStage;
        }

        private async Task WaitProfile()
        {
            // Wait for profile data to become available.
            try
            {
                // The linked source is cancelled either by the level token or by
                // OnRemovedFromStage, and is disposed when the block ends.
                using (cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(Stage.World.LevelCancellationToken))
                {
                    await Stage.World.GetProfileManager().GetUserComponentAsync<PlayerProfileComponent>(cancellationTokenSource.Token);

                    // Covers removal that happens after the profile arrived but before this
                    // resumed, so a detached bar is not redrawn or subscribed.
                    cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    StopLoading(updateAndAnimate: true);
                }
            }
            finally
            {
                // Cleared even on cancellation, so a later removal does not cancel the disposed
                // source.
                cancellationTokenSource = null;
            }
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            AddedToStage -= OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;

            StartLoading();
            WaitProfile().FireAndForgetTask();
            // Draws the current state at once; alpha is still 0, so nothing shows until the fade.
            Update();
        }

        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            RemovedFromStage -= OnRemovedFromStage;
            AddedToStage += OnAddedToStage;

            cancellationTokenSource?.Cancel();

            // Update() uses some profile stats and when the profile gets updated it will try to update this
            // topbar which is no longer in stage therefore this will cause a nullpointerexception.
            //
            // this will solve that.
            var profileComponent = Stage?.World?.GetProfileComponent();
            if (profileComponent != null)
            {
                profileComponent.OnStageDataUpdated -= OnStageDataUpdated;
            }

            StopLoading();
        }

        private void StartLoading()
        {
            Alpha = 0;
        }

        private void StopLoading(bool updateAndAnimate = false)
        {
            // Play show animation when loaded
            if (Stage == null) updateAndAnimate = false;
            // Animating and subscribing need a stage, so a call after removal skips both.
            if (updateAndAnimate)
            {
                Update();

                Tween.To(
                    target: this,
                    duration: 1000,
                    properties: new TweenProperties()
                    {
                        Ease = Easing.Quintic.EaseOut
                    },
                    toValues: new { Alpha = 1 });

                var profileComponent = Stage?.World?.GetProfileComponent();
                if (profileComponent != null)
                {
                    // Removing first keeps a single subscription if this runs more than once.
                    profileComponent.OnStageDataUpdated -= OnStageDataUpdated;
                    profileComponent.OnStageDataUpdated += OnStageDataUpdated;
                }
            }
        }

        private void OnStageDataUpdated(object sender, PlayerProfileComponent.StageChangedEventArgs e) => Update();

        public void Update()
        {
            // Update trophy count.
            if ((Stage?.World?.GetProfileManager() as PlayerProfileManagerComponent)?.GetProfileGameObject(Credential.Me) != null)
            {
                // The trophy text is only set when the Count child supports localized text.
                if (TrophiesCount.GetChildByName("Count") is Ixtarex.Engine.UI.Flash.Text.ILocalized count)
                {
                    // Pads to two digits, so 4 trophies show as "04"; "00" is used when the
                    // profile component is missing.
                    count.Text = Stage?.World?.GetProfileComponent(Credential.Me)?.Trophies.ToString("00") ?? "00";
                }
            }

            // Redraw main icons
            if (Stage != null && (TrophiesCount?.NumChildren ?? 0) > 0)
            {
                // Centres the count and trophy icon side by side above the container, 20 apart.
                new[] { TrophiesCount.GetChildByName("Count"), TrophiesCount.GetChildByName("TrophyIcon") }.Distribute(TrophiesCount.GetAlignmentBounds(), VerticalAnchor.OUTSIDE_TOP, 0f, false, HorizontalAnchor.Center, 20f, false);
            }
        }

        public override void Show()
        {
            // IsShown and Visible are kept in step with the base show so other code can test
            // IsShown.
            base.Show();

            IsShown = true;
            Visible = true;
        }

        public override void Hide()
        {
            base.Hide();

            IsShown = false;
            Visible = false;
        }

        private void InitializeEvents()
        {
        }
    }
}
