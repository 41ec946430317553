using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	/// <summary>
	/// References from a template to game objects and components of the same tree: a member of a
	/// component whose type is a GameObject, a Component (or a list of them) is written as the
	/// path of the object from the component's game object ("Keyframe 1", "../Dancer/male_i_type",
	/// "." for the object itself), names joined by '/' and ".." for a parent; a component is the
	/// first of the member's type on that object. The objects may come later in the template, so
	/// the template is read with the member left empty (this converter) and the references are
	/// set once the whole tree is made (Resolve).
	/// </summary>
	public class ObjectReferenceConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			return null;
		}

		/// <summary>
		/// Sets the references of every component of the tree from its template.
		/// </summary>
		public static void Resolve(GameObject root)
		{
			foreach (Component component in root.AllComponents.Where(x => x.Template != null))
			{
				foreach (TValue value in component.Template.ExtendedProperties().OfType<TValue>())
				{
					PropertyInfo property = component.GetType().GetProperty(value.Name.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (property == null || !property.CanWrite)
					{
						continue;
					}
					Type type = property.PropertyType;
					if (IsReferenceType(type) && value.Value is string path)
					{
						property.SetValue(component, Find(component.GameObject, path, type));
					}
					else if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType && IsReferenceType(type.GetGenericArguments()[0]) && value.Value is IList paths)
					{
						IList list = (IList)Activator.CreateInstance(type);
						foreach (object item in paths)
						{
							list.Add(Find(component.GameObject, item as string, type.GetGenericArguments()[0]));
						}
						property.SetValue(component, list);
					}
				}
			}
		}

		private static bool IsReferenceType(Type type)
		{
			return typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type);
		}

		private static object Find(GameObject from, string path, Type type)
		{
			GameObject target = from;
			foreach (string name in (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				target = name == "." ? target : name == ".." ? target?.Parent : target?.GetChildByName(name);
			}
			if (target == null || path == null)
			{
				Log.Error($"{from.Path}: no object at '{path}'.");
				return null;
			}
			return typeof(GameObject).IsAssignableFrom(type) ? target : (object)target.Components.FirstOrDefault(type.IsInstanceOfType);
		}
	}
}
