using System;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Owns one display tree: at OnCreate it builds its root from its data, RootFile (a .ui
	/// layout) or else RootType (a display type by its short name), and puts it on the stage of
	/// its SWFComponent. The world then advances it every frame (while paused too, with
	/// UpdateOnPause) and calls OnEndRenderLayer after the world's render.
	/// </summary>
	public class UIRootComponent : Component
	{
		protected DisplayObjectContainer root;

		/// <summary>
		/// Raised after CreateRoot, also when the data names no root.
		/// </summary>
		public event EventHandler RootCreated;

		/// <summary>
		/// The short name of the root's type, for example "RootMeta".
		/// </summary>
		public string RootType { get; set; }

		/// <summary>
		/// A .ui layout that the root is read from; it wins over RootType.
		/// </summary>
		public string RootFile { get; set; }

		public DisplayObjectContainer Root
		{
			get { return root; }
		}

		/// <summary>
		/// The file that the display lists are rendered through.
		/// </summary>
		public SWFFile SWFFile
		{
			get { return FlashEngine.Instance.DefaultSWFFile; }
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			CreateRoot();
		}

		protected override void OnDestroy()
		{
			DestroyRoot();
			base.OnDestroy();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			Advance();
		}

		protected internal virtual void CreateRoot()
		{
			if (!string.IsNullOrEmpty(RootFile))
			{
				root = DisplayObject.CreateFromFile(RootFile);
			}
			else if (!string.IsNullOrEmpty(RootType))
			{
				Type type = DisplayObject.GetTypeByShortName(RootType);
				if (type == null)
				{
					throw new TypeLoadException(string.Format("No display object type is named '{0}'.", RootType));
				}
				root = DisplayObject.Create(type);
			}

			if (root != null)
			{
				FindSWFComponent()?.Stage?.AddChild(root);
			}

			RootCreated?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Disposes the root; it stays in its parent's list until the owner takes it out.
		/// </summary>
		internal virtual void DestroyRoot()
		{
			if (root != null)
			{
				root.Dispose();
				root = null;
			}
		}

		protected virtual void Advance()
		{
		}

		internal virtual void OnEndRenderLayer(RenderInfo renderInfo)
		{
		}

		/// <summary>
		/// The SWFComponent of this game object, or else the first active one of the world.
		/// </summary>
		protected virtual SWFComponent FindSWFComponent()
		{
			return GameObject?.GetComponent<SWFComponent>() ?? World?.EnumerateActiveComponents<SWFComponent>().FirstOrDefault();
		}
	}
}
