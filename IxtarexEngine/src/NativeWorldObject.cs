/*
 * Wraps a native world object from the nativeengine library using the same handle and disposal
 * pattern as NativeVideo. The constructor gets a handle through ConstructNative, and each
 * operation forwards it through INativeReference.Self, which throws ObjectDisposedException when
 * the handle is zero. Dispose raises Disposing and destroys the native object when the wrapper
 * owns it. SetObject and Render pass a game object pointer and render data to native code, and
 * Scale reads and writes a float held on the native side.
 */
using System;
using Ixtarex.Engine.Math;

namespace Ixtarex.Engine
{
    public class NativeWorldObject : IDisposable, INativeReference
    {
        /// <summary>
        /// Zero before construction and after an owned handle is destroyed; Self rejects it in both
        /// cases.
        /// </summary>
        [Templates.TemplateIgnore(true)]
        private IntPtr self = IntPtr.Zero;

        private bool disposed = false;

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void NativeWorldObject_Destruct(System.IntPtr self);

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern System.IntPtr NativeWorldObject_Construct();

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void NativeWorldObject_SetObject(System.IntPtr self, System.IntPtr gameObject);

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void NativeWorldObject_Render(System.IntPtr self, Engine.RenderNativeData data);

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void NativeWorldObject_SetScale(System.IntPtr self, float value);

        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern float NativeWorldObject_GetScale(System.IntPtr self);

        /// <summary>
        /// False when InitSelf received a handle this wrapper must not destroy. CloseHandle then
        /// skips the native destructor and leaves self set.
        /// </summary>
        private bool autoDestroy = true;

        public NativeWorldObject()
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
        /// Starts with an empty delegate so invoking it never needs a null check. Dispose2 fires it
        /// only when called from Dispose.
        /// </summary>
        protected event Action Disposing = delegate{};

        protected void InitSelf(IntPtr _self, bool autoDestroy=true)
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
            // Zeroing self after the destructor prevents a second destroy and makes any later call
            // through Self throw.
            if (self != IntPtr.Zero && autoDestroy)
            {
                NativeWorldObject_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            (this as IDisposable).Dispose();
        }

        /// <summary>
        /// The disposed flag turns repeat calls into no-ops, so Disposing and CloseHandle run at
        /// most once.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    Disposing();
                }
                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// Does not run after Dispose or for borrowed handles, because both suppress finalization.
        /// It only logs a warning.
        /// </summary>
        ~NativeWorldObject()
        {
            Console.WriteLine("WARNING: Object of type NativeWorldObject was not disposed");

        }

        protected virtual void ConstructNative()
        {

            InitSelf(NativeWorldObject_Construct());
        }

        /// <summary>
        /// The game object pointer is forwarded as-is; this wrapper neither owns nor releases it.
        /// </summary>
        public void SetObject(System.IntPtr gameObject)
        {
            NativeWorldObject_SetObject(((INativeReference)this).Self, gameObject);
        }

        public void Render(Engine.RenderNativeData data)
        {
            NativeWorldObject_Render(((INativeReference)this).Self, data);
        }

        /// <summary>
        /// No value is cached on the managed side, so each get and set crosses into native code and
        /// throws once the handle is zero.
        /// </summary>
        public float Scale
        {
            get
            {
                return NativeWorldObject_GetScale(((INativeReference)this).Self);
            }
            set
            {
                NativeWorldObject_SetScale(((INativeReference)this).Self, value);
            }
        }
    }

}
