using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The base of the components that play animations through a native animator: a subclass
	/// makes its animator in ConstructNative; the events that the animator raises while it
	/// updates reach EventHandlers.
	/// </summary>
	public abstract class BaseAnimatorComponent : Component, IDisposable, INativeReference
	{
		[Templates.TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		private bool autoDestroy = true;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void AnimatorEventCallback(string eventName);

		/// <summary>
		/// Kept here so that the callback the native side holds is not collected.
		/// </summary>
		private readonly AnimatorEventCallback eventCallback;

		#region extern

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void BaseAnimatorComponent_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void BaseAnimatorComponent_SetEventCallback_private(IntPtr self, AnimatorEventCallback callback);

		#endregion

		protected BaseAnimatorComponent()
		{
			ConstructNative();
			eventCallback = OnNativeEvent;
			BaseAnimatorComponent_SetEventCallback_private(self, eventCallback);
		}

		protected abstract void ConstructNative();

		/// <summary>
		/// The game object's path and the component's name: "Root/Level/Dancer:Animator".
		/// </summary>
		[Templates.TemplateIgnore(true)]
		public string Path => GameObject?.Path + ":" + Name;

		/// <summary>
		/// The native animator.
		/// </summary>
		protected IntPtr Self => ((INativeReference)this).Self;

		/// <summary>
		/// Raised, with this component as sender, for each event of the animation.
		/// </summary>
		public event EventHandler<AnimatorEventArgs> EventHandlers;

		private void OnNativeEvent(string eventName)
		{
			EventHandlers?.Invoke(this, new AnimatorEventArgs(eventName));
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Dispose();
		}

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
				BaseAnimatorComponent_SetEventCallback_private(self, null);
				BaseAnimatorComponent_Destruct(self);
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
