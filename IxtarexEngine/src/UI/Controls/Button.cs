using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Templates;

namespace Ixtarex.Engine.UI.Controls
{
    /// <summary>
    /// Button class handles press, release, and hover events. Label can be dynamically localized.
    /// </summary>
    public class Button : Control, ILocalized
    {
        /// <summary>
        /// Factories for the placeholder background sprite; a replacement must return a new
        /// DisplayObject on each call, since the default builds a fresh sprite every time.
        /// </summary>
        public static Func<DisplayObject> EditorBackgroundSprite { get; set; } = DefaultEditorBackgroundSprite;
        public static Func<DisplayObject> EditorLabelSprite { get; set; } = DefaultEditorLabelSprite;

        // The DisplayObject for the label of the button, defaults to a textfield
        DisplayObject labelSprite;

        // A stringID that can be defined to localize the label string
        protected string labelID = null;
        /// <summary>
        /// Raw text last assigned to Label; when LabelID is set this holds the localized string, or
        /// the ID itself if no translation is found.
        /// </summary>
        private string label;

        /// <summary>
        /// Adds the button's three sprite names to the base list so they are managed by name, which
        /// is what routes label sprite changes through OnManagedSpriteAdded and
        /// OnManagedSpriteRemoved.
        /// </summary>
        protected override IEnumerable<string> GetManagedSpritesNames()
        {
            return base.GetManagedSpritesNames().Concat(new string[] { "BackgroundSprite", "HoverSprite", "LabelSprite" });
        }

        // Start template
        /// <summary>
        /// The text shown in the button
        /// </summary>
        [Category("Configuration - Text")]
        public virtual string Label
        {
            get => label;
            set
            {
                // The value is stored even when no sprite exists yet, so a label sprite attached
                // later picks it up through RefreshText.
                label = value;
                // If no label sprite found, create Textfield
                if (labelSprite == null && !string.IsNullOrEmpty(label))
                {
                    // A null or empty label never creates a text field, so a button without text
                    // gets no label sprite.
                    labelSprite = CreateDefaultTextField();
                }

                // A label sprite that is neither ILocalized nor Textfield keeps the value only in
                // the field; nothing is drawn.
                if (labelSprite != null)
                {
                    // If the labelSprite is a Localized entity, use the localized text
                    if (labelSprite is ILocalized)
                    {
                        (labelSprite as ILocalized).Text = value;
                    }
                    else if (labelSprite is Textfield)
                    {
                        (labelSprite as Textfield).HtmlText = value;
                    }
                }
            }
        }

        /// <summary>
        /// The text shown in the button
        /// </summary>
        [Category("Configuration - Text")]
        [Browsable(false)]
        [TemplateIgnore(true)]
        public string Text { get => Label; set => Label = value; }

        /// <summary>
        /// Localization key for the label; while it is non-null and the button is on stage,
        /// RefreshText replaces Label with the translated text.
        /// </summary>
        [Category("Configuration - Text")]
        public virtual string LabelID
        {
            get => labelID;
            set
            {
                labelID = value;
                // Off stage this does not change Label; the translation is applied in
                // AddedToStageHandler.
                RefreshText();
            }
        }

        [TemplateIgnore(true)]
        [Browsable(false)]
        public String StringID { get => LabelID; set => LabelID = value; }

        /// <summary>
        /// The DisplayObject for the default state of the Button.
        /// </summary>
        [Category("Sprites")]
        [TemplateIgnore(true)]
        [UISprite("EditorBackgroundSprite", typeof(Button))]
        public new DisplayObject BackgroundSprite
        {
            get => GetSprite("BackgroundSprite");
            set => SetSprite(value, "BackgroundSprite");
        }

        /// <summary>
        /// The DisplayObject for the hover state of the Button.
        /// </summary>
        [Category("Sprites")]
        [TemplateIgnore(true)]
        public DisplayObject HoverSprite
        {
            get => GetSprite("HoverSprite");
            set => SetSprite(value, "HoverSprite");
        }

        /// <summary>
        /// The DisplayObject for the label of the Button.
        /// </summary>
        [Category("Sprites")]
        [TemplateIgnore(true)]
        [UISprite("EditorLabelSprite", typeof(Button))]
        public DisplayObject LabelSprite
        {
            get => GetSprite("LabelSprite");
            set => SetSprite(value, "LabelSprite");
        }

        private static DisplayObject DefaultEditorBackgroundSprite()
        {
            var sprite = new RectangleSprite()
            {
                RoundedCornersEllipseWidth = 20,
                RoundedCornersEllipseHeight = 20,
                Width = 200,
                Height = 50,
                FillColor = Color32.DarkGray
            };
            // Marks each preset property as overridden, so template values do not replace these
            // placeholder settings.
            sprite.SetTemplateOverride((TName)"RoundedCornersEllipseWidth", true);
            sprite.SetTemplateOverride((TName)"RoundedCornersEllipseHeight", true);
            sprite.SetTemplateOverride((TName)"Size", true);
            sprite.SetTemplateOverride((TName)"FillColor", true);
            return sprite;
        }

        private static DisplayObject DefaultEditorLabelSprite()
        {
            var textfield = new Textfield()
            {
                Width = 200,
                Height = 50,
                TextColor32 = Color32.White,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Center
            };
            textfield.SetTemplateOverride((TName)"Size", true);
            textfield.SetTemplateOverride((TName)"TextColor32", true);
            textfield.SetTemplateOverride((TName)"Align", true);
            textfield.SetTemplateOverride((TName)"VAlign", true);
            return textfield;
        }
        // End template

