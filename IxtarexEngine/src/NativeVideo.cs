/*
 * Wraps a video object that lives in the nativeengine library. The constructor gets a native
 * handle, and each playback method passes that handle and its arguments straight to the matching
 * exported Cdecl function. The handle sits in self and is read only through INativeReference.Self,
 * which throws ObjectDisposedException when the handle is zero. Once an owned handle is released,
 * every later call fails before it reaches native code. Disposing raises the Disposing event,
 * destroys the native object if this wrapper owns it, and suppresses finalization. A wrapper that
 * is never disposed only gets a console warning from its finalizer.
 */
using System;
using Ixtarex.Engine.Math;

namespace Ixtarex.Engine
{
    public class NativeVideo : IDisposable, INativeReference
    {
        /// <summary>
        /// Native handle. Zero means it was never set or an owned handle was already destroyed, and
        /// the Self getter turns that into an exception.
        /// </summary>
        [Templates.TemplateIgnore(true)]
        private IntPtr self = IntPtr.Zero;

        /// <summary>
        /// Guards Dispose2 so that a second Dispose neither raises Disposing again nor calls the
        /// native destructor twice.
        /// </summary>
        private bool disposed = false;

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void NativeVideo_Destruct(System.IntPtr self);

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern System.IntPtr NativeVideo_Construct();

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void NativeVideo_Load(System.IntPtr self, string path);

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void NativeVideo_SetDisplaySize(System.IntPtr self, int width, int height);

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void NativeVideo_Seek(System.IntPtr self, float time);

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void NativeVideo_Render(System.IntPtr self, Engine.RenderNativeData data);

        /// <summary>
        /// The native bool is marshalled as one byte (U1), not as the default four-byte Win32 BOOL,
        /// so the native function must return a single-byte value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool NativeVideo_HasNextEvent(System.IntPtr self);

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void NativeVideo_GetNextEvent(System.IntPtr self, System.IntPtr data);

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void NativeVideo_Pause(System.IntPtr self);

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void NativeVideo_Resume(System.IntPtr self);

        /// <summary>
        /// When false, the handle is treated as borrowed. CloseHandle leaves it alone, so self
        /// stays non-zero and Self keeps returning it even after Dispose.
        /// </summary>
        private bool autoDestroy = true;

        public NativeVideo()
         {
            ConstructNative();
        }

        [Templates.TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException(String.Format("Object {0} is disposed.", GetType().Name));
                }
                return self;
            }
        }

        /// <summary>
        /// Starts with an empty delegate so Dispose2 can invoke it without a null check. It is
        /// raised only through Dispose, never with disposing false.
        /// </summary>
        protected event Action Disposing = delegate{};

        protected void InitSelf(IntPtr _self, bool autoDestroy=true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            // A borrowed handle needs no finalizer, so finalization is suppressed right away.
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                NativeVideo_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Both Dispose entry points end here, so finalization is suppressed whichever one the
        /// caller uses.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            (this as IDisposable).Dispose();
        }

        protected virtual void Dispose2(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    Disposing();
                }
                // Runs whether or not disposing is true; only the Disposing event depends on that
                // flag.
                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// Reached only when neither Dispose nor InitSelf with autoDestroy false suppressed
        /// finalization. It writes a warning and does nothing else.
        /// </summary>
        ~NativeVideo()
        {
            Console.WriteLine("WARNING: Object of type NativeVideo was not disposed");

        }

        /// <summary>
        /// Called from the constructor. A subclass may override it to get its handle another way
        /// and register it through InitSelf, which by default takes ownership.
        /// </summary>
        protected virtual void ConstructNative()
        {

            InitSelf(NativeVideo_Construct());
        }

        public void Load(string path)
        {
            NativeVideo_Load(((INativeReference)this).Self, path);
        }

        public void SetDisplaySize(int width, int height)
        {
            NativeVideo_SetDisplaySize(((INativeReference)this).Self, width, height);
        }

        public void Seek(float time)
        {
            NativeVideo_Seek(((INativeReference)this).Self, time);
        }

        public void Render(Engine.RenderNativeData data)
        {
            NativeVideo_Render(((INativeReference)this).Self, data);
        }

        /// <summary>
        /// Calls through Self, so it throws rather than reaching native code once the handle is
        /// zero.
        /// </summary>
        public bool HasNextEvent()
        {
            return NativeVideo_HasNextEvent(((INativeReference)this).Self);
        }

        /// <summary>
        /// data is passed through unchanged as a raw pointer, so the caller must supply memory in
        /// whatever layout the native function expects.
        /// </summary>
        public void GetNextEvent(System.IntPtr data)
        {
            NativeVideo_GetNextEvent(((INativeReference)this).Self, data);
        }

        public void Pause()
        {
            NativeVideo_Pause(((INativeReference)this).Self);
        }

        public void Resume()
        {
            NativeVideo_Resume(((INativeReference)this).Self);
        }

    }

}
