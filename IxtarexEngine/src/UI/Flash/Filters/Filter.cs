using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine.UI.Flash.Filters
{
    /// <summary>
    /// A filter of an SWF placement, as the native file describes it; its bytes go back to the
    /// engine unchanged when the filtered object is drawn.
    /// </summary>
    public class Filter
    {
        public enum FilterID
        {
            DropShadow,
            Blur,
            Glow,
            Bevel,
            GradientGlow,
            Convolution,
            ColorMatrix,
            GradientBevel
        }

        protected FilterData data;

        protected Filter(FilterData data)
        {
            this.data = data;
        }

        public FilterID ID
        {
            get { return data.id; }
        }

        public static Filter Create(FilterData data)
        {
            if (data.id == FilterID.Blur)
                return new BlurFilter(data);
            if (data.id == FilterID.ColorMatrix)
                return new ColorMatrixFilter(data);
            return new Filter(data);
        }

        public byte[] ToByteArray()
        {
            return ToBytes(data);
        }

        protected static byte[] ToBytes<T>(T value) where T : struct
        {
            byte[] bytes = new byte[Marshal.SizeOf(typeof(T))];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }
    }

    /// <summary>
    /// Sequential layout that must match the native filter description.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FilterData
    {
        public Filter.FilterID id;
        public float blurX;
        public float blurY;
        public int quality;
        public Color32 color;
        public float strength;
        public float angle;
        public float distance;
        [MarshalAs(UnmanagedType.U1)]
        public bool inner;
        [MarshalAs(UnmanagedType.U1)]
        public bool knockout;
        /// <summary>
        /// The 4 by 5 matrix of a colour matrix filter, row by row (R, G, B, A, offset).
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public float[] matrix;
    }

    public class BlurFilter : Filter
    {
        [StructLayout(LayoutKind.Sequential)]
        struct BlurParams
        {
            public float blurX;
            public float blurY;
            public int quality;
        }

        internal BlurFilter(FilterData data)
            : base(data)
        {
        }

        /// <summary>
        /// The blur's own parameters, handed to the engine beside the filter bytes.
        /// </summary>
        public byte[] BlurParamsToByteArray()
        {
            BlurParams p = new BlurParams();
            p.blurX = data.blurX;
            p.blurY = data.blurY;
            p.quality = data.quality;
            return ToBytes(p);
        }
    }

    /// <summary>
    /// Mixes the channels through a 4 by 5 matrix.
    /// </summary>
    public class ColorMatrixFilter : Filter
    {
        /// <summary>
        /// Luminance weights of red, green and blue.
        /// </summary>
        const float LumR = 0.3086f;
        const float LumG = 0.6094f;
        const float LumB = 0.0820f;

        internal ColorMatrixFilter(FilterData data)
            : base(data)
        {
        }

        /// <summary>
        /// The saturation matrix: s = 1 is the identity, s = 0 gives each pixel its luminance.
        /// </summary>
        public static ColorMatrixFilter Saturation(float s)
        {
            float r = (1 - s) * LumR;
            float g = (1 - s) * LumG;
            float b = (1 - s) * LumB;
            FilterData data = new FilterData();
            data.id = FilterID.ColorMatrix;
            data.matrix = new float[]
            {
                r + s, g, b, 0, 0,
                r, g + s, b, 0, 0,
                r, g, b + s, 0, 0,
                0, 0, 0, 1, 0
            };
            return new ColorMatrixFilter(data);
        }
    }
}
