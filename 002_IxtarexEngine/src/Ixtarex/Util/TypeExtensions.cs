using System;

namespace Ixtarex.Util
{
	public static class TypeExtensions
	{
		/// <summary>
		/// Whether the type, or one of its bases, implements the interface.
		/// </summary>
		public static bool ImplementsInterface(this Type type, Type interfaceType)
		{
			return interfaceType.IsInterface && interfaceType.IsAssignableFrom(type);
		}
	}
}
