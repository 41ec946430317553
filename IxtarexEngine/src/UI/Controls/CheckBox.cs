/*
 * Adds a boolean checked state to the button. Each tap while on stage flips Checked, which plays
 * the check or uncheck animation on the check clip and then raises CheckedChanged. Assigning the
 * value it already has does nothing, so no event fires.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
    public class CheckBox : Button
    {
        public event EventHandler CheckedChanged;

        protected MovieClip check;

        protected bool state;
        public bool Checked
        {
            get { return state; }
            set
            {
                if (value != state)
                {
                    state = value;
                    StartTransition();
                    OnCheckChanged();
                }
            }
        }

        public CheckBox()
        {
            AddedToStage += AddedToStageHandler;
            RemovedFromStage += RemovedFromStageHandler;
        }

        private void AddedToStageHandler(object sender, EventArgs e)
        {
            TouchTap += TapHandler;
            // On entering the stage, the clip jumps straight to the end frame of the current state
            // so no transition plays. Stop scripts on both end labels keep each later transition
            // from running past its end.
            check?.GotoAndStop(state ? "check_end" : "uncheck_end");
            check?.AddFrameScript("check_end", MovieClip.StopScript);
            check?.AddFrameScript("uncheck_end", MovieClip.StopScript);
        }

        private void RemovedFromStageHandler(object sender, EventArgs e)
        {
            TouchTap -= TapHandler;
        }

        private void TapHandler(object sender, TouchEventArgs touchEvent)
        {
            Checked = !Checked;
        }

        private void OnCheckChanged() => CheckedChanged?.Invoke(this, new EventArgs());

        protected virtual void StartTransition()
        {
            check?.GotoAndPlay(Checked ? "check" : "uncheck");
        }
    }
}
