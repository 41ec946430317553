using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A node of a world's tree: a name, child game objects and components. Trees are made from
	/// templates by the TemplateSystem; a tree attached under a world's root joins that world, and
	/// the world runs the lifecycle of its components.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(ObjectReferenceConverter))]
	public class GameObject : IDisposable, INativeReference
	{
		private readonly List<GameObject> children = new List<GameObject>();

		private readonly List<Component> components = new List<Component>();

		private bool enabled = true;

		public GameObject()
		{
		}

		public GameObject(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		private GameObject parent;

		/// <summary>
		/// Setting it moves the object under the new parent (see AddGameObject).
		/// </summary>
		public GameObject Parent
		{
			get
			{
				return parent;
			}
			set
			{
				if (value != parent)
				{
					if (value == null)
					{
						parent.children.Remove(this);
						parent = null;
						SetWorld(null);
					}
					else
					{
						value.AddGameObject(this);
					}
				}
			}
		}

		public Vector3 LocalPosition { get; set; }

		public Quaternion LocalRotation { get; set; } = Quaternion.Identity;

		public Vector3 LocalScale { get; set; } = new Vector3(1, 1, 1);

		/// <summary>
		/// The scale in the world: the local scale times the parents' ones, axis by axis.
		/// </summary>
		public Vector3 AppliedScale
		{
			get
			{
				Vector3 parentScale = parent == null ? new Vector3(1, 1, 1) : parent.AppliedScale;
				return new Vector3(LocalScale.X * parentScale.X, LocalScale.Y * parentScale.Y, LocalScale.Z * parentScale.Z);
			}
		}

		/// <summary>
		/// The object's axes in the world.
		/// </summary>
		public Vector3 Front => WorldRotation.Rotate(Vector3.Front);

		public Vector3 Up => WorldRotation.Rotate(Vector3.Up);

		public Vector3 Right => WorldRotation.Rotate(Vector3.Right);

		/// <summary>
		/// A direction given in the object's axes, in the world's axes.
		/// </summary>
		public Vector3 RotateObjectToWorld(Vector3 direction)
		{
			return WorldRotation.Rotate(direction);
		}

		/// <summary>
		/// A world point in the object's space (its position, rotation and scale undone).
		/// </summary>
		public Vector3 WorldToObject(Vector3 point)
		{
			Vector3 local = WorldRotation.Inverse().Rotate(point - WorldPosition);
			Vector3 scale = AppliedScale;
			return new Vector3(local.X / scale.X, local.Y / scale.Y, local.Z / scale.Z);
		}

		/// <summary>
		/// WorldToObject on each point, in place.
		/// </summary>
		public void WorldToObject(Vector3[] points)
		{
			for (int i = 0; i < points.Length; i++)
			{
				points[i] = WorldToObject(points[i]);
			}
		}

		private int transformUpdateDepth;

		/// <summary>
		/// Transform writes between this and EndTransformUpdate are one change: TransformChanged
		/// is raised once, at the last EndTransformUpdate.
		/// </summary>
		public void BeginTransformUpdate()
		{
			transformUpdateDepth++;
		}

		public void EndTransformUpdate()
		{
			if (--transformUpdateDepth == 0)
			{
				TransformChanged?.Invoke(this);
			}
		}

		/// <summary>
		/// Raised at the end of a transform update (see BeginTransformUpdate).
		/// </summary>
		public event Action<GameObject> TransformChanged;

		/// <summary>
		/// Whether the object is kept when a level is saved; objects made by editor tools for
		/// themselves are not.
		/// </summary>
		public bool KeepOnLoad { get; set; } = true;

		/// <summary>
		/// The position in the world: the local position moved by the parents' transforms.
		/// </summary>
		public Vector3 WorldPosition
		{
			get
			{
				return parent == null ? LocalPosition : parent.WorldPosition + parent.WorldRotation.Rotate(LocalPosition);
			}
			set
			{
				LocalPosition = parent == null ? value : parent.WorldRotation.Inverse().Rotate(value - parent.WorldPosition);
			}
		}

		public Quaternion WorldRotation
		{
			get
			{
				return parent == null ? LocalRotation : parent.WorldRotation * LocalRotation;
			}
			set
			{
				LocalRotation = parent == null ? value : parent.WorldRotation.Inverse() * value;
			}
		}

		public World World { get; private set; }

		/// <summary>
		/// The template this object was made from, null for objects made in code.
		/// </summary>
		public TObject Template { get; internal set; }

		public IReadOnlyList<GameObject> Children => children;

		public int ChildrenCount => children.Count;

		/// <summary>
		/// The parent, its parent and so on up to the world root, nearest first.
		/// </summary>
		public IList<GameObject> Parents
		{
			get
			{
				List<GameObject> parents = new List<GameObject>();
				for (GameObject p = parent; p != null; p = p.parent)
				{
					parents.Add(p);
				}
				return parents;
			}
		}

		public IReadOnlyList<Component> Components => components;

		/// <summary>
		/// This object's components, then its descendants' ones, depth first.
		/// </summary>
		public IEnumerable<Component> AllComponents
		{
			get
			{
				foreach (Component component in components.ToArray())
				{
					yield return component;
				}
				foreach (GameObject child in children.ToArray())
				{
					foreach (Component component in child.AllComponents)
					{
						yield return component;
					}
				}
			}
		}

		/// <summary>
		/// The enabled components of the tree whose game objects are active, depth first.
		/// </summary>
		public IEnumerable<Component> AllActiveComponents => AllComponents.Where(x => x.Active);

		/// <summary>
		/// This object and every descendant that match, depth first.
		/// </summary>
		public IEnumerable<GameObject> EnumerateRecursively(Func<GameObject, bool> match)
		{
			if (match(this))
			{
				yield return this;
			}
			foreach (GameObject child in AllChildren.Where(match))
			{
				yield return child;
			}
		}

		/// <summary>
		/// Every descendant, depth first, this object excluded.
		/// </summary>
		public IReadOnlyList<GameObject> AllChildren
		{
			get
			{
				List<GameObject> all = new List<GameObject>();
				AddDescendants(all);
				return all;
			}
		}

		private void AddDescendants(List<GameObject> all)
		{
			foreach (GameObject child in children)
			{
				all.Add(child);
				child.AddDescendants(all);
			}
		}

		/// <summary>
		/// Raised after Enabled changes.
		/// </summary>
		public event Action<GameObject> EnabledChanged;

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				if (enabled != value)
				{
					enabled = value;
					World?.OnGameObjectEnabledChanged(this);
					EnabledChanged?.Invoke(this);
				}
			}
		}

		/// <summary>
		/// Enabled, with every parent enabled.
		/// </summary>
		public bool Active => enabled && (Parent?.Active ?? true);

		/// <summary>
		/// True once Destroy has run.
		/// </summary>
		public bool Destroyed { get; private set; }

		/// <summary>
		/// Whether the native node is released (see Destroy).
		/// </summary>
		public bool IsDisposed()
		{
			return Destroyed && self == IntPtr.Zero;
		}

		public void SetName(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Whether the object exists only for the editor: it, one of its components, or one of its
		/// parents is flagged Editor.
		/// </summary>
		public bool IsEditorOnly()
		{
			return GetFlag(FlagsType.Editor) || components.Any(x => x.GetFlag(Component.FlagsType.Editor)) || (parent?.IsEditorOnly() ?? false);
		}

		[Flags]
		public enum FlagsType
		{
			None = 0,
			/// <summary>
			/// The object exists only for the editor (gizmos, editor cameras).
			/// </summary>
			Editor = 1
		}

		private FlagsType flags;

		public bool GetFlag(FlagsType flag)
		{
			return (flags & flag) == flag;
		}

		public void SetFlag(FlagsType flag, bool value)
		{
			flags = value ? (flags | flag) : (flags & ~flag);
		}

		private string nodeId;

		/// <summary>
		/// The id of the object's node in a Collada scene that animations find it by: its name
		/// and "-node" unless set.
		/// </summary>
		public string NodeId
		{
			get { return nodeId ?? Name + "-node"; }
			set { nodeId = value; }
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_BindToExistingSceneNode(IntPtr self, IntPtr sceneNode, [MarshalAs(UnmanagedType.U1)] bool takeChildren);

		/// <summary>
		/// Makes a node of a native scene the object's node; with takeChildren, its children
		/// become the children of the object's node.
		/// </summary>
		public void BindToExistingSceneNode(IntPtr sceneNode, bool takeChildren)
		{
			GameObject_BindToExistingSceneNode(((INativeReference)this).Self, sceneNode, takeChildren);
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_SetColladaMaterial(IntPtr self, string name, IntPtr material);

		/// <summary>
		/// On a Collada instance, draws the model's material of that name (every material with a
		/// null name) with the given material.
		/// </summary>
		public void SetColladaMaterial(string name, Material material)
		{
			GameObject_SetColladaMaterial(((INativeReference)this).Self, name, material.Handle);
		}

		private readonly HashSet<string> overridenProperties = new HashSet<string>();

		/// <summary>
		/// Marks a property of the object as changed from its template, so that saving the object
		/// keeps the value.
		/// </summary>
		public void SetPropertyOverriden(string propertyName, bool overriden)
		{
			if (overriden)
			{
				overridenProperties.Add(propertyName);
			}
			else
			{
				overridenProperties.Remove(propertyName);
			}
		}

		/// <summary>
		/// SetPropertyOverriden of the member that the name gives.
		/// </summary>
		public void SetTemplateOverride(TName name, bool value)
		{
			SetPropertyOverriden(name.Value, value);
		}

		/// <summary>
		/// The template that declares this object: its template's declared base, followed to the
		/// end (for an instance of a model, the model file's root).
		/// </summary>
		public TNode GetDeclaringTemplate()
		{
			TNode node = Template;
			while (node?.DeclaredBase != null)
			{
				node = node.DeclaredBase;
			}
			return node;
		}

		/// <summary>
		/// An instance of a Collada model: an object declared by the root of a Collada file.
		/// </summary>
		public bool IsColladaRoot()
		{
			TNode declaring = GetDeclaringTemplate();
			return declaring != null && declaring.IsRoot && IsColladaFile(declaring.SourceName);
		}

		/// <summary>
		/// An object made from a Collada file: an instance or one of the nodes inside it.
		/// </summary>
		public bool IsColladaNode()
		{
			TNode declaring = GetDeclaringTemplate();
			return declaring != null && IsColladaFile(declaring.Root.SourceName);
		}

		/// <summary>
		/// The component type that a Collada scene node of that type becomes (see
		/// ColladaTemplateReader).
		/// </summary>
		public static Type ComponentTypeFromNodeType(SceneNodeType nodeType)
		{
			return GameApplication.Instance.GetSystem<ComponentAssemblies>().GetComponentType(nodeType.ToString());
		}

		private static bool IsColladaFile(string sourceName)
		{
			return sourceName != null && (sourceName.EndsWith(".bdae", StringComparison.OrdinalIgnoreCase) || sourceName.EndsWith(".dae", StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// True for the root of a world, which holds the scene components and the level.
		/// </summary>
		public bool IsSceneRoot => World != null && this == World.Root;

		/// <summary>
		/// The names from the world root down, joined by '/'.
		/// </summary>
		public string Path => Parent == null ? (Name ?? "") : Parent.Path + "/" + Name;

		public T GetComponent<T>() where T : class
		{
			foreach (Component component in components)
			{
				if (component is T result)
				{
					return result;
				}
			}
			return null;
		}

		public IEnumerable<T> GetComponents<T>() where T : class
		{
			return components.OfType<T>().ToArray();
		}

		public Component AddComponent(Type type)
		{
			return AddComponent(Construct(() => (Component)Activator.CreateInstance(type, true)));
		}

		public T AddComponent<T>() where T : Component, new()
		{
			return (T)AddComponent(Construct(() => new T()));
		}

		/// <summary>
		/// Makes a component for this object (its constructor sees this object as its GameObject).
		/// </summary>
		internal Component Construct(Func<Component> constructor)
		{
			GameObject former = Component.ConstructingGameObject;
			Component.ConstructingGameObject = this;
			try
			{
				return constructor();
			}
			finally
			{
				Component.ConstructingGameObject = former;
			}
		}

		/// <summary>
		/// Adds the component; in a running world it is created at once and started with the next
		/// update. A second component of a type whose [Component] attribute forbids it throws.
		/// </summary>
		public Component AddComponent(Component component)
		{
			if ((component.GameObject != null && component.GameObject != this) || components.Contains(component))
			{
				throw new InvalidOperationException($"Component {component.Name} already belongs to {component.GameObject.Path}.");
			}
			if (!Component.AllowsMultiple(component.GetType()) && components.Any(x => x.GetType() == component.GetType()) && component.GetType().IsDefined(typeof(ComponentAttribute), false))
			{
				throw new InvalidOperationException($"{Path} already has a component of type {component.GetType().Name}.");
			}
			component.GameObject = this;
			components.Add(component);
			World?.OnComponentAdded(component);
			return component;
		}

		/// <summary>
		/// Stops and destroys the component if the world had started or created it, then removes it.
		/// </summary>
		public void RemoveComponent(Component component)
		{
			if (component.GameObject != this)
			{
				return;
			}
			World?.OnComponentRemoving(component);
			components.Remove(component);
			component.GameObject = null;
		}

		/// <summary>
		/// Removes every component of type T (see RemoveComponent).
		/// </summary>
		public void RemoveComponents<T>() where T : class
		{
			foreach (Component component in components.OfType<T>().Cast<Component>().ToArray())
			{
				RemoveComponent(component);
			}
		}

		public GameObject AddGameObject(GameObject child)
		{
			if (child.parent != null)
			{
				child.parent.children.Remove(child);
			}
			child.parent = this;
			children.Add(child);
			child.SetWorld(World);
			World?.StartAdded();
			return child;
		}

		public GameObject GetChildByName(string name)
		{
			return children.FirstOrDefault(x => x.Name == name);
		}

		/// <summary>
		/// With recursive, the first descendant of that name, depth first.
		/// </summary>
		public GameObject GetChildByName(string name, bool recursive)
		{
			return recursive ? AllChildren.FirstOrDefault(x => x.Name == name) : GetChildByName(name);
		}

		/// <summary>
		/// Makes a child: from the template when one is given (an empty object otherwise), named,
		/// placed and turned as given (in world space).
		/// </summary>
		public GameObject AddGameObject(TObject template = null, string name = null, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None)
		{
			GameObject child = template != null ? GameApplication.Instance.GetSystem<TemplateSystem>().CreateGameObject(template, World) : new GameObject();
			if (name != null)
			{
				child.Name = name;
			}
			AddGameObject(child);
			if (position.HasValue)
			{
				child.WorldPosition = position.Value;
			}
			if (rotation.HasValue)
			{
				child.WorldRotation = rotation.Value;
			}
			return child;
		}

		/// <summary>
		/// Makes a child from the template file of that path (relative to the data path).
		/// </summary>
		public GameObject AddGameObjectFromFile(string fileName)
		{
			return AddGameObject(TemplateSystem.LoadTemplate(fileName));
		}

		/// <summary>
		/// AddGameObject from the template file of that path, read off the update thread; the child
		/// is made where the caller resumes.
		/// </summary>
		public async Task<GameObject> AddGameObjectFromFileAsync(string fileName, string name, Vector3? position, Quaternion? rotation, CreateOptions options, CancellationToken ct)
		{
			TObject template = await Task.Run(() => TemplateSystem.LoadTemplate(fileName), ct);
			ct.ThrowIfCancellationRequested();
			return AddGameObject(template, name, position, rotation, options);
		}

		public IEnumerable<GameObject> GetChildrenByName(string name)
		{
			return children.Where(x => x.Name == name).ToArray();
		}

		/// <summary>
		/// Stops and destroys every component of the tree, children first, then detaches it.
		/// </summary>
		public void Destroy()
		{
			if (Destroyed)
			{
				return;
			}
			World?.OnGameObjectDestroying(this);
			foreach (GameObject child in children.ToArray())
			{
				child.Destroy();
			}
			parent?.children.Remove(this);
			parent = null;
			SetWorld(null);
			Destroyed = true;
			if (self != IntPtr.Zero)
			{
				GameObject_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		public void Dispose()
		{
			Destroy();
		}

		/// <summary>
		/// Makes this object the root of the world's tree.
		/// </summary>
		internal void SetWorldRoot(World world)
		{
			World = world;
		}

		internal void SetWorld(World world)
		{
			if (World == world)
			{
				return;
			}
			World = world;
			if (world != null)
			{
				foreach (Component component in components.ToArray())
				{
					world.OnComponentAdded(component);
				}
			}
			foreach (GameObject child in children.ToArray())
			{
				child.SetWorld(world);
			}
		}

		private IntPtr self;

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GameObject_Construct();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_Destruct(IntPtr self);

		/// <summary>
		/// The object's node in the native scene, made the first time it is asked for (an object
		/// that only the managed side uses has none).
		/// </summary>
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
				{
					if (Destroyed)
					{
						throw new ObjectDisposedException($"Object {Path} is destroyed.");
					}
					self = GameObject_Construct();
				}
				return self;
			}
		}

		public override string ToString()
		{
			return Path;
		}
	}
}
