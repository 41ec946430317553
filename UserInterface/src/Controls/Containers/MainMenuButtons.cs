/*
 * Shows the main navigation list and keeps the entry for the current menu enlarged. When added to
 * the stage it builds a new data source, highlights the active button and subscribes to the parent
 * menu stack's changes; it unsubscribes when removed from the stage. Tapping the Main entry brings
 * MainMenu to the top of the stack, and each stack change highlights the active button again.
 * Highlighting swaps the selected button and starts scale tweens, and sets NeedsAdvance so Advance
 * keeps updating layout until both tweens finish. The fast access members map field names to
 * integer tokens, read or write the matching field, and pass other levels on to ListView.
 */
#pragma warning disable 108
#pragma warning disable 109

namespace UserInterface.Controls.Containers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Ixtarex.Aspects;
	using Ixtarex.Templates.Events;
	using Ixtarex.Engine.UI.Flash;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Events;
	using Ixtarex.Engine.UI.Sprites;
	using Ixtarex.Engine.UI.Controls;
	using Ixtarex.Engine.UI.Controls.List;
	using Ixtarex.Engine.UI.Data;
	using Ixtarex.Engine.UI.Data.List;
	using Ixtarex.Engine.UI.Data.Templates;
	using Ixtarex.Engine.Math;
	using Ixtarex.Util;
	using UserInterface.Controls.Buttons;
	using UserInterface.Controls.Menus;
	using UserInterface.Gofers;
	using UserInterface.Gofers.Tracking;
	using Game.Player;

	using FP2DFlashMath;
	using Game;
	using Game.GameFlow;
	using Ixtarex.Engine.UI;
	using Ixtarex.Engine.UI.Flash.Events;

	[UIDesignerAttribute("D:\\Jenkins\\workspace\\DanceOff_release\\based553\\UserInterface\\Controls\\Containers\\MainMenuButtons.cs",@"",51)]
	[UIAssetAttribute(@"./Menus/Templates/Controls/Containers/MainMenuButtons.ui")]
    public class MainMenuButtons : ListView,IFastAccess
	{
		#region UI Designer
        /// <summary>
        /// Tween that grows the newly selected button. It is replaced on every selection change and
        /// polled in Advance.
        /// </summary>
        private Ixtarex.Engine.UI.Animation.Tween EmphasisTween;
        /// <summary>
        /// Tween that shrinks the previously selected button back to scale 1. Advance polls it
        /// together with EmphasisTween.
        /// </summary>
        private Ixtarex.Engine.UI.Animation.Tween DeEmphasisTween;
        private Ixtarex.Engine.UI.Sprites.NineSliceSprite BackgroundBottomSprite;
        private Ixtarex.Engine.UI.Sprites.NineSliceSprite BackgroundTopSprite;
        private UserInterface.Controls.Buttons.MainMenuNavigationButton DefaultItemSprite;
        /// <summary>
        /// Built lazily by ResolveMainMenuButtonsFastToken and shared by every instance.
        /// </summary>
        private static Dictionary<FastTokenKey,int> __FastAccessMap;
        /// <summary>
        /// Computed on every read rather than cached, so the subscribe and unsubscribe calls
        /// resolve the stack again from the current parent.
        /// </summary>
        private Ixtarex.Engine.UI.Controls.MenuStack MenuStack
        {
             get
            {


                // A list placed directly on the stage has no enclosing menu, so it gets no stack.
                // Every caller checks for null before using it.
                return (Ixtarex.Engine.UI.Controls.MenuStack)((this.Parent == this.Stage)
                        ? null
                        : this.GetMenusStack());

            }
        }
		public Game.Player.PlayerProfileComponent PlayerProfile
        {
             get
            {

				// Each link in the chain may be missing, so the result is null until the control
				// is on a stage whose world has a profile component.
				return (Game.Player.PlayerProfileComponent)(this.Stage?.World?.GetProfileComponent());

            }
        }
        #endregion

        /// <summary>
        /// A null item type is passed to the ListView base constructor.
        /// </summary>
        public MainMenuButtons() : this(null){}

        /// <summary>
        /// Starts true and is kept in step with Visible by Show and Hide.
        /// </summary>
        public bool IsShown { get; set; } = true;

        /// <summary>
        /// The button that is currently enlarged, or null. EmphasisOnButton compares it with the
        /// new target to decide whether to animate.
        /// </summary>
        private MainMenuNavigationButton selectedButton = null;

        public MainMenuButtons(System.Type itemType) : base(itemType){

            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;
        }

        private void OnAddedToStage(object sender, EventArgs e){

            // Builds the list before subscribing, so the first highlight does not depend on a
            // stack change event.
            InitList();

            if ( MenuStack != null ){

                MenuStack.Change += OnStackChange;
            }
        }

        private void OnRemovedFromStage(object sender, EventArgs e){

            if ( MenuStack != null ){

                MenuStack.Change -= OnStackChange;
            }
        }


        private void InitList(){

            // Each time the control is added to the stage it gets a fresh list. Any earlier
            // selection therefore refers to items of the old source.
            DataSource = new MainNavigationList();

            EmphasisOnButton(GetActiveButton());

            // Removing the handler before adding it keeps a single subscription when the control
            // is added to the stage more than once.
            ItemTouchEnd -= MainMenuButtons_ItemTap;
            ItemTouchEnd += MainMenuButtons_ItemTap;
        }

        public override void Show(){
        
            base.Show();

            // Setting the flag after base.Show and forcing Visible keeps IsShown and visibility in
            // agreement whatever the base does.
            IsShown = true;
            this.Visible = true;
        }

        public override void Hide(){
        
            base.Hide();

            IsShown = false;
            this.Visible = false;
        }

        /// <summary>
        /// Whatever T is, the navigation acts on MainMenu. If MainMenu is absent it switches to it;
        /// if it is present but not on top it pops everything above it; if it is already on top
        /// nothing happens and nothing is tracked. The result is false on every path.
        /// </summary>
        private bool GoToMenu<T>() where T : Menu{

            var type = typeof(T);

            if ( MenuStack != null && type != null ){

                if ( !MenuStack.Contains(typeof(MainMenu)) ){

                    // The tracking event is sent only when the stack is actually about to change.
                    this.GetGofer<UITracker>("")?.SendEvent(new UITrackingEventArgs()
                    {
                                ID = "HomeButtonClick"
                            });

                    MenuStack.Switch(typeof(MainMenu));

                }else if ( MenuStack.Top.GetType() != typeof(MainMenu) ){
					
					this.GetGofer<UITracker>("")?.SendEvent(new UITrackingEventArgs()
                    {
                                ID = "HomeButtonClick"
                            });

                    // MainMenu is already in the stack here, so the menus above it are removed
                    // instead of switching.
                    MenuStack.PopAllAbove(typeof(MainMenu));
                }
            }

            return false;
        }

        private void MainMenuButtons_ItemTap(object sender, ListViewItemEventArgs e){

            // Data that is not a navigation entry falls back to None, so the tap is ignored.
            var target = (e.Data as MainNavigationEntryData)?.Target ?? MainNavigationEntryData.NavigationTarget.None;

			// Main is the only target that is handled; taps on other entries do nothing here.
			if ( target == MainNavigationEntryData.NavigationTarget.Main ){
				GoToMenu<MainMenu>();
            }
        }

        private void OnStackChange(object sender, ViewsStackActionArgs<Menu> args){

                    // Any push, pop or switch can change which entry is active, so the target is
                    // worked out again from the whole stack.
                    EmphasisOnButton(GetActiveButton());
        }

        /// <summary>
        /// Passing the current button again only makes sure it is still flagged Selected and starts
        /// no tween. Passing null shrinks the old button and leaves nothing selected.
        /// </summary>
        private void EmphasisOnButton(MainMenuNavigationButton button){

            if ( selectedButton == button ){

                if ( selectedButton != null ){ selectedButton.Selected = true; }

            }else{
 
                // Cleared first so that no per-frame updates are requested when neither an old nor
                // a new button is involved.
                NeedsAdvance = false;

                if ( selectedButton != null ){

                    selectedButton.Selected = false;

                    // The old button eases back to scale 1 over 200. Back.EaseOut overshoots
                    // slightly before it settles.
                    DeEmphasisTween = Ixtarex.Engine.UI.Animation.Tween.To(
                                selectedButton
                                , 200f
                                , new Ixtarex.Engine.UI.Animation.TweenProperties(){ 
                                            Ease = Ixtarex.Engine.UI.Animation.Easing.Back.EaseOut 
                                    }
                                , new{ ScaleX = 1f, ScaleY = 1f }
                            );

                    // NeedsAdvance must stay true while a tween runs so that Advance can keep
                    // polling it.
                    NeedsAdvance = true;
                }
 
                selectedButton = button;

                if ( selectedButton != null ){

                    selectedButton.Selected = true;

                    // The new button grows to 1.125 times its size, so a 100-unit button ends up
                    // 112.5 units wide.
                    EmphasisTween = Ixtarex.Engine.UI.Animation.Tween.To(
                                selectedButton
                                , 200f
                                , new Ixtarex.Engine.UI.Animation.TweenProperties(){ 
                                            Ease = Ixtarex.Engine.UI.Animation.Easing.Back.EaseOut 
                                    }
                                , new{ ScaleX = 1.125f, ScaleY = 1.125f }
                            );

                    NeedsAdvance = true;
                }
            }
        }

        /// <summary>
        /// Runs while NeedsAdvance is true. It updates layout every frame so the scaled buttons are
        /// laid out again, and stops requesting frames once neither tween is running.
        /// </summary>
        public override void Advance(ref System.TimeSpan dt)
        {
            base.Advance(ref dt);
			this.UpdateLayout();
            // A tween that was never created counts as finished because of the null check combined
            // with == true.
            NeedsAdvance = (DeEmphasisTween?.IsRunning() == true) || (EmphasisTween?.IsRunning() == true);
        }


        /// <summary>
        /// Only MainMenu is recognised: if it is anywhere in the stack, not just on top, the first
        /// list entry with target Main is looked up by index and its item view is returned.
        /// Otherwise the result is null.
        /// </summary>
        private MainMenuNavigationButton GetActiveButton(){

            var target = MainNavigationEntryData.NavigationTarget.None;

            if ( MenuStack != null && MenuStack.IndexOf(typeof(MainMenu)) > -1 ){

                target = MainNavigationEntryData.NavigationTarget.Main;
            }

            if ( target != MainNavigationEntryData.NavigationTarget.None ){

                var entry = ((DataSource as MainNavigationList)?.FirstOrDefault(t => ((MainNavigationEntryData)t).Target == target));

                // Without a MainNavigationList the index is -1.
                int address = (DataSource as MainNavigationList)?.IndexOf(entry) ?? -1;

                return GetItemByDataIndex(address) as MainMenuNavigationButton;
            }

            return null;
        }

		private void InitializeEvents()
		{
		}

        #region Fast access

        /// <summary>
        /// A nonzero level is passed to the base class one level lower. Level 0 selects a field of
        /// this class by token, and an unknown token throws.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if ( level != 0 ) base.SetFastValue(token, level-1, value);
            else switch(token){
                // MenuStack and PlayerProfile have getters only, so writes to tokens 8 and 9 are
                // silently ignored.
                case 8: break; // MenuStack
                case 9: break; // PlayerProfile
                case 1: EmphasisTween=(Ixtarex.Engine.UI.Animation.Tween)value; break;
                case 2: DeEmphasisTween=(Ixtarex.Engine.UI.Animation.Tween)value; break;
                case 3: selectedButton=(UserInterface.Controls.Buttons.MainMenuNavigationButton)value; break;
                case 4: BackgroundBottomSprite=(Ixtarex.Engine.UI.Sprites.NineSliceSprite)value; break;
                case 5: BackgroundTopSprite=(Ixtarex.Engine.UI.Sprites.NineSliceSprite)value; break;
                case 6: DefaultItemSprite=(UserInterface.Controls.Buttons.MainMenuNavigationButton)value; break;
                // The value must be a boxed bool, otherwise the cast throws.
                case 7: this.IsShown=(bool)value; break;

                default:
				    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Reads the value that matches each token, including the computed MenuStack and
        /// PlayerProfile, which are evaluated at the time of the call.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level) => (level != 0)
                ? base.GetFastValue(token, level-1)
                : (token)switch{
                    1 => EmphasisTween,
                    2 => DeEmphasisTween,
                    3 => selectedButton,
                    4 => BackgroundBottomSprite,
                    5 => BackgroundTopSprite,
                    6 => DefaultItemSprite,
                    7 => this.IsShown,
                    8 => this.MenuStack,
                    9 => this.PlayerProfile,

				_ => throw new FastAccessException(token)
            };

        /// <summary>
        /// Synchronized on a static method locks on the type, so the shared map is built only once.
        /// A known name returns its token with the level in bits 24 and up: IsShown at level 1
        /// gives 7 | (1 &lt;&lt; 24) = 16777223. An unknown name is passed to ListView with level +
        /// 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        static protected new int ResolveMainMenuButtonsFastToken(FastTokenKey fastTokenKey, int level)
            => (__FastAccessMap ??= new Dictionary<FastTokenKey,int>(9){
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.MainMenuButtons","EmphasisTween")]=1,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.MainMenuButtons","DeEmphasisTween")]=2,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.MainMenuButtons","selectedButton")]=3,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.MainMenuButtons","BackgroundBottomSprite")]=4,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.MainMenuButtons","BackgroundTopSprite")]=5,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.MainMenuButtons","DefaultItemSprite")]=6,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.MainMenuButtons","IsShown")]=7,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.MainMenuButtons","MenuStack")]=8,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.MainMenuButtons","PlayerProfile")]=9
            }).TryGetValue(fastTokenKey, out var fastToken) ? fastToken|(level << 24) : ListView.ResolveFastToken(fastTokenKey, level+1);
        #endregion
	}
}
