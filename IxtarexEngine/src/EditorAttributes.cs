using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Marks a property that the editor edits as a texture file.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class TextureAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a property that the editor edits with a color picker, with or without alpha.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class ColorAttribute : Attribute
	{
		public ColorAttribute(bool hasAlpha)
		{
			HasAlpha = hasAlpha;
		}

		public bool HasAlpha { get; private set; }
	}
}
