/*
 * Loads a gameplay settings template into the level when its Load verb is invoked. Any existing
 * child named "GameplaySettings" under the level components is destroyed first, so the new file
 * replaces the old settings instead of adding a second copy.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Threading;
using System.Threading.Tasks;

using Ixtarex.Aspects;namespace Game.Gameplay
{
    [Component("Game/GameplaySettingsLoader", false)]
    class GameplaySettingsLoaderComponent : Component, IFastAccess
    {
        [FileName("Template", "*.tx")]
        public string SettingsFile { get { return settingsFile; } set { settingsFile = value; } }
        string settingsFile;

        public override void OnStart()
        {
            base.OnStart();
        }

        public override void OnPostStart()
        {
            base.OnPostStart();
        }

        /// <summary>
        /// Nothing happens when no settings file is set.
        /// </summary>
        async Task LoadSettings(CancellationToken ct)
        {
            if(settingsFile != null)
            {
                World.LevelComponents.GetChildByName("GameplaySettings", false)?.Destroy();
                GameObject go = await World.LevelComponents.AddGameObjectFromFileAsync(SettingsFile, null, null, null, 0, ct);
                // Checked after the await so that a cancellation made during loading ends the task
                // with a cancellation exception.
                ct.ThrowIfCancellationRequested();
            }
        }

        [Verb]
        public void Load()
        {
            // Load returns right away; the loading itself finishes later, without being awaited.
            LoadSettings(CancellationToken).FireAndForgetTask();
        }

    }
}
