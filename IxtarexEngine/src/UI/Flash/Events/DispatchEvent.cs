namespace Ixtarex.Engine.UI.Flash.Events
{
    /// <summary>
    /// The handler for dispatched events.
    /// </summary>
    public delegate void EventDelegate(object sender, Event e); //!< Function delegate for an event.
}
