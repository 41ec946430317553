using System;
using System.Collections.Generic;
using System.Reflection;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;

namespace Ixtarex.Engine.UI.Diagnostics
{
    /// <summary>
    /// The debug menu: a column of buttons, one per section of ReflectionDebugMenuData; a section
    /// shows a button per [Debug] method, which a tap runs, and a "BACK" button.
    /// </summary>
    public class DebugMenu : Menu
    {
        const float ButtonWidth = 300;
        const float ButtonHeight = 40;

        VerticalLayout column = new VerticalLayout { VSpacing = 4 };

        public DebugMenu()
        {
            Layout = column;
            ShowSections();
        }

        /// <summary>
        /// The scale the whole menu is shown at.
        /// </summary>
        public float MenuScale
        {
            get { return ScaleX; }
            set { ScaleX = ScaleY = value; }
        }

        void ShowSections()
        {
            Clear();
            foreach (string section in ReflectionDebugMenuData.Instance.SectionNames)
            {
                string name = section;
                AddEntry(name.ToUpperInvariant(), () => ShowSection(name));
            }
            column.TryUpdateLayout();
        }

        void ShowSection(string section)
        {
            Clear();
            AddEntry("BACK", ShowSections);
            List<MethodInfo> methods;
            if (ReflectionDebugMenuData.Instance.Sections.TryGetValue(section, out methods))
            {
                foreach (MethodInfo method in methods)
                {
                    MethodInfo m = method;
                    AddEntry(m.Name, () => m.Invoke(null, null));
                }
            }
            column.TryUpdateLayout();
        }

        void Clear()
        {
            foreach (DisplayObject child in Children)
            {
                RemoveChild(child);
                child.Dispose();
            }
        }

        /// <summary>
        /// A grey button with the label that runs the action when tapped.
        /// </summary>
        protected Button AddEntry(string label, Action action)
        {
            Button button = new Button
            {
                Name = label,
                BackgroundSprite = new RectangleSprite { Width = ButtonWidth, Height = ButtonHeight, FillColor = Color32.DarkGray },
                HitRect = new Rectangle(0, 0, ButtonWidth, ButtonHeight),
                Label = label
            };
            button.TouchTap += (sender, e) => action();
            AddChild(button);
            return button;
        }
    }
}
