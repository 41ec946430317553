using System.ComponentModel;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Media
{
    /// <summary>
    /// A video played by the native engine and shown in a Width by Height box from the origin.
    /// Setting Path loads the file.
    /// </summary>
    public class Video : DisplayObject
    {
        NativeVideo native = new NativeVideo();
        string path = "";
        float width;
        float height;

        public Video()
        {
            FlashEngine.Instance.RegisterNativeObject(native, this);
        }

        [Category("Video")]
        public string Path
        {
            get { return path; }
            set
            {
                path = value ?? "";
                native.Load(path);
            }
        }

        /// <summary>
        /// The box the video is shown in (not a scale).
        /// </summary>
        public override float Width
        {
            get { return width; }
            set
            {
                width = value;
                native.SetDisplaySize((int)width, (int)height);
                InvalidateCache();
            }
        }

        public override float Height
        {
            get { return height; }
            set
            {
                height = value;
                native.SetDisplaySize((int)width, (int)height);
                InvalidateCache();
            }
        }

        /// <summary>
        /// Moves playback to the time, in seconds.
        /// </summary>
        public void Seek(float time)
        {
            native.Seek(time);
        }

        public void Pause()
        {
            native.Pause();
        }

        public void Resume()
        {
            native.Resume();
        }

        internal override void DoDisplay(DisplayParams displayParams)
        {
            RenderNativeData data = new RenderNativeData();
            data.matrix = displayParams.matrix;
            data.colorTransform = displayParams.colorTransform;
            native.Render(data);
        }

        public override Rectangle UpdateLocalBounds()
        {
            return new Rectangle(0, 0, width, height);
        }

        public override void Dispose()
        {
            base.Dispose();
            FlashEngine.Instance.DisposeNativeObject(native);
        }
    }
}
