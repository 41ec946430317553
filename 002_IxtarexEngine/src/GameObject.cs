using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A node of a world's tree: a name, child game objects and components. Trees are made from
	/// templates by the TemplateSystem; a tree attached under a world's root joins that world, and
	/// the world runs the lifecycle of its components.
	/// </summary>
	public class GameObject : IDisposable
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
		/// Every descendant, depth first, this object excluded.
		/// </summary>
		public IEnumerable<GameObject> AllChildren
		{
			get
			{
				foreach (GameObject child in children.ToArray())
				{
					yield return child;
					foreach (GameObject grandChild in child.AllChildren)
					{
						yield return grandChild;
					}
				}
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

		public bool IsDisposed { get; private set; }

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
			return AddComponent((Component)Activator.CreateInstance(type, true));
		}

		public T AddComponent<T>() where T : Component, new()
		{
			return (T)AddComponent(new T());
		}

		/// <summary>
		/// Adds the component; in a running world it is created at once and started with the next
		/// update. A second component of a type whose [Component] attribute forbids it throws.
		/// </summary>
		public Component AddComponent(Component component)
		{
			if (component.GameObject != null)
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

		public GameObject AddGameObject(GameObject child)
		{
			if (child.parent != null)
			{
				child.parent.children.Remove(child);
			}
			child.parent = this;
			children.Add(child);
			child.SetWorld(World);
			return child;
		}

		public GameObject GetChildByName(string name)
		{
			return children.FirstOrDefault(x => x.Name == name);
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
			if (IsDisposed)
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
			IsDisposed = true;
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

		public override string ToString()
		{
			return Path;
		}
	}
}
