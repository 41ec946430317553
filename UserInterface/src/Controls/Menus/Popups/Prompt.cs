using System;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Controls.Buttons.Base;
using UserInterface.Controls.Menus.Base;
using UserInterface.Gofers;
using UserInterface.Gofers.Flow;

namespace UserInterface.Controls.Menus.Popups
{
	/// <summary>
	/// A question with a yes and a no button (the no button is left out when it has no label),
	/// across the middle of the 1080x1920 screen: yes at 140,1100 and no at 580,1100, both 360x160.
	/// An answer raises Confirm once and takes the prompt off its stack.
	/// </summary>
	public class Prompt : Popup
	{
		public class PromptEventArgs : EventArgs
		{
			public bool Confirmed { get; set; }
		}

		public event EventHandler<PromptEventArgs> Confirm;

		public Textended MessageTextField { get; private set; }
		public BaseButton YesButton { get; private set; }
		public BaseButton NoButton { get; private set; }

		public Prompt() : this("", "YES", "NO")
		{
		}

		public Prompt(string message, string yes, string no)
		{
			MessageTextField = new Textended { Name = "MessageTextField", X = 90, Y = 800 };
			MessageTextField.Text = message;
			AddChild(MessageTextField);

			YesButton = new BaseButton { Name = "YesButton", X = 140, Y = 1100, Label = yes, HitRect = new Rectangle(0, 0, 360, 160) };
			AddChild(YesButton);

			if (no != null)
			{
				NoButton = new BaseButton { Name = "NoButton", X = 580, Y = 1100, Label = no, HitRect = new Rectangle(0, 0, 360, 160) };
				AddChild(NoButton);
			}

			TouchTap += OnTap;
		}

		/// <summary>
		/// Shown through the popup stack, the prompt takes its message and its answers' labels
		/// from the push (ShowPopup&lt;Prompt&gt;(message, yes, no)).
		/// </summary>
		public override void OnPush(ViewsStackActionArgs<Popup> actionArgs, params object[] args)
		{
			base.OnPush(actionArgs, args);

			if (args.Length > 0)
			{
				MessageTextField.Text = args[0] as string ?? "";
			}
			if (args.Length > 1)
			{
				YesButton.Label = args[1] as string ?? "";
			}
			if (args.Length > 2 && NoButton != null)
			{
				NoButton.Label = args[2] as string ?? "";
			}
		}

		private void OnTap(object sender, TouchEventArgs touchEvent)
		{
			DisplayObject target = touchEvent.Target as DisplayObject;
			if (target == null)
			{
				return;
			}

			if (target == YesButton || target.IsChildOf(YesButton))
			{
				Answer(true);
			}
			else if (NoButton != null && (target == NoButton || target.IsChildOf(NoButton)))
			{
				Answer(false);
			}
		}

		/// <summary>
		/// Handlers may detach themselves from Confirm while it runs; the prompt leaves its stack
		/// afterwards.
		/// </summary>
		public void Answer(bool confirmed)
		{
			TouchTap -= OnTap;
			Confirm?.Invoke(this, new PromptEventArgs { Confirmed = confirmed });
			this.GetViewsStack<Popup>()?.Remove(this);
		}
	}

	public static class PromptExtensions
	{
		/// <summary>
		/// Shows a prompt on the popup stack nearest to <paramref name="from"/>; the handler gets
		/// the answer. Returns null when no popup stack is up the tree.
		/// </summary>
		public static Prompt Confirm(this DisplayObject from, string message, EventHandler<Prompt.PromptEventArgs> handler, string yes = "YES", string no = "NO")
		{
			Prompt prompt = from.GetGofer<PopupStack>()?.ShowPopup<Prompt>(message, yes, no);
			if (prompt != null)
			{
				prompt.Confirm += handler;
			}
			return prompt;
		}

		public static Prompt Confirm(this IGofer from, string message, EventHandler<Prompt.PromptEventArgs> handler, string yes = "YES", string no = "NO")
		{
			return from.Node.Confirm(message, handler, yes, no);
		}
	}
}
