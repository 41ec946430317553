using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Marks a field or property of a component whose value the server sends to its clients.
	/// Unreliable members are sent every synchronization; reliable ones when they are dirty,
	/// which DirtyAttributeMode tells how to know.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
	public class SyncAttribute : Attribute
	{
		public enum DirtyAttributeMode
		{
			/// <summary>
			/// The component calls SetComponentPropertyDirty itself.
			/// </summary>
			Manual,
			/// <summary>
			/// Dirty when the component raises PropertyChanged for the member (NotifySet).
			/// </summary>
			NotifySet,
			/// <summary>
			/// Dirty when the member's value (an INotifyPropertyChanged) raises PropertyChanged.
			/// </summary>
			PropertyChanged,
			/// <summary>
			/// Dirty when the value's serialized form differs from the last one sent: members
			/// that tell nothing of their changes (plain properties).
			/// </summary>
			StreamCompare
		}

		public SyncAttribute(bool reliable = false, int bits = -1, DirtyAttributeMode dirtyMode = DirtyAttributeMode.StreamCompare, bool useStreamCompare = false)
		{
			Reliable = reliable;
			Bits = bits > 0 ? bits : (int?)null;
			DirtyMode = dirtyMode;
			UseStreamCompare = useStreamCompare || dirtyMode == DirtyAttributeMode.StreamCompare;
		}

		public bool Reliable { get; private set; }

		/// <summary>
		/// How many bits an integer value takes on the wire; null for the type's full size.
		/// </summary>
		public int? Bits { get; private set; }

		public DirtyAttributeMode DirtyMode { get; private set; }

		/// <summary>
		/// Whether dirtiness is found by comparing the value's serialized form with the last one
		/// sent, rather than by the dirty flags.
		/// </summary>
		public bool UseStreamCompare { get; private set; }
	}

	/// <summary>
	/// A reliable synchronized member: [SyncReliable(useStreamCompare, bits, dirtyMode)].
	/// </summary>
	public class SyncReliableAttribute : SyncAttribute
	{
		public SyncReliableAttribute() : base(true)
		{
		}

		public SyncReliableAttribute(bool useStreamCompare, int bits, DirtyAttributeMode dirtyMode) : base(true, bits, dirtyMode, useStreamCompare)
		{
		}
	}

	/// <summary>
	/// Marks a text property that holds a localization id rather than text.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class LocalizationStringAttribute : Attribute
	{
	}

	/// <summary>
	/// A game object with this component is never synchronized.
	/// </summary>
	[Component("Network/Unsynchronizable", false)]
	public class UnsynchronizableComponent : Component
	{
	}
}
