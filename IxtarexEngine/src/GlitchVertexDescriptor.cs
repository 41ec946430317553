using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A vertex layout of the native renderer, passed by value (see VertexDescriptor).
	/// </summary>
	public struct GlitchVertexDescriptor
	{
		public IntPtr Handle;
	}
}
