namespace Ixtarex.Engine
{
	/// <summary>
	/// Draws the outlines of the objects that ask for one, by the technique RenderTech names.
	/// </summary>
	[Component("Graphics/Outline Manager", false)]
	[KeepInHeadlessMode(false)]
	public class OutlineManagerComponent : Component
	{
		public enum OutlineRenderTech
		{
			StencilTest,
			ScreenSpace
		}

		public static OutlineRenderTech RenderTech { get; set; } = OutlineRenderTech.StencilTest;
	}
}
