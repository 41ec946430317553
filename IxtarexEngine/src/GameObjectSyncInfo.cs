using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The server's view of a game object with a network id: its synchronized components, and
	/// whether it is synchronized at all.
	/// </summary>
	public class GameObjectSyncInfo
	{
		private readonly List<Component> components = new List<Component>();

		private bool allowSynchronization = true;

		public GameObjectSyncInfo(GameObject gameObject, int id)
		{
			GameObject = gameObject;
			Id = id;
			gameObject.EnabledChanged += x => StatusChanged?.Invoke(this);
		}

		public GameObject GameObject { get; private set; }

		public int Id { get; private set; }

		public bool HasComponents => components.Count > 0;

		public bool AllowSynchronization
		{
			get
			{
				return allowSynchronization;
			}
			set
			{
				if (allowSynchronization != value)
				{
					allowSynchronization = value;
					SynchronizableChanged?.Invoke(this, null);
				}
			}
		}

		public bool IsSynchronizable => allowSynchronization && components.Any(x => SyncInfo.Get(x.GetType()).Synchronizable) && GameObject.GetComponent<UnsynchronizableComponent>() == null;

		/// <summary>
		/// Raised when the object becomes active or inactive.
		/// </summary>
		public event Action<GameObjectSyncInfo> StatusChanged;

		public event Action<GameObjectSyncInfo, Component> SynchronizableChanged;

		public void AddComponent(Component component)
		{
			if (!components.Contains(component))
			{
				bool was = IsSynchronizable;
				components.Add(component);
				if (was != IsSynchronizable)
				{
					SynchronizableChanged?.Invoke(this, component);
				}
			}
		}

		public void RemoveComponent(Component component)
		{
			bool was = IsSynchronizable;
			if (components.Remove(component) && was != IsSynchronizable)
			{
				SynchronizableChanged?.Invoke(this, component);
			}
		}
	}

	/// <summary>
	/// How a client makes again a synchronized object that the server made: the template it came
	/// from, its name, parent and place.
	/// </summary>
	public class GameObjectCreationSettings
	{
		public string Template { get; set; }

		public string Name { get; set; }

		public UnresolvedGameObject Parent { get; set; }

		public Vector3 Position { get; set; }

		public Quaternion Rotation { get; set; }

		public bool Disabled { get; set; }
	}

	/// <summary>
	/// A reference to a game object that travels by its path in the world and is looked up on the
	/// other side.
	/// </summary>
	public class UnresolvedGameObject : IUnresolvedReference
	{
		public UnresolvedGameObject()
		{
		}

		public UnresolvedGameObject(GameObject gameObject)
		{
			Path = gameObject?.Path;
		}

		public string Path { get; set; }

		public bool Valid => !string.IsNullOrEmpty(Path);

		public bool CanResolve => Resolve() != null;

		public object Resolve()
		{
			World world = GameApplication.Instance?.World;
			if (!Valid || world == null)
			{
				return null;
			}
			if (world.Root.Path == Path)
			{
				return world.Root;
			}
			return world.Root.AllChildren.FirstOrDefault(x => x.Path == Path);
		}
	}
}
