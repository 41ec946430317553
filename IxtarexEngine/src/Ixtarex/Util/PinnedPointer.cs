using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Util
{
	/// <summary>
	/// Pins an array (or other blittable object) until disposed, and gives its address.
	/// </summary>
	public sealed class PinnedPointer : IDisposable
	{
		private GCHandle handle;

		public PinnedPointer(object value)
		{
			handle = GCHandle.Alloc(value, GCHandleType.Pinned);
		}

		public static explicit operator IntPtr(PinnedPointer pinned)
		{
			return pinned.handle.AddrOfPinnedObject();
		}

		public void Dispose()
		{
			if (handle.IsAllocated)
			{
				handle.Free();
			}
		}
	}
}
