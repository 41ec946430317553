/*
 * Switches device haptics on when gameplay starts and, on each character switch, keeps them on
 * only if the newly active character is the player. Handlers are attached to the level's gameplay
 * manager in OnStart and detached in OnStop. When no manager is found, nothing is attached and the
 * haptic state is left as it is.
 */
using Ixtarex.Engine;
using Game.Gameplay;

namespace Game.Device
{
	[Component("Device/Haptic", false)]
	[KeepInHeadlessMode(false)]
	public class GameHapticComponent : HapticComponent
	{
		public override void OnStart()
		{
			base.OnStart();
			GameplayManagerComponent gmpManager = this.World.LevelComponents?.GetComponent<GameplayManagerComponent>();
			if (gmpManager != null)
			{
				gmpManager.OnCharacterSwitched += GameplayManager_OnCharacterSwitched;
				gmpManager.OnGameplayStarted += GameplayManager_OnStart;
			}
		}
		public override void OnStop()
		{
			GameplayManagerComponent gmpManager = this.World.LevelComponents?.GetComponent<GameplayManagerComponent>();
			if (gmpManager != null)
			{
				gmpManager.OnCharacterSwitched -= GameplayManager_OnCharacterSwitched;
				gmpManager.OnGameplayStarted -= GameplayManager_OnStart;
			}
			base.OnStop();
		}
		private void GameplayManager_OnCharacterSwitched(object sender, CharacterSwitchEventArgs e)
		{
			var audEnabled = e.CharacterOn.IsPlayer;
			GameDll.Haptic?.SetEnabled(audEnabled);
		}
		private void GameplayManager_OnStart(object sender, System.EventArgs e)
		{
			GameDll.Haptic?.SetEnabled(true);
		}
	}
}
