/*
 * Gives static shortcuts to the running application, its world, root object, settings and related
 * components, plus the path of the save file.
 */
using Ixtarex.Engine;
using Ixtarex.Templates;
using Newtonsoft.Json.Linq;
using System.Web;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Game
{
	public class GameDll
	{
		public static GameApplication App => GameApplication.Instance;
		public static World World => App.World;
		public static GameObject RootObject => World.Root;
		
		public static GameObject Settings => App.Settings;
		/// <summary>
		/// Looked up on the Settings object on each access, not cached.
		/// </summary>
		public static GameDebugAppPreferenceComponent DebugAppPref => Settings.GetComponent<GameDebugAppPreferenceComponent>();
		
		/// <summary>
		/// Null when the world has no scene components, or none of them is a HapticComponent.
		/// </summary>
		public static HapticComponent Haptic => World.SceneComponents?.GetComponent<HapticComponent>();
		
		/// <summary>
		///  Initialization code
		///</summary>
		public static void Init()
		{

		}
		
		/// <summary>
		///  Termination code
		///</summary>
		public static void Terminate()
		{
		}
		
		private static void _LoadGame(string filename)
		{
		}
		
		/// <summary>
		/// Joins the application's data path with a fixed relative path under Savefiles.
		/// </summary>
		public static string GetSaveGameFile()
		{
		    string FileName = "Savefiles/savegame.level";
		    string datapath = GameApplication.Instance.DataPath;
		    return System.IO.Path.Combine(datapath, FileName);
		}
		
		public static void StartGame()
		{
		}
		
		public static void StartTutorial()
		{
		}
	}
}
