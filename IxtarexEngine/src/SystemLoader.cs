using System;
using System.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Adds the games' own systems: every concrete ISystem type with a public parameterless
	/// constructor in the component assemblies other than the engine is queued on the application,
	/// and created at the next update.
	/// </summary>
	public class SystemLoader : ISystem
	{
		public void OnCreate()
		{
			GameApplication application = GameApplication.Instance;
			foreach (Type type in ComponentAssemblies.Assemblies.Where(x => x != typeof(ISystem).Assembly).SelectMany(x => x.GetExportedTypes()))
			{
				if (typeof(ISystem).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && type.GetConstructor(Type.EmptyTypes) != null)
				{
					application.AddSystem(type);
				}
			}
		}

		public void OnUpdate(double dt)
		{
		}

		public void OnDestroy()
		{
		}
	}
}
