using System;
using System.Threading.Tasks;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// A picture over a NativeBitmapData: loaded from a file, or an empty surface that display
    /// objects are drawn into (Draw, then RenderList when the frame renders).
    /// </summary>
    public class BitmapData : IDisposable
    {
        NativeBitmapData native;

        BitmapData(NativeBitmapData native)
        {
            this.native = native;
            FlashEngine.Instance.RegisterNativeObject(native, this);
        }

        public BitmapData(int width, int height, bool transparent)
            : this(new NativeBitmapData())
        {
            native.Init(width, height, transparent);
        }

        internal NativeBitmapData Native
        {
            get { return native; }
        }

        /// <summary>
        /// Null when the file cannot be read. The path is a data file's, found through the data
        /// paths as an SWF file's is.
        /// </summary>
        public static BitmapData FromFile(string path)
        {
            NativeBitmapData native = new NativeBitmapData();
            if (!native.InitFromFile(GlfStream.GetFullPath(path)))
            {
                native.Dispose();
                return null;
            }
            return new BitmapData(native);
        }

        /// <summary>
        /// A bitmap over a texture that the native engine owns (a bitmap character of an SWF).
        /// </summary>
        internal static BitmapData FromTexture(IntPtr texture)
        {
            NativeBitmapData native = new NativeBitmapData();
            native.InitFromTexture(texture);
            return new BitmapData(native);
        }

        /// <summary>
        /// Reads the file on the application's context, as every native call is made there.
        /// </summary>
        public static Task<BitmapData> FromFileAsync(string path)
        {
            TaskCompletionSource<BitmapData> result = new TaskCompletionSource<BitmapData>();
            GameApplication.Instance.Context.Post((_) => result.SetResult(FromFile(path)), null);
            return result.Task;
        }

        public string Path
        {
            get { return native.GetPath(); }
        }

        public int Width
        {
            get { return native.GetWidth(); }
        }

        public int Height
        {
            get { return native.GetHeight(); }
        }

        public void Clear()
        {
            native.Clear();
        }

        /// <summary>
        /// Queues the object, through the matrix, into this bitmap; the queue is drawn by
        /// RenderList, at the latest when the next frame renders.
        /// </summary>
        public void Draw(DisplayObject displayObject, Matrix matrix)
        {
            native.BeginBufferedRender();
            DisplayParams displayParams = new DisplayParams(matrix, ColorTransform.Identity, BlendMode.Normal, true, null, DisplayMode.Normal);
            displayObject.DisplayRender(displayParams);
            native.EndBufferedRender();

            FlashEngine.Instance.QueueDirtyBitmapData(this);
        }

        public void Draw(DisplayObject displayObject)
        {
            Draw(displayObject, Matrix.Identity);
        }

        internal void RenderList()
        {
            native.RenderList();
        }

        internal void Display(DisplayParams displayParams)
        {
            RenderNativeData data = new RenderNativeData();
            data.matrix = displayParams.matrix;
            data.colorTransform = displayParams.colorTransform;
            native.Render(data);
        }

        /// <summary>
        /// Draws this bitmap through the alpha of the mask bitmap, placed by the mask's matrix.
        /// </summary>
        internal void DisplayAlphaMask(DisplayParams displayParams, BitmapData mask, Matrix maskMatrix)
        {
            RenderNativeData data = new RenderNativeData();
            data.matrix = displayParams.matrix;
            data.colorTransform = displayParams.colorTransform;

            RenderNativeData maskData = new RenderNativeData();
            maskData.matrix = maskMatrix;
            maskData.colorTransform = ColorTransform.Identity;

            native.RenderAlphaMask(data, maskData, mask.native.GetNativeSelf());
        }

        public void Dispose()
        {
            FlashEngine.Instance.RemoveDirtyBitmapData(this);
            FlashEngine.Instance.DisposeNativeObject(native);
        }
    }
}
