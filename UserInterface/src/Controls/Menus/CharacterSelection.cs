/*
 * Shows a menu where the player picks a dancer from a scrolling list, shows that dancer's name,
 * description and stats with tweened animations, and, when the play button is pressed, asks the
 * characters component to select that dancer before pushing the versus screen. OnPush builds the
 * list's data source and runs OnChangeSelection once, so with the index at -1 the details and play
 * button start hidden. Taps go through OnTapDancer, which writes selectedDancerIndex;
 * ListSelectedDancer and ListSelectedDancerClip are both derived from that index. OnButton runs
 * the selection under a cancellation source linked to the level token, and OnPop cancels it.
 */
using Game;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Container;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Display.Internal;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UserInterface.Controls.Buttons;
using UserInterface.Controls.Buttons.Base;
using UserInterface.Controls.Containers;
using UserInterface.Controls.Menus.Base;
using UserInterface.Controls.Widgets;
using UserInterface.Gofers;
using UserInterface.Gofers.Audio;
using UserInterface.Gofers.Input;
using UserInterface.Gofers.Localization;
using UserInterface.Gofers.Tracking;
using UserInterface.GameExtensions;
using Vector2 = Ixtarex.Engine.Vector2;
using Vector3 = Ixtarex.Engine.Vector3;

namespace UserInterface.Controls.Menus
{
	[UIAsset("./Menus/Templates/Menus/CharacterSelection.ui")]
	public class CharacterSelection : BaseMenu, IFastAccess
	{
		/// <summary>
		/// Looked up again on every access from the stage's world scene components, so it yields
		/// null while the menu has no stage or world.
		/// </summary>
		public CharactersComponent CharactersComponent =>
			base.Stage?.World?.SceneComponents.GetComponent<CharactersComponent>();

		public DancersDataCollection DancersDataCollection => CharactersComponent?.DancersData;

		/// <summary>
		/// An index of -1 means no selection and gives null; otherwise the data-source element at
		/// that index, cast to DancerInfo.
		/// </summary>
		public DancerInfo ListSelectedDancer =>
			(selectedDancerIndex < 0 ? null : CharactersList.DataSource?.ElementAt(selectedDancerIndex) as DancerInfo);

		/// <summary>
		/// Can be null, so every caller checks it before changing its scale or position.
		/// </summary>
		public CharacterItem ListSelectedDancerClip => CharactersList?.GetItemByDataIndex(selectedDancerIndex) as CharacterItem;

		public StageListComponent StageListComponent =>
			base.Stage?.World?.SceneComponents.GetComponent<StageListComponent>();

		/// <summary>
		/// The setter ignores an unchanged value, so the tween only runs on a real change: pressing
		/// shrinks the play button to 0.1 scale and fades it out over 300 ms with mouse input off,
		/// and releasing restores scale 1 and alpha 1.
		/// </summary>
		protected bool CharacterSelectButtonPressed
		{
			get { return characterSelectButtonPressed; }
			set
			{
				if(characterSelectButtonPressed == value) return;

				characterSelectButtonPressed = value;

				if(PlayButton != null)
				{
					PlayButton.NormalizedPivot = new Vector2(0.5f, 0.5f);
					PlayButton.MouseEnabled = !characterSelectButtonPressed;
					float scale = characterSelectButtonPressed ? 0.1f : 1;
					float alpha = characterSelectButtonPressed ? 0 : 1;
					Tween.To(PlayButton, 300, new TweenProperties { Ease = Easing.Back.EaseIn }, new { scaleX = scale, scaleY = scale, alpha = alpha });
				}
			}
		}

		/// <summary>
		/// Picks which rectangle of the list GetItemOffsetFromCenter measures against; None falls
		/// through to the default case and uses the viewport.
		/// </summary>
		public enum BoundsType
		{
			None,
			InnerBounds,
			OuterBounds,
			AnchorBounds,
			Viewport
		}

		private Sprite Trame;
		private Sprite TrameTop;
		private ImageSprite CharactersListBackground;
		private ImageSprite CharactersListBackgroundTriangle;
		private SongDetailsHeader SongDetails;
		private RectangleSprite SelectTipBackground;
		private Textended SelectTipTextField;
		private RectangleSprite CharactersListDarkBackground;
		private RectangleSprite CharacterStatsBackground;
		private Sprite CharacterDetailsContainer;
		private ScrollingList CharactersList;
		private ImageSprite SelectionEmphasisCharacterBackground;
		private BaseButton PlayButton;
		private ImageSprite Ref2;
		private ImageSprite Ref;

