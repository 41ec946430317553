using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	/// <summary>
	/// An object with properties beyond its members (a material's shader parameters), which
	/// templates and the editor read and write by name like members.
	/// </summary>
	public interface IPropertyProvider
	{
		IEnumerable<string> GetPropertyNames();

		Type GetPropertyType(string name);

		IEnumerable<Attribute> GetPropertyAttributes(string name);

		object GetPropertyValue(string name);

		bool HasProperty(string name);

		/// <summary>
		/// True when every name that is not a member is one of these properties.
		/// </summary>
		bool ProvidesAllUnknownProperties();

		void SetPropertyValue(string name, object value);

		/// <summary>
		/// Raised when the list of properties changes.
		/// </summary>
		event EventHandler PropertyProviderChanged;
	}
}
