using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using System;

namespace UserInterface.Controls.Beat
{
	/// <summary>
	/// Shape used to represent a Swipe action in the Beat Mini-Game.
	/// </summary>
	[UIAsset("./Menus/Templates/Controls/Beat/BeatActionSwipe.ui")]
	internal class BeatActionSwipeControl : BeatActionControl, IFastAccess
	{
		#region FAST ACCESS
		/// <summary>
		/// Both the field and the property are registered so either name resolves, then lookup
		/// continues in the base.
		/// </summary>
		[AOPMethodFastAccess]
		protected new static int ResolveShapeFastToken(FastTokenKey fastTokenKey, int level)
		{
			var tokens = new [] { nameof(angle), nameof(Angle) };
			FindTokens(fastTokenKey, tokens);
			return BeatActionControl.ResolveBeatActionControlFastToken(fastTokenKey, level + 1);
		}
		#endregion
		
		#region ATTRIBUTES
		private float angle;
		#endregion
		
		#region METHODS
		/// <summary>
		/// Constructor
		/// </summary>
		public BeatActionSwipeControl() : base()
		{
			// Fixed reference radius for the swipe shape, passed on to the base control.
			ReferenceRadius = 716.8f;
		}
		/// <summary>
		/// <see cref="DisplayObject.OnAddedToStage(object, EventArgs)"/>
		/// </summary>
		protected override void OnAddedToStage(object sender, EventArgs e)
		{
			base.OnAddedToStage(sender, e);
			Hint = "SWIPE";
		}
		/// <summary>
		/// <see cref="BeatActionControl.GetSWFFxPath"/>
		/// </summary>
		protected override string GetSWFFxPath()
		{
			return "./Menus/Swf/BeatFX/SwipeResultFX.swf";
		}
		#endregion

		#region ACCESSORS/MUTATORS
		/// <summary>
		/// Controls the rotation of the Action.
		/// It helps the Action be aligned in the direction of the Swipe.
		/// </summary>
		public float Angle
		{
			get{ return angle; }
			internal set
			{
				angle = value;
				// The hint and result containers take the opposite rotation so their labels stay
				// upright while the shape turns.
				RotationZ = angle;
				HintContainer.RotationZ = -RotationZ;
				ResultContainer.RotationZ = -RotationZ;
				// The result effect turns with the shape so it plays along the swipe direction.
				SwfFXLoader.RotationZ = angle;
			}
		}
		#endregion
	}
}
