using System.Reflection;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A property or field of an object, by name (public or not); MemberInfo is null when the
	/// object's type has no member of that name.
	/// </summary>
	public class PropertyReference
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public PropertyReference(object instance, string name)
		{
			Instance = instance;
			Name = name;
			MemberInfo = (MemberInfo)instance.GetType().GetProperty(name, Members) ?? instance.GetType().GetField(name, Members);
		}

		public object Instance { get; private set; }

		public string Name { get; private set; }

		public MemberInfo MemberInfo { get; private set; }
	}
}
