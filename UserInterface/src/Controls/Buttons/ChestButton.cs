/*
 * A list button for ChestData entries, drawn from its UI asset. The untyped SetData overload casts
 * the list's object with "as" and forwards it, so any other type reaches the typed overload as
 * null.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.Events;
using Ixtarex.Engine.UI.Animation.Easing;
using static Ixtarex.Engine.UI.Animation.Tween;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Data;
using UserInterface.Controls.Buttons.Base;
using UserInterface.Controls.Lists;

namespace UserInterface.Controls.Buttons
{
    [UIAsset("./Menus/Templates/Controls/Buttons/ChestButton.ui"), UIDesigner]
    public class ChestButton : BaseButton, IListDataHandler<ChestData>
    {
        public void SetData(ChestData data)
        {
        }

        public void SetData(object data)
        {
            SetData(data as ChestData);
        }

        public ChestButton() : base()
        {
        }
    }
}
