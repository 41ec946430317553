using Ixtarex.Engine.UI.Sprites;

namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// Whether an ImageLoader read its picture.
    /// </summary>
    public class ImageLoadingResult : LoadingResult
    {
        public ImageLoadingResult(bool success) : base(success)
        {
        }
    }
}
