/*
 * Debug actions, grouped under "Scenes" by the Debug attribute, that load fixed level files into
 * the running world through one shared helper.
 */
using Ixtarex.Engine.UI.Diagnostics;

namespace UserInterface.Menus.Debug
{
    public class ScenesList
    {
        public static void LoadScene(string sceneToload)
        {
            // Uses the application's single instance, so the current world replaces its level with
            // the named file.
            Ixtarex.Engine.GameApplication.Instance.World.LoadLevelFromFile(sceneToload, default);
        }

        [Debug("Scenes")]
        public static void LoadScene_Benchmark_01()
        {
            LoadScene("Scenes/Benchmarks/Benchmark_01.level");
        }

        [Debug("Scenes")]
        public static void LoadScene_GymBase()
        {
            LoadScene("Scenes/Gyms/GymBase.level");
        }
    }
}
