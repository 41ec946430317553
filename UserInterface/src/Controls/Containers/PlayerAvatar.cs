/*
 * Shows a player's picture and frame by setting the paths of two child image sprites that are
 * found by name. SetData points the avatar image at the player's picture. SetFrame saves the frame
 * path that is in place on its first call, so that "default" can bring it back later.
 */
namespace UserInterface.Controls.Containers
{
    using Game.Gameplay;
    using GameExtensions;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Sprites;

    /// <summary>
    /// A player's picture in a frame. SetFrame takes an image path, or "default" for the frame the
    /// template gave.
    /// </summary>
    public class PlayerAvatar : ContainerControl
    {
        private string defaultFramePath = null;

        /// <summary>
        /// Looked up by name on every access. It is null when the child is missing or is not an
        /// ImageSprite, which is why both setters check it first.
        /// </summary>
        public ImageSprite AvatarImage => GetChildByName("AvatarImage") as ImageSprite;

        public ImageSprite FrameImage => GetChildByName("FrameImage") as ImageSprite;

        public PlayerAvatar()
            : base()
        {
        }

        public void SetData(Player player)
        {
            if (AvatarImage != null)
            {
                AvatarImage.Path = this.GetPlayerAvatar(player);
            }
        }

        public void SetFrame(string frame)
        {
            if (FrameImage == null)
            {
                return;
            }

            // A missing path is saved as "", so the first path is not read again, and "default"
            // then sets "" rather than null.
            if (defaultFramePath == null)
            {
                defaultFramePath = FrameImage.Path ?? "";
            }

            FrameImage.Path = frame == "default" ? defaultFramePath : frame;
        }
    }
}
