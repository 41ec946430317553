/*
 * A leaderboard row. SetData copies rank, score and name into text fields. IsMe switches the "YOU"
 * label, the avatar and the highlight background. Order matters: SetData overwrites the name, so
 * IsMe must be set after SetData for "YOU" to remain.
 */
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Display;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine;
using static Ixtarex.Engine.UI.Layout.LayoutExtensions;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Controls;
using static Ixtarex.OnlinePlatform.Leaderboard;
using UserInterface.Controls.Buttons.Base;
using Ixtarex.OnlinePlatform;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Controls.Buttons
{
    [UIAsset("./Menus/Templates/Controls/Buttons/LeaderboardEntry.ui")]
    public class LeaderboardEntry : BaseButton, IListDataHandler<Ixtarex.OnlinePlatform.Leaderboard.LeaderboardEntry>
    {
        /// <summary>
        /// Each of these properties looks up its child by name on every read. A missing child, or
        /// one of another type, gives null.
        /// </summary>
        public ImageSprite AvatarSprite => GetChildByName("AvatarSprite") as ImageSprite;
        public DisplayObject BackgroundSpriteMe => GetChildByName("BackgroundSpriteMe");
        public Textended RankField => GetChildByName("RankField") as Textended;
        public Textended ScoreField => GetChildByName("ScoreField") as Textended;
        public Textended PlayerNameField => GetChildByName("PlayerNameField") as Textended;

        public bool IsMe
        {
            get {
                return isMe;
            }
            // Every assignment reapplies the visuals, even when the value has not changed.
            set {
                isMe = value;
                UpdateIsMe();
            }
        }

        bool isMe = false;

        public LeaderboardEntry() : base()
        {
        }

        /// <summary>
        /// Only the text fields change here. The avatar and the highlight are handled by IsMe.
        /// </summary>
        public void SetData(Ixtarex.OnlinePlatform.Leaderboard.LeaderboardEntry data)
        {
            RankField.Text = data.Rank;
            ScoreField.Text = data.Score;
            PlayerNameField.Text = data.Name;

        }

        public void SetData(object data)
        {
            SetData(data as Ixtarex.OnlinePlatform.Leaderboard.LeaderboardEntry);
        }

        /// <summary>
        /// Setting this to false does not restore the player's name: "YOU" stays until SetData
        /// writes the name again. true loads AvatarDefault.png, and false loads AvatarGhost.png.
        /// </summary>
        private void UpdateIsMe()
        {
            if (isMe)
            {
                PlayerNameField.Text = "YOU";
            }
            AvatarSprite.Path = "./Menus/Textures/Loaded/" + (isMe ? "AvatarDefault.png" : "AvatarGhost.png");
            BackgroundSpriteMe.Visible = isMe;
        }
    }
}
