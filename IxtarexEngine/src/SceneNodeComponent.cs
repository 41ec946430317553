using System;
using System.Runtime.InteropServices;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The base of the components that own a node of the native scene (cameras, meshes, lights):
	/// a subclass makes its native node in ConstructNative, or wraps an existing one given to the
	/// constructor. The node is shown while the component is active and follows the game
	/// object's world transform after each update.
	/// </summary>
	public abstract class SceneNodeComponent : Component, IDisposable, INativeReference
	{
		[Templates.TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		private bool autoDestroy = true;

		#region extern

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void SceneNodeComponent_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void SceneNodeComponent_SetVisible_private(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool visible);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private extern static bool SceneNodeComponent_GetVisible_private(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void SceneNodeComponent_SetTransform_private(IntPtr self, IntPtr position, IntPtr rotation, IntPtr scale);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void SceneNodeComponent_GetWorldBoundingBox(IntPtr self, IntPtr ret);

		#endregion

		/// <summary>
		/// IntPtr.Zero makes a new native node (ConstructNative); any other value wraps that
		/// existing node, which stays owned by the native side.
		/// </summary>
		protected SceneNodeComponent(IntPtr sceneNode)
		{
			if (sceneNode == IntPtr.Zero)
			{
				ConstructNative();
			}
			else
			{
				InitSelf(sceneNode, false);
			}
		}

		protected abstract void ConstructNative();

		/// <summary>
		/// Whether the native node is drawn.
		/// </summary>
		[Templates.TemplateIgnore(true)]
		public bool Visible
		{
			get { return SceneNodeComponent_GetVisible_private(((INativeReference)this).Self); }
			set { SceneNodeComponent_SetVisible_private(((INativeReference)this).Self, value); }
		}

		/// <summary>
		/// The box that the native node and its children take in the world.
		/// </summary>
		[Templates.TemplateIgnore(true)]
		public unsafe AxisBox3 WorldBoundingBox
		{
			get
			{
				AxisBox3 result = default(AxisBox3);
				SceneNodeComponent_GetWorldBoundingBox(Self, (IntPtr)(&result));
				return result;
			}
		}

		/// <summary>
		/// The native node.
		/// </summary>
		protected IntPtr Self => ((INativeReference)this).Self;

		public override void OnActivate()
		{
			base.OnActivate();
			Visible = true;
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			if (!disposed)
			{
				Visible = false;
			}
		}

		/// <summary>
		/// Hands the game object's world transform to the native node, once the frame's updates
		/// have moved it.
		/// </summary>
		public override void OnPostUpdate()
		{
			base.OnPostUpdate();
			UpdateNativeTransform();
		}

		protected unsafe void UpdateNativeTransform()
		{
			Vector3 position = GameObject.WorldPosition;
			Quaternion rotation = GameObject.WorldRotation;
			Vector3 scale = GameObject.AppliedScale;
			SceneNodeComponent_SetTransform_private(((INativeReference)this).Self, (IntPtr)(&position), (IntPtr)(&rotation), (IntPtr)(&scale));
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Dispose();
		}

		#region fast access

		protected static int ResolveSceneNodeComponentFastToken(FastTokenKey fastTokenKey, int level)
		{
			return ResolveFastToken(fastTokenKey, level);
		}

		protected static int GetIndex(FastTokenKey fastTokenKey, int level)
		{
			return GetFastAccessToken(fastTokenKey, level);
		}

		#endregion

		#region INativeReference
		[Templates.TemplateIgnore(true)]
		IntPtr INativeReference.Self { get { if (self == IntPtr.Zero) throw new ObjectDisposedException(string.Format("Object {0} is disposed.", GetType().Name)); return self; } }

		protected event Action Disposing;

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				SceneNodeComponent_Destruct(self);
			}
			self = IntPtr.Zero;
		}

		void IDisposable.Dispose()
		{
			this.Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					Disposing?.Invoke();
				}
				this.CloseHandle();
				disposed = true;
			}
		}
		#endregion
	}
}
