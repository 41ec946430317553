/*
 * Bridges a native engine object so the app can exit or restart and show an email prompt whose
 * text comes back asynchronously. The constructor builds the native side with a static callback
 * delegate and stores itself as the static instance; when native code calls back, the text
 * completes that instance's pending task. Every native call goes through the Self handle, which
 * throws once the handle is cleared, and disposal runs the Disposing handlers before destroying
 * the native object once.
 */
using System;
using System.Runtime.InteropServices;
using MonoTouch;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
	[KeepInHeadlessMode(false)]
	public class DeviceEventDispatcherComponent: Component, IDisposable, INativeReference
	{
		/// <summary>
		/// Only the most recently constructed component receives callbacks, so a request pending on
		/// an earlier instance is not completed by them.
		/// </summary>
		private static DeviceEventDispatcherComponent instance;

		public delegate void ShowTextAlertCallback(string text);
		private TaskCompletionSource<string> showEmailAlertSource;

		[Templates.TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		private bool autoDestroy = true;

		/// <summary>
		/// Kept in a static field so the delegate handed to native code stays reachable for the
		/// life of the type and is not collected.
		/// </summary>
		static ShowTextAlertCallback OnShowEmailAlertDelegate = OnShowEmailAlert;

        [MonoPInvokeCallback(typeof(ShowTextAlertCallback))]
		internal static void OnShowEmailAlert(string text)
        {
			// A callback arriving with no instance or no request in flight is ignored, and
			// TrySetResult ignores repeated callbacks for a request already completed.
			instance?.showEmailAlertSource?.TrySetResult(text);
        }

		// native methods
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void DeviceEventDispatcherComponent_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static IntPtr DeviceEventDispatcherComponent_Construct(ShowTextAlertCallback showTextAlertCallback);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void DeviceEventDispatcherComponent_ExitApplication_private(IntPtr self, [MarshalAs(UnmanagedType.U1)]bool restart);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void DeviceEventDispatcherComponent_ShowEmailAlert_private(IntPtr self);


		public DeviceEventDispatcherComponent()
		{
			ConstructNative(OnShowEmailAlertDelegate);
            instance = this;
        }

		protected override void OnCreate()
		{
			base.OnCreate();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		/// <summary>
		/// Exits the application, bypassing Apple standards for terminating applications. Applications not conform to Apple standards will be rejected from the App Store.
		/// </summary>
		/// <param name="restart">True to restart the application, false to exit peacefully.</param>
		public void ExitApplication(bool restart = false)
		{
			ExitApplication_private(restart);
		}

		public async Task<string> ShowEmailAlert()
        {
			var result = "";
			try
            {
				// A second call cancels the earlier waiter, whose await then lands in the
				// OperationCanceledException catch and returns an empty string.
				showEmailAlertSource?.TrySetCanceled();

				showEmailAlertSource = new TaskCompletionSource<string>();
				ShowEmailAlert_private();
				result = await showEmailAlertSource.Task;
            }
			catch(OperationCanceledException)
            {

            }
			catch(Exception)
            {
				/* For example: 
				* UIApplication.OpenUrl can throw: "Illegal ObjC type Unknown (value 2147483658) at index 1, signature `vsi'.".
				* In this case let the ShowEmailAlert end displaying alert if present
				*/
			}

			// Empty string when the wait was cancelled or anything threw; otherwise the text
			// passed to the native callback.
			return result;
		}

#region INativeReference implementation, don't edit this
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
			// Clearing self makes later closes do nothing and makes Self throw
			// ObjectDisposedException; with autoDestroy false the native object is left alive.
			if (self != IntPtr.Zero && autoDestroy)
			{
				DeviceEventDispatcherComponent_Destruct(self);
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
		/// The disposed flag makes repeated calls do nothing; Disposing handlers run only when
		/// disposing is true.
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
		/// <summary>
		/// Runs only for instances created with autoDestroy true and never disposed, because
		/// InitSelf and Dispose both suppress finalization otherwise.
		/// </summary>
		~DeviceEventDispatcherComponent()
		{
			Console.WriteLine("WARNING: Object of type DeviceEventDispatcherComponent was not disposed");
		}
		protected virtual void ConstructNative(ShowTextAlertCallback showTextAlertCallback)
		{
			// The native constructor returns the handle, stored with autoDestroy true.
			InitSelf(DeviceEventDispatcherComponent_Construct(showTextAlertCallback));
		}
		protected void ExitApplication_private([MarshalAs(UnmanagedType.U1)]bool restart)
		{
			DeviceEventDispatcherComponent_ExitApplication_private(((INativeReference)this).Self, restart);
		}
		protected void ShowEmailAlert_private()
		{
			DeviceEventDispatcherComponent_ShowEmailAlert_private(((INativeReference)this).Self);
		}
#endregion
	}
}
