namespace Ixtarex.Engine
{
	/// <summary>
	/// A surface that the engine renders into. ScreenRenderTarget is the device's screen, its
	/// size in pixels as the game options report it.
	/// </summary>
	public class RenderTarget
	{
		public static RenderTarget ScreenRenderTarget { get; } = new RenderTarget();

		GameOptionManager Options => GameApplication.Instance?.GetSystem<GameOptionManager>();

		public int Width => Options?.DevicePixelWidth ?? 0;

		public int Height => Options?.DevicePixelHeight ?? 0;
	}
}