		private DancersList dancersList;
		private Tween selectedItemTween;
		/// <summary>
		/// -1 means nothing is selected; OnTapDancer is the only place that changes it.
		/// </summary>
		private int selectedDancerIndex = -1;

		private bool characterSelectButtonPressed = false;
		/// <summary>
		/// Token source for the selection in flight; cancelled by OnPop and on every button press.
		/// </summary>
		private CancellationTokenSource characterSelectionTokenSource = null;

		public CharacterSelection()
		{
		}

		public override void OnPush(ViewsStackActionArgs<Menu> actionArgs, params object[] args)
		{
			base.OnPush(actionArgs, args);

			SetSongInfos();

			dancersList = new DancersList(this.GetComponent<Game.Player.PlayerProfileComponent>(), CharactersComponent);

			//HACK - Move out of camera view to prevent BakedSprites not being properly (re)assigned.
			float initialZ = Z;
			Z = 0;

			//HACK -> Call Change Selection to initialize selection on first open
			OnChangeSelection();

			// Tap handling and the data source are set after OnChangeSelection, so that first call
			// always runs against the list as it was before this push.
			CharactersList.ItemTap += OnTapDancer;
			CharactersList.DataSource = dancersList;

			// Scrolls the list back to its first item on each push.
			CharactersList.Position = 0;

			Z = initialZ;
		}

		public override void OnPop(ViewsStackActionArgs<Menu> actionArgs)
		{
			base.OnPop(actionArgs);

			// Cancelling makes a pending SelectCharacterAsync see the token and return false, so
			// the versus screen is not pushed after the menu has left the stack.
			characterSelectionTokenSource?.Cancel();
			characterSelectionTokenSource = null;
		}

		protected override void PlayFocusInAnim()
		{
			base.PlayFocusInAnim();

			PlayButton.UpdateLayout();

			// Centres the pivot so the grow-back tween scales the play button around its middle,
			// matching the setter of CharacterSelectButtonPressed.
			PlayButton.NormalizedPivot = new Vector2(0.5f, 0.5f);
			Tween.To(PlayButton, 300, new TweenProperties { Ease = Easing.Back.EaseIn }, new { scaleY = 1.0f, scaleX = 1.0f, alpha = 1.0f });
		}

		private void SetSongInfos()
		{
			SongDetails.MusicData = StageListComponent?.CurrentMusicData;
			SongDetails.StageData = StageListComponent?.CurrentStageData;
		}

		private void OnChangeSelection(object sender = null, EventArgs e = null)
		{
			// Stops the previous selection tween first; otherwise it would keep animating the old
			// clip after its scale is reset to 1 below.
			selectedItemTween?.Kill(true);

			//scale down all dancers again
			foreach(CharacterItem charItem in CharactersList.GetDisplayedItems())
			{
				charItem.ScaleX = charItem.ScaleY = 1.0f;
			}

			// Covers index -1 and a data source that is missing or not holding a DancerInfo at
			// that index.
			if(ListSelectedDancer == null)
			{
				//No selection
				HideCharacterDetails();
				PlayButton.Visible = false;
			}
			else
			{
				(CharacterDetailsContainer.GetChildByName("CharacterNameTextField") as ILocalized).StringID = ListSelectedDancer?.Specs?.LocId;
				(CharacterDetailsContainer.GetChildByName("DescriptionTextField") as Textfield).HtmlText = ListSelectedDancer?.Specs?.DescLocId;
				SetStats(ListSelectedDancer?.Stats);

				if(ListSelectedDancerClip != null)
				{
					// Scale 1.1 is the resting size of a selected clip; the tween below plays from
					// 0.5 scale and 30 units up back to exactly that size.
					ListSelectedDancerClip.ScaleX = ListSelectedDancerClip.ScaleY = 1.1f;

					ShowCharacterDetails();

					selectedItemTween = Tween.FromTo(ListSelectedDancerClip, 500, new TweenProperties { Ease = Easing.Elastic.EaseOut }, new { scaleX = 0.5f, scaleY = 0.5f, y = -30 }, new { scaleX = 1.1f, scaleY = 1.1f, y = 0 });
				}

				PlayButton.Visible = true;
			}
		}

		public override void UpdateLayout()
		{
			//HACK - Move out of camera view to prevent BakedSprites not being properly (re)assigned.
			float initialZ = Z;
			Z = 0;

			base.UpdateLayout();

			// Every layout pass also scrolls the list back to its first item.
			CharactersList.Position = 0;

			//HACK - Reset Tween scale
			if(ListSelectedDancerClip != null)
			{
				ListSelectedDancerClip.ScaleX = ListSelectedDancerClip.ScaleY = 1.1f;
			}

			//HACK - Restore Z
			Z = initialZ;
		}

