using System;
using System.Collections.Generic;
using System.Reflection;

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

		/// <summary>
		/// The fields, then the properties without index parameters.
		/// </summary>
		public static IEnumerable<FieldOrPropertyInfo> GetFieldsOrProperties(this Type type, BindingFlags bindingFlags)
		{
			foreach (FieldInfo field in type.GetFields(bindingFlags))
			{
				yield return new FieldOrPropertyInfo(field);
			}
			foreach (PropertyInfo property in type.GetProperties(bindingFlags))
			{
				if (property.GetIndexParameters().Length == 0)
					yield return new FieldOrPropertyInfo(property);
			}
		}

		/// <summary>
		/// The field or property of that name, matched ignoring case ("x" finds X), named as
		/// asked; an exact match wins. Null when there is none.
		/// </summary>
		public static FieldOrPropertyInfo GetFieldOrProperty(this Type type, string name, BindingFlags bindingFlags)
		{
			MemberInfo member = (MemberInfo)type.GetProperty(name, bindingFlags) ?? type.GetField(name, bindingFlags);
			if (member == null)
			{
				member = (MemberInfo)type.GetProperty(name, bindingFlags | BindingFlags.IgnoreCase) ?? type.GetField(name, bindingFlags | BindingFlags.IgnoreCase);
			}
			return member != null ? new FieldOrPropertyInfo(member, name) : null;
		}
	}
}
