using System;
using System.ComponentModel;
using Ixtarex.Engine.UI.Flash.Text;

namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// A text field whose text can be a localization string id: on stage, StringID is looked up
    /// in the world's localization (again at each language change) and the text shown is logged;
    /// Text sets plain text.
    /// </summary>
    public class Textended : Textfield, ILocalized
    {
        string stringID;

        public Textended()
        {
            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;
        }

        /// <summary>
        /// What becomes of a text longer than its field.
        /// </summary>
        [Category("Text")]
        public AntiSpillType AntiSpillType { get; set; }

        [Category("Text")]
        public string StringID
        {
            get { return stringID; }
            set
            {
                stringID = value;
                RefreshText();
            }
        }

        /// <summary>
        /// A string id without a translation shows as itself.
        /// </summary>
        public void RefreshText()
        {
            if (stringID == null)
                return;

            if (Stage == null)
            {
                Text = stringID;
                return;
            }

            Text = Stage.World?.GetLocalization()?.FormatString(new LocId(stringID)) ?? stringID;
            Log.Debug($"Text {stringID}: {Text}");
        }

        void OnAddedToStage(object sender, EventArgs e)
        {
            LocalizationComponent localization = Stage.World?.GetLocalization();
            if (localization != null)
                localization.LanguageChanged += OnLanguageChanged;
            RefreshText();
        }

        void OnRemovedFromStage(object sender, EventArgs e)
        {
            LocalizationComponent localization = Stage.World?.GetLocalization();
            if (localization != null)
                localization.LanguageChanged -= OnLanguageChanged;
        }

        void OnLanguageChanged(Culture? from, Culture to)
        {
            RefreshText();
        }
    }

    /// <summary>
    /// What becomes of a text longer than its field: nothing (it spills over), or it is cut with
    /// an ellipsis.
    /// </summary>
    public enum AntiSpillType
    {
        None,
        TruncateAndEllipsis
    }
}
