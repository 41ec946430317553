using System.Linq;
using Ixtarex.Templates;
using Ixtarex.Util;
using ThreadPool = Ixtarex.Util.ThreadPool;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Makes game objects from templates. A game object template ("@type": "GameObject", or no
	/// type) sets the object's properties; each of its children is either a child game object or,
	/// when its type names a component type (by short name, resolved through
	/// ComponentAssemblies), a component made by TemplateActivator from the child's properties and
	/// named after the child. Components that a headless world does not keep are left out there.
	/// </summary>
	public class TemplateSystem : ISystem
	{
		private ThreadPool threadPool;

		public void OnCreate()
		{
			TemplateContext.AddDefaultConverter(new GameObjectConverter());
		}

		/// <summary>
		/// Writes a game object (TObject.FromObject) as CreateTemplate does and reads one as
		/// CreateGameObject does, in the context's world.
		/// </summary>
		private class GameObjectConverter : ITemplateConverter
		{
			public bool CanConvert(System.Type type)
			{
				return typeof(GameObject).IsAssignableFrom(type);
			}

			public object ToObject(TObject template, System.Type type, TemplateContext context)
			{
				return GameApplication.Instance.GetSystem<TemplateSystem>().CreateGameObject(template, context["World"] as World);
			}

			public TNode ToTemplate(object instance, TemplateContext context)
			{
				return GameApplication.Instance.GetSystem<TemplateSystem>().CreateTemplate((GameObject)instance);
			}
		}

		public void OnUpdate(double dt)
		{
		}

		public void OnDestroy()
		{
		}

		/// <summary>
		/// The pool that loads templates off the update thread.
		/// </summary>
		public void SetThreadPool(ThreadPool pool)
		{
			threadPool = pool;
		}

		/// <summary>
		/// The template of a data file (relative to the data path), read once and then shared.
		/// </summary>
		public static TObject LoadTemplate(string fileName)
		{
			return TObject.FromFile(fileName);
		}

		/// <summary>
		/// A context that resolves component types through ComponentAssemblies and holds the world
		/// that the new objects join.
		/// </summary>
		public TemplateContext CreateTemplateContext(World world)
		{
			TemplateContext context = new TemplateContext(true);
			ComponentAssemblies assemblies = GameApplication.Instance.GetSystem<ComponentAssemblies>();
			if (assemblies != null)
			{
				context.AddTypeResolver(assemblies);
			}
			context["World"] = world;
			return context;
		}

		/// <summary>
		/// The game object as a template: its savable components (see Component.FlagsType.CanSave)
		/// and its children, each as a child named after it.
		/// </summary>
		public TObject CreateTemplate(GameObject gameObject)
		{
			TObject template = new TObject(TName.NodeName(gameObject.Name ?? "default"));
			template.DeclaredType = nameof(GameObject);
			TemplateContext context = CreateTemplateContext(gameObject.World);
			foreach (Component component in gameObject.Components.Where(x => x.GetFlag(Component.FlagsType.CanSave)))
			{
				TNode node = TemplateActivator.CreateTemplate(component, context);
				node.ChangeName(TName.ChildName(component.Name));
				if (node is TObject componentTemplate && componentTemplate.DeclaredType == null)
				{
					componentTemplate.DeclaredType = component.GetType().Name;
				}
				template.Add(node);
			}
			foreach (GameObject child in gameObject.Children)
			{
				TObject childTemplate = CreateTemplate(child);
				childTemplate.ChangeName(TName.ChildName(child.Name ?? ""));
				template.Add(childTemplate);
			}
			return template;
		}

		[System.ThreadStatic]
		private static World buildingWorld;

		/// <summary>
		/// The world that the tree being made (CreateGameObject) is for.
		/// </summary>
		internal static World BuildingWorld => buildingWorld;

		public GameObject CreateGameObject(TObject template, World world)
		{
			World former = buildingWorld;
			buildingWorld = world;
			try
			{
				GameObject gameObject = CreateGameObject(template, world, CreateTemplateContext(world));
				ObjectReferenceConverter.Resolve(gameObject);
				return gameObject;
			}
			finally
			{
				buildingWorld = former;
			}
		}

		private GameObject CreateGameObject(TObject template, World world, TemplateContext context)
		{
			GameObject gameObject = new GameObject(template.Name.Value);
			TemplateActivator.ApplyTemplate(template, gameObject, context);
			gameObject.Template = template;
			ComponentAssemblies assemblies = GameApplication.Instance.GetSystem<ComponentAssemblies>();
			foreach (TObject child in template.ExtendedChildren().OfType<TObject>())
			{
				string typeName = child.ExtendedType;
				if (string.IsNullOrEmpty(typeName) || typeName == nameof(GameObject))
				{
					gameObject.AddGameObject(CreateGameObject(child, world, context));
					continue;
				}
				System.Type type = assemblies.GetComponentType(typeName);
				if (type == null)
				{
					Log.Error($"Unknown component type '{typeName}' in {child.Path}; it is left out.");
					continue;
				}
				if (world != null && world.Headless && !KeepInHeadlessModeAttribute.IsKept(type))
				{
					continue;
				}
				Component component = gameObject.Construct(() => (Component)TemplateActivator.CreateInstance(child, type, context));
				component.Name = child.Name.Value;
				component.Template = child;
				gameObject.AddComponent(component);
			}
			return gameObject;
		}
	}
}
