/*
 * A sprite that adds no fast-access values of its own. Each resolve, set or get is either answered
 * at its own empty level or passed one level up to BaseSprite.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Controls.Sprites
{
	[UIDesigner("D:\\Jenkins\\workspace\\DanceOff_release\\based553\\UserInterface\\Controls\\Sprites\\NotificIcon.cs", "", 8)]
	public class NotificIcon : BaseSprite, IFastAccess
	{
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Synchronized so concurrent callers share one lazily created map. A key missing from the
		/// map is resolved by BaseSprite with level + 1. A found token gets the level in its top
		/// byte: token 5 at level 2 gives 5 | (2 &lt;&lt; 24) = 0x02000005.
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		new protected static int ResolveNotificIconFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>();
			int token;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
			{
				token = BaseSprite.__Accessor(fastTokenKey, level + 1);
			}
			else
			{
				token |= level << 24;
			}

			return token;
		}

		public NotificIcon()
		{
		}


		/// <summary>
		/// A nonzero level is decremented and passed to the base class. At level 0 no case matches,
		/// so the value is dropped.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0) base.SetFastValue(token, level - 1, value);
			else
				switch (token)
				{
				}

		}

		object IFastAccess.GetFastValue(int token, int level)
		{


			int fastToken;
			object result = default;
			// At level 0 nothing is read, so the result stays null.
			if (level != 0) result = base.GetFastValue(token, level - 1);
			else
				fastToken = token;

			return result;
		}
	}
}