		private void ShowCharacterDetails()
		{
			//Set all elements visible
			CharacterDetailsContainer.Visible = true;
			CharacterStatsBackground.Visible = true;
			SelectionEmphasisCharacterBackground.Visible = true;

			//Reset Rotation
			SelectionEmphasisCharacterBackground.ScaleY = 1;
			SelectionEmphasisCharacterBackground.RotationZ = 0;

			//Position Character Background above selected dance
			SelectionEmphasisCharacterBackground.PositionRelativeTo(ListSelectedDancerClip, VerticalAnchor.Center, 30.0f, true, HorizontalAnchor.Center, 0, true);

			//Animate Character Background In
			Tween.From(SelectionEmphasisCharacterBackground, 500, new TweenProperties { Ease = Easing.Elastic.EaseOut }, new { scaleX = 0.125f, y = 20 });

			// Set the display object pivot before hand
			CharacterDetailsContainer.NormalizedPivot = new Vector2(0.5f, 0.5f);
			CharacterStatsBackground.NormalizedPivot = new Vector2(0.5f, 0.5f);

			//Animate In
			Tween.FromTo(CharacterDetailsContainer, 600, new TweenProperties { Ease = Easing.Elastic.EaseOut }, new { scaleX = 2f, scaleY = 2f, y = -30 }, new { scaleX = 1f, scaleY = 1f, y = 0 });
			// The stats background settles at 1.3 horizontal scale, wider than the details
			// container, which settles at 1.
			Tween.FromTo(CharacterStatsBackground, 600, new TweenProperties { Ease = Easing.Elastic.EaseOut }, new { scaleX = 2f, scaleY = 2f, y = -30 }, new { scaleX = 1.3f, scaleY = 1f, y = 0 });
		}

		private void HideCharacterDetails()
		{
			//Reset all elements visibility
			CharacterDetailsContainer.Visible = false;
			CharacterStatsBackground.Visible = false;
			SelectionEmphasisCharacterBackground.Visible = false;
		}

		private void OnTapDancer(object sender, ListViewItemEventArgs e)
		{
			CharacterItem tappedItem = e.DisplayItem as CharacterItem;
			// A locked item is shaken from X 10 back to 0 over 200 ms, and the selection stays
			// unchanged.
			if(tappedItem.IsLocked)
			{
				//Shake the item
				Tween.FromTo(e.DisplayItem, 200, new TweenProperties { Ease = Easing.Elastic.EaseOut }, new { X = 10 }, new { X = 0 });
			}
			else
			{
				// On selection change
				if(selectedDancerIndex != e.ItemIndex)
				{
					// Tapping the item that is already selected skips both tracking and the
					// refresh.
					selectedDancerIndex = e.ItemIndex;

					// Tracking
					this.GetGofer<UITracker>()?.SendEvent(new UITrackingEventArgs { ID = "DancerSelected" });

					// Update
					OnChangeSelection();
				}
			}
		}

		/// <summary>
		/// The three stat clips map by position to READINESS, STAMINA and SCORING_AREA; a clip is
		/// hidden when the characters component has no spec for its type.
		/// </summary>
		private void SetStats(DancerStats stats)
		{
			Sprite[] statClips = new Sprite[] { CharacterDetailsContainer.GetChildByName("CharacterStatClip0") as Sprite,
												CharacterDetailsContainer.GetChildByName("CharacterStatClip1") as Sprite,
												CharacterDetailsContainer.GetChildByName("CharacterStatClip2") as Sprite };
			//READINESS, STAMINA, SCORING_AREA
			DancerStats.StatType[] statTypes = new DancerStats.StatType[] { DancerStats.StatType.READINESS,
																			DancerStats.StatType.STAMINA,
																			DancerStats.StatType.SCORING_AREA };

			for(int i = 0; i < statClips.Length; ++i)
			{
				DancerStats.StatType statIndex = statTypes[i];
				// Specs are looked up by stat type, so a clip's label, icon and progress bar come
				// from the component, and only the level comes from the dancer.
				DancerStatSpecsData statSpecs = CharactersComponent.StatsSpecs[statIndex];
				Sprite statClip = statClips.ElementAt(i);

				statClip.Visible = statSpecs != null;
				if(statClip.Visible)
				{
					SetStatClip(statClip, stats, statSpecs);
				}
			}

			// Runs after the loop, so the third clip (SCORING_AREA) ends up hidden even when it
			// has a spec.
			CharacterDetailsContainer.GetChildByName("CharacterStatClip2").Visible = false;
		}

