/*
 * Owns one PostProcessChain per render view, keyed by the world's view id, and brackets each
 * world's post-processing between OnBeginPostProcess and OnEndPostProcess. Only one chain can be
 * active at a time. Begin picks or lazily creates the view's chain, stores it as current and
 * starts it, and End clears current before finishing it. Static properties hold the settings the
 * chains read when sizing and creating their targets. Disposal disposes every chain, then the
 * native manager object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using glitch.video;
using Ixtarex.Logs;
using Ixtarex.OnlinePlatform;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public class PostProcessManager : IDisposable, INativeReference
    {
        /// <summary>
        /// Set between OnBeginPostProcess and OnEndPostProcess and null otherwise, which lets Begin
        /// detect nesting.
        /// </summary>
        PostProcessChain currentPostProcessChain;

        /// <summary>
        /// Keyed by view id using IntPtr value comparison. IntPtr.Zero holds the screen chain
        /// created with the manager.
        /// </summary>
        Dictionary<IntPtr, PostProcessChain> postProcessChains;

        [TemplateIgnore(true)]
        IntPtr self;
        bool disposed;
        bool autoDestroy = true;

        [DllImport("nativeengine", EntryPoint = "PostProcessManager_Destruct", CallingConvention = CallingConvention.Cdecl)]
        static extern void PostProcessManager_Destruct(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "PostProcessManager_Construct", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PostProcessManager_Construct();

        [DllImport("nativeengine", EntryPoint = "PostProcessManager_QueryFeature", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool PostProcessManager_QueryFeature(IntPtr self, E_VIDEO_DRIVER_FEATURE feature);

        /// <summary>
        /// Render target size scale for post process chain (1 means full size). Can't be modified after BeginRender during frame.
        /// </summary>
        public static float RenderTargetSizeScale { get; set; } = 1.0f;

        /// <summary>
        /// Render target count for post process chain. Defaulted to 2.
        /// </summary>
        public static int RenderTargetCount { get; set; } = 2;

        /// <summary>
        /// Render target pixel format for post process chain. Defaulted to RGBA16F.
        /// </summary>
        public static PixelFormat RenderTargetPixelFormat { get; set; } = PixelFormat.RGBA16F;

        /// <summary>
        /// Enable depth texture use for post process rendering. Can only be disabled when PostProcessChain is created.
        /// </summary>
        public static bool EnableDepthTextureUsage { get; set; } = true;

        /// <summary>
        /// Antialiasing settings for scene target. Default is off.
        /// </summary>
        public static AntialiasingSetting RenderTargetAntialiasingSetting { get; set; } = AntialiasingSetting.None;

        /// <summary>
        /// ConstructNative runs before any chain exists. Each chain captures
        /// EnableDepthTextureUsage when built, so the screen chain takes it here and each other
        /// view's chain when its view is first seen.
        /// </summary>
        public PostProcessManager()
        {
            ConstructNative();
            postProcessChains = new Dictionary<IntPtr, PostProcessChain>(MoreRuntime.IntPtrEqualityComparer);

            //default for screen
            var screenChain = new PostProcessChain(this);
            postProcessChains[IntPtr.Zero] = screenChain;

            this.Disposing += PostProcessManager_Disposing;
        }

        /// <summary>
        /// Disposes each chain, which also unhooks it from the World render-layer events, then
        /// empties the dictionary so PostProcessChainsCount reports 0.
        /// </summary>
        private void PostProcessManager_Disposing()
        {
            foreach (var chain in postProcessChains.Values)
            {
                chain.Dispose();
            }

            postProcessChains.Clear();
        }

        /// <summary>
        /// Throws GraphicsException if a chain is already active. A view id seen for the first time
        /// gets a new chain that stays in the dictionary until the manager is disposed.
        /// </summary>
        internal void OnBeginPostProcess(World world)
        {
            var viewId = world.RenderInfo.ViewId;

            if (currentPostProcessChain != null)
                throw new GraphicsException("Invalid Post process state. OnBeginStartPostProcess() while in an already active post process chain.");

            PostProcessChain postProcessChain;
            if (!postProcessChains.TryGetValue(viewId, out postProcessChain))
            {
                postProcessChain = new PostProcessChain(this);
                postProcessChains[viewId] = postProcessChain;
            }

            this.currentPostProcessChain = postProcessChain;
            postProcessChain.BeginPostProcess(world);
        }

        /// <summary>
        /// current is cleared before EndPostProcess, so even if the chain throws, the next
        /// OnBeginPostProcess is not rejected as nested.
        /// </summary>
        internal void OnEndPostProcess(World world)
        {
            if (currentPostProcessChain == null)
                throw new GraphicsException("Invalid Post process state. OnEndPostProcess() invoked without being in an active post process chain.");

            var processChain = currentPostProcessChain;
            currentPostProcessChain = null;

            processChain.EndPostProcess(world);
        }

        /// <summary>
        /// Returns 0 before the constructor has created the dictionary.
        /// </summary>
        public int PostProcessChainsCount
        {
            get
            {
                if (postProcessChains == null)
                    return 0;
                return postProcessChains.Count;
            }
        }

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException(string.Format("Object {0} is disposed.", GetType().Name));
                return self;
            }
        }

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
                PostProcessManager_Destruct(self);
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
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Runs once. Chains are disposed only on explicit disposal, while CloseHandle destroys the
        /// native manager in either case.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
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

        ~PostProcessManager()
        {
            Console.WriteLine("WARNING: Object of type PostProcessManager was not disposed");
        }

        protected virtual void ConstructNative()
        {
            InitSelf(PostProcessManager_Construct(), true);
        }

        /// <summary>
        /// Asks the native manager whether the video driver supports feature. Throws
        /// ObjectDisposedException after disposal.
        /// </summary>
        public bool QueryFeature(E_VIDEO_DRIVER_FEATURE feature)
        {
            return PostProcessManager_QueryFeature(((INativeReference)this).Self, feature);
        }
    }
}
