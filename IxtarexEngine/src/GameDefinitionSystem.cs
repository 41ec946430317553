namespace Ixtarex.Engine
{
	/// <summary>
	/// Reads the game definition (GameDefinition.tx in the data path) into a world of its own:
	/// the definition object holds the GameDefinitionComponent, the LevelsComponent and the other
	/// game-wide settings; its child "Settings", when there is one, holds the settings components
	/// (the definition object itself otherwise).
	/// </summary>
	public class GameDefinitionSystem : ISystem
	{
		public const string GameDefinitionFile = "GameDefinition.tx";

		public World GameDefinitionWorld { get; private set; }

		public GameObject GameDefinition { get; private set; }

		public GameObject Settings { get; private set; }

		public GameDefinitionComponent GameDefinitionComponent => GameDefinition?.GetComponent<GameDefinitionComponent>();

		public string GameName => GameDefinitionComponent?.GameName;

		public string GameProfileSelector => GameDefinitionComponent?.GameProfileSelector;

		public void OnCreate()
		{
			GameDefinitionWorld = new World(GameApplication.Instance.Args.Headless, createSystems: false, false, null, hasAlias: false);
			GameDefinitionWorld.LoadLevel(LevelArguments.FromFile(GameDefinitionFile), default(System.Threading.CancellationToken));
			GameDefinition = GameDefinitionWorld.LevelComponents;
			Settings = GameDefinition.GetChildByName("Settings") ?? GameDefinition;
		}

		public void OnUpdate(double dt)
		{
		}

		public void OnDestroy()
		{
			GameDefinitionWorld?.Dispose();
			GameDefinitionWorld = null;
			GameDefinition = null;
			Settings = null;
		}
	}
}
