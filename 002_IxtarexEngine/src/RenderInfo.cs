namespace Ixtarex.Engine
{
	/// <summary>
	/// What a world render pass draws; handed to the components' OnBeforeRender and OnRender.
	/// </summary>
	public class RenderInfo
	{
		public World World { get; private set; }

		public RenderFilter Filter { get; private set; }

		/// <summary>
		/// Whether the pass clears the target first.
		/// </summary>
		public bool Clear { get; private set; }

		/// <summary>
		/// The camera the pass is drawn through: the world's main camera.
		/// </summary>
		public CameraComponent Camera { get; private set; }

		public RenderInfo(World world, RenderFilter filter, bool clear)
		{
			World = world;
			Filter = filter;
			Clear = clear;
			Camera = world.MainCamera;
			// The world's own render is the screen's, with the menus shown.
			Width = RenderTarget.ScreenRenderTarget.Width;
			Height = RenderTarget.ScreenRenderTarget.Height;
			MenuVisible = true;
		}

		public int Width { get; set; }

		public int Height { get; set; }

		/// <summary>
		/// Whether the UI (SWFComponent stages) is drawn in this pass.
		/// </summary>
		public bool MenuVisible { get; set; }
	}
}
