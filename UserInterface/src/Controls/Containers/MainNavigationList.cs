/*
 * Supplies the main navigation menu with a fixed data list of five entries, filled once in the
 * constructor in the order Gifts, Crew, Play, Store, Watch. Each entry's icon name is the text of
 * its target enum member, and every notification count starts at zero.
 */
namespace UserInterface.Controls.Containers
{
    using Ixtarex.Engine.UI.Data.List;

    public class MainNavigationList : DataListSource<MainNavigationEntryData>
    {
        public MainNavigationList()
            : base()
        {
            // Items are added in the order they are listed, so the Main target, labelled Play,
            // sits third of the five.
            Add(new MainNavigationEntryData() { Target = MainNavigationEntryData.NavigationTarget.Gifts,   Label = "Gifts", Icon = MainNavigationEntryData.NavigationTarget.Gifts.ToString(),   NotificationsCount = 0 });
            Add(new MainNavigationEntryData() { Target = MainNavigationEntryData.NavigationTarget.Crew,    Label = "Crew",  Icon = MainNavigationEntryData.NavigationTarget.Crew.ToString(),    NotificationsCount = 0 });
            Add(new MainNavigationEntryData() { Target = MainNavigationEntryData.NavigationTarget.Main,    Label = "Play",  Icon = MainNavigationEntryData.NavigationTarget.Main.ToString(),    NotificationsCount = 0 });
            Add(new MainNavigationEntryData() { Target = MainNavigationEntryData.NavigationTarget.Store,   Label = "Store", Icon =  MainNavigationEntryData.NavigationTarget.Store.ToString(),   NotificationsCount = 0 });
            Add(new MainNavigationEntryData() { Target = MainNavigationEntryData.NavigationTarget.Watch,   Label = "Watch", Icon = MainNavigationEntryData.NavigationTarget.Watch.ToString(),   NotificationsCount = 0 });
        }
    }

    public class MainNavigationEntryData
    {
        /// <summary>
        /// None is not used by any entry built here; only the five other members get list items.
        /// </summary>
        public enum NavigationTarget
        {
            None,
            Gifts,
            Crew,
            Main,
            Store,
            Watch,
        }

        public NavigationTarget Target{ get; set;}
        public string Label { get; set; }
        public string Icon { get; set; }
        public int NotificationsCount { get; set; }
    }
}
