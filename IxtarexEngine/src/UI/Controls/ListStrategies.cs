namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// Types of list strategies.
    /// </summary>
    public enum ListStrategies
    {
        // Left aligned list with vertical movement. 
        LeftAligned,
        // Top aligned list with horizontal movement. 
        TopAligned,
        // A horizontal line of items, with the first item centered with the List bounds, and moves towards the left from the middle
        HorizontalCentered
    }
}
