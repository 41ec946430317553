/*
 * Container that holds an optional layout and reruns it when children are added or removed while
 * on stage. It also wires the show and hide frame labels to overridable animation callbacks.
 * Assigning Layout clears the old layout's Container before setting the new one's. The constructor
 * stops playback at once, so the animations play only when started, for example through PlayAnim.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
    public class ContainerControl : Control
    {
        // Start templates
        ILayout layout = null;

        /// <summary>
        /// Only direct children that are Controls; other display objects are skipped.
        /// </summary>
        protected IEnumerable<Control> Controls => Children.Where(child => child is Control).Cast<Control>();

        [System.ComponentModel.Category("Layout")]
        public virtual ILayout Layout
        {
            get { return layout; }
            set
            {
                if (layout != null)
                {
                    layout.Container = null;
                }
                layout = value;
                if (layout != null)
                {
                    layout.Container = this;
                }
            }
        }
        // End templates

        public ContainerControl() : base()
        {
            // Scripts are registered in the constructor, so only labels found at construction get
            // callbacks.
            AddScriptToFrames();

            ChildAdded += OnDisplayListChange;
            ChildRemoved += OnDisplayListChange;

            Stop();
        }

        private void OnDisplayListChange(DisplayObjectContainer sender, DisplayListEventArgs eventArgs)
        {
            // Child changes made before the control reaches the stage don't trigger a layout pass.
            if (Stage != null)
            {
                TryUpdateLayout();
            }
        }

        public override void UpdateLayout()
        {
            base.UpdateLayout();
            layout?.UpdateLayout();
        }

        protected virtual void AddScriptToFrames()
        {
            // A label gets a script only when GetFrameIndex finds it (index above -1), so clips
            // without some labels simply skip them.
            if (GetFrameIndex("show") > -1)
            {
                AddFrameScript("show", AnimShow);
            }
            if (GetFrameIndex("show_end") > -1)
            {
                AddFrameScript("show_end", AnimShowEnd);
            }

            if (GetFrameIndex("hide") > -1)
            {
                AddFrameScript("hide", AnimHide);
            }
            if (GetFrameIndex("hide_end") > -1)
            {
                AddFrameScript("hide_end", AnimHideEnd);
            }
        }

        protected virtual void AnimShow(MovieClip movie)
        {

        }

        /// <summary>
        /// The end frames stop playback so a finished show or hide animation holds on that frame.
        /// </summary>
        protected virtual void AnimShowEnd(MovieClip movie)
        {
            Stop();
        }

        protected virtual void AnimHide(MovieClip movie)
        {

        }

        protected virtual void AnimHideEnd(MovieClip movie)
        {
            Stop();
        }

        /// <summary>
        /// Plays MovieClip from an existing frame label.
        /// <para>Set validate true if not sure this frame label exists.</para>
        /// </summary>
        protected bool PlayAnim(string frameLabel, bool validate = false)
        {
            // Without validation the label is assumed to exist and true is returned regardless.
            // With validation, a missing label returns false and nothing plays.
            if (!validate)
            {
                GotoAndPlay(frameLabel);
                return true;
            }
            if (GetFrameIndex(frameLabel) > -1)
            {
                GotoAndPlay(frameLabel);
                return true;
            }
            return false;
        }
    }
}
