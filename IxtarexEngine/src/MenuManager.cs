namespace Ixtarex.Engine
{
	/// <summary>
	/// Counts the menu loads in progress, so that input can wait while menus load, and runs the
	/// Flash engine's timers every frame.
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

		/// <summary>
		/// Drops the glyphs rendered so far, so that text is drawn again with the fonts of the
		/// language that comes next.
		/// </summary>
		public void ClearFonts()
		{
			FlashEngine.Instance.DefaultSWFFile.ResetGlyphTextureCaches();
		}

		public void OnCreate()
		{
		}

		/// <summary>
		/// The Flash timers (tweens among them) run on the frame time, with or without a UI on
		/// screen; native objects whose owners are gone are freed here too.
		/// </summary>
		public void OnUpdate(double dt)
		{
			FlashEngine.Instance.UpdateActiveTimers(Time.FromSeconds((float)dt));
			FlashEngine.Instance.GarbageNativeObjects();
		}

		public void OnDestroy()
		{
		}
	}
}
