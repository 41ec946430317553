using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Linq;
using System.Reflection;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The base of every behaviour held by a game object. The world calls the lifecycle methods
	/// in this order: OnCreate (every component of a loaded tree before any OnStart), OnStart,
	/// OnPostStart, then each frame OnConstantUpdate (at the fixed rate), OnUpdate, OnPostUpdate,
	/// and around drawing OnBeforeRender and OnRender; OnActivate/OnDeactivate follow Enabled while
	/// started; at unload OnStop, then OnDestroy.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(ObjectReferenceConverter))]
	public class Component
	{
		[Flags]
		public enum FlagsType
		{
			None = 0,
			/// <summary>
			/// The component is written when its game object is saved to a template.
			/// </summary>
			CanSave = 1,
			/// <summary>
			/// The component exists only for the editor.
			/// </summary>
			Editor = 2
		}

		internal enum LifeState
		{
			New,
			Created,
			Started,
			Stopped,
			Destroyed
		}

		private bool enabled = true;

		private string name;

		private FlagsType flags = FlagsType.CanSave;

		internal LifeState State { get; set; }


		/// <summary>
		/// Whether OnActivate was called last (rather than OnDeactivate).
		/// </summary>
		internal bool Activated { get; set; }

		/// <summary>
		/// The game object that a component made now is for (see GameObject.AddComponent and
		/// TemplateSystem): constructors may already use their GameObject and World.
		/// </summary>
		[ThreadStatic]
		internal static GameObject ConstructingGameObject;

		[TemplateIgnore(true)]
		public GameObject GameObject { get; internal set; } = TakeConstructingGameObject();

		/// <summary>
		/// Only the component being made takes the game object: components that its constructor
		/// makes in turn have none.
		/// </summary>
		private static GameObject TakeConstructingGameObject()
		{
			GameObject gameObject = ConstructingGameObject;
			ConstructingGameObject = null;
			return gameObject;
		}

		/// <summary>
		/// The game object's world; while a template tree is made, the world it is made for.
		/// </summary>
		[TemplateIgnore(true)]
		public World World => GameObject?.World ?? TemplateSystem.BuildingWorld;

		/// <summary>
		/// The template the component was built from; null for one made in code.
		/// </summary>
		[TemplateIgnore(true)]
		public TObject Template { get; internal set; }

		/// <summary>
		/// Defaults to the name made from the type, see GetDefaultName.
		/// </summary>
		[TemplateIgnore(true)]
		public string Name
		{
			get
			{
				return name ?? GetDefaultName(GetType());
			}
			set
			{
				name = value;
			}
		}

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
					World?.OnComponentEnabledChanged(this);
					RaisePropertyChanged(nameof(Enabled));
				}
			}
		}

		/// <summary>
		/// Enabled, on a game object that is active in its hierarchy.
		/// </summary>
		[TemplateIgnore(true)]
		public bool Active => enabled && (GameObject?.Active ?? false);

		[TemplateIgnore(true)]
		public bool Started => State == LifeState.Started;

		[TemplateIgnore(true)]
		public bool Destroyed => State == LifeState.Destroyed;

		public delegate void PropertyChangedDelegate(Component sender, string propertyName);

		/// <summary>
		/// Raised after a property set through NotifySet (or RaisePropertyChanged) changes.
		/// </summary>
		public event PropertyChangedDelegate PropertyChanged;

		private CancellationTokenSource cancellation;

		/// <summary>
		/// Cancelled when the component is destroyed.
		/// </summary>
		[TemplateIgnore(true)]
		public CancellationToken CancellationToken
		{
			get
			{
				if (cancellation == null)
				{
					cancellation = new CancellationTokenSource();
					if (State == LifeState.Destroyed)
					{
						cancellation.Cancel();
					}
				}
				return cancellation.Token;
			}
		}

		/// <summary>
		/// Whether OnUpdate also runs while the world loads a level.
		/// </summary>
		[TemplateIgnore(true)]
		public bool UpdateOnLoad { get; set; }

		/// <summary>
		/// Whether OnUpdate also runs while the world is paused.
		/// </summary>
		[TemplateIgnore(true)]
		public bool UpdateOnPause { get; set; }

		/// <summary>
		/// True once OnCreate has run.
		/// </summary>
		[TemplateIgnore(true)]
		public bool Created => State != LifeState.New;

		/// <summary>
		/// The index of this component among the components of its type on its game object; with
		/// the type, it finds the component again on the same object of another peer.
		/// </summary>
		public int GetNetworkId()
		{
			if (GameObject == null)
			{
				return -1;
			}
			int index = 0;
			foreach (Component component in GameObject.Components)
			{
				if (component == this)
				{
					return index;
				}
				if (component.GetType() == GetType())
				{
					index++;
				}
			}
			return -1;
		}

		/// <summary>
		/// A call of this component's [Remote] method (the caller by default), sent with the next
		/// RPC packet when it must run on the other side.
		/// </summary>
		public RemoteCall RemoteCall([CallerMemberName] string methodName = null)
		{
			return this.RemoteCall(true, methodName);
		}

		/// <summary>
		/// A request of this component's [Remote] method (the caller by default) whose answer is
		/// awaited when it must run on the other side.
		/// </summary>
		public RemoteRequestContext RemoteRequest([CallerMemberName] string methodName = null)
		{
			return new RemoteRequestContext(this, methodName, RemoteCallExtensions.MustForward(this, methodName, false));
		}

		/// <summary>
		/// Sets the field and raises PropertyChanged when the value differs; returns whether it did.
		/// </summary>
		protected bool NotifySet<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}
			field = value;
			RaisePropertyChanged(propertyName);
			return true;
		}

		/// <summary>
		/// Sets the name; with unique, a number is added when another component of the game
		/// object has that name already ("Material", "Material1", ...).
		/// </summary>
		public void SetName(string name, bool unique)
		{
			string newName = name;
			for (int i = 1; unique && GameObject != null && GameObject.Components.Any(x => x != this && x.Name == newName); i++)
			{
				newName = name + i;
			}
			Name = newName;
		}

		public bool GetFlag(FlagsType flag)
		{
			return (flags & flag) == flag;
		}

		public void SetFlag(FlagsType flag, bool value)
		{
			flags = value ? (flags | flag) : (flags & ~flag);
		}

		/// <summary>
		/// The first component of type T on the same game object, this one included.
		/// </summary>
		public T GetComponent<T>() where T : class
		{
			return GameObject?.GetComponent<T>();
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			OnPropertyChanged(propertyName);
			PropertyChanged?.Invoke(this, propertyName);
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
		}

		protected virtual void OnCreate()
		{
		}

		public virtual void OnStart()
		{
		}

		public virtual void OnPostStart()
		{
		}

		public virtual void OnActivate()
		{
		}

		public virtual void OnDeactivate()
		{
		}

		public virtual void OnConstantUpdate()
		{
		}

		public virtual void OnUpdate()
		{
		}

		public virtual void OnPostUpdate()
		{
		}

		public virtual void OnBeforeRender(RenderInfo renderInfo)
		{
		}

		public virtual void OnRender(RenderInfo renderInfo)
		{
		}

		public virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		/// <summary>
		/// Called by the editor each frame, in edit mode as in play mode; the game's own loop never
		/// calls it.
		/// </summary>
		public virtual void OnEditorUpdate()
		{
		}

		private readonly System.Collections.Generic.HashSet<TName> templateOverrides = new System.Collections.Generic.HashSet<TName>();

		/// <summary>
		/// Marks a member of this component as changed from its template, so that saving the
		/// object keeps the value.
		/// </summary>
		public void SetTemplateOverride(TName name, bool value)
		{
			if (value)
			{
				templateOverrides.Add(name);
			}
			else
			{
				templateOverrides.Remove(name);
			}
		}

		public bool GetTemplateOverride(TName name)
		{
			return templateOverrides.Contains(name);
		}

		/// <summary>
		/// SetTemplateOverride of the property of that name.
		/// </summary>
		public void SetPropertyOverriden(string propertyName, bool overriden)
		{
			SetTemplateOverride(TName.PropertyName(propertyName), overriden);
		}

		/// <summary>
		/// Whether the component exists only for the editor: its Editor flag, an [EditorOnly] type,
		/// or an editor-only game object.
		/// </summary>
		public bool IsEditorOnly()
		{
			return GetFlag(FlagsType.Editor) || GetType().IsDefined(typeof(EditorOnlyAttribute), true) || (GameObject?.IsEditorOnly() ?? false);
		}

		internal void RunCreate()
		{
			OnCreate();
		}

		/// <summary>
		/// Raised when the component is destroyed, before its OnDestroy.
		/// </summary>
		public event Action<Component> Destroying;

		internal void RunDestroy()
		{
			cancellation?.Cancel();
			Destroying?.Invoke(this);
			OnDestroy();
		}

		/// <summary>
		/// The end of the fast access chain (see Ixtarex.Aspects.IFastAccess): no member of
		/// Component has a token.
		/// </summary>
		protected static int GetFastAccessToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			throw new MissingMemberException(fastTokenKey.TypeKey, fastTokenKey.MemberName);
		}

		public void SetFastValue(int token, int level, object value)
		{
			throw new Ixtarex.Aspects.FastAccessException(token);
		}

		public object GetFastValue(int token, int level)
		{
			throw new Ixtarex.Aspects.FastAccessException(token);
		}

		// The fast access chain under the names that the woven subclasses call it by.
		protected static int FastToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			return GetFastAccessToken(fastTokenKey, level);
		}

		/// <summary>
		/// Writes the member; true when it was written (then the caller ends the access).
		/// </summary>
		protected bool FastWrite(int token, int level, object value)
		{
			SetFastValue(token, level, value);
			return true;
		}

		protected object FastRead(int token, int level)
		{
			return GetFastValue(token, level);
		}

		/// <summary>
		/// Called after a member is written through fast access: raises PropertyChanged with the
		/// token as the property name.
		/// </summary>
		protected void __EndAccess__(int token, object value)
		{
			RaisePropertyChanged("#" + token);
		}

		protected static int ResolveFastToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			return GetFastAccessToken(fastTokenKey, level);
		}

		protected static int ResolveComponentFastToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			return GetFastAccessToken(fastTokenKey, level);
		}

		protected void WriteFastValue(int token, int level, object value)
		{
			SetFastValue(token, level, value);
		}

		protected object ReadFastValue(int token, int level)
		{
			return GetFastValue(token, level);
		}

		/// <summary>
		/// The type name less a "Component" ending: LevelsComponent gives "Levels".
		/// </summary>
		public static string GetDefaultName(Type type)
		{
			string typeName = type.Name;
			int generic = typeName.IndexOf('`');
			if (generic > 0)
			{
				typeName = typeName.Substring(0, generic);
			}
			if (typeName.Length > "Component".Length && typeName.EndsWith("Component", StringComparison.Ordinal))
			{
				typeName = typeName.Substring(0, typeName.Length - "Component".Length);
			}
			return typeName;
		}

		/// <summary>
		/// The AllowMultiple of the type's [Component] attribute, false without one.
		/// </summary>
		public static bool AllowsMultiple(Type type)
		{
			return type.GetCustomAttribute<ComponentAttribute>(false)?.AllowMultiple ?? false;
		}

		public override string ToString()
		{
			return $"{GameObject?.Path}/{Name} ({GetType().Name})";
		}
	}
}
