using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.Controls.Overlays.HUD
{
	/// <summary>
	/// The HUD's count of notes hit in a row: CountTextfield shows it from two notes on; Hide fades
	/// the counter out.
	/// </summary>
	public class ComboCounter : ContainerControl
	{
		private int comboCount = 0;

		public Textended CountTextfield => GetChildByName("CountTextfield") as Textended;

		public int ComboCount
		{
			get => comboCount;
			set
			{
				comboCount = value;

				if (CountTextfield != null)
				{
					CountTextfield.Text = "x" + comboCount;
				}

				// A streak of one is no combo yet.
				Visible = comboCount > 1;
				Alpha = 1f;
			}
		}

		public ComboCounter()
		{
		}

		public override void Hide()
		{
			Tween.To(this, 300f, new TweenProperties() { Ease = Quintic.EaseOut }, new { alpha = 0f });
		}
	}
}
