/*
 * Shows the leaderboard menu for a single stage. When pushed, it requests the stage's top entries
 * and fills in the stage name and the player's best-score line. The asynchronous response is
 * stored and wrapped in a private data source that feeds the scrolling list. As each list row is
 * bound, it is marked when its credential matches the player's own entry. The close button removes
 * the menu from the stack.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.UILib.Controls.Buttons;
using Ixtarex.UILib.Controls.Containers;
using Ixtarex.UILib.Controls.Dialogs;
using Ixtarex.UILib.Controls.Core;
using UserInterface.Controls.Menus.Base;
using UserInterface.Controls.Buttons.Base;
using UserInterface.GameExtensions;
using System.Collections.Generic;
using UserInterface.Controls.Buttons;
using static Ixtarex.OnlinePlatform.Leaderboard;
using Game;
using Game.Player;
using Ixtarex.Engine.UI.Data.List;
using Ixtarex.Engine.UI.Flash.Ext;
using Ixtarex.OnlinePlatform;

namespace UserInterface.Controls.Menus
{
	[UIDesignerAttribute("D:\\Jenkins\\workspace\\DanceOff_release\\based553\\UserInterface\\Controls\\Menus\\Leaderboard.cs", "", 19)]
	[UIAssetAttribute("./Menus/Templates/Menus/Leaderboard.ui")]
	public class Leaderboard : BaseMenu
	{
		#region Desginer Variables
		ImageSprite BackgroundSprite;
		ImageSprite StageInfosBackground;
		Textended StageNameField;
		Textended SongTitleTextfield;
		ScrollingList LeaderboardList;
		BaseButton CloseButton;

		public LeaderboardsComponent LeaderboardsComponent => (this as DisplayObject).GetComponent<LeaderboardsComponent>();


        #endregion

		public LeaderboardData LeaderboardData
		{
			get; private set;
		}

		public StageData StageData
		{
			get; private set;
		}


		LeaderboardListDataSource LeaderboardListData { get; set; } = new LeaderboardListDataSource();

		#region Init Methods
		public Leaderboard() : base()
		{
		}

		/// <summary>
		/// args[0] is read as a string key and used both for the leaderboard request and for the
		/// stage lookup. The ItemData handler added here is removed in OnPop, so each push and pop
		/// pair leaves one handler.
		/// </summary>
		public override void OnPush(ViewsStackActionArgs<Menu> actionArgs, params object[] args)
		{
			base.OnPush(actionArgs, args);

			LeaderboardList.ItemData += LeaderboadList_ItemData;

			LeaderboardsComponent?.GetLeaderboard(OnLeaderboard, args[0] as string, LeaderboardsComponent.RequestMethod.Top);

			StageData = this.GetComponent<global::Game.StageListComponent>()?.GetStageData(args[0] as string);

			// Falls back to the raw key when the stage has no localisation id.
			this.StageNameField.StringID = StageData.LocId ?? args[0] as string;

			// -1 stands for "no value", either because the stage list component is missing or
			// because it returns -1. In that case the "/ max" part of the text is left out; for
			// example, best 1200 and value 3000 give "Best score: 1200 / 3000" followed by the
			// star icon.
			int id = this.GetComponent<global::Game.StageListComponent>()?.GetStageMaxScore(StageData.Id) ?? -1;

			if (id != -1)
                this.SongTitleTextfield.HtmlText = string.Format("Best score: {0} / {1} <img src=\"{2}/Beat/ResultStarIcon.png\" width=\"64\" height=\"64\" />",
                    GetBestScore(), id, "./Menus/Textures/Atlas/");
            else
                this.SongTitleTextfield.HtmlText = string.Format("Best score: {0} <img src=\"{1}/Beat/ResultStarIcon.png\" width=\"64\" height=\"64\" />",
                    GetBestScore(), "./Menus/Textures/Atlas/");
		}

		public int GetBestScore()
		{
			// Each link in the chain is null-conditional, so a missing stage, world or profile
			// component yields 404 in place of a score.
			return Stage?.World?.GetProfileComponent(Credential.Me)?.GetBestScore(StageData) ?? 404;
		}

		public override void OnPop(ViewsStackActionArgs<Menu> actionArgs)
		{
			base.OnPop(actionArgs);

			LeaderboardList.ItemData -= LeaderboadList_ItemData;
		}

		#endregion

		protected override void OnButton(Button target)
		{
			base.OnButton(target);

			if (target == this.CloseButton)
			{
				MenuStack.Remove(this);
			}
		}

		/// <summary>
		/// The response is stored before the data source is assigned to the list, so
		/// LeaderboardData is already set when row binding reads myEntry.
		/// </summary>
		void OnLeaderboard(LeaderboardsComponent.LeaderboardRequestResponse obj)
        {
			this.LeaderboardData = obj.Data;

			LeaderboardListData.SetData(obj.Data);
			LeaderboardList.DataSource = LeaderboardListData;


		}

		void LeaderboadList_ItemData(object sender, ListViewItemEventArgs e)
		{
			var buttonEntry = e.DisplayItem as global::UserInterface.Controls.Buttons.LeaderboardEntry;
			// Rows are matched by credential equality against the player's own entry, not by rank
			// or position.
			buttonEntry.IsMe = (e.Data as Ixtarex.OnlinePlatform.Leaderboard.LeaderboardEntry).Credential.Equals(LeaderboardData.myEntry.Credential);
		}

		/// <summary>
		/// Read-only adapter over the current LeaderboardData. SetData only swaps the reference, so
		/// the list picks up new data when it is reassigned as the DataSource.
		/// </summary>
		private class LeaderboardListDataSource : IDataListSource<Ixtarex.OnlinePlatform.Leaderboard.LeaderboardEntry>
		{
			LeaderboardData data;

			internal void SetData(LeaderboardData leaderboardData) => data = leaderboardData;

			/// <summary>
			/// Returns 0 until data arrives, so the list stays empty before the response; ElementAt
			/// indexes entries directly, with no range check.
			/// </summary>
			public int Count => data?.entries.Count ?? 0;

			public Ixtarex.OnlinePlatform.Leaderboard.LeaderboardEntry ElementAt(int index) => data.entries[index];
			object IDataListSource.ElementAt(int index) => data.entries[index];

			public event EventHandler<ListDataEventArgs> DataAdded;
			public event EventHandler<ListDataEventArgs> DataRemoved;
		}

	}
}
