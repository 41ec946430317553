namespace Ixtarex.Engine
{
	/// <summary>
	/// The base of the components that hold a group of settings (log filters, debug app
	/// preferences...), kept on the application's settings object.
	/// </summary>
	public abstract class AbstractSettingsComponent : Component
	{
	}
}
