using System.Collections.Generic;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A performance profile given in the level: its options are handed to the
	/// PerformanceOptionSystem while the component is active, like the device's game options.
	/// </summary>
	[Component("Graphics/GameOptionsPerformances", false)]
	[KeepInHeadlessMode(false)]
	public class GameOptionPerformanceProfileComponent : Component, IPerformanceOptionProvider
	{
		public Dictionary<string, object> Options { get; set; } = new Dictionary<string, object>();

		IReadOnlyDictionary<string, object> IPerformanceOptionProvider.Options => Options;

		public override void OnActivate()
		{
			base.OnActivate();
			GameApplication.Instance.GetSystem<PerformanceOptionSystem>()?.AddProvider(this);
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			GameApplication.Instance.GetSystem<PerformanceOptionSystem>()?.RemoveProvider(this);
		}
	}
}
