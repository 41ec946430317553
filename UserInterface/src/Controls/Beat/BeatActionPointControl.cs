using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using System;

namespace UserInterface.Controls.Beat
{
	/// <summary>
	/// Shape used to represent a Point action in the Beat Mini-Game.
	/// </summary>
	[UIAsset("./Menus/Templates/Controls/Beat/BeatActionPoint.ui")]
	internal class BeatActionPointControl : BeatActionControl, IFastAccess
	{
		#region FAST ACCESS
		/// <summary>
		/// Nothing of its own to register; lookup goes straight to the base with the level raised.
		/// </summary>
		[AOPMethodFastAccess]
		protected new static int ResolveShapeFastToken(FastTokenKey fastTokenKey, int level)
		{
			var tokens = new string[] { };
			FindTokens(fastTokenKey, tokens);
			return BeatActionControl.ResolveBeatActionControlFastToken(fastTokenKey, level + 1);
		}
		#endregion
		
		#region METHODS
		/// <summary>
		/// Constructor
		/// </summary>
		public BeatActionPointControl() : base()
		{
			
		}
		/// <summary>
		/// <see cref="DisplayObject.OnAddedToStage(object, EventArgs)"/>
		/// </summary>
		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);
			// Hint text is set after the base setup has run.
			Hint = "TAP";
		}
		/// <summary>
		/// <see cref="BeatActionControl.GetSWFFxPath"/>
		/// </summary>
		protected override string GetSWFFxPath()
		{
			// Each action type plays its own result effect.
			return "./Menus/Swf/BeatFX/TapResultFX.swf";
		}
		#endregion
	}
}
