namespace UserInterface.Controls.Beat
{
	using System;
	using Ixtarex.Aspects;
	using Game.Gameplay;

	/// <summary>
	/// The fast-access links that the point, hold and swipe controls call, and the members they
	/// read from this base.
	/// </summary>
	public partial class BeatActionControl
	{
		/// <summary>
		/// The result given at the end of the action; None until then
		/// </summary>
		protected BeatActionResult Result => this.result;

		/// <summary>
		/// Whether a touch (real or simulated) is down on this control
		/// </summary>
		protected bool IsTouchDown => this.isTouchDown;

		/// <summary>
		/// The token of a member named in a subclass key: looked up in this class, then in its bases.
		/// </summary>
		protected static int ResolveBeatActionControlFastToken(FastTokenKey fastTokenKey, int level)
		{
			return ResolveFastAccessToken(fastTokenKey, level);
		}

		/// <summary>
		/// The index of the key's member among a class's own member names, or -1 when the class
		/// does not declare it.
		/// </summary>
		protected static int FindTokens(FastTokenKey fastTokenKey, string[] tokens)
		{
			return Array.IndexOf(tokens, fastTokenKey.MemberName);
		}
	}
}
