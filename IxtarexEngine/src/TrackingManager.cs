/*
 * Wraps a native tracking object from the nativeengine library and exposes it to the engine as a
 * system. The constructor creates the native object and stores its pointer. The ISystem hooks then
 * initialize it, feed it each frame's time step and tear it down, and app focus changes go to its
 * suspend and resume entry points. Every other public method forwards its arguments, with that
 * pointer, to a matching P/Invoke export; TrackEvent first serializes an arbitrary object to
 * compact JSON. Dispose releases the native object, after which any call that needs the pointer
 * throws ObjectDisposedException.
 */
using Ixtarex;
using Ixtarex.Collections;
using Ixtarex.Engine.MathLib;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using MonoTouch;

namespace Ixtarex.Engine
{
    public class TrackingManager
        : ISystem, IDisposable, INativeReference
    {
        /// <summary>
        /// Preserve tells the MonoTouch linker to keep this constructor even when no code
        /// references it statically.
        /// </summary>
        [PreserveAttribute]
        public TrackingManager() {
            // ConstructNative is virtual, so a subclass override runs here, before the subclass's
            // own constructor body has run.
            ConstructNative();
        }

        #region ISystem
        void ISystem.OnCreate() {
            // Native initialization runs before the focus handlers are attached, so
            // Suspend_private and Resume_private cannot be reached through these events before the
            // native object is initialized.
            Initialize_private();

            // Each method group here creates a new delegate, but delegates compare equal by target
            // and method, so the matching -= in OnDestroy still removes them.
            GameApplication.Instance.AppFocusLost += Suspend_private;
            GameApplication.Instance.AppFocusGained += Resume_private; 
		}

		void ISystem.OnUpdate(double dt) {
			// The engine's double time step is narrowed to float to fit the native signature.
			Update_private((float)dt);
		}

        void ISystem.OnDestroy() {
            // Destroy_private leaves the managed pointer set, and only Dispose clears it through
            // CloseHandle, so the object must still be disposed after OnDestroy.
            Destroy_private();

            GameApplication.Instance.AppFocusLost -= Suspend_private;
            GameApplication.Instance.AppFocusGained -= Resume_private;
        }
        #endregion

        public void TrackEvent(uint eventId, object data)
        {
            // Null data is dropped silently: nothing reaches native code and no exception is
            // thrown.
            if (data == null) return;
            
            // Formatting.None gives single-line JSON; an anonymous object new { level = 3 }
            // becomes {"level":3}, which is sent to native code together with the event id.
            TrackEvent_private(eventId, Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None));
        }

        #region Native reference
        [TemplateIgnoreAttribute(true)]
        private System.IntPtr self;
        /// <summary>
        /// Set once Dispose2 has run, which turns every later Dispose call into a no-op.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// When false, CloseHandle never destructs the native object from the managed side.
        /// </summary>
        private bool autoDestroy = true;

        [TemplateIgnoreAttribute(true)]
        System.IntPtr INativeReference.Self
        {
            get
            {
                // Every forwarding method reads the pointer through this check, so any call after
                // Dispose throws ObjectDisposedException instead of passing a null pointer to
                // native code.
                if (self == System.IntPtr.Zero)
                {
                    throw new ObjectDisposedException(string.Format("Object {0} is disposed.", GetType().Name));
                }
                return self;
            }
        }

        /// <summary>
        /// Raised at most once, from an explicit Dispose, and before the native object is
        /// destructed, so handlers can still use it.
        /// </summary>
        protected event Action Disposing;

        protected void InitSelf(System.IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            // A wrapper that will not destruct its native object has no use for the finalizer, so
            // finalization is suppressed at once.
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        private void CloseHandle()
        {
            // Both conditions must hold before destructing, and zeroing self afterwards stops a
            // second call from destructing the same native object again.
            if (self != System.IntPtr.Zero && autoDestroy)
            {
                TrackingManager_Destruct(self);
                self = System.IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose2(true);
            // Suppressing finalization after an explicit Dispose keeps the finalizer's
            // not-disposed warning from being printed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Routes through the explicit IDisposable implementation, so both entry points share one
        /// disposal path and the same finalizer suppression.
        /// </summary>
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
                    // Copying the event into a local first keeps a concurrent unsubscribe from
                    // nulling it between the check and the call.
                    Action handler = Disposing;
                    if (handler != null)
                    {
                        handler();
                    }
                }
                CloseHandle();
                // The flag is set even when CloseHandle does nothing because autoDestroy is false,
                // so Disposing is never raised twice.
                disposed = true;
            }
        }

