/*
 * Picks a frame-rate cap from the game state and pushes it to the engine. SetMaxFramerateLimit
 * copies the menu, gameplay or default limit into MaxActualFramerateLimit, writes it to the game
 * definition component and the application, then raises fpsChanged with the same arguments. The
 * per-state limits are static and settable at any time, but they only take effect on the next
 * call.
 */
using System;

using Ixtarex.Engine;
using Ixtarex.Engine.Math;

namespace Game
{
    public sealed class FPSLimiter
    {

		public delegate void FPSChanged(object sender, EventArgs e, StateGame state);
		public static event FPSChanged fpsChanged;
		public static float MaxDefaultFramerateLimit { get; set; } = 30f;
		public static float MaxMenuFramerateLimit { get; set; } = 30f;
		public static float MaxGameplayFramerateLimit { get; set; } = 30f;
		public static float MaxActualFramerateLimit { get; private set; } = 30f;

		static GameDefinitionComponent GetGameDefinitionComponent()
		{
			return GameApplication.Instance.GameDefinition?.GetComponent<GameDefinitionComponent>();
		}
		static void ApplyMaxFramerateLimitGameDefinitionComp()
		{
			GameDefinitionComponent gameDefinitionComp = GetGameDefinitionComponent();
			// With no game definition, neither the component nor the application limit is written,
			// yet MaxActualFramerateLimit and the event still change.
			if (gameDefinitionComp != null)
			{
				gameDefinitionComp.FramerateLimit = MaxActualFramerateLimit;
				GameApplication.Instance.FramerateLimit = MaxActualFramerateLimit;
			}
		}

		public static void SetMaxFramerateLimit(object obj, EventArgs args, StateGame stateGame)
		{
			switch (stateGame)
			{
				case StateGame.MENU:
					MaxActualFramerateLimit = MaxMenuFramerateLimit;
					break;
				case StateGame.GAMEPLAY:
					MaxActualFramerateLimit = MaxGameplayFramerateLimit;
					break;
				// Any state other than MENU or GAMEPLAY falls back to the default limit.
				default:
					MaxActualFramerateLimit = MaxDefaultFramerateLimit;
					break;
			}
			ApplyMaxFramerateLimitGameDefinitionComp();

			fpsChanged?.Invoke(obj, args, stateGame);
		}
    }
}
