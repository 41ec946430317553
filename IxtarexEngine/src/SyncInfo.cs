/*
 * Finds by reflection what of a component type is networked, building each type's result once and
 * caching it. The constructor walks the type and then its base types up to object, taking each
 * field or property that carries SyncAttribute once per name, so a derived declaration hides a
 * base one of the same name, then sorts them by ordinal name. Remote methods get consecutive
 * numbers in ordinal name order. The filtered views pick the reliable members for each dirty mode.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A [Sync] member of a component type.
	/// </summary>
	public class SyncMemberInfo
	{
		public SyncMemberInfo(FieldOrPropertyInfo fieldOrProperty, SyncAttribute syncAttribute)
		{
			FieldOrProperty = fieldOrProperty;
			SyncAttribute = syncAttribute;
		}

		public FieldOrPropertyInfo FieldOrProperty { get; private set; }

		public SyncAttribute SyncAttribute { get; private set; }
	}

	/// <summary>
	/// What of a component type is networked: its [Sync] members (by name, instance members of
	/// any visibility) and its [Remote] methods (numbered in name order).
	/// </summary>
	public class SyncInfo
	{
		/// <summary>
		/// Shared by all threads; under a race GetOrAdd may build a SyncInfo twice for one type,
		/// but only one is kept and returned.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, SyncInfo> cache = new ConcurrentDictionary<Type, SyncInfo>();

		private readonly Dictionary<string, RPCInfo> rpcsByName = new Dictionary<string, RPCInfo>();

		public SyncInfo(Type type)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			List<SyncMemberInfo> members = new List<SyncMemberInfo>();
			for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
			{
				foreach (MemberInfo member in current.GetMembers(flags | BindingFlags.DeclaredOnly).Where(x => x is FieldInfo || x is PropertyInfo))
				{
					SyncAttribute attribute = member.GetCustomAttribute<SyncAttribute>(true);
					if (attribute != null && !members.Any(x => x.FieldOrProperty.Name == member.Name))
					{
						members.Add(new SyncMemberInfo(new FieldOrPropertyInfo(member), attribute));
					}
				}
			}
			// Ordinal sorting makes the member order depend only on the names, not on culture or
			// on the order reflection returns them.
			SyncMembers = members.OrderBy(x => x.FieldOrProperty.Name, StringComparer.Ordinal).ToList();
			int index = 0;
			// Numbering example: remote methods Fire, Fire(int) and Jump give Fire 0 and Jump 1.
			// The second Fire is skipped below, so the numbers stay without gaps.
			foreach (MethodInfo method in type.GetMethods(flags).Where(x => x.GetCustomAttribute<RemoteAttribute>(true) != null).OrderBy(x => x.Name, StringComparer.Ordinal))
			{
				if (rpcsByName.ContainsKey(method.Name))
				{
					continue;
				}
				RPCInfo info = new RPCInfo(method, method.GetCustomAttribute<RemoteAttribute>(true));
				rpcsByName[method.Name] = info;
				RPCs[index++] = info;
			}
		}

		public static SyncInfo Get(Type type)
		{
			return cache.GetOrAdd(type, x => new SyncInfo(x));
		}

		public List<SyncMemberInfo> SyncMembers { get; private set; }

		public Dictionary<int, RPCInfo> RPCs { get; } = new Dictionary<int, RPCInfo>();

		public bool Synchronizable => SyncMembers.Count > 0;

		/// <summary>
		/// Objects with such components get a network id: they synchronize or take remote calls.
		/// </summary>
		public bool NeedNetworkId => Synchronizable || RPCs.Count > 0;

		/// <summary>
		/// Only reliable members are listed here; unreliable ones are sent every synchronization
		/// and need no dirty tracking.
		/// </summary>
		public IEnumerable<SyncMemberInfo> SyncManually => SyncMembers.Where(x => x.SyncAttribute.Reliable && x.SyncAttribute.DirtyMode == SyncAttribute.DirtyAttributeMode.Manual);

		public IEnumerable<SyncMemberInfo> SyncByNotification => SyncMembers.Where(x => x.SyncAttribute.Reliable && x.SyncAttribute.DirtyMode == SyncAttribute.DirtyAttributeMode.NotifySet);

		public IEnumerable<SyncMemberInfo> SyncByPropertyChanged => SyncMembers.Where(x => x.SyncAttribute.Reliable && x.SyncAttribute.DirtyMode == SyncAttribute.DirtyAttributeMode.PropertyChanged);

		public RPCInfo GetRPC(string name)
		{
			// A null name is looked up as an empty string instead of throwing; an unknown name
			// returns null.
			rpcsByName.TryGetValue(name ?? "", out RPCInfo info);
			return info;
		}
	}
}
