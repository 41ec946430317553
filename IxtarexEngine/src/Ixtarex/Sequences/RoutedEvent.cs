using System;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
	/// <summary>
	/// How a routed event travels: Direct reaches only the handlers added for it on the world.
	/// </summary>
	public enum RoutingStrategy
	{
		Direct
	}

	/// <summary>
	/// The arguments of a routed event.
	/// </summary>
	public class RoutedEventArgs : EventArgs
	{
	}

	/// <summary>
	/// A world event (see World.AddHandler and World.RaiseEvent) with its routing, named after its
	/// argument type.
	/// </summary>
	public class RoutedEvent<T> : WorldEvent<T> where T : RoutedEventArgs
	{
		public RoutingStrategy RoutingStrategy { get; private set; }

		public RoutedEvent(RoutingStrategy routingStrategy) : base(typeof(T).Name)
		{
			RoutingStrategy = routingStrategy;
		}
	}
}
