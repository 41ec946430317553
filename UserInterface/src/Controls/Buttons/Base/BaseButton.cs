/*
 * Drives a hover sprite's alpha and the button's own alpha through named tween sequences, all held
 * in one Animate instance. Each change to Disabled or Selected, and each touch callback, maps to
 * an Animation key and plays it through PlayAnim. The Animate instance is built by SetAnimation
 * each time the button is added to the stage, and it is killed and dropped on removal. Subclasses
 * can override SetAnimation to register their own sequences, and can react to state changes
 * through OnSelectedChange and OnDisabledChange.
 */
using System;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Controls.Buttons.Base
{
    public class BaseButton:Button
    {
        private Animate anim;
        /// <summary>
        /// Assigning the current value returns early, so no animation replays and no hook fires.
        /// Otherwise mouse input is switched off while disabled, then the matching animation plays
        /// and subclasses are notified.
        /// </summary>
        public bool Disabled { 
            get => disabled; 
            set {
                if(disabled == value) return;
                disabled = value;
                MouseEnabled = !disabled;
                PlayAnim( disabled ? Animation.Disabled : Animation.Enabled );
                OnDisabledChange(disabled);
            } 
        }
        /// <summary>
        /// Follows the same early-return rule as Disabled, but selection leaves MouseEnabled alone.
        /// It only plays Selected or Deselected and calls the hook.
        /// </summary>
        public bool Selected { 
            get => selected; 
            set {
                if(selected == value) return;
                selected = value;
                PlayAnim( selected ? Animation.Selected : Animation.Deselected );
                OnSelectedChange(selected);
            }
        }
        private bool selected = false;
        private bool disabled = false;

        public BaseButton()
        {
            Init();
        }

        private void Init()
        {
            InitBaseHandlers();
        }

        private void InitBaseHandlers()
        {
            AddedToStage += OnAdded;
        }

        /// <summary>
        /// Swaps the added handler for a removed handler, so each stage visit subscribes only once.
        /// The animations are rebuilt on every add because OnRemoved discards them.
        /// </summary>
        protected virtual void OnAdded(object sender, EventArgs e)
        {
            AddedToStage -= OnAdded;
            RemovedFromStage += OnRemoved;
            
            SetAnimation();
        }
        /// <summary>
        /// Reverses the subscriptions so that a later re-add runs OnAdded again and rebuilds the
        /// animations.
        /// </summary>
        protected virtual void OnRemoved(object sender, EventArgs e)
        {
            RemovedFromStage -= OnRemoved;
            AddedToStage += OnAdded;

            //prevent a memory leak
            anim?.Kill(false);
            anim = null;
        }

        /// <summary>
        /// Fades out only when a current label exists and it is not Tap, and only when the button
        /// is neither disabled nor selected. A selected button therefore keeps its hover look after
        /// the pointer leaves.
        /// </summary>
        protected override void OnOut(object sender, TouchEventArgs touchEvent)
        {
            if(anim.CurrentLabel!=null && !anim.CurrentLabel.Equals(Animation.Tap))
                if(!disabled && !selected) PlayAnim( Animation.FocusOut );
        }
        protected override void OnOver(object sender, TouchEventArgs touchEvent)
        {
            PlayAnim( Animation.FocusIn );
        }
        protected override void OnPress(object sender, TouchEventArgs touchEvent)
        {
            PlayAnim( Animation.FocusIn );
        }
        /// <summary>
        /// Tap and release play the same Tap sequence, which sets the hover sprite to alpha 1 and
        /// fades it to 0.
        /// </summary>
        protected override void OnTap(object sender, TouchEventArgs touchEvent)
        {
            if(!disabled && !selected) PlayAnim( Animation.Tap );
        }
        protected override void OnRelease(object sender, TouchEventArgs touchEvent)
        {
            if(!disabled && !selected) PlayAnim( Animation.Tap );
        }

        protected virtual void OnSelectedChange(bool value) { }
        protected virtual void OnDisabledChange(bool value) { }

        public enum Animation
        {
            FocusIn,
            FocusOut,
            Selected,
            Deselected,
            Enabled,
            Disabled,
            Tap
        }

        /// <summary>
        /// Selected reuses the focus-in sequence and Deselected reuses the focus-out one, so
        /// selection looks like a held hover. After registration, the button is parked on FocusOut
        /// with an infinite time position.
        /// </summary>
        protected virtual void SetAnimation()
        {

            TweenSequence focusIn = new TweenSequence(
            new[] {
                new Tween(){ Target = HoverSprite, Duration = 200f, Ease = Easing.Circular.EaseOut, ToValues = new { alpha = 1 } }
            });
            
            TweenSequence focusOut = new TweenSequence(
            new[] {
                new Tween(){ Target = HoverSprite, Duration = 200f, Ease = Easing.Circular.EaseOut, ToValues = new { alpha = 0 } }
            });
            
            TweenSequence tap = new TweenSequence(
            new[] {
                new Tween(){ Target = HoverSprite, Duration = 200f, Ease = Easing.Circular.EaseOut, FromValues = new { alpha = 1 }, ToValues = new { alpha = 0 } }
            });
            
            TweenSequence disabled = new TweenSequence(
            new[] {
                new Tween(){ Target = HoverSprite, Duration = 200f, Ease = Easing.Circular.EaseOut, ToValues = new { }},
                new Tween(){ Target = this, Duration = 200f, Ease = Easing.Circular.EaseOut, ToValues = new { }}
            });
            
            TweenSequence enabled = new TweenSequence(
            new[] {
                new Tween(){ Target = this, Duration = 200f, Ease = Easing.Circular.EaseOut, ToValues = new { alpha = 1f }}
            });

            SetAnim(Animation.FocusIn, focusIn );
            SetAnim(Animation.Selected, focusIn );
            SetAnim(Animation.FocusOut, focusOut );
            SetAnim(Animation.Deselected, focusOut );
            SetAnim(Animation.Disabled, disabled );
            SetAnim(Animation.Enabled, enabled );
            SetAnim(Animation.Tap, tap );

			//start off
			anim.GoToAndStop( Animation.FocusOut, float.PositiveInfinity );

        }

		/// <summary>
		/// Creates the Animate instance on first use, so the first SetAnim call in SetAnimation
		/// also creates the instance that the later GoToAndStop call needs. Adding under an
		/// existing key goes to Animate.AddSequence unchanged.
		/// </summary>
		public void SetAnim( object animation, TweenSequence tweenSequence )
        {
            anim ??= new Animate(); //on demand creator
            anim.AddSequence( animation, tweenSequence );
        }

        /// <summary>
        /// Wraps the tweens in one sequence. The single-tween overload below reaches this one
        /// through a one-element array.
        /// </summary>
        public void SetAnim( object animation, System.Collections.Generic.IEnumerable<Tween> tweens )
        {
            SetAnim( animation, new TweenSequence( tweens ) );
        }

        public void SetAnim( object animation, Tween tween )
        {
            SetAnim( animation, new [] { tween } );
        }

        /// <summary>
        /// Plays the sequence from time 0. The null-conditional call makes this do nothing while no
        /// Animate instance exists.
        /// </summary>
        public void PlayAnim( object animation )
        {
            anim?.Play( animation, 0f );
        }
    }
}
