namespace Ixtarex.Engine
{
	/// <summary>
	/// How the exposure of a camera or probe is set (see IExposureCompensated): from the scene's
	/// light with a compensation, or from an absolute ISO 100 value.
	/// </summary>
	public enum ExposureModes
	{
		Automatic,
		Absolute
	}
}
