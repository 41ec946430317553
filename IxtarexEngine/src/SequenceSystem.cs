namespace Ixtarex.Engine
{
	/// <summary>
	/// The application's cutscene sequences; nothing plays until a game starts one.
	/// </summary>
	public class SequenceSystem : ISystem
	{
		public void OnCreate()
		{
		}

		public void OnUpdate(double dt)
		{
		}

		public void OnDestroy()
		{
		}
	}
}
