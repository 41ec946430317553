namespace Ixtarex.Engine
{
	/// <summary>
	/// A component that applies performance options (see PerformanceOptionSystem): a subclass
	/// handles the settings it knows in ApplyPerformanceOption and hands the others to this base,
	/// which knows none, so the system offers them to the next applier.
	/// </summary>
	public abstract class PerformanceOptionApplierComponent : Component, IPerformanceOptionApplier
	{
		private bool applied;

		public virtual void ApplyPerformanceOption(string setting, object value)
		{
			applied = false;
		}

		bool IPerformanceOptionApplier.ApplyPerformanceOption(string setting, object value)
		{
			applied = true;
			ApplyPerformanceOption(setting, value);
			return applied;
		}
	}
}