		private void SetStatClip(Sprite statClip, DancerStats stats, DancerStatSpecsData statSpecs)
		{
			// An empty icon path leaves the image the clip already shows.
			if(!string.IsNullOrEmpty(statSpecs.Icon))
			{
				(((statClip.GetChildByName("IconSprite") as DisplayObjectContainer).GetChildByName("ImageSprite") as ImageSprite)).Path = statSpecs.Icon; //Image
			}
			(statClip.GetChildByName("LabelTextField") as ILocalized).Text = statSpecs.LocId;

			// The level is scaled by 0.01 for the bar, so a level of 75 gives a bar value of 0.75.
			int statValue = stats.GetStat(statSpecs.Type).Level;
			(statClip.GetChildByName("ProgressBar") as IValueProvider<float>).Value = statValue * 0.01f;
			(statClip.GetChildByName("ProgressBar") as ProgressBar).Ease = Easing.Quintic.EaseOut;
		}

		/// <summary>
		/// Returns the signed distance between the item's centre and the chosen container's centre
		/// along the list's scroll axis, or, with returnRatio, that distance divided by half the
		/// container size.
		/// </summary>
		private float GetItemOffsetFromCenter(DisplayObject displayItem, BoundsType boundsType, bool returnRatio = false)
		{
			Rectangle itemBounds = displayItem.GetAlignmentBounds(CharactersList);
			Rectangle container;
			switch(boundsType)
			{
				case BoundsType.InnerBounds:
					container = CharactersList.InnerBounds;
					break;
				case BoundsType.OuterBounds:
					container = CharactersList.OuterBounds;
					break;
				case BoundsType.AnchorBounds:
					container = CharactersList.AnchorBounds;
					break;
				case BoundsType.Viewport:
				default:
					container = CharactersList.LocalViewport;
					break;
			}
			Vector2 offsetVec = itemBounds.Center - container.Center;
			// When the X axis is not locked the list scrolls horizontally, so the X offset is
			// used; for example an item centred at x 300 in a container centred at 200 and 400
			// wide gives 100, or a ratio of 100 / 200 = 0.5.
			bool lockYAxis = !CharactersList.Input.LockXAxis;
			float offset = lockYAxis ? offsetVec.X : offsetVec.Y;

			if(returnRatio)
			{
				if(lockYAxis)
				{
					offset /= container.Width * 0.5f;
				}
				else
				{
					offset /= container.Height * 0.5f;
				}
			}

			return offset;
		}

		protected override async void OnButton(Button target)
		{
			base.OnButton(target);
			// Any button press cancels a selection in flight, including a second press of the play
			// button, which then starts nothing because the pressed flag is still set.
			characterSelectionTokenSource?.Cancel();

			if(target == PlayButton && !CharacterSelectButtonPressed)
			{
				// Linking to the level token also cancels the selection when the level's token is
				// cancelled, not only when this menu cancels it.
				characterSelectionTokenSource = CancellationTokenSource.CreateLinkedTokenSource(Stage.World.LevelCancellationToken);

				CharacterSelectButtonPressed = true;
				// RunAsync is given the play button's centre in this menu's space, with z set to
				// 0.
				bool success = await this.RunAsync(() => SelectCharacterAsync(characterSelectionTokenSource.Token), characterSelectionTokenSource.Token, new Vector3(PlayButton.GetAlignmentBounds(this).Center, 0));
				// Reset whether the selection succeeded or not, which brings the play button back.
				CharacterSelectButtonPressed = false;

				//Go to the versus screen only if character selection succeeded
				if(success)
					MenuStack.Push(typeof(VersusScreen));
			}
		}

		/// <summary>
		/// Returns false when the characters component is missing or on any exception, cancellation
		/// included; with no selected dancer it passes an empty id.
		/// </summary>
		private async Task<bool> SelectCharacterAsync(CancellationToken ct)
		{
			try
			{
				if(CharactersComponent == null)
				{
					return false;
				}

				await CharactersComponent.SelectCharacterAsync(ListSelectedDancer?.Specs?.Id ?? "", ct);

				// Checked again after the await, so a cancellation that arrives as the call
				// finishes still gives false.
				ct.ThrowIfCancellationRequested();
			}
			catch(Exception)
			{
				return false;
			}

			return true;
		}
	}
}
