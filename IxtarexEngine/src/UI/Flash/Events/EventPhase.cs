namespace Ixtarex.Engine.UI.Flash.Events 
{
    /// <summary>
	/// Provides the phases of the event flow.
	/// </summary>
	public enum EventPhase  
	{
		/// <summary>
		/// The order of phases is capture, then target, then bubbling.
		/// </summary>
		Capturing,				//!< The event is in the capture phase.
		Target,					//!< The event has reached its target.
		Bubbling				//!< The event is in its bubbling phase.
	}
}
