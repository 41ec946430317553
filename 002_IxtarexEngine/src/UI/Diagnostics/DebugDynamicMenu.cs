using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Diagnostics
{
    /// <summary>
    /// A column of debug buttons that code adds and removes while the game runs (Add, Remove),
    /// shown in every DebugDynamicMenu.
    /// </summary>
    public class DebugDynamicMenu : ContainerControl
    {
        static Dictionary<string, Action> entries = new Dictionary<string, Action>();
        static event EventHandler EntriesChanged;

        public DebugDynamicMenu()
        {
            Layout = new VerticalLayout { VSpacing = 4 };
            AddedToStage += (sender, e) => { EntriesChanged += OnEntriesChanged; Rebuild(); };
            RemovedFromStage += (sender, e) => EntriesChanged -= OnEntriesChanged;
        }

        public static void Add(string label, Action action)
        {
            entries[label] = action;
            EntriesChanged?.Invoke(null, EventArgs.Empty);
        }

        public static void Remove(string label)
        {
            if (entries.Remove(label))
                EntriesChanged?.Invoke(null, EventArgs.Empty);
        }

        void OnEntriesChanged(object sender, EventArgs e)
        {
            Rebuild();
        }

        void Rebuild()
        {
            foreach (DisplayObject child in Children)
            {
                RemoveChild(child);
                child.Dispose();
            }
            foreach (KeyValuePair<string, Action> entry in entries)
            {
                Action action = entry.Value;
                Button button = new Button { Name = entry.Key, HitRect = new Rectangle(0, 0, 200, 40), Label = entry.Key };
                button.TouchTap += (s, e) => action();
                AddChild(button);
            }
        }
    }
}
