/*
 * Event data carrying a string label for UI animation events.
 */
using System;
namespace UserInterface.Animations
{
    public class UIAnimEventArgs : EventArgs
    {
        public string Label {get; set;}

        public UIAnimEventArgs()
        {

        }
    }
}
