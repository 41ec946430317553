/*
 * Wraps a native game view created from a window handle and renders a managed World through it.
 * Render builds a RenderInfo and a RenderFilter from the view's flags, and calls World.Render
 * between the native begin and end calls. The camera is either assigned explicitly or taken from
 * the world's main camera. Screen picking and coordinate conversion use that camera with the size
 * reported by the native side. Dispose raises Disposing, which clears the camera, and then
 * releases the native handle.
 */
using System;
using System.Runtime.InteropServices;


namespace Ixtarex.Engine
{
	using V = Ixtarex.Templates.TemplateIgnoreAttribute;
	public class GameView : global::System.IDisposable, global::Ixtarex.Engine.INativeReference
	{
		/// <summary>
		/// When true, Render ignores its flags in RenderInfo and uses the screen render target's
		/// size with the menu shown.
		/// </summary>
		private bool mainView;
		private bool editorView;
		private Ixtarex.Engine.CameraComponent camera;
		[V(true)]
		private global::System.IntPtr self;
		private bool disposed;
		public bool PostProcessEnabled { get; set; } = true;

		/// <summary>
		/// When false, CloseHandle leaves the native object alone and finalization is suppressed.
		/// </summary>
		private bool autoDestroy = true;


		public GameView(System.IntPtr hwnd, World world, bool mainView, bool editorView)
		{
			World = world;
			this.mainView = mainView;
			this.editorView = editorView;

			// Must run before any member that reads Self. An override runs before a derived
			// class's constructor body.
			ConstructNative(hwnd);

			// On Dispose, this clears Camera, which also unhooks Camera_Destroying from the
			// assigned component.
			Disposing += GameView_Disposing;
		}
		
		private void GameView_Disposing()
		{
			Camera = null;
		}


		public World World { get; private set; } = null;

		public global::Ixtarex.Engine.World.RenderStatsType RenderStats { get; private set; }

		/// <summary>
		/// An explicit camera wins. Otherwise it falls back to World.MainCamera, or to null if that
		/// camera is null or Destroyed. The setter moves the Destroying subscription so that only
		/// the current camera is observed.
		/// </summary>
		public Ixtarex.Engine.CameraComponent Camera
		{
			get {
				var result = this.camera;
				if (result == null) {
					if (World.MainCamera == null || World.MainCamera.Destroyed) {
						return null;
					}
					result = World.MainCamera;
				}
				return result;
			}
			set {
				if (camera != value)
				{
					if (camera != null)
					{
						camera.Destroying -= Camera_Destroying;
					}
					camera = value;
					if (camera != null)
					{
						camera.Destroying += Camera_Destroying;
					}
				}
			}
		}

		/// <summary>
		/// Dropping the reference lets the getter fall back to the world's main camera.
		/// </summary>
		private void Camera_Destroying(Component obj)
		{
			this.Camera = null;
		}

		public void Render(bool drawDebug = true, bool drawEditorOnly = true)
		{
			// With no application instance or World, nothing is rendered and RenderStats keeps its
			// previous value.
			if (GameApplication.Instance == null || World == null)
			{
				return;
			}
			var worldPtr = ((global::Ixtarex.Engine.INativeReference)World).Self;
			// The native side receives a zero camera pointer while the world is Loading or when no
			// camera resolves.
			var camPtr = World.PlayMode != PlayMode.Loading && Camera != null ? ((global::Ixtarex.Engine.INativeReference)Camera).Self : System.IntPtr.Zero;
			BeginRender_private(worldPtr, camPtr, drawDebug, drawEditorOnly);
			RenderInfo info = new RenderInfo();
			// The main view shows post-processing in RenderInfo, but the PostProcess filter bit
			// still follows PostProcessEnabled.
			if (mainView)
			{
				info.Camera = Camera;
				info.DebugVisible = false;
				info.EditorVisible = false;
				info.MenuVisible = true;
				info.IsEditorView = false;
				info.Width = RenderTarget.ScreenRenderTarget.Width;
				info.Height = RenderTarget.ScreenRenderTarget.Height;
				info.PostProcessVisible = true;
			}
			else
			{
				info.ViewId = ViewId_private;
				info.Camera = Camera;
				info.DebugVisible = drawDebug;
				info.EditorVisible = drawEditorOnly;
				info.MenuVisible = false;
				info.IsEditorView = editorView;
				// Size is fractional, so it is rounded. For example, 799.6 by 450.2 gives 800 by
				// 450.
				info.Width = (int)GameMath.Round(Size.X);
				info.Height = (int)GameMath.Round(Size.Y);
				info.PostProcessVisible = PostProcessEnabled;
			}
			// Example: a clearing camera with drawDebug true, drawEditorOnly false and
			// PostProcessEnabled true gives Scene3D, ClearColor, DrawDebug2D, DrawDebug3D and
			// PostProcess.
			RenderFilter filter = RenderFilter.Scene3D;
			if (info.Camera?.Clear ?? false)
			{
				filter |= RenderFilter.ClearColor;
			}
			if (drawDebug)
			{
				filter |= RenderFilter.DrawDebug2D;
				filter |= RenderFilter.DrawDebug3D;
			}
			if (drawEditorOnly)
			{
				filter |= RenderFilter.DrawEditorOnly;
			}
			if (PostProcessEnabled)
			{
				filter |= RenderFilter.PostProcess;
			}
			RenderStats = World.Render(info, filter, mainView);
			// Uses the same pointers as BeginRender. If World.Render throws, this call is skipped.
			EndRender_private(worldPtr, camPtr);
		}
		public Ixtarex.Engine.CollisionResult CollideSceneWithScreenPos(Vector2 screenPos, CollisionMask layerMask = CollisionMask.DefaultQuery)
		{
			var sp = ScreenToWorld(screenPos);
			return World.CollideClosestWithLine(sp, layerMask);
		}
		public System.Collections.Generic.IEnumerable<Ixtarex.Engine.CollisionResult> CollideAllSceneWithScreenPos(Vector2 screenPos, CollisionMask layerMask = CollisionMask.DefaultQuery)
		{
			var sp = ScreenToWorld(screenPos);
			return World.CollideAllWithLine(sp, layerMask);
		}
		public Ixtarex.Engine.Line3 ScreenToWorld(Vector2 screenPosition)
		{
			// Without a camera this returns a default Line3, and the collision queries above test
			// that line.
			if (Camera == null)
			{
				return new Line3();
			}
			return Camera.ScreenToWorld(screenPosition, Size);
		}
		public Ixtarex.Engine.Vector2 WorldToScreen(Vector3 worldPosition)
		{
			if (Camera == null)
			{
				return new Vector2();
			}
			return Camera.WorldToScreen(worldPosition, Size);
		}
		public string CaptureScreen()
		{
			CaptureScreen_private();
			// The returned name is fixed and is not passed to the native call.
			return "screencapture.png";
		}



