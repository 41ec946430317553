using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The clips of an AnimationSet by name: each name maps to a clip of one of the set's
	/// libraries (by the library's index in the set and the clip's index in it).
	/// </summary>
	public class AnimationDictionary
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr AnimationDictionary_Construct(IntPtr animationSet);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimationDictionary_AddClip(IntPtr self, string name, int libraryIndex, int clipIndex);

		public AnimationDictionary(AnimationSet animationSet)
		{
			Handle = AnimationDictionary_Construct(animationSet.Handle);
		}

		public IntPtr Handle { get; private set; }

		public void AddClip(string name, int libraryIndex, int clipIndex)
		{
			AnimationDictionary_AddClip(Handle, name, libraryIndex, clipIndex);
		}
	}
}
