/*
 * A UI layer whose constructor creates a beat sequence control named "BeatSequenceControl" and
 * adds it as a child.
 */
using Ixtarex.Aspects;
using Ixtarex.UILib.Controls.Containers;
using UserInterface.Controls.Beat;

namespace UserInterface.Root.Layers
{
	class GameplayLayer : UILayer
	{
		#region Instance fields

		public BeatSequenceControl BeatSequenceControl { get; set; }
		#endregion

		public GameplayLayer()
		{
			BeatSequenceControl = new BeatSequenceControl {Name = "BeatSequenceControl"};
			AddChild(BeatSequenceControl);
		}
	}
}
