using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Text
{
    /// <summary>
    /// A text box: its text, font and format as an edit text definition of an SWF file holds
    /// them. Its bounds are the box; the glyphs are the native renderer's.
    /// </summary>
    public class Textfield : InteractiveObject
    {
        EditTextDefinitionData data;
        string text = "";

        public Textfield()
        {
            data.wordWrap = true;
            data.multiline = true;
            data.fontSize = 12;
            data.color = Color32.Black;
        }

        internal Textfield(EditTextDefinitionData data)
        {
            this.data = data;
            text = data.text ?? "";
        }

        [Category("Text")]
        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? "";
                data.isHtml = false;
                FormatText();
            }
        }

        /// <summary>
        /// Markup is kept as given; Text reads it back without the tags.
        /// </summary>
        [Category("Text")]
        public string HtmlText
        {
            get { return data.isHtml ? htmlText : text; }
            set
            {
                htmlText = value ?? "";
                text = Regex.Replace(htmlText, "<[^>]*>", "");
                data.isHtml = true;
                FormatText();
            }
        }
        string htmlText = "";

        [Category("Text")]
        public Color32 TextColor32
        {
            get { return data.color; }
            set { data.color = value; FormatText(); }
        }

        [Category("Text")]
        public TextFormatAlign Align
        {
            get { return data.align; }
            set { data.align = value; FormatText(); }
        }

        [Category("Text")]
        public TextFormatVAlign VAlign
        {
            get { return data.valign; }
            set { data.valign = value; FormatText(); }
        }

        [Category("Text")]
        public int FontSize
        {
            get { return data.fontSize; }
            set { data.fontSize = value; FormatText(); }
        }

        [Category("Text")]
        public string Font
        {
            get { return data.font; }
            set { data.font = value; FormatText(); }
        }

        /// <summary>
        /// The box size itself, not a scale.
        /// </summary>
        public override float Width
        {
            get { return data.width * System.Math.Abs(ScaleX); }
            set { data.width = value; InvalidateCache(); }
        }

        public override float Height
        {
            get { return data.height * System.Math.Abs(ScaleY); }
            set { data.height = value; InvalidateCache(); }
        }

        /// <summary>
        /// The width of the text as the native renderer lays it out in this box and format.
        /// </summary>
        public float TextWidth
        {
            get
            {
                TextfieldMetrics metrics = new TextfieldMetrics { text = text };
                Textfield_GetMetrics(ref data, ref metrics);
                return metrics.width;
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Textfield_GetMetrics([In] ref EditTextDefinitionData data, ref TextfieldMetrics metrics);

        /// <summary>
        /// Lays the text out again with the current font: after a language change the glyph
        /// caches are empty, and the next pre-render fills them for this text.
        /// </summary>
        public void FormatText()
        {
            InvalidateCache();
        }

        internal override DisplayObject GetTopMost(Vector2 localPos)
        {
            return LocalBounds.ContainsPoint(localPos) ? this : null;
        }

        public override Rectangle UpdateLocalBounds()
        {
            return new Rectangle(data.x, data.y, data.width, data.height);
        }
    }
}
