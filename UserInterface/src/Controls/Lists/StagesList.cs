/*
 * A scrolling stage picker. The constructor sets a quintic ease-out scroll, the swipe limits and
 * input smoothing. DistanceCallback shrinks and tilts items by their distance and movement. The
 * lookup methods cast dataSource to StagesListDataSource, find a stage's index and scroll to it.
 * GetSelectedStage maps Value back to an entry.
 */
using System;

using Ixtarex.Engine.UI;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Layout;


using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Filters;

using static Ixtarex.Engine.UI.Layout.LayoutExtensions;
using Ixtarex.Engine.UI.Controls.List;
using static Ixtarex.Engine.UI.Animation.Tween;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Data.List;
using Ixtarex.Engine.UI.Input;
using Game;
using System.Linq;
using Game.Player;
using Ixtarex.OnlinePlatform;
using UserInterface.Controls.Buttons;
using UserInterface.Controls.Lists.DataSources;

namespace UserInterface.Controls.Lists
{
    public class StagesList : ScrollingList
    {
        public StagesList()
        {
            ScrollEase = Quintic.EaseOut;
            
            // The swipe configuration is read, changed and then assigned back to
            // Input.GestureConfiguration.Swipe.
            SwipeConfiguration gestureSet = Input.GestureConfiguration.Swipe;
            gestureSet.DisplacementMin = 10;
            gestureSet.DurationMax = 500;
            
            Input.GestureConfiguration.Swipe = gestureSet;
            Input.Smoothing = 0.75f;
        }

        /// <summary>
        /// Items are centered on their pivot before scaling. Example: distanceRatio 2 or -2 gives a
        /// scale of 1 - 0.05 = 0.95. A moveOffset of 100 tilts the label by -1 and the whole item
        /// by -0.1.
        /// </summary>
        private void DistanceCallback(DisplayObject displayItem, float distanceRatio, float distancePixels, float moveOffset)
        {
            StageItem item = displayItem as StageItem;

            item.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);

            item.ScaleX = item.ScaleY =  1f - System.Math.Abs(distanceRatio * 0.025f);

            item.LabelSprite.RotationZ = moveOffset * -0.01f;
            item.RotationZ = moveOffset * -0.001f;
        }

        public StageData GetSelectedStage()
        {
            // A Value outside 0 to Count - 1, such as -1, returns null.
            if (Value < 0  || Value >= dataSource.Count)
            {
                return null;
            }

            return dataSource.ElementAt(Value) as StageData;
        }

        /// <summary>
        /// Matches against the world's current level path. If no stage matches, the index is -1 and
        /// nothing scrolls.
        /// </summary>
        internal void ScrollToLevelByPath(string currentLevelPath)
        {
            StageData currentLevelStage = (dataSource as StagesListDataSource).FirstOrDefault(data =>
            {
                return data.Path == Stage.World.CurrentLevelPath;
            });

            int currentLevelIndex = (dataSource as StagesListDataSource).IndexOf(currentLevelStage);


            if (currentLevelIndex != -1)
            {
                ScrollTo(currentLevelIndex);
            }
        }
        
		internal void ScrollToLastUnlockedLevel()
        {
            // Finds the unlocked stage that comes last in list order, not the one needing the most
            // trophies. ScrollTo receives 1f as its second argument.
            StageData currentLevelStage = (dataSource as StagesListDataSource).LastOrDefault(IsStageUnlocked);
            int currentLevelIndex = (dataSource as StagesListDataSource).IndexOf(currentLevelStage);

            if (currentLevelIndex != -1)
            {
                ScrollTo(currentLevelIndex, 1f);
            }
        }

        /// <summary>
        /// Example: with 5 trophies, a stage needing 5 is unlocked and one needing 6 is not. A
        /// missing world or profile counts as 0 trophies.
        /// </summary>
        private bool IsStageUnlocked(StageData data)
        {
            return data.TrophiesNeeded <= (Stage?.World?.GetProfileComponent(Credential.Me)?.Trophies ?? 0);
        }
    }
}
