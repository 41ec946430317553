using System;
using System.Reflection;

namespace Ixtarex.Util
{
	/// <summary>
	/// A field or a property, read and written the same way.
	/// </summary>
	public sealed class FieldOrPropertyInfo : IEquatable<FieldOrPropertyInfo>
	{
		private readonly System.Reflection.FieldInfo fieldInfo;

		private readonly System.Reflection.PropertyInfo property;

		public FieldOrPropertyInfo(MemberInfo member)
		{
			fieldInfo = member as System.Reflection.FieldInfo;
			property = member as System.Reflection.PropertyInfo;
			if (fieldInfo == null && property == null)
			{
				throw new ArgumentException($"{member.Name} is neither a field nor a property.");
			}
		}

		private readonly string name;

		/// <summary>
		/// Name is the member's own name unless another is given (the name it was asked for,
		/// when looked up ignoring case).
		/// </summary>
		public FieldOrPropertyInfo(MemberInfo member, string name) : this(member)
		{
			this.name = name;
		}

		public MemberInfo Member => (MemberInfo)fieldInfo ?? property;

		public string Name => name ?? Member.Name;

		public Type FieldOrPropertyType => fieldInfo?.FieldType ?? property.PropertyType;

		public object GetValue(object target)
		{
			return fieldInfo != null ? fieldInfo.GetValue(target) : property.GetValue(target);
		}

		public void SetValue(object target, object value)
		{
			if (fieldInfo != null)
			{
				fieldInfo.SetValue(target, value);
			}
			else
			{
				property.SetValue(target, value);
			}
		}

		public bool Equals(FieldOrPropertyInfo other)
		{
			return other != null && Member.Equals(other.Member);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as FieldOrPropertyInfo);
		}

		public override int GetHashCode()
		{
			return Member.GetHashCode();
		}

		public override string ToString()
		{
			return $"{Member.DeclaringType?.Name}.{Name}";
		}
	}
}
