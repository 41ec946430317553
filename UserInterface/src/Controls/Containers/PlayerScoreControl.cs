/*
 * Shows one player's end-of-round result: avatar, two-digit score, a win or out-of-stamina banner
 * and the trophy change. SetData fills the avatar and score from the attached ScoringComponent.
 * Setting HasWon then redraws the banner, backgrounds and trophy delta from the stored player.
 * HideScoreValue and DontCelebrateWinner later switch parts of that state back off.
 */
namespace UserInterface.Controls.Containers
{
    using Game;
    using Game.Gameplay;
    using GameExtensions;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Controls.List;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Layout;
    using Ixtarex.Engine.UI.Sprites;


    [UIAsset("./Menus/Templates/Controls/Containers/PlayerScoreControl.ui")]
    public class PlayerScoreControl : ContainerControl, IListDataHandler<Player>
    {
        private Player player = null;

        private Sprite WinningAndGlowing;
        private PlayerAvatar PlayerAvatar;
        private ImageSprite StatusBackground;
        private ImageSprite ScoreBackground;
        private Textended PlayerScoreTextfield;
        private Textended TitleTextfield;
        private ImageSprite Star;
        private ImageSprite TrophiesDeltaBackground;
        private Textended TrophiesDeltaTextfield;
        private Sprite TrophyIcon;

        /// <summary>
        /// Every assignment redraws through UpdateState, which reads the stored player, so SetData
        /// must run before HasWon is set.
        /// </summary>
        public bool HasWon { get => hasWon; set { hasWon = value; UpdateState(); } }
        private bool hasWon = false;

        public PlayerScoreControl()
            : base()
        {
        }

        public void SetData(Player data)
        {
            player = data;

            PlayerAvatar.SetData(data);

            // Falls back to 0 when no ScoringComponent is attached; the "00" format pads, so 7
            // shows as "07" and 12 as "12".
            int playerScore = this.GetComponent<ScoringComponent>()?.GetScore(data.Id) ?? 0;
            PlayerScoreTextfield.Text = playerScore.ToString("00");
            Star.PositionRelativeTo(PlayerScoreTextfield, VerticalAnchor.OUTSIDE_TOP, 0f, false, HorizontalAnchor.Right, 0f, false);
        }

        public void SetData(object data) => SetData(data as Player);

        private void UpdateState()
        {
            // A player with zero or negative stamina counts as out, which shows the title and
            // status background even without a win.
            var scorePosted = player.Stamina <= 0;
            ScoreBackground.Visible = Star.Visible = PlayerScoreTextfield.Visible = true;
            ScoreBackground.Path = hasWon ? "./Menus/Textures/Atlas/Parts/ScoreBackgroundWin.png" : "./Menus/Textures/Atlas/Parts/ScoreBackgroundLose.png";

            TitleTextfield.HtmlText = hasWon ? "WINNER!" : "OUT OF STAMINA";

            WinningAndGlowing.Visible = hasWon;
            TitleTextfield.Visible = hasWon || scorePosted;

            PlayerAvatar.SetFrame(hasWon ? "./Menus/Textures/Atlas/Parts/PlayerAvatarBackgroundWin.png" : "default");
            StatusBackground.Path = hasWon ? "./Menus/Textures/Atlas/Parts/ScoreBackgroundWinBig.png" : "./Menus/Textures/Atlas/Parts/MenuResultStaminaOutBackground.png";
            StatusBackground.Visible = hasWon || scorePosted;

            var scoreDelta = player.Trophies;
            // Positive deltas get an explicit plus sign: 3 becomes "+3", while -2 and 0 show as
            // "-2" and "0".
            TrophiesDeltaTextfield.Text = (scoreDelta > 0 ? "+" : "") + scoreDelta;
            // Lays the delta text and trophy icon out above the delta background, centred with a
            // gap of 5.
            new DisplayObject[] { TrophiesDeltaTextfield, TrophyIcon }.Distribute(TrophiesDeltaBackground.GetAlignmentBounds(this), VerticalAnchor.OUTSIDE_TOP, 0f, false, HorizontalAnchor.Center, 5f, false);
        }

        internal void HideScoreValue()
        {
            // UpdateState makes these visible again, so a later HasWon assignment undoes this.
            ScoreBackground.Visible = Star.Visible = PlayerScoreTextfield.Visible = false;
            PlayerScoreTextfield.Text = "-";
        }

        internal void DontCelebrateWinner()
        {
            // Only a player with stamina left loses the title and status background; an
            // out-of-stamina player keeps them.
            if (player.Stamina > 0)
            {
                TitleTextfield.Visible = StatusBackground.Visible = false;
                ScoreBackground.Path = "./Menus/Textures/Atlas/Parts/ScoreBackgroundLose.png";
            }
        }

        private void InitializeEvents()
        {
        }

    }
}
