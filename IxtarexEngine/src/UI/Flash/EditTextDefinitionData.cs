/*
 * Sequential, Unicode-charset definition of an editable text field for native interop. It holds
 * bounds, behaviour switches, font and style, length and line limits, pattern, alignment, margins
 * and spacing, text, and grid fitting.
 */
using Ixtarex.Engine.UI.Flash;
using System.Runtime.InteropServices;
using Ixtarex.Engine.UI.Flash.Text;
namespace Ixtarex.Engine.UI.Flash
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct EditTextDefinitionData
	{
        public float x;
		public float y;
		public float width;
		public float height;
		/// <summary>
		/// Each bool is marshaled as a single byte (U1) rather than the four-byte Win32 BOOL, so
		/// the native struct must use one-byte flags.
		/// </summary>
		[MarshalAs(UnmanagedType.U1)]
		public bool wordWrap;
		[MarshalAs(UnmanagedType.U1)]
		public bool multiline;
		[MarshalAs(UnmanagedType.U1)]
		public bool password;
		[MarshalAs(UnmanagedType.U1)]
		public bool readOnly;
		[MarshalAs(UnmanagedType.U1)]
		public bool hasBorder;
		[MarshalAs(UnmanagedType.U1)]
		public bool isHtml;
		/// <summary>
		/// The font name is marshaled as a narrow char pointer, while text is wide.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public string font;
		/// <summary>
		/// bold and italic are private fields behind the Bold and Italic properties; under
		/// sequential layout their position in this field order still fixes the native layout, so
		/// don't move them.
		/// </summary>
		[MarshalAs(UnmanagedType.U1)]
		private bool bold;
		[MarshalAs(UnmanagedType.U1)]
		private bool italic;
		public bool Bold { get { return bold; } set { bold = value; } }
		public bool Italic { get { return italic; } set { italic = value; } }
		public int fontSize;
		public Color32 color;
		public int maxLength;
		public int maxLines;
		/// <summary>
		/// restrictPattern is also sent as a narrow char pointer.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public string restrictPattern;
		public TextFormatAlign align;
		public TextFormatVAlign valign;
		public float leftMargin;
		public float rightMargin;
		public float indent;
		public float leading;
		public float letterSpacing;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string text;
		public GridFitType gridFitType;
	}
}
