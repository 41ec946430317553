/*
 * Wraps a native animation binder object and attaches animation data from one or more .bdae files
 * to this component's GameObject, exposing clip selection, time, loop, speed and mirroring as
 * properties that call straight into the native side. Loading is deferred: OnCreate posts the
 * first Load, and only after it runs do changes to the file list, package id or single-file flag
 * trigger a reload. Load picks one of three sources (a single file, a previously baked package
 * built from several files, or an animation set assembled at runtime from several files), binds it
 * to the node and then re-applies the current playback settings. OnUpdate applies pending
 * dictionary overrides and adds or removes an AnimationCullerComponent depending on whether the
 * clip is still advancing, and the cinematic interface drives time directly. Bake writes a COLLADA
 * animation package that merges all listed files into one dictionary named default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using glitch;
using System.Runtime.InteropServices;
using Ixtarex.Logs;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    [Ixtarex.Engine.Component("Animation/Animation Binder")]
    public class AnimationBinderComponent : BaseAnimatorComponent, IAnimator, IBakeable, ICinematicPlayable
    {
        /// <summary>
        /// Relative asset paths; Filename treats a list of exactly one as a single-file binding,
        /// and longer lists go through the package or runtime-set path in Load.
        /// </summary>
        private List<string> filenames = new List<string>();
        /// <summary>
        /// Stays false until the deferred first Load in OnCreate has run, so property setters made
        /// before then only store values and do not reload.
        /// </summary>
        private bool isCreated = false;
        /// <summary>
        /// Managed copy of the loop flag; Loop reads this cache, and Initialize pushes it back into
        /// the native object after each bind.
        /// </summary>
        private bool loop = false;
        /// <summary>
        /// Null or empty means the package id "default-package" is used, which is also the id Bake
        /// writes.
        /// </summary>
        private string animationPackageId = null;
        
        /// <summary>
        /// Reused and refilled on every read of CurrentClip_Values.
        /// </summary>
        private Dictionary<string, int> currentClip_Values = new Dictionary<string, int>();
        public bool Loaded = false;
        
        
        
        /// <summary>
        /// Set by the Dictionaries setter and consumed in OnUpdate, so dictionary changes take
        /// effect on the next update rather than immediately.
        /// </summary>
        bool dictionaryIsDirty = false;

        private List<string> dictionaries = null;


        bool useBaseFileName = false;

        /// <summary>
        /// Separators placed before every generated animation entry except the first, matching the
        /// indentation of the XML template in Bake.
        /// </summary>
        private const string Indent1 = "\n                    ";
        private const string Indent2 = "\n                            ";

        /// <summary>
        /// Enumeration of interpolation mode types.
        /// </summary>
        public enum InterpolationModeType
        {
            Default = 0x0,
            Step = 0x1,
            Linear = 0x2,
            KeySnap = 0x3
        };

        #region NativeFunctions
        /// <summary>
        /// All entry points below use the Cdecl convention against the native engine library, take
        /// the native object handle as their first argument, and marshal bools as one byte (U1) in
        /// both directions.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr AnimationBinderComponent_Construct();

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_BindAnimationToNode_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_BindAnimationToNode_private(System.IntPtr self, System.IntPtr gameObject, System.IntPtr animatorSet, [In, MarshalAs(UnmanagedType.U1)] bool isAnimPackage, string UID);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_SetAnimationDictionary_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_SetAnimationDictionary_private(System.IntPtr self, System.IntPtr animationDictionary);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_GetClipName", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr AnimationBinderComponent_GetClipName(System.IntPtr self, [In] int idx, string animationPackageId);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_GetClipIndex", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AnimationBinderComponent_GetClipIndex(System.IntPtr self, [In] string name);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_GetClipCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AnimationBinderComponent_GetClipCount(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_SetCurrentClip_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_SetCurrentClip_private(System.IntPtr self, [In] int value);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_GetCurrentClip_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AnimationBinderComponent_GetCurrentClip_private(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_GetCurrentClipLength", CallingConvention = CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetCurrentClipLength(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_HasAnimationTrackOfType", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AnimationBinderComponent_HasAnimationTrackOfType(System.IntPtr self, [In] glitch.collada.SChannel.Type type);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_GetClipStartTime", CallingConvention = CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetClipStartTime(System.IntPtr self, [In] int idx);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_GetClipEndTime", CallingConvention = CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetClipEndTime(System.IntPtr self, [In] int idx);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_WillReachEndAnimation", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AnimationBinderComponent_WillReachEndAnimation(System.IntPtr self, [In] float deltaMs);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_SetTimeMS", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_SetTimeMS(System.IntPtr self, [In] float value);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_GetTimeMS", CallingConvention = CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetTimeMS(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_GetTimeMSMin", CallingConvention = CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetTimeMSMin(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_SetTime", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_SetTime(System.IntPtr self, [In] float value);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_GetTime", CallingConvention = CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetTime(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_GetLoop_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AnimationBinderComponent_GetLoop_private(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_SetLoop_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_SetLoop_private(System.IntPtr self, [In, MarshalAs(UnmanagedType.U1)] bool loop);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_GetTimeScale", CallingConvention = CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetTimeScale(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_SetTimeScale", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_SetTimeScale(System.IntPtr self, [In] float timeScale);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_SetMirror", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_SetMirror(System.IntPtr self, [In, MarshalAs(UnmanagedType.U1)] bool mirrored);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_GetMirror", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AnimationBinderComponent_GetMirror(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_GetClipLength", CallingConvention = CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetClipLength(System.IntPtr self, [In] int clip);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_Activate_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_Activate_private(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_Deactivate_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_Deactivate_private(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_RestoreClips_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_RestoreClips_private(System.IntPtr self);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_OverrideClips_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_OverrideClips_private(System.IntPtr self, string dictionaryName);

        [DllImport("nativeengine", EntryPoint = "AnimationBinderComponent_ResolveDictionaryClips_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_ResolveDictionaryClips_private(System.IntPtr self);
        #endregion

        #region Private properties
        /// <summary>
        /// Hashes this component's Path after turning '/' and ':' into '.', and lets
        /// BakeableExtension turn that hash into the base path of the baked data, so each component
        /// instance gets its own baked file.
        /// </summary>
        private string BakedDataPath
        {
            get
            {
                return BakeableExtension.GetBakedDataPath(this, Ixtarex.Util.HashSum.FromObject(Path.Replace('/', '.').Replace(':', '.')).Value.ToString());
            }
        }

        private string AnimationPackageFilename
        {
            get
            {
                // Absolute path of the baked package; backslashes become '/' and every '#' in the
                // whole path becomes '-', the same normalisation Load applies to a single file
                // before constructing a package from it.
                return GameApplication.GetAbsolutePath(BakedDataPath + ".bdae").Replace('\\', '/').Replace('#', '-');
            }
        }

        private string Filename
        {
            get
            {
                // Null for zero files and for two or more; Load then falls through to the
                // multi-file branch, or to nothing when the list is empty.
                if (Filenames.Count != 1)
                {
                    return null;
                }
                else
                {
                    return Filenames[0];
                }
            }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the relative path to the asset.
        /// </summary>
        [Ixtarex.Util.FileName("Bdae animation", "*.bdae")]
        public List<string> Filenames
        {
            // A reload happens only after the first deferred load and only if no entry is null or
            // whitespace; an empty list passes the check and reloads, which leaves nothing bound.
            get => filenames;set
            {
                filenames = value;
                if (isCreated)
                {
                    if (!filenames.Where(x => string.IsNullOrWhiteSpace(x)).Any())
                    {
                        Load();
                    }
                }               
            }
        }

        bool isSingleFileAnimationPackage
        {
            get;
            set;
        }
        /// <summary>
        /// Indicates that the bound animation is a single file animation package that
        /// contains a list of dictionaries
        /// </summary>
        public bool SingleFileWithDictionaries
        {
            get 
            { 
                // Switching this flag makes Load read the single file as an animation package via
                // AnimationPackageId instead of as a plain animation.
                return isSingleFileAnimationPackage; 
            }
            set 
            {
                isSingleFileAnimationPackage = value;
                if (isCreated)
                {
                    Load();
                }
            }
        }

        /// <summary>
        /// AnimationPackageId used to load the correct package if the animation package is inside a single file with more animation packages.
        /// </summary>
        [System.ComponentModel.Category("Optional")]
        [Ixtarex.Util.VisibleIf("SingleFileWithDictionaries")]
        public string AnimationPackageId
        {
            get
            {
                // Falls back to "default-package" so package lookups and clip names always receive
                // a non-empty id.
                return string.IsNullOrEmpty(animationPackageId) ? "default-package" : animationPackageId;
            }
            // Reloads after the first load, so changing the id rebinds the package from the file.
            set { animationPackageId = value; if (isCreated) { Load(); } }
        }

        /// <summary>
        /// Indicates that a new object is instantiated for every ColladaNode animation.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool GenerateUniqueID
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates that the animation will start at a random offset.
        /// </summary>
        public bool RandomizeTimeOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Shared by every instance and seeded with the fixed value 1, so the sequence of random
        /// start offsets repeats from run to run when components start in the same order.
        /// </summary>
        private static Random random = new Random(1);

        /// <summary>
        /// Gets or sets the id of an animation clip in the current <see cref="AnimationBinderComponent"/>.
        /// </summary>
        [Ixtarex.Util.Choice("CurrentClip_Values")]
        [Ixtarex.Util.AnimationClip]
        public int CurrentClip
        {
            // Reads and writes the native current clip index directly; no range check is made
            // here, unlike CurrentClipName.
            get { return CurrentClip_private; }
            set { CurrentClip_private = value; }
        }

        /// <summary>
        /// Used for Sequence editor. Not to be used in code.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(true)]
        [System.ComponentModel.Browsable(false)]
        public Dictionary<string, int> CurrentClip_Values
        {
            get
            {
                // Rebuilt from the native clip list on every read; Dictionary.Add throws if two
                // clips report the same name.
                currentClip_Values.Clear();
                for (int i = 0; i < ClipCount; ++i)
                {
                    currentClip_Values.Add(GetClipName(i), i);
                }
                return currentClip_Values;
            }
        }

        /// <summary>
        /// Used for Sequence editor. Not to be used in code.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(true)]
        public string CurrentClipName
        {
            get
            {
                return GetClipName(CurrentClip_private);
            }
            set
            {
                // Any index outside 0 to ClipCount - 1 leaves the current clip unchanged instead
                // of being passed to the native side.
                int clip = this.GetClipIndex(value);
                if ((0 <= clip) && (clip < ClipCount))
                {
                    CurrentClip_private = clip;
                }
            }
        }

        /// <summary>
        /// Returns the name of the clip at position <code>idx</code>.
        /// </summary>
        /// <param name="idx">Index of the clip.</param>
        public string GetClipName(int idx)
        {
            // Uses AnimationPackageId, so clip names come from "default-package" when no id was
            // set.
            return GetClipName(idx, AnimationPackageId);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the animation attached to the <see cref="GameObject"/> will be looped.
        /// </summary>
        public bool Loop
        {
            get => loop;
            set
            {
                // The cached field and the native value are both updated so a later rebind can
                // restore the loop setting through Initialize.
                loop = value;
                Loop_private = value;
            }
        }

        public bool Mirrored
        {
            get
            {
                // Alias of Mirror; both read and write the native mirror flag.
                return Mirror;
            }
            set
            {
                Mirror = value;
            }
        }
        /// <summary>
        /// Gets or sets the names of the dictionaries whose clips override the clips of the animation package.
        /// </summary>
        [Ixtarex.Util.VisibleIf("SingleFileWithDictionaries")]
        public List<string> Dictionaries
        {
            // Assigning a list, even the same one, marks the dictionaries dirty; changing the
            // list's contents in place does not, so it has to be reassigned for OnUpdate to
            // re-apply it.
            get => dictionaries; set { dictionaries = value; dictionaryIsDirty = true; }
        }

        /// <summary>
        /// Counted by the native object each time, so it changes as soon as a new animation is
        /// bound.
        /// </summary>
        public int ClipCount => AnimationBinderComponent_GetClipCount(Self);

        /// <summary>
        /// Gets or sets the index of the clip that is currently playing in the current <see cref="AnimationBinderComponent"/>.
        /// </summary>
        protected int CurrentClip_private
        {
            // Every access crosses into native code; callers inside loops should read it once.
            get { return AnimationBinderComponent_GetCurrentClip_private(Self); }
            set { AnimationBinderComponent_SetCurrentClip_private(Self, value); }
        }

        /// <summary>
        /// Gets the length of the clip that is currently playing in the current <see cref="AnimationBinderComponent"/>.
        /// </summary>
        [Sequences.Scriptable]
        public float CurrentClipLength => AnimationBinderComponent_GetCurrentClipLength(Self);

        /// <summary>
        /// Gets or sets the timestamp, measured in milliseconds.
        /// Modifying this value while the animation is playing, may cause
        /// the animation to clamp its time to the start or the end of the current
        /// playing clip, depenind on the timesccale.
        /// </summary>
        [Ixtarex.Util.Range("TimeMSMin", "CurrentClipLength")]
        public float TimeMS
        {
            // Goes straight to native code; Play and Initialize both write through this setter.
            get { return AnimationBinderComponent_GetTimeMS(Self); }
            set { AnimationBinderComponent_SetTimeMS(Self, value); }
        }

        /// <summary>
        /// Gets the minimum value of <see cref="TimeMS"/>.
        /// </summary>
        public float TimeMSMin => AnimationBinderComponent_GetTimeMSMin(Self);

        /// <summary>
        /// Gets or sets the timestamp.
        /// Modifying this value while the animation is playing, may cause
        /// the animation to clamp its time to the start or the end of the current
        /// playing clip, depenind on the timesccale.
        /// </summary>
        public new float Time
        {
            // Declared new, so it hides the base class member of the same name: code holding a
            // base-class reference reaches the base implementation, not this native one.
            get { return AnimationBinderComponent_GetTime(Self); }
            set { AnimationBinderComponent_SetTime(Self, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the animation will be looped.
        /// </summary>
        protected bool Loop_private
        {
            // Unlike Loop this reads the native flag, not the managed cache.
            get { return AnimationBinderComponent_GetLoop_private(Self); }
            set { AnimationBinderComponent_SetLoop_private(Self, value); }
        }

        /// <summary>
        /// Gets or sets the animation speed.
        /// </summary>
        public float TimeScale
        {
            // OnUpdate treats 0 as paused and values above 0 as playing forward when deciding
            // about the culler.
            get { return AnimationBinderComponent_GetTimeScale(Self); }
            set { AnimationBinderComponent_SetTimeScale(Self, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the animation will be mirrored.
        /// </summary>
        public bool Mirror
        {
            get
            { return AnimationBinderComponent_GetMirror(Self); }
            set { AnimationBinderComponent_SetMirror(Self, value); }
        }
        #endregion

        /// <summary>
        /// Raised at the end of Load with whether something was bound; Load's early returns for
        /// missing files or null animators skip it and leave Loaded unchanged.
        /// </summary>
        public event Action<bool> OnLoaded;

        #region Protected methods
        /// <summary>
        /// Thin wrapper that forwards this component's native handle together with the target node
        /// and animator.
        /// </summary>
        protected void BindAnimationToNode_private(System.IntPtr gameObject, System.IntPtr animatorSet, [In, MarshalAs(UnmanagedType.U1)] bool isAnimPackage, string UID)
        {
            AnimationBinderComponent_BindAnimationToNode_private(Self, gameObject, animatorSet, isAnimPackage, UID);
        }

        /// <summary>
        /// Hands a native dictionary handle to the binder; Load calls it before creating the
        /// animator from the runtime-built set.
        /// </summary>
        protected void SetAnimationDictionary_private(System.IntPtr animationDictionary)
        {
            AnimationBinderComponent_SetAnimationDictionary_private(Self, animationDictionary);
        }

        /// <summary>
        /// Returns the name of the clip at position <code>idx</code>.
        /// </summary>
        /// <param name="idx">Index of the clip.</param>
        /// <param name="animationPackageId">ID of the animation package to load.</param>
        public string GetClipName(int idx, string animationPackageId)
        {
            // Converts the native string pointer to a managed ANSI string; animationPackageId lets
            // the native side look the name up in a specific package.
            return Marshal.PtrToStringAnsi(AnimationBinderComponent_GetClipName(Self, idx, animationPackageId));
        }

        public int GetClipIndex(string name)
        {
            return AnimationBinderComponent_GetClipIndex(Self, name);
        }

        /// <summary>
        /// Gets whether an animation track of the given type exist in the playing clip.
        /// </summary>
        /// <param name="type">Channel type.</param>
        public bool HasAnimationTrackOfType(glitch.collada.SChannel.Type type)
        {
            // Checks only the clip that is currently playing, not every clip.
            return AnimationBinderComponent_HasAnimationTrackOfType(Self, type);
        }

        /// <summary>
        /// Gets the start time of the clip with index <code>idx</code> in this <see cref="AnimationBinderComponent"/>.
        /// </summary>
        /// <param name="idx">Index of the clip.</param>
        /// <returns></returns>
        public float GetClipStartTime(int idx)
        {
            return AnimationBinderComponent_GetClipStartTime(Self, idx);
        }

        /// <summary>
        /// Gets the end time of the clip with index <code>idx</code> in this <see cref="AnimationBinderComponent"/>.
        /// </summary>
        /// <param name="idx">Index of the clip.</param>
        /// <returns></returns>
        public float GetClipEndTime(int idx)
        {
            return AnimationBinderComponent_GetClipEndTime(Self, idx);
        }

        public bool WillReachEndAnimation(float deltaMs)
        {
            // Asks the native side whether advancing by deltaMs would hit the end of the current
            // clip.
            return AnimationBinderComponent_WillReachEndAnimation(Self, deltaMs);
        }

        /// <summary>
        /// Gets the length of an animation clip in this <see cref="AnimationBinderComponent"/>.
        /// Returns the length of the clip that is playing if <code>clip</code> is <code>-1</code>
        /// </summary>
        /// <param name="clip">The clip's index in the <see cref="AnimationBinderComponent"/>.</param>
        public float GetClipLength(int clip)
        {
            // Passing -1 selects the playing clip, as the summary above states.
            return AnimationBinderComponent_GetClipLength(Self, clip);
        }

        /// <summary>
        /// Called from OnActivate; the matching Deactivate_private is called from OnDeactivate.
        /// </summary>
        protected void Activate_private()
        {
            AnimationBinderComponent_Activate_private(Self);
        }

        protected void Deactivate_private()
        {
            AnimationBinderComponent_Deactivate_private(Self);
        }

        protected void RestoreClips_private()
        {
            AnimationBinderComponent_RestoreClips_private(Self);
        }

        protected void OverrideClips_private(string dictionaryName)
        {
            AnimationBinderComponent_OverrideClips_private(Self, dictionaryName);
        }

        protected void ResolveDictionaryClips_private()
        {
            AnimationBinderComponent_ResolveDictionaryClips_private(Self);
        }

        /// <summary>
        /// Runs in a fixed order: clips are first restored, then each non-null dictionary in the
        /// list overrides them in list order, so later dictionaries are applied after earlier ones,
        /// and finally the overrides are resolved.
        /// </summary>
        private void UpdateDictionary()
        {
            RestoreClips_private();
            if (dictionaries != null)
            {
                foreach (var dictionaryName in dictionaries)
                {
                    if (dictionaryName != null)
                    {
                        OverrideClips_private(dictionaryName);
                    }
                }
            }
            ResolveDictionaryClips_private();
        }

        /// <summary>
        /// internal function
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();

            // Load is posted to the world context rather than run here, so it happens after
            // creation finishes and after other properties may already have been set.
            World.Context.Post(x =>
            {
                // A component destroyed before the posted call runs is neither loaded nor marked
                // created.
                if (!this.Destroyed)// Check if it is destroyed by deferred call
                {
                    // Default Load it's current filename
                    Load();
                    // Set only after the first Load, so that the setters above start reloading
                    // from now on and not during the initial load.
                    isCreated = true;
                }
            }, null);
        }

        public override void OnStart()
        {
            base.OnStart();

            if (RandomizeTimeOffset)
            {
                // Picks a uniform start point inside the current clip; for example NextDouble 0.25
                // with a clip length of 2000 gives Time = 500.
                Time = (float)random.NextDouble() * CurrentClipLength;
            }
        }

        #region File load
        /// <summary>
        /// Culler this component added itself; culler components added by anything else are never
        /// stored here and so never removed by this class.
        /// </summary>
        public AnimationCullerComponent animCullerComp = null;

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Dictionary overrides are applied here, one update after Dictionaries was assigned.
            if (dictionaryIsDirty)
            {
                UpdateDictionary();
                dictionaryIsDirty = false;
            }

            if (AnimationCullerComponent.AnimationCullerEnabled)
            {
                if (animCullerComp != null)
                {
                    // A non-looping animation that is paused (TimeScale 0) or has reached the clip
                    // length no longer needs culling, so the culler this component owns is removed
                    // and the update ends.
                    if (!Loop)
                        if (TimeScale == 0 || this.TimeMS >= CurrentClipLength)
                        {
                            this.GameObject.RemoveComponent(animCullerComp);
                            animCullerComp = null;
                            return;
                        }
                }
                else
                {
                    // With no owned culler, one is added when looping or when playing forward
                    // inside the clip; for example TimeMS 500, clip length 2000 and TimeScale 1
                    // qualifies, while TimeMS 2000 does not.
                    var time = this.TimeMS;
                    if (Loop || (time >= 0 && time < CurrentClipLength && TimeScale > 0))
                    {
                        // An existing culler on the GameObject blocks adding a second one, and
                        // this check repeats each update while the condition holds.
                        if (this.GameObject.GetComponent<AnimationCullerComponent>() == null)
                        {
                            animCullerComp = this.GameObject.AddComponent<AnimationCullerComponent>();
                        }

                    }
                }
            }
        }

        public override void OnStop()
        {
            base.OnStop();

            // Releases the culler on stop so a later start begins without one.
            if (animCullerComp != null)
            {
                this.GameObject.RemoveComponent(animCullerComp);
                animCullerComp = null;
            }
        }

        public override void OnActivate()
        {
            Activate_private();
        }

        public override void OnDeactivate()
        {
            Deactivate_private();
        }

        private string GetMd5Hash(System.Security.Cryptography.MD5 md5Hash, string input)
        {
            // MD5 gives 16 bytes and each is written as two lowercase hex digits, so the result is
            // always 32 characters.
            var hash = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
            var builder = new StringBuilder();
            foreach (var value in hash)
            {
                builder.Append(value.ToString("x2"));
            }
            return builder.ToString();
        }

        private void CreateUniqueID()
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // Children that carry their own binder with GenerateUniqueID set are skipped,
                // leaving their node ids to that binder.
                var children = GameObject.AllChildren.Where(child =>
                {
                    var binder = child.GetComponent<AnimationBinderComponent>();
                    return binder == null || !binder.GenerateUniqueID;
                });
                foreach (var child in children)
                {
                    // Ids derive from each child's Path, so the same hierarchy yields the same ids
                    // every time; the leading underscore keeps them distinct from the Name-based
                    // ids set by ResetUid.
                    child.NodeId = string.Format("_{0}-node", GetMd5Hash(md5, child.Path));
                }
            }
        }

        private void ResetUid()
        {
            // Restores the Name-based node id on every child, including ones CreateUniqueID may
            // overwrite right after in Load.
            foreach (var child in GameObject.AllChildren)
            {
                child.NodeId = string.Format("{0}-node", child.Name);
            }
        }

        /// <summary>
        /// Indicates if the filenames should contain the base filename to for the bdae file.
        /// </summary>
        public bool UseBaseFileName
        {
            get { return useBaseFileName; }
            set
            {
                if (useBaseFileName != value)
                {
                    useBaseFileName = value;
                }
            }
        }

        /// <summary>
        /// Indicates if the filenames are dirty and the filenames won't contain the base filename for the bdae file.
        /// </summary>
        public bool IsDirty => true;

        private string GetAnimations()
        {
            // Seeds the fold with an empty string so the first entry gets no separator and every
            // later one is prefixed with Indent1.
            return Filenames.Aggregate("", (acc, bdaeFilename) =>
            {
                var filename = GameApplication.GetAbsolutePath(bdaeFilename);
                // The animation url is relative to the baked package file, so the package can be
                // found again from its own location.
                var animationFileName = MakeRelativePath(AnimationPackageFilename, filename);
                // The animation name is the hash of the original relative filename; GetClips uses
                // the same hash, which is what ties each clip to its animation entry.
                var animationName = Ixtarex.Util.HashSum.FromObject(bdaeFilename).Value.ToString();
                return acc + string.Format("{0}<animation name='{2}' url='{3}' merge='0' />", (acc == "" ? "" : Indent1), animationFileName, animationName, animationFileName);
            });
        }

        private string GetClips()
        {
            var animationPart = "";
            foreach (var filename in Filenames)
            {
                // Files that fail to load add no clips; each loaded file adds one clip element per
                // clip, using the clip name as both the id and the source clip.
                var animation = ColladaDatabase.FromFile(GameApplication.GetAbsolutePath(filename));
                if (animation != null)
                {
                    for (var j = 0; j < animation.GetAnimationClipCount(); j++)
                    {
                        var clipName = animation.GetAnimationClip(j);
                        animationPart += string.Format("{0}<clip id='{1}' animation='{2}' clip='{3}' />", (animationPart == "" ? "" : Indent2), clipName, Ixtarex.Util.HashSum.FromObject(filename).Value.ToString(), clipName);
                    }
                }
            }
            return animationPart;
        }

        [Ixtarex.Util.Verb]
        public void Bake()
        {
            // One file or none is not baked; Load handles a single file directly.
            if (Filenames.Count <= 1) //Should not bake a bdae file without any dictionaries inside
                return;

            // Baking stops silently if any listed file is missing on disk, writing nothing.
            foreach (var filename in Filenames)
            {
                var file = GameApplication.GetAbsolutePath(filename);
                if (!System.IO.File.Exists(file))
                    return;
            }

            // The text package is written next to the target with a .dae extension and removed
            // again after conversion.
            var daeFilename = AnimationPackageFilename.Replace(".bdae", ".dae");
            var bdaeFilename = AnimationPackageFilename;

            string animationPackageXml = string.Format(
                @"<?xml version='1.0' encoding='ISO-8859-1' ?>
<COLLADA>
    <extra>
        <library_animation_packages>
            <animation_package id='default-package' reference='' root_bone_uid=''>
                <animations>
                    {0}
                </animations>
                <dictionaries>
                    <dictionary id='default' current='1'>
                        <clips id='Clips'>
                            {1}
                        </clips>
                    </dictionary>
                </dictionaries>
                <weight_tables />
                <parametric_controllers />
                <linked_nodes />
                <animation_graphs />
            </animation_package>
        </library_animation_packages>
    </extra>
</COLLADA>", GetAnimations(), GetClips());

            var directory = System.IO.Path.GetDirectoryName(daeFilename);
            // The baked data directory may not exist yet on a first bake.
            if (!System.IO.Directory.Exists(directory))
                System.IO.Directory.CreateDirectory(directory);


            using (var stream = new System.IO.StreamWriter(Ixtarex.Util.FileExtensions.FileStream(daeFilename, System.IO.FileMode.Create)))
            {
                stream.Write(animationPackageXml);
            }
            ConvertDAE(daeFilename, bdaeFilename);
            System.IO.File.Delete(daeFilename);

            // Drops any cached database for the baked file so the next load reads the newly
            // written package.
            World.GetApplicationSystem<ColladaManager>().ReleaseDatabase(bdaeFilename);
        }

        private void ConvertDAE(string inputPath, string outputPath)
        {
        }
        #endregion

        #region Private
        private void Load()
        {
            bool load = false;
            string colladaNodeUid = null;
            // A GameObject that is neither a collada root nor a collada node is first turned into
            // a root, and only in that case is a uid passed on to the bind call, built from the
            // object's name.
            if (!GameObject.IsColladaRoot())
            {
                if (!GameObject.IsColladaNode())
                {
                    ConvertToColladaRootNode();
                    colladaNodeUid = GameObject.Name + "-node";
                }
            }
            ResetUid();

            if (!string.IsNullOrWhiteSpace(Filename))
            {
                // A missing single file ends Load with no bind, no Initialize and no OnLoaded.
                if (!GlfStream.Exists(Filename))
                {
                    return;
                }

                if (SingleFileWithDictionaries)
                {
                    // The filename gets the same '\' and '#' normalisation used for
                    // AnimationPackageFilename before the package is looked up by id.
                    IntPtr animator = ColladaDatabase.ConstructAnimatorPackacge(Filename.Replace('\\', '/').Replace('#', '-'), AnimationPackageId);
                    if (animator == IntPtr.Zero)
                    {
                        return;
                    }
                    // Each bind with GenerateUniqueID assigns hashed ids to the children first and
                    // turns IrrFactory.SkipColladaRootNodeChildren off only around the bind call;
                    // the flag is set to true afterwards whatever it was before.
                    if (GenerateUniqueID)
                    {
                        CreateUniqueID();
                        IrrFactory.SkipColladaRootNodeChildren = false;
                        BindAnimationToNode(animator, true, colladaNodeUid);
                        IrrFactory.SkipColladaRootNodeChildren = true;
                    }
                    else
                    {
                        BindAnimationToNode(animator, true, colladaNodeUid);
                    }
                    load = true;
                }
                else
                {
                    IntPtr animatorSet = ColladaDatabase.ConstructAnimator(Filename);                
                    if (animatorSet == IntPtr.Zero)
                    {
                        return;
                    }

                    // Plain single-file animations get a culler straight away when culling is
                    // enabled and none is present.
                    if( (animCullerComp == null)&&
                        AnimationCullerComponent.AnimationCullerEnabled&&
                        GameObject.GetComponent<AnimationCullerComponent>() == null)
                    {
                        animCullerComp = this.GameObject.AddComponent<AnimationCullerComponent>();
                    }

                    if (GenerateUniqueID)
                    {
                        CreateUniqueID();
                        IrrFactory.SkipColladaRootNodeChildren = false;
                        BindAnimationToNode(animatorSet, false, colladaNodeUid);
                        IrrFactory.SkipColladaRootNodeChildren = true;
                    }
                    else
                    {
                        BindAnimationToNode(animatorSet, false, colladaNodeUid);
                    }
                    load = true;
                }
            }
            else if (Filenames.Count > 0)
            {
                // Without a baked package the animation set is assembled at runtime; otherwise the
                // baked package is used.
                if (!GlfStream.Exists(AnimationPackageFilename))
                {
                    var animation = new AnimationSet();
                    var animationDictionary = new AnimationDictionary(animation);    // Keep for now to make sure it won't be Garbage Collected                    
                    // Counts only libraries that actually loaded, so clip references stay in step
                    // with the order of AddAnimationLibrary; for example a missing first file and
                    // a second file with two clips give clips (0,0) and (0,1).
                    var i = 0;
                    foreach (var filename in Filenames)
                    {
                        var library = ColladaDatabase.FromFile(filename);
                        if (library == null)
                        {
                            continue;
                        }
                        animation.AddAnimationLibrary(library);
                        for (int j = 0, m = library.GetAnimationClipCount(); j < m; ++j)
                        {
                            animationDictionary.AddClip(library.GetAnimationClip(j), i, j);
                        }
                        ++i;
                    }
                    // The set is compiled after all libraries are added and before the dictionary
                    // is passed to native code and the animator is created.
                    animation.Compile();

                    SetAnimationDictionary_private(animationDictionary.Handle);
                    var animatorSet = animation.CreateAnimator();
                    if (GenerateUniqueID)
                    {
                        CreateUniqueID();
                        IrrFactory.SkipColladaRootNodeChildren = false;
                        BindAnimationToNode(animatorSet, false, colladaNodeUid);
                        IrrFactory.SkipColladaRootNodeChildren = true;
                    }
                    else
                    {
                        BindAnimationToNode(animatorSet, false, colladaNodeUid);
                    }
                    load = true;
                }
                else
                {
                    // Uses the baked package with the default package id, which is the id Bake
                    // writes.
                    IntPtr animator = ColladaDatabase.ConstructAnimatorPackacge(AnimationPackageFilename);
                    if (animator == IntPtr.Zero)
                    {
                        return;
                    }
                    if (GenerateUniqueID)
                    {
                        CreateUniqueID();
                        IrrFactory.SkipColladaRootNodeChildren = false;
                        BindAnimationToNode(animator, true, colladaNodeUid);
                        IrrFactory.SkipColladaRootNodeChildren = true;
                    }
                    else
                    {
                        BindAnimationToNode(animator, true, colladaNodeUid);
                    }
                    load = true;
                }
            }


            if (load)
            {
                // Settings are re-applied only after a successful bind, so they reach the newly
                // bound animation.
                Initialize();
            }

            // Reached when a bind succeeded or when there was nothing to bind, for example an
            // empty list, in which case listeners receive false.
            Loaded = load;
            OnLoaded?.Invoke(load);
        }

        private void ConvertToColladaRootNode()
        {
            // Borrows the scene of a dummy asset just to give this GameObject a collada root node;
            // the scene handle is released in the finally block even if binding throws.
            var sceneHandle = ColladaDatabase.ConstructScene("3d/Objects/Dummy.bdae", this.World);
            try
            {
                GameObject.BindToExistingSceneNode(sceneHandle, true);
            }
            finally
            {
                ColladaDatabase.ReleaseScene(sceneHandle);
            }
        }

        void Initialize()
        {
            // Each self-assignment reads the current value and writes it back through the setter;
            // for Loop this pushes the managed cache into the native object, and the others
            // re-apply the native values to the new binding.
            CurrentClip = CurrentClip;
            TimeMS = TimeMS;
            Time = Time;
            Loop = Loop;
            TimeScale = TimeScale;
        }

        private void BindAnimationToNode(IntPtr animatorNode, bool isAnimPackage, string uid = null)
        {
            if (uid != null)
            {
                // Every '#' in the uid becomes '_' before it reaches native code.
                uid = uid.Replace("#", "_");
            }
            // Passes the GameObject's native handle, so the GameObject must implement
            // INativeReference.
            BindAnimationToNode_private(((INativeReference)GameObject).Self, animatorNode, isAnimPackage, uid);
        }

        // Method for baking
        private static string MakeRelativePath(string fromPath, string toPath)
        {
            // Both paths must be non-empty; Uri also requires them to be absolute, which the
            // callers ensure through GetAbsolutePath.
            if (string.IsNullOrEmpty(fromPath)) throw new ArgumentNullException("fromPath");
            if (string.IsNullOrEmpty(toPath)) throw new ArgumentNullException("toPath");

            Uri fromUri = new Uri(fromPath);
            Uri toUri = new Uri(toPath);

            // Paths with different schemes cannot be related, so the target is returned unchanged.
            if (fromUri.Scheme != toUri.Scheme) { return toPath; } // path can't be made relative.

            // For example, from C:/a/b/pkg.bdae to C:/a/c/x.bdae this gives ../c/x.bdae, with
            // percent-escapes such as %20 decoded back to characters.
            string relativePath = Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString());

            if (toUri.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase))
            {
                relativePath = relativePath.Replace(Ixtarex.Util.MorePath.AltDirectorySeparatorCharProperty(), Ixtarex.Util.MorePath.DirectorySeparatorCharProperty());
            }

            return relativePath;
        }
        #endregion

        void ICinematicPlayable.BeginPlay()
        {
            // Freezing the timescale hands control of time to Play, which sets it explicitly for
            // each cinematic frame.
            TimeScale = 0.0f;
        }

        void ICinematicPlayable.Play(float absoluteTime, float relativeTime)
        {
            // Ensures a culler exists while the cinematic drives this animation, if culling is
            // enabled and none is present yet.
            if ((animCullerComp == null) && 
                AnimationCullerComponent.AnimationCullerEnabled &&
                GameObject.GetComponent<AnimationCullerComponent>() == null)
            {
                animCullerComp = this.GameObject.AddComponent<AnimationCullerComponent>();
            }

            // Cinematic time arrives in seconds and is converted to milliseconds; for example 1.5
            // becomes 1500.
            TimeMS = relativeTime * 1000;          
        }

        void ICinematicPlayable.EndPlay()
        {
            // Removes only the culler this component added.
            if (animCullerComp != null)
            {
                this.GameObject.RemoveComponent(animCullerComp);
                animCullerComp = null;
            }
        }

        protected override void ConstructNative()
        {
            // Creates the native binder and stores its handle as Self, which every native call in
            // this class passes as its first argument.
            InitSelf(AnimationBinderComponent_Construct(), true);
        }

        #endregion
    }
}
