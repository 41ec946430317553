using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Ixtarex.Util
{
	/// <summary>
	/// Fills an arguments object from a command line. An option "-Name=value" (or "--Name=value",
	/// or "/Name=value" when it holds no other '/') sets the public field or property of that name, case ignored; "-Name" alone
	/// sets a bool to true; every other value is positional and goes, in order, to the string[]
	/// field named Args. Unknown options are kept as positional values. A piece that does not
	/// begin with '-' right after a "-Name=value" option is the rest of that value, after a ':'
	/// (the launcher cuts its arguments on ':', so "-Url=http://host:80" comes as three pieces).
	/// </summary>
	public static class ApplicationArguments
	{
		public static T Parse<T>(string arguments) where T : new()
		{
			return Parse<T>(Split(arguments ?? ""));
		}

		public static T Parse<T>(string[] arguments) where T : new()
		{
			T result = new T();
			object boxed = result;
			List<string> positional = new List<string>();
			List<string> pieces = new List<string>();
			foreach (string argument in arguments)
			{
				if (string.IsNullOrEmpty(argument))
				{
					continue;
				}
				string previous = pieces.Count > 0 ? pieces[pieces.Count - 1] : null;
				if (previous != null && previous.StartsWith("-") && previous.Contains("=") && !argument.StartsWith("-"))
				{
					pieces[pieces.Count - 1] = previous + ":" + argument;
				}
				else
				{
					pieces.Add(argument);
				}
			}
			foreach (string argument in pieces)
			{
				if (!TrySetOption(boxed, argument))
				{
					positional.Add(argument);
				}
			}
			MemberInfo args = Find(typeof(T), "Args");
			if (args != null && GetMemberType(args) == typeof(string[]))
			{
				SetValue(args, boxed, positional.ToArray());
			}
			return (T)boxed;
		}

		private static bool TrySetOption(object target, string argument)
		{
			string name;
			if (argument.StartsWith("--"))
			{
				name = argument.Substring(2);
			}
			else if (argument.Length > 1 && argument[0] == '-')
			{
				name = argument.Substring(1);
			}
			else if (argument.Length > 1 && argument[0] == '/' && argument.IndexOf('/', 1) < 0)
			{
				// "/Name=value", unless it is a rooted path.
				name = argument.Substring(1);
			}
			else
			{
				return false;
			}
			string value = null;
			int equals = name.IndexOf('=');
			if (equals >= 0)
			{
				value = name.Substring(equals + 1);
				name = name.Substring(0, equals);
			}
			MemberInfo member = Find(target.GetType(), name);
			if (member == null || name == "Args")
			{
				return false;
			}
			Type type = GetMemberType(member);
			Type underlying = Nullable.GetUnderlyingType(type) ?? type;
			object converted;
			if (value == null)
			{
				if (underlying != typeof(bool))
				{
					throw new ArgumentException($"Option -{name} needs a value (-{name}=value).");
				}
				converted = true;
			}
			else if (underlying == typeof(string))
			{
				converted = value;
			}
			else if (underlying.IsEnum)
			{
				converted = Enum.Parse(underlying, value, true);
			}
			else
			{
				converted = Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
			}
			SetValue(member, target, converted);
			return true;
		}

		private static MemberInfo Find(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
			MemberInfo member = type.GetField(name, flags);
			if (member == null)
			{
				PropertyInfo property = type.GetProperty(name, flags);
				if (property != null && property.CanWrite)
				{
					member = property;
				}
			}
			return member;
		}

		private static Type GetMemberType(MemberInfo member)
		{
			return (member as FieldInfo)?.FieldType ?? ((PropertyInfo)member).PropertyType;
		}

		private static void SetValue(MemberInfo member, object target, object value)
		{
			if (member is FieldInfo field)
			{
				field.SetValue(target, value);
			}
			else
			{
				((PropertyInfo)member).SetValue(target, value);
			}
		}

		/// <summary>
		/// Splits on white space; double quotes group a value that holds spaces.
		/// </summary>
		private static string[] Split(string arguments)
		{
			List<string> result = new List<string>();
			StringBuilder current = new StringBuilder();
			bool quoted = false;
			bool any = false;
			foreach (char c in arguments)
			{
				if (c == '"')
				{
					quoted = !quoted;
					any = true;
				}
				else if (char.IsWhiteSpace(c) && !quoted)
				{
					if (any)
					{
						result.Add(current.ToString());
						current.Clear();
						any = false;
					}
				}
				else
				{
					current.Append(c);
					any = true;
				}
			}
			if (any)
			{
				result.Add(current.ToString());
			}
			return result.ToArray();
		}
	}
}
