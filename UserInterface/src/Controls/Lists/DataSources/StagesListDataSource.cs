/*
 * Builds the stage list for selection. StagesEntries fills itself when it is constructed: with the
 * debug switch on, it takes every "*.level" file under "Scenes/". Otherwise it takes the world's
 * StageListComponent entries whose Display flag is true. StagesListDataSource then adds those
 * stages after handing its constructor argument to the base class.
 */
using System.Collections.Generic;
using System.Linq;

using System.IO;

using Game;
using Ixtarex.Engine.UI.Data.List;
using Ixtarex.Engine.Events;
using Ixtarex.Engine;
using Ixtarex.Engine.Actions;
using Ixtarex.Engine.UI.Controls.List;

using Ixtarex.Engine.UI.Data;
using UserInterface.Controls.Menus.Debug;

namespace UserInterface.Controls.Lists.DataSources
{
    class StagesEntries : List<StageData>
    {
        public StagesEntries()
        {
            SetEntries();
        }

        void SetEntries()
        {
            string path = "Scenes/";

            // The search covers subfolders too, and each file path is stored relative to the data
            // path. No other StageData fields are set on this path.
            if (DebugSwitches.ListAllLevelsInStageSelection)
            {
                string[] files = Directory.GetFiles(GameApplication.GetAbsolutePath(path), "*.level", SearchOption.AllDirectories);
                foreach(string file in files)
                {
                    Add(new StageData { Path = GameApplication.GetRelativeToDataPath(file) });
                }
            }
            else
            {
                StageListComponent stageListComponent = UserInterface.GameExtensions.UserInterfaceToWorldExtensions.GetComponent<StageListComponent>();
                // A missing component or a missing collection leaves the list empty.
                if(stageListComponent != null && stageListComponent.StageDataCollection != null)
                {
                    AddRange(stageListComponent.StageDataCollection.Where(x => x.Display == true));

                }
            }
        }
    }

    public class StagesListDataSource : DataListSource<StageData>
    {
        public static string SURVEY = "survey";
        /// <summary>
        /// Stages are added one by one after the base constructor has received the entries
        /// argument.
        /// </summary>
        public StagesListDataSource(IEnumerable<StageData> entries) : base(entries)
        {
            StagesEntries stagesEntries = new StagesEntries();

            foreach (var entry in stagesEntries)
            {
                Add(entry);
            }
        }
    }
}
