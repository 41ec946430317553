/*
 * Shows one stage in a list. SetData takes a StageData, uses the local player's profile to decide
 * whether the stage is locked or new, and picks a video, SWF or image display from the image
 * path's extension. OnComponentAdded and UpdateBestScore rewrite the label with the player's best
 * score once a profile component reports one above zero.
 */
using System;
using System.Linq;

using Ixtarex.Engine;
using UserInterface.GameExtensions;

using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;

using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Sprites;

using UserInterface.Controls;
using UserInterface.Controls.Lists.DataSources;
using UserInterface.Controls.Buttons.Base;

using Game;
using Game.Player;

using Ixtarex.Engine.UI.Flash.Media;

using Ixtarex.OnlinePlatform;

using Ixtarex.Templates;

using Ixtarex.Aspects;

namespace UserInterface.Controls.Buttons
{
    [UIAsset("./Menus/Templates/Controls/Buttons/StageItem.ui")]
    public class StageItem : BaseButton, IListDataHandler<StageData>, IFastAccess
    {
        StageData stageData = null;

        private bool isNew = false;

        /// <summary>
        /// These fields start null and SetData dereferences them, so they must be assigned before
        /// it runs.
        /// </summary>
        ImageSprite ImageSprite = null;
        ImageSprite BackgroundSprite = null;
        Video VideoSprite = null;
        SwfSprite SwfSprite = null;

        Textended LabelSprite = null;

        Sprite LockedInfos = null;

        public bool IsLocked {get; set;}

        public bool IsNew
        {
            get { return isNew; }
            set { SetIsNew(value); }
        }

        BaseSprite NewTag = null;

        public StageItem() : base()
        {
        }

        public void SetData(StageData data)
        {
            stageData = data;

            string path = (string.IsNullOrWhiteSpace(stageData.Image) == true) ? DEFAULT_IMAGE : stageData.Image;

            // If the stage, world or profile is missing, the null-conditional chain leaves both
            // values null.
            PlayerProfileComponent profile = Stage?.World?.GetProfileComponent(Credential.Me);
            PlayerProfileComponent.StageData stageInProfile = profile?.GetStageData(data.Id);

            // A stage recorded in the profile is unlocked, and it counts as new only while its
            // PlayCount is zero or less.
            if (stageInProfile != null)
            {
                IsLocked = false;
                IsNew = stageInProfile.PlayCount <= 0;
            }
            else
            {
                // Without a profile the trophy count reads as -1, so any TrophiesNeeded of 0 or
                // more locks the stage. Needing 5 with 3 trophies locks it; needing 3 with 5 does
                // not. The debug switch unlocks every stage.
                IsLocked = ( stageData.TrophiesNeeded > (profile?.Trophies ?? -1) && Controls.Menus.Debug.DebugSwitches.UnlockAllStages == false);

                IsNew = IsLocked == false;
            }

            // Visibility is reset first so that a repeat SetData call does not leave the previous
            // stage's video or SWF showing.
            VideoSprite.Visible = false;
            SwfSprite.Visible = false;
            LabelSprite.Visible = true;

            // The extension checks are case-sensitive, and any other path, such as a .png, becomes
            // the background image.
            if (path.EndsWith(".webm") || path.EndsWith(".ogg"))
            {
                VideoSprite.Visible = true;
                VideoSprite.Path = path;
            }
            else if (path.EndsWith(".swf"))
            {
                SwfSprite.Visible = true;
                SwfSprite.Path = path;
            }
            else
            {
                BackgroundSprite.Path = path;
            }

            // The survey entry gets fixed, untruncated text and skips the lock details, dimming
            // and SWF playback below.
            if (stageData.Id == StagesListDataSource.SURVEY)
            {
                LabelSprite.AntiSpillType = AntiSpillType.None;
                LabelSprite.HtmlText = "Please fill-in the survey once you've played all the previous levels \n(at least once).";
            }
            else
            {
                LabelSprite.AntiSpillType = AntiSpillType.TruncateAndEllipsis;
                LabelSprite.StringID = stageData.LocId;
                LockedInfos.Visible = IsLocked;

                SwfSprite.Alpha = VideoSprite.Alpha = ((IsLocked == true) ? 0.5f : 1.0f);

                // When locked, RequiredCount shows TrophiesNeeded padded to two digits, so 7
                // becomes "07", and the SWF is stopped instead of played.
                if (IsLocked == true)
                {
                    (LockedInfos.GetChildByName("RequiredCount") as ILocalized).Text = stageData.TrophiesNeeded.ToString("00");

                    (SwfSprite.Swf as MovieClip).GotoAndStop(Math.Min(0, (SwfSprite.Swf as MovieClip).TotalFrames - 1));
                }
                else
                {
                    (SwfSprite.Swf as MovieClip).Play();
                }

            }
        }

        protected override void OnRemoved(object sender, EventArgs e)
        {
            base.OnRemoved(sender, e);

            // Stage and World are dereferenced without null checks, so both must still exist here.
            Stage.World.AnyComponentAdded -= OnComponentAdded;
        }

        void OnComponentAdded(Ixtarex.Engine.Component e)
        {
            // Only a profile with a best score above zero ends the wait. The handler detaches
            // itself first so the label update happens once.
            if( e is PlayerProfileComponent)
            {
                int bestScore = GetBestScore();

                if(bestScore > 0)
                {
                    Stage.World.AnyComponentAdded -= OnComponentAdded;

                    UpdateBestScore();

                    return;
                }
            }
        }

        /// <summary>
        /// A value that is not a StageData becomes null, and SetData(StageData) then throws when it
        /// dereferences stageData.Image.
        /// </summary>
        public void SetData(object data)
        {
            SetData(data as StageData);
        }

        static string DEFAULT_IMAGE = "./Menus/Textures/Atlas/Parts/StageBackground.png";

        public int GetBestScore()
        {
            // A missing link anywhere in the chain yields -1.
            return Stage?.World?.GetProfileComponent(Credential.Me)?.GetBestScore(stageData) ?? -1;
        }

        void UpdateBestScore()
        {
            LabelSprite.HtmlText = string.Format("Best score: {0} <img src=\"{1}/Beat/ResultStarIcon.png\" width=\"64\" height=\"64\" />", GetBestScore(), "./Menus/Textures/Atlas/");

            // The maximum comes from a StageListComponent on this item, with -1 meaning none. A
            // best of 12 with a max of 20 reads "Best score: 12 / 20".
            int maxScore = this.GetComponent<StageListComponent>()?.GetStageMaxScore(stageData.Id) ?? -1;

            if(maxScore != -1)
            {
                LabelSprite.HtmlText = string.Format("Best score: {0} / {1} <img src=\"{2}/Beat/ResultStarIcon.png\" width=\"64\" height=\"64\" />", GetBestScore(), maxScore, "./Menus/Textures/Atlas/");
            }
            else
            {
                LabelSprite.HtmlText = string.Format("Best score: {0} <img src=\"{1}/Beat/ResultStarIcon.png\" width=\"64\" height=\"64\" />", GetBestScore(), "./Menus/Textures/Atlas/");
            }
        }

        /// <summary>
        /// NewTag must be set before IsNew is assigned, because its visibility follows the flag.
        /// </summary>
        void SetIsNew(bool value)
        {
            isNew = value;
            NewTag.Visible = isNew;
        }

        private void InitializeEvents()
        {
        }
    }
}