        public Button()
        {
            // Keeps touches on the label or hover sprites from going to those children, so the
            // button itself gets the press, hover and tap events.
            MouseChildren = false;
            AddedToStage += AddedToStageHandler;
            RemovedFromStage += RemovedFromStageHandler;
        }

        private void AddedToStageHandler(object sender, EventArgs e)
        {
            // Localization is optional; without it the button skips language updates and
            // RefreshText falls back to the raw LabelID.
            if (Stage.World.GetLocalization() != null)
            {
                Stage.World.GetLocalization().LanguageChanged += LanguageChangedHandler;
            }
            // Text is translated here, not in the LabelID setter, because Stage is null until the
            // button is added.
            RefreshText();
            TouchBegin += OnPress;
            TouchEnd += OnRelease;
            TouchOver += OnOver;
            TouchOut += OnOut;
            // Touch handlers are attached only while on stage and removed on leaving, so re-adding
            // the button does not subscribe twice.
            TouchTap += OnTap;
        }

        private void RemovedFromStageHandler(object sender, EventArgs e)
        {
            if (Stage.World.GetLocalization() != null)
            {
                // Unsubscribing here stops the localization service from keeping a removed button
                // alive and updating it.
                Stage.World.GetLocalization().LanguageChanged -= LanguageChangedHandler;
            }
            TouchBegin -= OnPress;
            TouchEnd -= OnRelease;
            TouchOver -= OnOver;
            TouchOut -= OnOut;
            TouchTap -= OnTap;
        }

        /// <summary>
        /// Called when the button is tapped
        /// </summary>
        protected virtual void OnTap(object sender, TouchEventArgs touchEvent)
        {
            if (HoverSprite != null)
            {
                HoverSprite.Visible = false;
            }
        }

        /// <summary>
        /// Called when the button is hovered
        /// </summary>
        protected virtual void OnOver(object sender, TouchEventArgs touchEvent)
        {
            if (HoverSprite != null)
            {
                HoverSprite.Visible = true;
            }
        }

        /// <summary>
        /// Called when moving away from the button
        /// </summary>
        protected virtual void OnOut(object sender, TouchEventArgs touchEvent)
        {
            if (HoverSprite != null)
            {
                HoverSprite.Visible = false;
            }
        }

        /// <summary>
        /// Called after touching the button down and before releasing
        /// </summary>
        protected virtual void OnPress(object sender, TouchEventArgs touchEvent)
        {
            if (HoverSprite != null)
            {
                HoverSprite.Visible = true;
            }
        }

        /// <summary>
        /// Called after touching the button and then releasing
        /// </summary>
        protected virtual void OnRelease(object sender, TouchEventArgs touchEvent)
        {
            if (HoverSprite != null)
            {
                HoverSprite.Visible = false;
            }
        }

        protected virtual void LanguageChangedHandler(Culture? from, Culture to)
        {
            RefreshText();
        }

        /// <summary>
        /// Refreshes the text with latest language changes
        /// </summary>
        public virtual void RefreshText()
        {
            // Has a label ID and can get localization component
            if (labelID != null && Stage != null)
            {
                // Falls back to the key itself when there is no World, no localization or no
                // result, so a missing translation shows the ID, never an empty button.
                Label = Stage.World?.GetLocalization()?.FormatString(new LocId(labelID), true) ?? labelID;
            }
            else if (!string.IsNullOrEmpty(label))
            {
                // Assigns the stored text again so the current label sprite receives it, for
                // example after a new LabelSprite is attached.
                Label = label;
            }
        }

        protected override void OnManagedSpriteAdded(DisplayObject sprite, string spriteName)
        {
            base.OnManagedSpriteAdded(sprite, spriteName);
            if (spriteName == "LabelSprite")
            {
                // Keeps the private reference in sync with the managed sprite, then pushes the
                // current text into the new sprite.
                labelSprite = sprite;
                RefreshText();
            }
        }

        protected override void OnManagedSpriteRemoved(DisplayObject sprite, string spriteName)
        {
            base.OnManagedSpriteRemoved(sprite, spriteName);
            if (spriteName == "LabelSprite")
            {
                // Clears the reference so the next Label or RefreshText call does not write to a
                // detached sprite.
                labelSprite = null;
            }
        }

        [Browsable(false)]
        [Obsolete("Please use LabelSprite")]
        public Textfield Textfield { get { return tf; } }

        /// <summary>
        /// Accesses the label sprite as a Textfield
        /// </summary>
        [System.Obsolete("Please use LabelSprite instead")]
        protected Textfield tf
        {
            get
            {
                if (labelSprite == null)
                {
                    // Reading this property creates and registers a default text field if no label
                    // sprite exists.
                    labelSprite = CreateDefaultTextField();
                }
                // Returns null when the label sprite is some other DisplayObject.
                return labelSprite as Textfield;
            }
            set
            {
                labelSprite = value;
            }
        }
        private Textfield CreateDefaultTextField()
        {
            var tf = new Textfield();
            tf.Name = "tf";
            // Registers through the managed-sprite path, which also runs OnManagedSpriteAdded and
            // sets labelSprite.
            SetSprite(tf, "LabelSprite");
            return tf;
        }
    }
}
