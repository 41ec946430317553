/*
 * Connects the engine to a native watchdog that calls back when a registered timer is not kept
 * alive within its timeout. On creation the system hands native code a static callback and
 * registers a network timer and a game-loop timer. It starts the native watchdog only when the
 * application's watchdog argument is set. Each engine update advances the native watchdog and
 * keeps the game-loop timer alive, so a loop that stops updating lets that timer expire. A timeout
 * returns through the static callback, which finds the Watchdog system, logs a fatal message and
 * raises OnWatchdogTimedOut with the timer's id.
 */
using Ixtarex;
using Ixtarex.Engine.MathLib;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MonoTouch;

namespace Ixtarex.Engine
{
    public class Watchdog
        : ISystem, IDisposable, INativeReference
    {
        /// <summary>
        /// Timeouts are in seconds and go unchanged to CreateTimer_private.
        /// </summary>
        private const int DefaultNetworkTimerSeconds = 660;
        private const int DefaultGameLoopTimerSeconds = 660; //games should hook the game loop timer to its watchdog

        /// <summary>
        /// Receives the expired timer's id, which is its index in timers: 0 for the network timer
        /// and 1 for the game-loop timer, given the creation order in OnCreate.
        /// </summary>
        public event OnWatchdogTimedOutDelegate OnWatchdogTimedOut;
        public bool Started { get; private set; }

        public WatchdogTimer NetworkTimer { get; private set; }
        public WatchdogTimer GameLoopTimer { get; private set; }

        #region OnWatchdogTimedOut Callback
        /// <summary>
        /// Both delegate types share one signature: the first types the public event and the second
        /// is what gets marshaled to native code.
        /// </summary>
        public delegate void OnWatchdogTimedOutDelegate(int id);
        public delegate void OnWatchdogTimedOutFunction(int id);

        /// <summary>
        /// Under MonoTouch's ahead-of-time compilation, native code can only call back into a
        /// static method marked MonoPInvokeCallback, so the instance has to be found through
        /// GetSystem.
        /// </summary>
        [MonoPInvokeCallback(typeof(OnWatchdogTimedOutFunction))]
        private static void WatchdogTimedOut(int id)
        {
            GameApplication.Instance.GetSystem<Watchdog>().RaiseWatchdogTimedOut(id);
        }

        private void RaiseWatchdogTimedOut(int id)
        {
            // The fatal log comes first, so it is written even when no handler is attached.
            Ixtarex.Log.Fatal("Killed by watchdog");

            if (OnWatchdogTimedOut != null) { OnWatchdogTimedOut(id); }
        }
        #endregion

        #region Watchdog Timer
        /// <summary>
        /// Holds only an id and the Watchdog it was made for; copies share the id, so KeepAlive on
        /// any copy refreshes the same native timer.
        /// </summary>
        public struct WatchdogTimer
        {
            public WatchdogTimer(int id)
                : this()
            {
                Id = id;
                // The Watchdog is looked up rather than passed in, so GetSystem<Watchdog>() must
                // already return this system while OnCreate runs.
                watchdog = GameApplication.Instance.GetSystem<Watchdog>();
            }

            public void KeepAlive()
            {
                watchdog.KeepAlive(this);
            }

            public int Id { get; private set; }

            private Watchdog watchdog;
        }

        /// <summary>
        /// Start the watchdog, before starting watchdogs must be created
        /// </summary>
        private void Start()
        {
            // Started makes Start and Stop idempotent, so repeated calls never reach native code
            // twice.
            if (Started == false)
            {
                Start_private();
                Started = true;
            }
        }

        /// <summary>
        /// Stop the watchdog
        /// </summary>
        private void Stop()
        {
            if (Started == true)
            {
                Stop_private();
                Started = false;
            }
        }

        private WatchdogTimer CreateTimer(int timeoutSeconds)
        {
            // Ids come from the list length, so timers are numbered 0, 1, 2 in creation order and
            // each id equals its index; the native timer exists before the managed handle is
            // stored.
            int id = timers.Count;
            CreateTimer_private(id, timeoutSeconds);

            WatchdogTimer timer = new WatchdogTimer(id);
            timers.Add(timer);

            return timer;
        }

        /// <summary>
        /// Reset a timer by keeping it alive
        /// </summary>
        public void KeepAlive(WatchdogTimer timer)
        {
            // While stopped, keep-alives are dropped, so without the watchdog argument the
            // per-frame GameLoopTimer.KeepAlive never reaches native code.
            if (Started)
            {
                KeepAlive_private(timer.Id);
            }
        }

        private List<WatchdogTimer> timers = new List<WatchdogTimer>();
        #endregion

        [PreserveAttribute]
        public Watchdog()
        {
            ConstructNative();
        }

        #region ISystem
        void ISystem.OnCreate()
        {
            // The callback is registered before any timer is created or Start can run, so it is in
            // place once the native watchdog starts.
            SetWatchdogTimedOutCallback_private(WatchdogTimedOutDelegate);
            NetworkTimer = CreateTimer(DefaultNetworkTimerSeconds);
            GameLoopTimer = CreateTimer(DefaultGameLoopTimerSeconds);

            if (GameApplication.Instance.Args.Watchdog)
            {
                Start();
            }
        }

        void ISystem.OnUpdate(double dt)
        {
            Update_private((float)dt);
            // NetworkTimer gets no keep-alive in this class, so code that uses it must call
            // KeepAlive on it often enough while the watchdog runs.
            GameLoopTimer.KeepAlive();
        }

        void ISystem.OnDestroy()
        {
            // This only stops the native watchdog; the native object is released by Dispose.
            if (Started)
            {
                Stop();
            }
        }
        #endregion

        #region Native reference
        [TemplateIgnoreAttribute(true)]
        private System.IntPtr self;
        private bool disposed;
        private bool autoDestroy = true;

        [TemplateIgnoreAttribute(true)]
        System.IntPtr INativeReference.Self
        {
            get
            {
                if (self == System.IntPtr.Zero)
                {
                    throw new ObjectDisposedException(string.Format("Object {0} is disposed.", GetType().Name));
                }
                return self;
            }
        }

        protected event Action Disposing;

        protected void InitSelf(System.IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        private void CloseHandle()
        {
            if (self != System.IntPtr.Zero && autoDestroy)
            {
                Watchdog_Destruct(self);
                self = System.IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose2(true);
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
                    Action handler = Disposing;
                    if (handler != null)
                    {
                        handler();
                    }
                }
                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// Runs only when Dispose was never called, since Dispose suppresses finalization, and it
        /// only writes a warning.
        /// </summary>
        ~Watchdog()
        {
            Console.WriteLine("WARNING: Object of type Watchdog was not disposed");
        }

        protected virtual void ConstructNative()
        {
            InitSelf(Watchdog_Construct(), true);
        }
        #endregion
        #region Class members
        protected void Update_private(float dt)
        {
            Watchdog_Update_private(((INativeReference)this).Self, dt);
        }

        protected void CreateTimer_private(int id, int timeoutSeconds)
        {
            Watchdog_CreateTimer_private(((INativeReference)this).Self, id, timeoutSeconds);
        }

        protected void Start_private()
        {
            Watchdog_Start_private(((INativeReference)this).Self);
        }

        protected void Stop_private()
        {
            Watchdog_Stop_private(((INativeReference)this).Self);
        }

        protected void KeepAlive_private(int id)
        {
            Watchdog_KeepAlive_private(((INativeReference)this).Self, id);
        }

        protected void SetWatchdogTimedOutCallback_private(Watchdog.OnWatchdogTimedOutFunction callback)
        {
            Watchdog_SetWatchdogTimedOutCallback_private(((INativeReference)this).Self, callback);
        }
        #endregion
        #region PInvoke methods
        /// <summary>
        /// Held in a static field so the marshaled delegate stays reachable, and its function
        /// pointer valid, as long as native code may invoke it.
        /// </summary>
        private static OnWatchdogTimedOutFunction WatchdogTimedOutDelegate = new OnWatchdogTimedOutFunction(WatchdogTimedOut);

        /// <summary>
        /// Imports are Cdecl calls into nativeengine and must match the native signatures exactly.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "Watchdog_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Watchdog_Destruct(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "Watchdog_Update_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Watchdog_Update_private(System.IntPtr self, float dt);

        [DllImport("nativeengine", EntryPoint = "Watchdog_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr Watchdog_Construct();

        [DllImport("nativeengine", EntryPoint = "Watchdog_CreateTimer_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Watchdog_CreateTimer_private(System.IntPtr self, int id, int timeoutSeconds);

        [DllImport("nativeengine", EntryPoint = "Watchdog_Start_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Watchdog_Start_private(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "Watchdog_Stop_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Watchdog_Stop_private(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "Watchdog_KeepAlive_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Watchdog_KeepAlive_private(System.IntPtr self, int id);

        [DllImport("nativeengine", EntryPoint = "Watchdog_SetWatchdogTimedOutCallback_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Watchdog_SetWatchdogTimedOutCallback_private(System.IntPtr self, Watchdog.OnWatchdogTimedOutFunction callback);
        #endregion
    }
}
