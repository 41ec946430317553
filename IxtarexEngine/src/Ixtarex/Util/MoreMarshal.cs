using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Util
{
	public static class MoreMarshal
	{
		/// <summary>
		/// The UTF-8 text of a string that native code allocated; null for a null pointer. The
		/// native string is not freed (see DestroyNativeString).
		/// </summary>
		public static string NativeStringToString(IntPtr nativeString)
		{
			return nativeString == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(nativeString);
		}

		/// <summary>
		/// Frees a string that native code allocated for the caller.
		/// </summary>
		public static void DestroyNativeString(IntPtr nativeString)
		{
			if (nativeString != IntPtr.Zero)
			{
				MoreMarshal_DestroyNativeString(nativeString);
			}
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MoreMarshal_DestroyNativeString(IntPtr nativeString);
	}
}
