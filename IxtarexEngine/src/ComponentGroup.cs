using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The components of a world whose type a filter accepts (see World.GetGroup): those
	/// created so far, then ComponentAdded and ComponentRemoved as components are created and
	/// destroyed.
	/// </summary>
	public class ComponentGroup
	{
		private readonly Func<Type, bool> filter;

		private readonly List<Component> components = new List<Component>();

		public ComponentGroup(Func<Type, bool> filter)
		{
			this.filter = filter;
		}

		public List<Component> Components => new List<Component>(components);

		public event Action<Component, ComponentGroup> ComponentAdded;

		public event Action<Component, ComponentGroup> ComponentRemoved;

		internal void OnComponentAdded(Component component)
		{
			if (!components.Contains(component) && filter(component.GetType()))
			{
				components.Add(component);
				ComponentAdded?.Invoke(component, this);
			}
		}

		internal void OnComponentRemoved(Component component)
		{
			if (components.Remove(component))
			{
				ComponentRemoved?.Invoke(component, this);
			}
		}
	}
}
