/*
 * Decides whether the rate-us, survey and legal popups should be shown, using the player's profile
 * and the trophy thresholds in the first row of a popup table.
 */
using System.Linq;

using Ixtarex.Util.Extensions;

using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Game.Player;

namespace Game.Menu
{
    [KeepInHeadlessMode(false)]
    public class MainMenuComponent : TableComponent
    {
        public class PopupDisplayData : GenericElement<string>
        {
            public string Id { get; set; }
            public int RateUsPopupTrophies { get; set; }
            public int SurveyPopupTrophies { get; set; }
        }

        public class PopupsDisplayDataCollection : GenericTable<string, PopupDisplayData>
        {

        }

        #region Properties

        public string PopupsDisplayTableName { get; set; } = "PopupsDisplayByTrophies";

        #endregion

        #region Methods

        public override void OnStart()
        {
            base.OnStart();
        }

        public bool ShouldShowRateUsPopup()
        {
            PlayerProfileComponent profile = this.World.GetProfileComponent();

            // Once seen, this popup is never shown again. Otherwise it is due when trophies reach
            // the threshold; for example, a threshold of 50 shows it at 50 trophies but not at 49.
            if (profile.Popups.RateUsPopupSeenCount > 0)
                return false;

            // First() throws if the table has no rows, and only the first row is ever read.
            PopupDisplayData data = this.GetTable<PopupsDisplayDataCollection>(this.PopupsDisplayTableName).First();
            int trophies = data.RateUsPopupTrophies;
            return profile.Trophies >= trophies;
        }

        public bool ShouldShowSurveyPopup()
        {
            PlayerProfileComponent profile = this.World.GetProfileComponent();

            // Same rule as the rate-us popup, using the survey threshold and seen counter.
            if (profile.Popups.SurveyPopupSeen > 0)
                return false;

            PopupDisplayData data = this.GetTable<PopupsDisplayDataCollection>(this.PopupsDisplayTableName).First();
            int trophies = data.SurveyPopupTrophies;
            return profile.Trophies >= trophies;
        }

        public bool ShouldShowLegalPopup()
        {
            PlayerProfileComponent profile = this.World.GetProfileComponent();
            // The legal popup has no trophy threshold and is shown until its seen count is
            // positive.
            return profile.Popups.LegalPopupSeen <= 0;
        }

        #endregion

    }
}
