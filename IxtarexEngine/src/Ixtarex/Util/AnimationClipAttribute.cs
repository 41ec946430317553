using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// Marks a property that the editor edits as a clip of the object's animations.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class AnimationClipAttribute : Attribute
	{
	}
}
