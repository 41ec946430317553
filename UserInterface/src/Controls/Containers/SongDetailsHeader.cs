/*
 * Fills a song header with a title, album art and a best-score-over-maximum line. Assigning
 * MusicData or StageData stores the value and redraws the header through SetContent, so either may
 * be set first and the part whose data is still null is skipped. Scores come from the stage list
 * component and the local player's profile, and -1 is shown when either source is missing. Fast
 * access tokens let callers read or write the fields by number and pass other levels on to
 * ContainerControl.
 */
#pragma warning disable 108
#pragma warning disable 109

namespace UserInterface.Controls.Containers
{
	using System.Collections.Generic;

	using FP2DFlashMath;
	using Ixtarex.Aspects;
	using Ixtarex.Util;
	using Ixtarex.Templates.Events;
	using Ixtarex.Engine.Math;

	using Ixtarex.Engine.UI.Flash;
	using Ixtarex.Engine.UI.Flash.Events;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Flash.Text;
	using Ixtarex.Engine.UI.Sprites;
	using Ixtarex.Engine.UI.Controls;
	using Ixtarex.Engine.UI.Layout;
	using Ixtarex.OnlinePlatform;

	using Game;
	using Game.Player;
	using UserInterface.GameExtensions;

	[UIDesignerAttribute("D:\\Jenkins\\workspace\\DanceOff_release\\based553\\UserInterface\\Controls\\Containers\\SongDetailsHeader.cs",@"",15)]
	[UIAssetAttribute(@"./Menus/Templates/Controls/Containers/SongDetailsHeader.ui")]
    public class SongDetailsHeader : ContainerControl,IFastAccess
	{
		#region UI Designer
        /// <summary>
        /// Backing field for MusicData. Writing it directly, as fast access token 1 does, does not
        /// refresh the display.
        /// </summary>
        private Game.MusicData musicData;
        private Game.StageData stageData;

        private Ixtarex.Engine.UI.Sprites.RectangleSprite SongDetailsDarkBackground;
        private Ixtarex.Engine.UI.Sprites.ImageSprite SongDetailsBackground;
        private Ixtarex.Engine.UI.Flash.Display.Sprite PointsIcon;
        private Ixtarex.Engine.UI.Controls.Textended PointsCount;
        private Ixtarex.Engine.UI.Controls.Textended TitleTextField;
        private Ixtarex.Engine.UI.Sprites.ImageSprite AlbumImage;
        private static Dictionary<FastTokenKey,int> __FastAccessMap;
        public Game.MusicData MusicData
        {
             get
            {

                return musicData;
            }
            set
            {
                // The field is stored before SetContent runs because SetContent reads the fields
                // and not the property.
                musicData = value;
				SetContent();
			}
        }
        public Game.StageData StageData
        {
             get
            {

                return stageData;
            }
            set
            {
                // Also refreshes the title and album art if MusicData is already set, since
                // SetContent redraws both parts.
                stageData = value;
				SetContent();
			}
        }
        #endregion


		public SongDetailsHeader(){
		}

		/// <summary>
		/// Each block runs only when its data is set, so a header that has only music data keeps
		/// its previous score text.
		/// </summary>
		private void SetContent(){

			if ( musicData != null ){

				// Name is assigned as a string ID, not as displayed text.
				TitleTextField.StringID = musicData.Name;
				AlbumImage.Path = musicData.Image;
			}

			if ( stageData != null ){

				// A missing component or a null result gives -1 as the maximum.
				int max = this.GetComponent<StageListComponent>()?.GetStageMaxScore(stageData.Id) ?? -1;

				// The best score is read from the local player's profile for this stage. It is -1
				// when the control is not on a stage or no profile or score is available.
				int current = (Stage?.World?.GetProfileComponent(Credential.Me)
						?.GetBestScore(stageData) ?? -1);

				// The "00" format pads to at least two digits and keeps longer numbers whole: 7
				// and 120 give "07 / 120", and a missing score of -1 gives "-01".
				PointsCount.Text = current.ToString("00") + " / " + max.ToString("00");

				// The icon is placed after the text is written, vertically centred on PointsCount
				// and anchored to its right side with an offset of 10.
				PointsIcon.PositionRelativeTo(PointsCount, VerticalAnchor.Center, 0f, false, HorizontalAnchor.Right, 10f, false);
			}
		}
		private void InitializeEvents()
		{

		}

        #region Fast access

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if ( level != 0 ) base.SetFastValue(token, level-1, value);
            else switch(token){
                // Tokens 1 and 2 write the backing fields without calling SetContent. Tokens 9 and
                // 10 go through the properties and redraw the header.
                case 1: musicData=(Game.MusicData)value; break;
                case 2: stageData=(Game.StageData)value; break;

                case 3: SongDetailsDarkBackground=(Ixtarex.Engine.UI.Sprites.RectangleSprite)value; break;
                case 4: SongDetailsBackground=(Ixtarex.Engine.UI.Sprites.ImageSprite)value; break;
                case 5: PointsIcon=(Ixtarex.Engine.UI.Flash.Display.Sprite)value; break;
                case 6: PointsCount=(Ixtarex.Engine.UI.Controls.Textended)value; break;
                case 7: TitleTextField=(Ixtarex.Engine.UI.Controls.Textended)value; break;
                case 8: AlbumImage=(Ixtarex.Engine.UI.Sprites.ImageSprite)value; break;
                case 9: this.MusicData=(Game.MusicData)value; break;
                case 10: this.StageData=(Game.StageData)value; break;

                default:
				    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Tokens 1 and 9 return the same music data, and tokens 2 and 10 return the same stage
        /// data, one by field and one by property.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level) => (level != 0)
                ? base.GetFastValue(token, level-1)
                : (token)switch{
                    1 => musicData,
                    2 => stageData,

                    3 => SongDetailsDarkBackground,
                    4 => SongDetailsBackground,
                    5 => PointsIcon,
                    6 => PointsCount,
                    7 => TitleTextField,
                    8 => AlbumImage,
                    9 => this.MusicData,
                    10 => this.StageData,

				_ => throw new FastAccessException(token)
            };

        /// <summary>
        /// Synchronized locks on the type, so the ten-entry map is created once. A known name
        /// returns token | (level &lt;&lt; 24), for example StageData at level 0 gives 10. Any
        /// other name is passed to ContainerControl with level + 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        static protected new int ResolveSongDetailsHeaderFastToken(FastTokenKey fastTokenKey, int level)
            => (__FastAccessMap ??= new Dictionary<FastTokenKey,int>(10){
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.SongDetailsHeader","musicData")]=1,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.SongDetailsHeader","stageData")]=2,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.SongDetailsHeader","SongDetailsDarkBackground")]=3,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.SongDetailsHeader","SongDetailsBackground")]=4,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.SongDetailsHeader","PointsIcon")]=5,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.SongDetailsHeader","PointsCount")]=6,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.SongDetailsHeader","TitleTextField")]=7,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.SongDetailsHeader","AlbumImage")]=8,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.SongDetailsHeader","MusicData")]=9,
            [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Containers.SongDetailsHeader","StageData")]=10
            }).TryGetValue(fastTokenKey, out var fastToken) ? fastToken|(level << 24) : ContainerControl.ResolveFastToken(fastTokenKey, level+1);
        #endregion
	}
}