        ~TrackingManager()
        {
            // Runs only for instances that were never disposed and kept autoDestroy true, and it
            // only writes this warning to the console.
            Console.WriteLine("WARNING: Object of type TrackingManager was not disposed");
        }

        protected virtual void ConstructNative()
        {
            // The wrapper owns the freshly constructed native object (autoDestroy true), so
            // Dispose destructs it.
            InitSelf(TrackingManager_Construct(), true);
        }
        #endregion
        #region Class members
        protected void Initialize_private()
        {
            // Like every member below, this fetches the pointer through Self and so throws
            // ObjectDisposedException once the object is disposed.
            TrackingManager_Initialize_private(((INativeReference)this).Self);
        }

        protected void Destroy_private()
        {
            TrackingManager_Destroy_private(((INativeReference)this).Self);
        }

        protected void Update_private(float dt)
        {
            TrackingManager_Update_private(((INativeReference)this).Self, dt);
        }

        protected void Suspend_private()
        {
            TrackingManager_Suspend_private(((INativeReference)this).Self);
        }

        protected void Resume_private()
        {
            TrackingManager_Resume_private(((INativeReference)this).Self);
        }

        public void SetGetIapGameParametersCallback(TrackingManager.GetIapGameParametersFunction callback)
        {
            // The delegate is marshaled to a native function pointer, and this class keeps no
            // reference to it; the caller must hold the delegate as long as native code may call
            // it, or the garbage collector can reclaim it.
            TrackingManager_SetGetIapGameParametersCallback(((INativeReference)this).Self, callback);
        }

        public void DisableGeoLocator()
        {
            TrackingManager_DisableGeoLocator(((INativeReference)this).Self);
        }

        public void EnableGeoLocator()
        {
            TrackingManager_EnableGeoLocator(((INativeReference)this).Self);
        }

        public bool IsGeolocationEnabled()
        {
            // The one-byte native result becomes a bool through the U1 marshaling declared on the
            // import below.
            return TrackingManager_IsGeolocationEnabled(((INativeReference)this).Self);
        }

        public void SetDatacenter(string dc)
        {
            TrackingManager_SetDatacenter(((INativeReference)this).Self, dc);
        }

        public bool IsInternetAvailable()
        {
            return TrackingManager_IsInternetAvailable(((INativeReference)this).Self);
        }

        public void TrackUserDemographicsInfo(int age, int gender)
        {
            TrackingManager_TrackUserDemographicsInfo(((INativeReference)this).Self, age, gender);
        }

        public void TrackOnlineConnectivity(ConnectivityType type, ConnectivityStatus status, string details)
        {
            // The two enums cross as their underlying integer values, so their numbering must
            // match the native definitions.
            TrackingManager_TrackOnlineConnectivity(((INativeReference)this).Self, type, status, details);
        }

        public void TrackLoadingTimeStarted(uint id, bool pauseInBackground)
        {
            // TrackLoadingTimeFinished, ResetLoadingTime, PauseLoadingTime, ResumeLoadingTime and
            // GetLoadingTime take the same uint key; the managed side keeps no timing state, so
            // all bookkeeping for a key happens in native code.
            TrackingManager_TrackLoadingTimeStarted(((INativeReference)this).Self, id, pauseInBackground);
        }

        public void TrackLoadingTimeFinished(uint id)
        {
            TrackingManager_TrackLoadingTimeFinished(((INativeReference)this).Self, id);
        }

        public void ResetLoadingTime(uint actionId)
        {
            TrackingManager_ResetLoadingTime(((INativeReference)this).Self, actionId);
        }

        public void PauseLoadingTime(uint actionId)
        {
            TrackingManager_PauseLoadingTime(((INativeReference)this).Self, actionId);
        }

        public void ResumeLoadingTime(uint actionId)
        {
            TrackingManager_ResumeLoadingTime(((INativeReference)this).Self, actionId);
        }

