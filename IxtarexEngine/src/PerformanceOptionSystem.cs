using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Hands the performance options (quality settings chosen for the device) from their
	/// providers to the components that apply them. Whenever a provider comes or goes, each option
	/// of every provider is offered, at the next update, to the active IPerformanceOptionApplier
	/// components of the application's world until one applies it.
	/// </summary>
	public class PerformanceOptionSystem : ISystem
	{
		private readonly List<IPerformanceOptionProvider> providers = new List<IPerformanceOptionProvider>();

		private bool dirty;

		public void AddProvider(IPerformanceOptionProvider provider)
		{
			if (!providers.Contains(provider))
			{
				providers.Add(provider);
				dirty = true;
			}
		}

		public void RemoveProvider(IPerformanceOptionProvider provider)
		{
			if (providers.Remove(provider))
			{
				dirty = true;
			}
		}

		public void OnCreate()
		{
		}

		public void OnUpdate(double dt)
		{
			World world = GameApplication.Instance.World;
			if (!dirty || world == null || world.PlayMode != PlayMode.Playing)
			{
				return;
			}
			dirty = false;
			IPerformanceOptionApplier[] appliers = world.EnumerateActiveComponents<IPerformanceOptionApplier>().ToArray();
			foreach (IPerformanceOptionProvider provider in providers.ToArray())
			{
				if (provider.Options == null)
				{
					continue;
				}
				foreach (KeyValuePair<string, object> option in provider.Options)
				{
					if (!appliers.Any(x => x.ApplyPerformanceOption(option.Key, option.Value)))
					{
						Log.Debug($"Performance option {option.Key} = {option.Value} has no applier.");
					}
				}
			}
		}

		public void OnDestroy()
		{
			providers.Clear();
		}
	}
}
