using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Animations
{
	/// <summary>
	/// Short animations shared by the screens.
	/// </summary>
	public static class UIAnimations
	{
		/// <summary>
		/// The target pops in at 1.3 times its size, shrinks back to its size and fades out over
		/// 600 ms; the returned tween can be killed to stop it.
		/// </summary>
		public static Tween PlayBumpFadeOutAnim(DisplayObject target)
		{
			return Tween.FromTo(target, 600f, new TweenProperties() { Ease = Quintic.EaseIn },
				new { scaleX = 1.3f, scaleY = 1.3f, alpha = 1f },
				new { scaleX = 1f, scaleY = 1f, alpha = 0f });
		}
	}
}
