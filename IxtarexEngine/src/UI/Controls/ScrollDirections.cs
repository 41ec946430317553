/*
 * Scroll axis values: Horizontal is zero and Vertical is one.
 */
using System;

namespace Ixtarex.Engine.UI.Controls
{
    [Flags]
    public enum ScrollDirections
    {
        Horizontal = 0,
        Vertical = 1
    }
}
