using Ixtarex.Engine.UI.Animation.Plugin;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Filters
{
    /// <summary>
    /// Colour effects on display objects: a tint through the colour transform, and saturation
    /// through a colour matrix filter.
    /// </summary>
    public static class Colorize
    {
        /// <summary>
        /// Takes the tint off, keeping the object's alpha.
        /// </summary>
        public static void ClearColorTransform(this DisplayObject obj)
        {
            float alpha = obj.Alpha;
            obj.ColorTransform = ColorTransform.Identity;
            obj.Alpha = alpha;
        }

        /// <summary>
        /// Blends every channel toward the colour by the colour's alpha: A = 255 replaces the
        /// colours, A = 0x40 moves them a quarter of the way. The object's alpha is kept.
        /// </summary>
        public static void Tint(this DisplayObject obj, Color32 color)
        {
            obj.ColorTransform = obj.ColorTransform.SetColor32(color);
        }

        /// <summary>
        /// 1 shows the colours as they are, 0 in greys; other filters of the object are kept.
        /// </summary>
        public static void SetSaturation(this DisplayObject obj, float saturation)
        {
            System.Collections.Generic.List<Filter> filters = new System.Collections.Generic.List<Filter>();
            foreach (Filter filter in obj.Filters)
            {
                if (filter.ID != Filter.FilterID.ColorMatrix)
                    filters.Add(filter);
            }
            if (saturation != 1f)
                filters.Add(ColorMatrixFilter.Saturation(saturation));
            obj.Filters = filters.ToArray();
        }

        public static void Desaturate(this DisplayObject obj)
        {
            obj.SetSaturation(0f);
        }
    }
}
