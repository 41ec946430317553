using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// Stack events raised to menu listeners.
    /// </summary>
    public enum MenuEvent
    {
        None,
        Push,
        Pop,
        FocusIn,
        FocusOut,
        StackChanged,
    }

    public delegate void MenuStackEventHandler(object sender, MenuEventArgs e);
}
