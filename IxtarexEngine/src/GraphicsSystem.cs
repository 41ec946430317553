using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The application-wide graphics state on the native renderer: the splash screen shown while
	/// the game loads, and the render warm-up (shaders and resources prepared ahead of their first
	/// use).
	/// </summary>
	public class GraphicsSystem : ISystem
	{
		public void OnCreate()
		{
		}

		public void OnUpdate(double dt)
		{
		}

		public void OnDestroy()
		{
		}

		/// <summary>
		/// Shows the image file (relative to the data path) until the first world is drawn; a name
		/// that is empty or names no file shows nothing.
		/// </summary>
		public void ShowSplashScreen(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return;
			}
			if (!GlfStream.Exists(fileName))
			{
				Log.Warning($"Splash screen {fileName} not found.");
				return;
			}
			GraphicsSystem_ShowSplashScreen(GlfStream.GetFullPath(fileName));
		}

		/// <summary>
		/// Commits the resources prepared for warm-up; called on the render thread.
		/// </summary>
		public void CommitRenderWarmup()
		{
			GraphicsSystem_CommitRenderWarmup();
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GraphicsSystem_ShowSplashScreen(string fileName);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GraphicsSystem_CommitRenderWarmup();
	}
}
