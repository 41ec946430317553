using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// What a world render pass draws; handed to the components' OnBeforeRender and OnRender.
	/// </summary>
	public class RenderInfo
	{
		public World World { get; internal set; }

		public RenderFilter Filter { get; internal set; }

		/// <summary>
		/// Whether the pass clears the target first.
		/// </summary>
		public bool Clear { get; internal set; }

		/// <summary>
		/// The camera the pass is drawn through (the world's main camera unless a view sets one).
		/// </summary>
		public CameraComponent Camera { get; set; }

		/// <summary>
		/// The view drawn: IntPtr.Zero for the screen, else the native id of an editor view.
		/// </summary>
		public IntPtr ViewId { get; set; }

		/// <summary>
		/// The size of the view, in pixels.
		/// </summary>
		public int Width { get; set; }

		public int Height { get; set; }

		public bool DebugVisible { get; set; }

		public bool EditorVisible { get; set; }

		public bool MenuVisible { get; set; } = true;

		public bool IsEditorView { get; set; }

		public bool PostProcessVisible { get; set; } = true;

		/// <summary>
		/// A pass of a view, filled in by the view (see GameView.Render).
		/// </summary>
		public RenderInfo()
		{
		}

		/// <summary>
		/// A pass of the world on the screen through its main camera.
		/// </summary>
		public RenderInfo(World world, RenderFilter filter, bool clear)
		{
			World = world;
			Filter = filter;
			Clear = clear;
			Camera = world.MainCamera;
			// The world's own render is the screen's.
			Width = RenderTarget.ScreenRenderTarget.Width;
			Height = RenderTarget.ScreenRenderTarget.Height;
		}
	}
}
