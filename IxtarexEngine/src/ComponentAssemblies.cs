using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The assemblies that hold component types: the engine and every loaded assembly that
	/// references it, plus those named one per line in the file of -GameAssembliesFile (relative
	/// to the data path), loaded when the system is created. Templates name component types by
	/// their short name ("LevelsComponent"); a full name works too.
	/// </summary>
	public class ComponentAssemblies : ISystem, ITemplateTypeResolver
	{
		private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		private static readonly HashSet<Assembly> assemblies = new HashSet<Assembly>();

		/// <summary>
		/// Every loaded assembly looked at so far, holding components or not.
		/// </summary>
		private static readonly HashSet<Assembly> seen = new HashSet<Assembly>();

		private static readonly object sync = new object();

		public void OnCreate()
		{
			string file = GameApplication.Instance?.Args?.GameAssembliesFile;
			if (!string.IsNullOrEmpty(file))
			{
				foreach (string name in File.ReadAllLines(GlfStream.GetFullPath(file)).Select(x => x.Trim()).Where(x => x.Length > 0 && !x.StartsWith("#")))
				{
					Assembly.Load(new AssemblyName(name));
				}
			}
			Refresh();
		}

		public void OnUpdate(double dt)
		{
		}

		public void OnDestroy()
		{
		}

		/// <summary>
		/// The assemblies scanned so far (every loaded one that holds components, once the system
		/// exists).
		/// </summary>
		public static IEnumerable<Assembly> Assemblies
		{
			get
			{
				Refresh();
				lock (sync)
				{
					return assemblies.ToArray();
				}
			}
		}

		/// <summary>
		/// Adds the component types of the loaded assemblies that are not scanned yet. Two component
		/// types of the same short name: the first one scanned keeps it (and the full names tell
		/// them apart).
		/// </summary>
		private static void Refresh()
		{
			Assembly engine = typeof(Component).Assembly;
			string engineName = engine.GetName().Name;
			lock (sync)
			{
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (assembly.IsDynamic || !seen.Add(assembly))
					{
						continue;
					}
					if (assembly != engine && !assembly.GetReferencedAssemblies().Any(x => x.Name == engineName))
					{
						continue;
					}
					assemblies.Add(assembly);
					Type[] assemblyTypes;
					try
					{
						assemblyTypes = assembly.GetTypes();
					}
					catch (ReflectionTypeLoadException ex)
					{
						assemblyTypes = ex.Types.Where(x => x != null).ToArray();
					}
					foreach (Type type in assemblyTypes.Where(x => typeof(Component).IsAssignableFrom(x) && !x.IsAbstract))
					{
						if (!types.ContainsKey(type.Name))
						{
							types.Add(type.Name, type);
						}
						types[type.FullName] = type;
					}
				}
			}
		}

		/// <summary>
		/// The component type of that short or full name, null if no component type has it.
		/// Assemblies loaded since the last look are scanned first when the name is not known.
		/// </summary>
		public Type GetComponentType(string name)
		{
			Type type;
			lock (sync)
			{
				if (types.TryGetValue(name, out type))
				{
					return type;
				}
			}
			Refresh();
			lock (sync)
			{
				types.TryGetValue(name, out type);
				return type;
			}
		}

		Type ITemplateTypeResolver.ResolveType(string typeName)
		{
			if (typeName == nameof(GameObject))
			{
				return typeof(GameObject);
			}
			return GetComponentType(typeName);
		}
	}
}
