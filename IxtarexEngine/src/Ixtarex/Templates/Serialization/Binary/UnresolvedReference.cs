using Ixtarex.Engine;
using Ixtarex.Util;

namespace Ixtarex.Templates.Serialization.Binary
{
	/// <summary>
	/// Values read from a binary stream may be references that are resolved on arrival.
	/// </summary>
	public static class UnresolvedReference
	{
		/// <summary>
		/// Resolves a reference value, sets the member of the component to it and returns it.
		/// </summary>
		public static object ResolveAndSetValue(Component component, object value, FieldOrPropertyInfo info)
		{
			if (value is IUnresolvedReference reference)
			{
				value = reference.Resolve();
			}
			info.SetValue(component, value);
			return value;
		}
	}
}
