namespace Ixtarex.Engine
{
	/// <summary>
	/// Counts the menu loads in progress, so that input can wait while menus load.
	/// </summary>
	public class MenuManager : ISystem
	{
		public int LoadingCount { get; private set; }

		/// <summary>
		/// The language code that menus are shown in.
		/// </summary>
		public string Language { get; private set; }

		public void SetLanguage(string language)
		{
			Language = language;
		}

		public bool IsLoading => LoadingCount > 0;

		public void BeginLoading()
		{
			LoadingCount++;
		}

		public void EndLoading()
		{
			if (LoadingCount > 0)
			{
				LoadingCount--;
			}
		}

		public void OnCreate()
		{
		}

		public void OnUpdate(double dt)
		{
		}

		public void OnDestroy()
		{
		}
	}
}
