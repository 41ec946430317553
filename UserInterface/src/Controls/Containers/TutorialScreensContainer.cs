/*
 * Steps through a tutorial animation one frame per accepted touch and returns to the main menu
 * after the last frame. On its first addition to the stage it stops the animation and starts
 * listening for touch ends. When the current step has a hitzone child, only touches inside it
 * count. NextStep moves forward one frame, or on the last frame rewinds and returns false, which
 * sends the player to the main menu. Fast access tokens expose the fields and the computed clips
 * by number.
 */
#pragma warning disable 108
#pragma warning disable 109

namespace UserInterface.Controls.Containers
{
	using System;
	using System.Collections.Generic;

	using Ixtarex.Aspects;
	using Ixtarex.Templates.Events;
	using Ixtarex.Engine.UI.Flash;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Events;
	using Ixtarex.Engine.UI.Sprites;

	using FP2DFlashMath;
	using Ixtarex.Engine.Math;
	using Ixtarex.Util;
	using Game.Gameplay.Components.Menus;
	using Ixtarex.Engine.UI.Controls;
	using Ixtarex.Engine.UI.Flash.Events;
	using UserInterface.GameExtensions;

	[UIDesignerAttribute(@"D:\Jenkins\workspace\DanceOff_release\based553\UserInterface\Controls\Containers\TutorialScreensContainer.cs",@"",12)]
	[UIAssetAttribute(@"./Menus/Templates/Tuto/TutoScreens.ui")]
    public class TutorialScreensContainer : ContainerControl,IFastAccess
	{
		#region UI Designer
        /// <summary>
        /// Keeps the touch handler from being attached twice when the container is added to the
        /// stage again.
        /// </summary>
        private bool isInitialized = false;
        private Ixtarex.Engine.UI.Sprites.SwfSprite SwfSprite;
        private static Dictionary<FastTokenKey,int> __FastAccessMap;

        /// <summary>
        /// Unlike the two properties below, this one has no null guard after the cast, and NextStep
        /// uses it directly.
        /// </summary>
        public MovieClip Swf => SwfSprite.Swf as MovieClip;

        /// <summary>
        /// Each step is taken to be the first child of the current frame of the animation.
        /// </summary>
        public MovieClip CurrentStepClip => (SwfSprite.Swf as MovieClip)?.GetChildAt(0) as MovieClip;
        /// <summary>
        /// The step's child named "hitzone", or null when the step has none, in which case touches
        /// anywhere are accepted.
        /// </summary>
        public DisplayObjectContainer Hitzone => CurrentStepClip?.GetChildByName("hitzone") as DisplayObjectContainer;

        #endregion


        public TutorialScreensContainer(){

            this.AddedToStage += OnAddedToStage;
        }

        private void OnAddedToStage(object sender, EventArgs e){

            if ( !isInitialized ) {

                Initialize();

                InitializeEvents();
            }
        }

        private void Initialize(){

            isInitialized = true;

            // TouchEnd is used, so a step advances when the touch is released.
            this.TouchEnd += OnTouch;

            (SwfSprite.Swf as MovieClip)?.Stop();
        }

        private void OnTouch(object sender, TouchEventArgs touchEvent){

            if ( Hitzone != null ){

                // A touch is accepted only if its target is the hitzone itself or one of its
                // descendants. Touches elsewhere are dropped before NextStep runs.
                if ( !((touchEvent.Target as InteractiveObject) == Hitzone
                        || (touchEvent.Target as InteractiveObject).IsChildOf(Hitzone)) ){
                    return;
                }
            }

            if ( !NextStep() ){
                // False from NextStep means the last step was just shown, so the player is sent to
                // the main menu.
                this.GetComponent<MainSWFComponent>()?.GoToMainMenu(MenuLevel.MenuName.Main);
            }
        }

        /// <summary>
        /// Frames are compared as zero-based indexes. With 4 frames, touches on frames 0, 1 and 2
        /// move forward and return true; a touch on frame 3 rewinds to frame 0 and returns false.
        /// </summary>
        public bool NextStep(){

            if ( Swf.CurrentFrame == Swf.TotalFrames - 1 ){

                // The animation is rewound and left stopped, so the tutorial starts from the first
                // step if it is shown again.
                Swf.GotoAndStop(0);
                return false;
                
            }else{

                (SwfSprite.Swf as MovieClip).NextFrame();
                return true;
            }
        }

		private void InitializeEvents()
		{
		}

        #region Fast access

        /// <summary>
        /// A nonzero level is passed to the base class one level lower. At level 0, tokens 3 to 5
        /// are computed properties and writes to them are ignored.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if ( level != 0 ) base.SetFastValue(token, level-1, value);
            else switch(token){
                case 3: break; // Swf
                case 4: break; // CurrentStepClip
                case 5: break; // Hitzone
                // Setting this to false makes the next addition to the stage run Initialize again.
                case 1: isInitialized=(bool)value; break;
                case 2: SwfSprite=(Ixtarex.Engine.UI.Sprites.SwfSprite)value; break;

                default:
				    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Tokens 3 to 5 are worked out from the animation when they are read, so they follow its
        /// current frame.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level) => (level != 0)
                ? base.GetFastValue(token, level-1)
                : (token)switch{
                    1 => isInitialized,
                    2 => SwfSprite,
                    3 => this.Swf,
                    4 => this.CurrentStepClip,
                    5 => this.Hitzone,

				_ => throw new FastAccessException(token)
            };

        /// <summary>
        /// Synchronized locks on the type while the five-entry map is built. A known name returns
        /// token | (level &lt;&lt; 24), for example Hitzone at level 0 gives 5. Any other name is
        /// passed to ContainerControl with level + 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        static protected new int ResolveTutorialScreensContainerFastToken(FastTokenKey fastTokenKey, int level)
            => (__FastAccessMap ??= new Dictionary<FastTokenKey,int>(5){
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.TutorialScreensContainer","isInitialized")]=1,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.TutorialScreensContainer","SwfSprite")]=2,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.TutorialScreensContainer","Swf")]=3,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.TutorialScreensContainer","CurrentStepClip")]=4,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.TutorialScreensContainer","Hitzone")]=5
            }).TryGetValue(fastTokenKey, out var fastToken) ? fastToken|(level << 24) : ContainerControl.ResolveFastToken(fastTokenKey, level+1);
        #endregion
	}
}
