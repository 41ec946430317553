/*
 * Menu stack notifications: a MenuEvent kind, a handler delegate, and event args that carry the
 * kind and the Menu affected, both set in the constructor.
 */
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
    public enum MenuEvent
    {
        /// <summary>
        /// None is 0, the default MenuEvent.
        /// </summary>
        None,
        Push,
        Pop,
        FocusIn,
        FocusOut,
        StackChanged,
    }

    public delegate void MenuStackEventHandler(object sender, MenuEventArgs e);
}

namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// What happened in a menu stack, and to which menu.
    /// </summary>
    public class MenuEventArgs : System.EventArgs
    {
        public MenuEventArgs(MenuEvent menuEvent, Menu menu)
        {
            Event = menuEvent;
            Menu = menu;
        }

        public MenuEvent Event { get; private set; }

        public Menu Menu { get; private set; }
    }
}
