/*
 * Runs one view's post-processing for a frame on top of a native chain object, driving that
 * object's render-target stack through push, pop and clear calls. BeginPostProcess gathers the
 * world's enabled post processes into a layer-ordered queue, sizes a ring of offscreen targets and
 * pushes the first one so the scene renders into it. As the world raises render-layer events,
 * queued processes whose layer has been reached run as ping-pong passes between ring targets. A
 * deferred layer is redirected into a pooled target and composited back. EndPostProcess runs
 * whatever remains, ending with a pass to the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Ixtarex.Logs;
using Ixtarex.OnlinePlatform;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    public class PostProcessChain : IDisposable, INativeReference
    {
        MenuManager MenuManager
        {
            get { return GameApplication.Instance.GetSystem<MenuManager>(); }
        }

        PostProcessManager postProcessManager;
        GammaPostProcess gammaPostProcess;
        Texture neutralExposure;
        RenderTarget antialiasedTarget;

        /// <summary>
        /// Number of ring targets needed this frame: the larger of
        /// PostProcessManager.RenderTargetCount and the largest pass count of any queued process.
        /// ValidateTargets resizes the ring to it.
        /// </summary>
        int targetsCount;
        /// <summary>
        /// Set by BeginPostProcess. Render-layer events are ignored until it is true, and
        /// EndPostProcess throws without it.
        /// </summary>
        bool began;
        /// <summary>
        /// Ring entry holding the current image. ApplyLayerProcesses replaces it with the target it
        /// last wrote, which may be the ScreenTarget sentinel.
        /// </summary>
        PostProcessChainRenderTarget mainTarget;
        List<PostProcessChainRenderTarget> targets;
        bool hasActiveProcess;
        RenderTarget deferredTarget;
        IDeferredRenderer deferredComponent;
        float lastRenderTargetScale = 1;
        /// <summary>
        /// Processes paired with their layer number, enqueued in layer order and drained front to
        /// back as layers are reached.
        /// </summary>
        Queue<Tuple<int, IPostProcess>> processQueue = new Queue<Tuple<int, IPostProcess>>();

        [TemplateIgnore(true)]
        IntPtr self;
        bool disposed;
        bool autoDestroy = true;

        [DllImport("nativeengine", EntryPoint = "PostProcessChain_Destruct", CallingConvention = CallingConvention.Cdecl)]
        static extern void PostProcessChain_Destruct(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "PostProcessChain_Construct", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PostProcessChain_Construct();

        [DllImport("nativeengine", EntryPoint = "PostProcessChain_PushRenderTarget_private", CallingConvention = CallingConvention.Cdecl)]
        static extern void PostProcessChain_PushRenderTarget_private(IntPtr self, IntPtr target);

        [DllImport("nativeengine", EntryPoint = "PostProcessChain_ClearBuffers_private", CallingConvention = CallingConvention.Cdecl)]
        static extern void PostProcessChain_ClearBuffers_private(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "PostProcessChain_PopRenderTarget_private", CallingConvention = CallingConvention.Cdecl)]
        static extern void PostProcessChain_PopRenderTarget_private(IntPtr self);

        /// <summary>
        /// ConstructNative runs first so the native handle exists for later push and pop calls. The
        /// static World render-layer events stay subscribed until disposal unhooks them, and
        /// HasDepthTexture takes PostProcessManager.EnableDepthTextureUsage only here.
        /// </summary>
        public PostProcessChain(PostProcessManager postProcessManager)
        {
            ConstructNative();
            this.postProcessManager = postProcessManager;
            this.HasDepthTexture = PostProcessManager.EnableDepthTextureUsage;
            World.BeginRenderLayer += World_OnBeginRenderLayer;
            World.EndRenderLayer += World_OnEndRenderLayer;

            Disposing += PostProcessChain_Disposing;
        }

        /// <summary>
        /// Scales the screen size by RenderTargetSizeScale, truncating toward zero and clamping
        /// each side to at least 1. For example, 1920x1080 at 0.5 gives 960x540, and a width of 1
        /// at 0.5 truncates to 0 and becomes 1.
        /// </summary>
        private void GetDimensions(out int targetWidth, out int targetHeight)
        {
            var screenTarget = RenderTarget.ScreenRenderTarget;

            if (PostProcessManager.RenderTargetSizeScale != 1)
            {
                targetWidth = (int)(screenTarget.Width * PostProcessManager.RenderTargetSizeScale);
                targetHeight = (int)(screenTarget.Height * PostProcessManager.RenderTargetSizeScale);

                targetWidth = targetWidth == 0 ? 1 : targetWidth;
                targetHeight = targetHeight == 0 ? 1 : targetHeight;
            }
            else
            {
                targetWidth = screenTarget.Width;
                targetHeight = screenTarget.Height;
            }
        }

        /// <summary>
        /// Layer used as the sort and queue key: the process's RenderLayer name parsed as a
        /// World.RenderLayer, or PostProcess when the name is null or empty. The TryParse result is
        /// not checked, and on failure TryParse sets result to the enum's default value.
        /// </summary>
        private int GetProcesLayer(IPostProcess process)
        {
            World.RenderLayer result = World.RenderLayer.PostProcess;
            if (!string.IsNullOrEmpty(process.RenderLayer))
            {
                Enum.TryParse(process.RenderLayer, out result);
            }

            return result.ToInt();
        }

        public void BeginPostProcess(World world)
        {
            var entries = new List<IPostProcess>();

            processQueue.Clear();
            // OrderBy is a stable sort, so processes on the same layer keep the order the ordered
            // component enumeration gave them.
            var orderedProcesses = world.EnumerateActiveComponents<IPostProcess>(ComponentGroupOptions.Ordered).Where((p) => p.PostProcessEnabled).OrderBy(GetProcesLayer);
            entries.AddRange(orderedProcesses);

            if (!world.Headless)
            {
                // Without a gamma handler in the world, a cached GammaPostProcess is appended
                // after the sorted processes. When a handler exists, the cached one is disposed.
                if (!world.EnumerateActiveComponents<IGammaHandler>().Any())
                {
                    if (gammaPostProcess == null)
                    {
                        gammaPostProcess = new GammaPostProcess();
                    }

                    entries.Add(gammaPostProcess);
                }
                else if (gammaPostProcess != null)
                {
                    gammaPostProcess.Dispose();
                    gammaPostProcess = null;
                }
                // Without an exposure handler, the global exposure parameters point at a cached
                // 1x1 texture holding GameMath.Log(0.18f, 2) in every channel, with zero
                // compensation. When a handler exists, the texture is disposed.
                if (!world.EnumerateActiveComponents<IExposureHandler>().Any())
                {
                    if (neutralExposure == null)
                    {
                        var neutralValue = GameMath.Log(0.18f, 2);
                        neutralExposure = Texture2D.FromGenerator<Color>(1, 1, (x, y) => new Color(neutralValue, neutralValue, neutralValue, neutralValue), PixelFormat.RGBA8);
                    }

                    Material.GetGlobalParameter("exposureTexture").SetValue(neutralExposure);
                    Material.GetGlobalParameter("exposureCompensation").SetValue(0f);
                }
                else
                {
                    neutralExposure?.Dispose();
                    neutralExposure = null;
                }
            }
            // Only the first deferred renderer in component order is used. BeginDeferred reads its
            // Formats and EndDeferred its Compositor.
            deferredComponent = world.EnumerateActiveComponents<IDeferredRenderer>(ComponentGroupOptions.Ordered).FirstOrDefault();
            // A deferred frame with no effects still needs one pass to copy the composited
            // result to the screen.
            if (deferredComponent != null && entries.Count == 0)
            {
                entries.Add(new PassThroughPostProcess());
            }

            targetsCount = PostProcessManager.RenderTargetCount;
            foreach (var entry in entries)
            {
                // Example: with RenderTargetCount 2 and processes of 1 and 3 passes, targetsCount
                // becomes 3.
                targetsCount = System.Math.Max(targetsCount, entry.PostProcessPassCount);
                processQueue.Enqueue(Tuple.Create<int, IPostProcess>(GetProcesLayer(entry), entry));
            }
            // A deferred renderer always makes this true through the pass-through entry, so
            // mainTarget is set before BeginDeferred reads it.
            hasActiveProcess = entries.Count > 0;

            if (!hasActiveProcess && PostProcessManager.RenderTargetSizeScale != 1 && PostProcessManager.RenderTargetSizeScale != lastRenderTargetScale)
            {
                lastRenderTargetScale = PostProcessManager.RenderTargetSizeScale;
            }

            if (hasActiveProcess)
            {
                // Builds or resizes the ring and pushes its first target so the scene draws into
                // it. Without processes nothing is pushed.
                PrepareTargets();
            }
            began = true;
        }

        /// <summary>
        /// Layer events before BeginPostProcess are ignored. The Deferred layer gets its own
        /// target, and every other layer may trigger pending processes.
        /// </summary>
        private void World_OnBeginRenderLayer(int renderLayer)
        {
            if (!began)
                return;

            if (renderLayer == World.RenderLayer.Deferred.ToInt())
            {
                BeginDeferred();
            }
            else
                BeginLayer(renderLayer);
        }

        /// <summary>
        /// Mirror of World_OnBeginRenderLayer. EndLayer has an empty body, so only the end of the
        /// Deferred layer does any work.
        /// </summary>
        private void World_OnEndRenderLayer(int renderLayer)
        {
            if (!began)
                return;

            if (renderLayer == World.RenderLayer.Deferred.ToInt())
            {
                EndDeferred();
            }
            else
                EndLayer(renderLayer);
        }

        /// <summary>
        /// Swaps the pushed scene target for a pooled target in the deferred renderer's formats at
        /// the chain's scaled size. It has no depth buffer of its own and takes the main scene
        /// target's through ShareDepthFrom. Its buffers are cleared after the push.
        /// </summary>
        private void BeginDeferred()
        {
            int width, height;
            GetDimensions(out width, out height);
            deferredTarget = RenderTarget.GetPooledTarget(width, height, deferredComponent.Formats, DepthFormat.None);
            deferredTarget.ShareDepthFrom(mainTarget.SceneTarget);
            PopRenderTarget_private();
            PushRenderTarget_private(deferredTarget.Handle);
            ClearBuffers_private();
        }

        private void EndDeferred()
        {
            // Pops the deferred target and lets the compositor write pass 0 from it into the main
            // target's post-process target. It then detaches the shared depth before returning the
            // target to the pool, and pushes the main scene target again so later layers draw over
            // the composited image.
            PopRenderTarget_private();
            deferredComponent.Compositor.PostProcess(deferredTarget, mainTarget.PostProcessTarget, GameApplication.Instance.World.RenderInfo, 0);
            deferredTarget.ShareDepthFrom(null);
            RenderTarget.ReleasePooledTarget(deferredTarget);
            PushRenderTarget_private(mainTarget.SceneTarget.Handle);
        }


        /// <summary>
        /// Runs pending processes once a layer above the queue head begins. Every process with
        /// layer &lt;= renderLayer runs, including those on renderLayer itself once a lower one is
        /// pending: with queued layers [3, 5], BeginLayer(4) runs the 3 and BeginLayer(5) runs
        /// both. The scene target is popped first. Afterwards the new main target's scene target is
        /// pushed so later layers draw over the processed image, unless its handle is IntPtr.Zero.
        /// </summary>
        private void BeginLayer(int renderLayer)
        {
            if (processQueue.Count > 0 && processQueue.Peek().Item1 < renderLayer)
            {
                PopRenderTarget_private();

                ApplyLayerProcesses(renderLayer);
                if (mainTarget.SceneTarget.Handle != IntPtr.Zero)
                    PushRenderTarget_private(mainTarget.SceneTarget.Handle);
            }
        }

        private void EndLayer(int renderLayer)
        {

        }

        /// <summary>
        /// Brings the ring to targetsCount entries at the current scaled size. Shrinking keeps the
        /// leading entries and disposes the rest, and growing pads with null. Any null or wrongly
        /// sized entry is rebuilt. Entry 0 gets a D24S8 depth buffer, plus a depth texture when
        /// HasDepthTexture is set, and later entries get D24 but share entry 0's depth.
        /// </summary>
        private void ValidateTargets()
        {

            int targetWidth, targetHeight;

            GetDimensions(out targetWidth, out targetHeight);

            if (targets == null || targets.Count != targetsCount)
            {
                var oldTargets = targets;
                targets = Enumerable.Repeat<PostProcessChainRenderTarget>(null, targetsCount).ToList();

                if (oldTargets != null)
                {
                    for (int i = 0, count = GameMath.Min(oldTargets.Count, targets.Count); i < count; i++)
                    {
                        targets[i] = oldTargets[i];
                    }

                    if (oldTargets.Count > targets.Count)
                    {
                        for (int i = targets.Count; i < oldTargets.Count; i++)
                        {
                            oldTargets[i]?.Dispose();
                        }
                    }
                }
            }

            for (var i = 0; i < targets.Count; i++)
            {
                if (targets[i] == null || targets[i].Width != targetWidth || targets[i].Height != targetHeight)
                {
                    targets[i]?.Dispose();
                    targets[i] = new PostProcessChainRenderTarget(targetWidth,
                                                                  targetHeight,
                                                                  PostProcessManager.RenderTargetPixelFormat,
                                                                  i == 0 ? DepthFormat.D24S8 : DepthFormat.D24,
                                                                  (HasDepthTexture && i == 0) ? RenderTargetOptions.DepthTexture : RenderTargetOptions.None);
                    if (i != 0)
                    {
                        targets[i].ShareDepthFrom(targets[0]);
                    }
                    else if (PostProcessManager.RenderTargetAntialiasingSetting != AntialiasingSetting.None)
                    {
                        antialiasedTarget?.Dispose();
                        antialiasedTarget = new RenderTarget(targets.First().SceneTarget, PostProcessManager.RenderTargetAntialiasingSetting);
                        antialiasedTarget.SetFullViewport();
                    }

                    targets[i].SceneTarget.SetFullViewport();
                }
            }
        }

        /// <summary>
        /// mainTarget is reset to entry 0 each frame, since the previous frame's processing leaves
        /// it on the last written target. This push is balanced by the pop in BeginLayer,
        /// BeginDeferred or EndPostProcess.
        /// </summary>
        private void PrepareTargets()
        {
            ValidateTargets();

            mainTarget = targets.First();
            PushRenderTarget_private(antialiasedTarget != null ? antialiasedTarget.Handle : mainTarget.SceneTarget.Handle);
        }


        /// <summary>
        /// Requires BeginPostProcess. Using int.MaxValue as the layer limit drains every remaining
        /// process, and the final pass goes to the screen.
        /// </summary>
        public void EndPostProcess(World world)
        {
            if (!began)
                throw new Exception("Invalid PostProcess state. EndPostProcess() called without BeginPostProcess().");

            if (processQueue.Count > 0)
            {
                PopRenderTarget_private();
                ApplyLayerProcesses(int.MaxValue);
            }
        }

        /// <summary>
        /// Drains processes whose layer is &lt;= layer, running each pass from the current target's
        /// scene target into the next ring target's post-process target, ping-ponging around the
        /// ring. The last pass of the whole queue goes to the ScreenTarget sentinel instead.
        /// Example with ring [A, B], mainTarget A, a 1-pass P1 then a 2-pass P2: P1 reads A and
        /// writes B, P2 pass 0 reads B and writes A, P2 pass 1 reads A and writes the screen,
        /// leaving mainTarget as ScreenTarget. If nothing drains, mainTarget is unchanged.
        /// </summary>
        private void ApplyLayerProcesses(int layer)
        {
            PostProcessChainRenderTarget currentTarget = null, destinationTarget = mainTarget;
            while (processQueue.Count > 0 && (processQueue.Peek().Item1 <= layer))
            {
                var process = processQueue.Dequeue().Item2;

                for (int j = 0; j < process.PostProcessPassCount; j++)
                {
                    currentTarget = destinationTarget;
                    destinationTarget = GetNextTarget(destinationTarget);
                    if (processQueue.Count == 0 && j == process.PostProcessPassCount - 1)
                    {
                        destinationTarget = PostProcessChainRenderTarget.ScreenTarget;
                    }
                    process.PostProcess(currentTarget.SceneTarget, destinationTarget.PostProcessTarget, GameApplication.Instance.World.RenderInfo, j);
                }

            }
            mainTarget = destinationTarget;
        }

        /// <summary>
        /// Next ring entry after target, wrapping to 0. A target not in the ring, such as
        /// ScreenTarget, gives IndexOf -1 and so entry 0.
        /// </summary>
        private PostProcessChainRenderTarget GetNextTarget(PostProcessChainRenderTarget target)
        {
            var index = targets.IndexOf(target);
            index++;
            if (index >= targets.Count)
                index = 0;
            return targets[index];
        }

        /// <summary>
        /// Runs only from an explicit Dispose. Unhooking the static World events stops these
        /// handlers firing after disposal. The pooled deferred target is not held here, since
        /// EndDeferred returns it each frame.
        /// </summary>
        private void PostProcessChain_Disposing()
        {
            World.BeginRenderLayer -= World_OnBeginRenderLayer;
            World.EndRenderLayer -= World_OnEndRenderLayer;
            if (targets != null)
            {
                foreach (var target in targets)
                    target?.Dispose();
            }
            antialiasedTarget?.Dispose();
            antialiasedTarget = null;
            neutralExposure?.Dispose();
            neutralExposure = null;
            gammaPostProcess?.Dispose();
            gammaPostProcess = null;
        }

        /// <summary>
        /// Pairs a scene render target with a second target constructed from it, which passes write
        /// into. The instance made by the private constructor, and any disposed instance, has no
        /// targets of its own, so both properties and the size fall back to the screen render
        /// target.
        /// </summary>
        class PostProcessChainRenderTarget : IDisposable
        {
            PostProcessChainRenderTarget()
            {

            }
            public static readonly PostProcessChainRenderTarget ScreenTarget = new PostProcessChainRenderTarget();

            public PostProcessChainRenderTarget(int width, int height, PixelFormat pixelFormat, DepthFormat depthFormat, RenderTargetOptions options)
            {
                sceneTarget = new RenderTarget(width, height, pixelFormat, depthFormat, options);
                sceneTarget.SetFullViewport();
                postProcessTarget = new RenderTarget(SceneTarget, TextureCubeFace.PositiveX, 0, false);
                postProcessTarget.SetFullViewport();
            }

            /// <summary>
            /// renderTarget must not be null, since its SceneTarget is read. An instance without
            /// its own scene target does nothing.
            /// </summary>
            public void ShareDepthFrom(PostProcessChainRenderTarget renderTarget)
            {
                sceneTarget?.ShareDepthFrom(renderTarget.SceneTarget);
            }

            public void Dispose()
            {
                sceneTarget?.Dispose();
                sceneTarget = null;
                postProcessTarget?.Dispose();
                postProcessTarget = null;
            }

            RenderTarget sceneTarget;
            RenderTarget postProcessTarget;

            public int Width { get { return this.SceneTarget.Width; } }
            public int Height { get { return this.SceneTarget.Height; } }

            public RenderTarget SceneTarget { get { return sceneTarget ?? RenderTarget.ScreenRenderTarget; } }
            public RenderTarget PostProcessTarget { get { return postProcessTarget ?? RenderTarget.ScreenRenderTarget; } }
        }

        public bool HasDepthTexture
        {
            get;
            set;
        }

        /// <summary>
        /// Throws ObjectDisposedException once CloseHandle has cleared the handle, so each native
        /// wrapper call fails after disposal instead of passing IntPtr.Zero.
        /// </summary>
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

        /// <summary>
        /// With autoDestroy false, CloseHandle leaves the native object alone and the finalizer is
        /// suppressed.
        /// </summary>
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
                PostProcessChain_Destruct(self);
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
        /// Runs once. The Disposing event, and with it the managed cleanup, fires only when
        /// disposing is true, while the native handle is closed in both cases.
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

        /// <summary>
        /// Only logs a warning and does not call Dispose2, so resources are released only through
        /// Dispose.
        /// </summary>
        ~PostProcessChain()
        {
            Console.WriteLine("WARNING: Object of type PostProcessChain was not disposed");
        }

        protected virtual void ConstructNative()
        {
            InitSelf(PostProcessChain_Construct(), true);
        }

        /// <summary>
        /// Pushes onto the native chain's render-target stack. Each push in this class is paired
        /// with a later PopRenderTarget_private.
        /// </summary>
        protected void PushRenderTarget_private(IntPtr target)
        {
            PostProcessChain_PushRenderTarget_private(((INativeReference)this).Self, target);
        }

        protected void ClearBuffers_private()
        {
            PostProcessChain_ClearBuffers_private(((INativeReference)this).Self);
        }

        protected void PopRenderTarget_private()
        {
            PostProcessChain_PopRenderTarget_private(((INativeReference)this).Self);
        }
    }
}
