using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Component allows generation of specific haptic feedback for certain events such as impact (when an object is thrown), notification (when the user receives a badget or a star for an achievement) or selection (using items from a list, etc).
	/// </summary>
	[Component("Device/Haptic", false)]
	[KeepInHeadlessMode(false)]
	public class HapticComponent: Component, IDisposable, INativeReference
	{
		/// <summary>
		/// Lookup for the haptic generator type.
		/// * #Impact: Use when an impact occurs. For example, when an object collides with another, etc.
		/// * #Notification: Use when a specific notification is triggered. For example, when the user has earned a badget, new achievement, notification is received, etc.
		/// * #Selection: Use when a specific event occurs when a selection is made. For example, selecting an object from a UI piker, selecting from awards graacefully unlocked in the UI, etc.
		/// </summary>
		public enum FeedbackGenerator { Impact = 0, Notification, Selection }

		[Templates.TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		private bool autoDestroy = true;

		#region extern

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void HapticComponent_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static IntPtr HapticComponent_Construct();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private extern static bool HapticComponent_GetIsEnabled(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void HapticComponent_SetEnabled(IntPtr self, [MarshalAs(UnmanagedType.U1)]bool enabled);

#endregion
		/// <summary>
		/// Only the last constructed instance is held here.
		/// </summary>
		static private HapticComponent instance { get; set; }


		public HapticComponent()
		{
			ConstructNative();
            instance = this;
		}

		/// <summary>
		/// Triggers the feedback.
		/// </summary>
		/// <param name="generator">Generator type.</param>
		/// <param name="type">Type of impact if Impact generator id used or notification type (Success, Warning, Failure).
		/// * Impact type: light = 0, medium = 1, heavy = 2
		/// * Notification type: success = 0, warning = 1, failure = 2
		/// * Selection type: type parameter is ignored when Selection is used.
		/// </param>
		public void TriggerFeedback(FeedbackGenerator generator, int type = 0)
		{
			TriggerFeedback_private(generator, type);
		}

#region INativeReference implementation, don't edit this
		[Templates.TemplateIgnore(true)]
		IntPtr INativeReference.Self { get { if (self == IntPtr.Zero) throw new ObjectDisposedException(string.Format("Object {0} is disposed.", GetType().Name)); return self; } }
		protected event Action Disposing;
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			// When autoDestroy is false the native side keeps ownership, and the finalizer warning
			// is suppressed.
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}
		private void CloseHandle()
		{
			// Destroys the native object only when this wrapper owns it; otherwise it only leaves
			// the handle set.
			if (self != IntPtr.Zero && autoDestroy)
			{
				HapticComponent_Destruct(self);
				self = IntPtr.Zero;
			}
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
		/// <summary>
		/// Idempotent: the disposed flag ensures the Disposing handlers and the native destructor
		/// run at most once.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					var d = Disposing;
					if (d != null)
					{
						d();
					}
				}
				this.CloseHandle();
				disposed = true;
			}
		}
		~HapticComponent()
		{
			// Only logs; native memory is freed only by an explicit Dispose.
			Console.WriteLine("WARNING: Object of type HapticComponent was not disposed");
		}
		protected virtual void ConstructNative()
		{
			InitSelf(HapticComponent_Construct());
		}
		public void SetEnabled([MarshalAs(UnmanagedType.U1)]bool enabled)
		{
			HapticComponent_SetEnabled(((INativeReference)this).Self, enabled);
		}
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void HapticComponent_TriggerFeedback_private(IntPtr self, HapticComponent.FeedbackGenerator generator, Int32 type);
		protected void TriggerFeedback_private(HapticComponent.FeedbackGenerator generator, Int32 type)
		{
			HapticComponent_TriggerFeedback_private(((INativeReference)this).Self, generator, type);
		}
		/// <summary>
		/// Each read queries the native side; nothing is cached.
		/// </summary>
		public bool IsEnabled { get { return HapticComponent_GetIsEnabled(((INativeReference)this).Self); } }
#endregion
	}
}
