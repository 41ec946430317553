using Ixtarex.Engine;

namespace Game.Components.Debug
{
	/// <summary>
	/// Placed in a level of a debug build: while it is enabled the main root shows the debug layer.
	/// GetInstance returns the last one created that is not destroyed yet.
	/// </summary>
	[Component("Debug/DebugComponent")]
	public class DebugComponent : Component
	{
		private static DebugComponent instance;

		public static DebugComponent GetInstance()
		{
			return instance;
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			instance = this;
		}

		protected override void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
			base.OnDestroy();
		}
	}
}