		[V(true)]
		IntPtr global::Ixtarex.Engine.INativeReference.Self
		{
			get
			{
				if (self == global::System.IntPtr.Zero)
				{
					throw new global::System.ObjectDisposedException(string.Format("Object {0} is disposed.", this.GetType().Name));
				}
				return self;
			}
		}

		protected event global::System.Action Disposing;

		protected void InitSelf(global::System.IntPtr _self, bool autoDestroy = true)
		{
			// The handle must be non-zero for Self to succeed. Passing autoDestroy false makes
			// this object a non-owning reference.
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy) global::System.GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			// Zeroing self after destruction stops a second destruct call and makes Self throw
			// from then on.
			if (self != global::System.IntPtr.Zero && autoDestroy)
			{
				GameView_Destruct(self);
				self = global::System.IntPtr.Zero;
			}
		}

		void global::System.IDisposable.Dispose()
		{
			Dispose2(true);
			global::System.GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((global::System.IDisposable)this).Dispose();
		}

		protected virtual void Dispose2(bool disposing)
		{
			// The disposed flag turns repeat calls into no-ops. Disposing is raised only on
			// explicit disposal.
			if (!disposed)
			{
				if (disposing)
				{
					Disposing?.Invoke();
				}
				CloseHandle();

				disposed = true;
			}
		}

		~GameView()
		{
			// The finalizer only logs a warning; it does not release the native handle.
			global::System.Console.WriteLine("WARNING: Object of type " + "GameView" + " was not disposed");
		}

		protected virtual void ConstructNative(global::System.IntPtr hwnd)
		{
			InitSelf(GameView_Construct(hwnd));
		}

		#region Extern Methods Client Side

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameView_Destruct(System.IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern global::System.IntPtr GameView_Construct(global::System.IntPtr hwnd);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameView_BeginRender_private(global::System.IntPtr self, global::System.IntPtr world, global::System.IntPtr camera, [MarshalAs(UnmanagedType.U1)]bool drawDebug, [MarshalAs(UnmanagedType.U1)]bool drawEditorOnly);
		protected void BeginRender_private(global::System.IntPtr world, global::System.IntPtr camera, [MarshalAs(UnmanagedType.U1)]bool drawDebug, [MarshalAs(UnmanagedType.U1)]bool drawEditorOnly)
		{
			GameView_BeginRender_private(((global::Ixtarex.Engine.INativeReference)this).Self, world, camera, drawDebug, drawEditorOnly);
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameView_EndRender_private(global::System.IntPtr self, global::System.IntPtr world, global::System.IntPtr camera);
		protected void EndRender_private(global::System.IntPtr world, global::System.IntPtr camera)
		{
			GameView_EndRender_private(((global::Ixtarex.Engine.INativeReference)this).Self, world, camera);
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameView_GetSize(System.IntPtr self, System.IntPtr ret);

		/// <summary>
		/// Each read queries the native side, which writes the width and height directly into the
		/// stack local through its address.
		/// </summary>
		public Vector2 Size
		{
			get
			{
				var self = ((global::Ixtarex.Engine.INativeReference)this).Self;
				Vector2 ret = new Vector2();
				System.IntPtr retPtr = global::System.IntPtr.Zero;
				unsafe
				{
					retPtr = (System.IntPtr)(&ret);
				}
				GameView_GetSize(self, retPtr);
				return ret;
			}
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameView_CaptureScreen_private(global::System.IntPtr self);

		protected void CaptureScreen_private()
		{
			GameView_CaptureScreen_private(((global::Ixtarex.Engine.INativeReference)this).Self);
		}

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern global::System.IntPtr GameView_GetViewId_private(global::System.IntPtr self);

		/// <summary>
		/// Passed as RenderInfo.ViewId for non-main views only.
		/// </summary>
		protected System.IntPtr ViewId_private
		{
			get
			{
				return GameView_GetViewId_private(((global::Ixtarex.Engine.INativeReference)this).Self);
			}
		}

		#endregion
	}
}
