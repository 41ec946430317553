using System;
using System.Linq;
using Game;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls.Buttons;
using UserInterface.Controls.Lists;
using UserInterface.Controls.Lists.DataSources;
using UserInterface.Controls.Menus.Base;
using UserInterface.GameExtensions;
using UserInterface.Gofers;
using UserInterface.Gofers.Tracking;

namespace UserInterface.Controls.Menus
{
	/// <summary>
	/// The list of the stages to dance on, scrolled to the last one the player's trophies unlock.
	/// A locked stage shakes; another one becomes the current stage, gets its song picked and
	/// leads to the character selection. The survey tile opens the survey.
	/// </summary>
	[UIAsset("./Menus/Templates/Menus/StageSelection.ui")]
	public class StageSelection : BaseMenu
	{
		public StagesList StagesList => GetChildByName("StagesList") as StagesList;

		public StageListComponent StageListComponent => this.GetComponent<StageListComponent>();

		public StageSelection()
		{
		}

		public override void OnPush(ViewsStackActionArgs<Menu> actionArgs, params object[] args)
		{
			base.OnPush(actionArgs, args);

			StagesList.ItemTap -= OnTapStage;
			StagesList.ItemTap += OnTapStage;
			StagesList.DataSource = new StagesListDataSource(Enumerable.Empty<StageData>());
			StagesList.ScrollToLastUnlockedLevel();
		}

		public override void OnPop(ViewsStackActionArgs<Menu> actionArgs)
		{
			base.OnPop(actionArgs);

			StagesList.ItemTap -= OnTapStage;
		}

		private async void OnTapStage(object sender, ListViewItemEventArgs e)
		{
			StageItem tappedItem = e.DisplayItem as StageItem;
			StageData stageData = e.Data as StageData;

			if (stageData.Id == StagesListDataSource.SURVEY)
			{
				this.GetComponent<Game.Components.SurveyComponent>()?.OpenSurvey();
				return;
			}

			if (tappedItem.IsLocked)
			{
				//Shake the item
				Tween.FromTo(e.DisplayItem, 200, new TweenProperties { Ease = Easing.Elastic.EaseOut }, new { X = 10 }, new { X = 0 });
				return;
			}

			this.GetGofer<UITracker>()?.SendEvent(new UITrackingEventArgs { ID = "VenueSelected" });

			StageListComponent.CurrentStageId = stageData.Id;
			await StageListComponent.GenerateMusicForStageToServer(stageData.Id, Stage.World.LevelCancellationToken);

			MenuStack?.Push(typeof(CharacterSelection));
		}
	}
}