        public uint GetLoadingTime(uint actionId)
        {
            return TrackingManager_GetLoadingTime(((INativeReference)this).Self, actionId);
        }

        public void TrackPointcutEventStats(string stats)
        {
            TrackingManager_TrackPointcutEventStats(((INativeReference)this).Self, stats);
        }

        public void TrackPointcutEventFull(uint pointcut, string first_time, string item, string level, string mission, string popup_id, string quantity, string resumed, string section, string store, string success, string trophy)
        {
            // The twelve strings are passed by position, so their order here must match the native
            // export's parameter order exactly.
            TrackingManager_TrackPointcutEventFull(((INativeReference)this).Self, pointcut, first_time, item, level, mission, popup_id, quantity, resumed, section, store, success, trophy);
        }

        public void TrackPointcutEventName(uint pointcut)
        {
            TrackingManager_TrackPointcutEventName(((INativeReference)this).Self, pointcut);
        }

        protected void TrackEvent_private(uint eventName, string dataJson)
        {
            // Receives the JSON built by TrackEvent, its only caller in this class.
            TrackingManager_TrackEvent_private(((INativeReference)this).Self, eventName, dataJson);
        }

        /// <summary>
        /// Native code invokes this signature with isBundle as a one-byte boolean and a string, and
        /// gets back whatever raw IntPtr the managed handler returns.
        /// </summary>
        public delegate System.IntPtr GetIapGameParametersFunction([MarshalAs(UnmanagedType.U1)] bool isBundle, string boughtJson);
        #endregion
        #region PInvoke methods
        /// <summary>
        /// Every import targets nativeengine with the Cdecl convention; a convention or parameter
        /// mismatch with the native export would corrupt arguments or the stack at call time.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "TrackingManager_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_Destruct(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr TrackingManager_Construct();

        [DllImport("nativeengine", EntryPoint = "TrackingManager_Initialize_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_Initialize_private(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_Destroy_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_Destroy_private(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_Update_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_Update_private(System.IntPtr self, float dt);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_Suspend_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_Suspend_private(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_Resume_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_Resume_private(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_SetGetIapGameParametersCallback", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_SetGetIapGameParametersCallback(System.IntPtr self, TrackingManager.GetIapGameParametersFunction callback);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_DisableGeoLocator", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_DisableGeoLocator(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_EnableGeoLocator", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_EnableGeoLocator(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_IsGeolocationEnabled", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool TrackingManager_IsGeolocationEnabled(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_SetDatacenter", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_SetDatacenter(System.IntPtr self, string dc);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_IsInternetAvailable", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool TrackingManager_IsInternetAvailable(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_TrackUserDemographicsInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_TrackUserDemographicsInfo(System.IntPtr self, int age, int gender);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_TrackOnlineConnectivity", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_TrackOnlineConnectivity(System.IntPtr self, ConnectivityType type, ConnectivityStatus status, string details);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_TrackLoadingTimeStarted", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_TrackLoadingTimeStarted(System.IntPtr self, uint id, [MarshalAs(UnmanagedType.U1)]bool pauseInBackground);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_TrackLoadingTimeFinished", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_TrackLoadingTimeFinished(System.IntPtr self, uint id);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_ResetLoadingTime", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_ResetLoadingTime(System.IntPtr self, uint actionId);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_PauseLoadingTime", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_PauseLoadingTime(System.IntPtr self, uint actionId);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_ResumeLoadingTime", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_ResumeLoadingTime(System.IntPtr self, uint actionId);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_GetLoadingTime", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint TrackingManager_GetLoadingTime(System.IntPtr self, uint actionId);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_TrackPointcutEventStats", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_TrackPointcutEventStats(System.IntPtr self, string stats);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_TrackPointcutEventFull", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_TrackPointcutEventFull(System.IntPtr self, uint pointcut, string first_time, string item, string level, string mission, string popup_id, string quantity, string resumed, string section, string store, string success, string trophy);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_TrackPointcutEventName", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_TrackPointcutEventName(System.IntPtr self, uint pointcut);

        [DllImport("nativeengine", EntryPoint = "TrackingManager_TrackEvent_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingManager_TrackEvent_private(System.IntPtr self, uint eventName, string dataJson);
        #endregion
    }
}
