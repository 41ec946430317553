/*
 * Loads a movie file through a native engine object and copies its character table into managed
 * definition objects. The constructor creates the native handle and loads the file between
 * MenuManager.BeginLoading and EndLoading. It then pulls the frame rate, characters, per-frame
 * playlists, filters, frame labels, symbol names and import URLs across the P/Invoke boundary into
 * the definitions and symbolMapping dictionaries. Every wrapper method reaches the native object
 * through INativeReference.Self, which throws once the handle has been cleared. Explicit disposal
 * raises Disposing first, which disposes every definition, unloads and unregisters the file, and
 * only then is the native object destroyed.
 */
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.Engine.Math;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Logs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;
using Ixtarex.OnlinePlatform;
using Ixtarex.Sequences;
using Object = System.Object;
using Ixtarex.Templates;
using NULL = System.IntPtr;
using TFILE = System.UInt64;
using TIME = System.UInt64;
using ASYNC_ID = System.UInt64;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Owns one native object created in ConstructNative; with the default autoDestroy of true,
    /// CloseHandle destroys it during Dispose.
    /// </summary>
    public class SWFFile : IDisposable, INativeReference
    {
        /// <summary>
        /// Kept as passed to the constructor rather than the full path, because import URLs are
        /// resolved against its directory in GetSWFDataFromNative.
        /// </summary>
        public string filename;

        /// <summary>
        /// Character id to definition, filled once while loading and set to null by the Disposing
        /// handler, so lookups must not run after disposal.
        /// </summary>
        public Dictionary<int, CharacterDefinition> definitions;

        /// <summary>
        /// Character id to exported symbol name; ids with no exported name have no entry.
        /// </summary>
        public Dictionary<int, string> symbolMapping;

        /// Read-only duration of a single frame
        public TimeSpan FrameTime { get; private set;  } = DefaultFrameTime;

        /// <summary>
        /// Used until GetSWFDataFromNative replaces FrameTime from the file's frame rate; 33 ms is
        /// the integer result of 1000 / 30.
        /// </summary>
        public static TimeSpan DefaultFrameTime { get; private set;  } = (new TimeSpan(0, 0, 0, 0, 33));
    

        #region Native API




        /// <summary>
        /// Every native entry point except SWFFile_Construct takes the handle as its first argument
        /// and uses the cdecl convention.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_Destruct(NULL self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern NULL SWFFile_Construct();

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_load(NULL self, string fname);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_Unload(NULL self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SWFFile_GetFPS(NULL self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SWFFile_getCharactersCount(NULL self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_getCharacterIds(NULL self, NULL ids);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_getCharacterTypes(NULL self, NULL types);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SWFFile_getFrameCount(NULL self, Int32 id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SWFFile_getPlaylistEventCount(NULL self, Int32 id, Int32 frame);

        /// <summary>
        /// UnmanagedType.U1 reads the native boolean as a single byte.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SWFFile_getPlaylistEvent(NULL self, Int32 id, Int32 frame, Int32 eventNo, NULL swf);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SWFFile_GetFilter(NULL self, Int32 id, Int32 frame, Int32 eventNo, Int32 filterIndex, NULL data);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SWFFile_getFrameLabelCount(NULL self, Int32 id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_getFrameLabel(NULL self, Int32 id, Int32 frame, NULL label);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SWFFile_GetEditTextDefinition(NULL self, Int32 id, NULL data);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr SWFFile_GetBitmapTexture(NULL self, Int32 id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SWFFile_getSymbolCount(NULL self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_getSymbols(NULL self, NULL s);

        /// <summary>
        /// The native side writes the symbol name into the StringBuilder; length is passed as the
        /// buffer's capacity.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_getSymbol(NULL self, Int32 id, [MarshalAs(UnmanagedType.LPStr)] StringBuilder symb, Int32 length);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SWFFile_getImportURLCount(NULL self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SWFFile_getImportURL(NULL self, Int32 index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder url, Int32 length);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float SWFFile_GetCameraDistance(NULL self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_BeginRender(NULL self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_EndRender(NULL self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_BeginPreRender(NULL self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_EndPreRender(NULL self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_ResetGlyphTextureCaches(NULL self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_RenderShape(NULL self, RenderShapeData data);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SWFFile_HitTest(NULL self, NULL data);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SWFFile_GetBound(NULL self, Int32 id, NULL bound);

        #endregion


        #region Accessors

        /// <summary>
        /// Resolved from GameApplication on every access rather than cached.
        /// </summary>
        MenuManager MenuManager { get { return GameApplication.Instance.GetSystem<MenuManager>(); } }


        #endregion


        #region Constructor and events

        /// <summary>
        /// The order matters: the native object must exist before load, and the file must be loaded
        /// before GetSWFDataFromNative queries it.
        /// </summary>
        public SWFFile(string file)
        {
            // Create the native object
            ConstructNative();


            // Populate the C# objects
            this.filename = file;
            // Brackets the native load so the menu system is in its loading state while the file
            // is read.
            MenuManager.BeginLoading();


            // Load the file
            load(GlfStream.GetFullPath(file));           
            MenuManager.EndLoading();

            // Look for references to external files
            GetSWFDataFromNative();

            // Register a trigger for the Dispose events
            Disposing += SWFFile_Disposing;
        }

        /// When the file is destroyed, all the CharacterDefinitions must be destroyed as well
        private void SWFFile_Disposing()
        {
            // The cleanup runs as a delegate through the application's Context.Send, with null as
            // its state argument.
            GameApplication.Instance.Context.Send((x) =>
            {
                // Done here to make sure all the definitions are destroyed before the file is destroyed
                foreach (var d in definitions.Values)
                    d.Dispose();

                // Destroy the file
                Unload();
                // Definitions are disposed and the file is unloaded before it is removed from
                // FlashEngine's registry.
                FlashEngine.Instance.UnregisterFile(this);
                // Clearing both dictionaries makes GetDefinition unusable afterwards.
                definitions = null;
                symbolMapping = null;

            }, null);
        }

        /// Pre-renders all glyphs of the given root
        internal bool PreRender(DisplayObject root)
        {
            // Begin mass prerendering
            bool allOk = true;
            // Every PreRender call on the root happens between BeginPreRender and EndPreRender,
            // including the retry.
            BeginPreRender();

            // On the first failure the glyph texture caches are cleared to make room, and the
            // whole tree is prerendered once more.
            if (!root.PreRender())
            {
                // Clear the bank of glyphs
                ResetGlyphTextureCaches();

                // Try again
                if (!root.PreRender())
                {
                    // A second failure is only reported through the return value; no exception is
                    // thrown.
                    allOk = false;
                }
            }

            // End mass prerendering
            EndPreRender();

            // True if either the first attempt or the retry succeeded.
            return allOk;
        }

        /// <summary>
        /// Builds every managed definition from the loaded native file and then loads its
        /// dependencies; the constructor calls it once, after load.
        /// </summary>
        void GetSWFDataFromNative()
        {
            // Integer division: 24 fps gives 1000 / 24 = 41 ms, and 30 fps gives 33 ms. A frame
            // rate of 0 throws DivideByZeroException.
            this.FrameTime = TimeSpan.FromMilliseconds(1000 / GetFPS());

            // Get the definitions of the characters from the native object
            this.definitions = new Dictionary<int, CharacterDefinition>();
            var charsCount = getCharactersCount();

            // Sized charsCount + 1, and the loop below visits all charsCount + 1 slots. Because
            // the length is at least 1 for a non-negative count, the fixed pointer is never taken
            // on an empty array.
            var ids = new int[charsCount + 1];
            // fixed pins the array so the native side can write the ids straight into it for the
            // length of the call.
            unsafe { fixed (int* ptr = ids) getCharacterIds(new NULL(ptr)); }

            PlaylistData.CharacterDefType[] types = new PlaylistData.CharacterDefType[charsCount + 1];
            unsafe { fixed (PlaylistData.CharacterDefType* ptr = types) getCharacterTypes(new NULL(ptr)); }

            // Four unmanaged scratch buffers, each one struct in size, are reused for every native
            // read in the loop and freed after it.
            NULL playlistDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PlaylistData)));
            NULL editTextDefPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(EditTextDefinitionData)));
            NULL frameLabelPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FrameLabel)));
            NULL filterDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FilterData)));


            for (int i = 0; i < ids.Length; i++)
            {
                var key = ids[i];
                // A slot whose type matches no case adds no definition.
                switch (types[i])
                {
                    case PlaylistData.CharacterDefType.ANIM_DEF:
                        {
                            // Get the playlist with the number of frames
                            var frameCount = getFrameCount(key);
                            // Jagged array: one PlaylistData array per frame, sized by that
                            // frame's event count.
                            var playlist = new PlaylistData[frameCount][];
                            var filters = new List<Filter>();
                            foreach (var frame in Enumerable.Range(0, frameCount))
                            {
                                // Get the playlist for the current frame
                                var eventCount = getPlaylistEventCount(key, frame);
                                playlist[frame] = new PlaylistData[eventCount];
                                foreach (var playlistEventNo in Enumerable.Range(0, eventCount))
                                {
                                    // When getPlaylistEvent returns false, the event becomes
                                    // default(PlaylistData) instead of the buffer's contents.
                                    var pd = (getPlaylistEvent(key, frame, playlistEventNo, (NULL)playlistDataPtr)) ? (PlaylistData)Marshal.PtrToStructure((IntPtr)playlistDataPtr, typeof(PlaylistData)) : default(PlaylistData);

                                    // Get filters
                                    if (pd.filterCount > 0)
                                    {
                                        // filterIndex is the event's offset into the clip-wide
                                        // filters list. For example, an event with 2 filters takes
                                        // indices 0 and 1, and a following event with 3 filters
                                        // gets filterIndex 2 and uses indices 2 to 4.
                                        pd.filterIndex = filters.Count;
                                        for (int j = 0; j < pd.filterCount; j++)
                                        {
                                            // Save filter
                                            GetFilter(key, frame, playlistEventNo, j, filterDataPtr);
                                            // The shared filter buffer is read after each
                                            // GetFilter call and converted through Filter.Create
                                            // before the next call overwrites it.
                                            var d = (FilterData)Marshal.PtrToStructure((IntPtr)filterDataPtr, typeof(FilterData));
                                            var filter = Filter.Create(d);
                                            filters.Add(filter);
                                        }
                                    }

                                    // Stored after filterIndex is assigned, so the saved event
                                    // carries its offset.
                                    playlist[frame][playlistEventNo] = pd;
                                }
                            }

                            // Frame labels
                            var nlabels = getFrameLabelCount(key);
                            // Labels are read in native order into this array, then replaced by a
                            // copy sorted by frame.
                            var labels = new FrameLabel[nlabels];
                            foreach (var labelNo in Enumerable.Range(0, nlabels))
                            {
                                // labelNo is passed as the native index argument, and the buffer
                                // is copied out before the next call reuses it.
                                getFrameLabel(key, labelNo, (NULL)frameLabelPtr);
                                labels[labelNo] = (FrameLabel)Marshal.PtrToStructure((IntPtr)frameLabelPtr, typeof(FrameLabel));
                            }

                            var sortedLabels = new List<FrameLabel>(labels);
                            // The sort uses FrameLabelSorter, so labels end up in ascending frame
                            // order.
                            sortedLabels.Sort(FrameLabelSorter);
                            labels = sortedLabels.ToArray();

                            // Add it to definitions
                            var characterDef = new MovieClipDefinition(
                                this, key,
                                playlist,
                                labels,
                                filters.ToArray());
                            // Dictionary.Add throws ArgumentException if the same id appears
                            // twice.
                            definitions.Add(key, characterDef);
                            break;
                        }
                    case PlaylistData.CharacterDefType.SHAPE_DEF:
                        {
                            var characterDef = new ShapeCharacterDefinition(this, key);
                            definitions.Add(key, characterDef);
                            break;
                        }
                    case PlaylistData.CharacterDefType.EDIT_TEXT_DEF:
                        {
                            GetEditTextDefinition(key, editTextDefPtr);
                            var data = (EditTextDefinitionData)Marshal.PtrToStructure((IntPtr)editTextDefPtr, typeof(EditTextDefinitionData));
                            var characterDef = new EditTextDefinition(this, data, key);
                            definitions.Add(key, characterDef);
                            break;
                        }
                    case PlaylistData.CharacterDefType.BUTTON_DEF:
                        {
                            var characterDef = new ButtonDefinition(this, key);
                            definitions.Add(key, characterDef);
                            break;
                        }
                    case PlaylistData.CharacterDefType.BITMAP_DEF:
                        {
                            var characterDef = new BitmapDefinition(this, key);
                            definitions.Add(key, characterDef);
                            break;
                        }
                }
            }

            Marshal.FreeHGlobal(playlistDataPtr);
            Marshal.FreeHGlobal(editTextDefPtr);
            Marshal.FreeHGlobal(frameLabelPtr);
            Marshal.FreeHGlobal(filterDataPtr);

            // Get character mappings
            this.symbolMapping = new Dictionary<int, string>();
            // The array is sized from the native symbol count and then filled by getSymbols.
            var symbolIds = new int[getSymbolCount()];
            // Taking &symbolIds[0] on an empty array would throw IndexOutOfRangeException, so the
            // fill is skipped when there are no symbols.
            if (symbolIds.Length != 0)
            {
                unsafe { fixed (int* ptr = &symbolIds[0]) getSymbols(new NULL(ptr)); }
            }

            // One 255-character buffer is shared by the symbol-name loop and the import-URL loop
            // below.
            var symb = new StringBuilder(255);
            foreach (var id in symbolIds)
            {
                getSymbol(id, symb, symb.Capacity);
                symbolMapping[id] = symb.ToString();

                // For movie clips, the symbol name is looked up as a type name in each component
                // assembly in turn. The first match is kept, and Type.GetType is the last resort;
                // ClassType stays null if nothing matches.
                var codeMC = GetDefinition(id) as MovieClipDefinition;
                if (codeMC != null)
                {
                    foreach (var assembly in ComponentAssemblies.Assemblies)
                    {
                        // Each iteration overwrites ClassType, so the break on a non-null result
                        // is what keeps the first match.
                        codeMC.ClassType = assembly.GetType(symb.ToString());
                        if (codeMC.ClassType != null)
                            break;
                    }

                    if (codeMC.ClassType == null)
                        codeMC.ClassType = Type.GetType(symb.ToString());
                }
            }


            // Get external file references
            {
                var importCount = getImportURLCount();
                for (int i = 0; i < importCount; i++)
                {
                    getImportURL(i, symb, symb.Capacity);

                    // For example, filename "ui/menu.swf" with URL "common.swf" gives
                    // "ui/common.swf". A filename with no directory gives "/common.swf", because
                    // GetDirectoryName returns an empty string.
                    string depPath = Path.GetDirectoryName(filename) + "/" + symb.ToString();
                    // Called for its effect on FlashEngine; the returned value is not used.
                    FlashEngine.Instance.GetFile(depPath);
                }
            }
        }

        /// <summary>
        /// Negative when a comes first: labels at frames 10 and 4 give 6, so the frame-4 label
        /// sorts first.
        /// </summary>
        private int FrameLabelSorter(FrameLabel a, FrameLabel b)
        {
            return a.frame - b.frame;
        }

        #endregion


        #region Public methods


        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public CharacterDefinition GetDefinition(Int32 characterID)
        {
            CharacterDefinition definition = null;
            definitions.TryGetValue(characterID, out definition);
            return definition;
        }


        /// <summary>
        /// Forwards straight to the native RenderShape through the handle.
        /// </summary>
        public void Render(RenderShapeData data)
        {
            RenderShape(data);
        }


        #endregion








        #region Binding layer INativeReference


        /// <summary>
        /// Every wrapper goes through this getter, so any native call after CloseHandle throws
        /// ObjectDisposedException instead of passing a zero handle.
        /// </summary>
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get {
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException($"Object {GetType().Name} is disposed.");                
                return self;
            }
        }
        /// <summary>
        /// Makes Dispose2 run its body only once, however many times Dispose is called.
        /// </summary>
        bool disposed = false;
        protected event Action Disposing;
        /// <summary>
        /// Zero means either not yet constructed or already destroyed by CloseHandle.
        /// </summary>
        [TemplateIgnore(true)] NULL self = IntPtr.Zero;
        /// <summary>
        /// When false, the native object is not destroyed by this wrapper.
        /// </summary>
        bool autoDestroy = true;

        /// <summary>
        /// Stores the handle; with autoDestroy false it also suppresses the finalizer, so the
        /// disposal warning is not printed.
        /// </summary>
        protected void InitSelf(NULL _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                System.GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Destroys the native object only when a handle exists and this wrapper owns it, then
        /// zeroes the handle so Self throws afterwards.
        /// </summary>
        void CloseHandle()
        {
            if (self != NULL.Zero && autoDestroy)
            {
                SWFFile_Destruct(self);
                self = NULL.Zero;
            }
        }

        /// <summary>
        /// Suppressing finalization after disposal prevents the finalizer's warning.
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
        /// <summary>
        /// Disposing is raised only when disposing is true, which is the path taken by Dispose;
        /// CloseHandle runs in either case.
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
        /// Only prints a warning; it does not call Dispose2 or CloseHandle.
        /// </summary>
        ~SWFFile()
        {
            Console.WriteLine("WARNING: Object of type SWFFile was not disposed");
        }
        #endregion

        #region Constructor and destructor

        /// <summary>
        /// Virtual, so a subclass can supply a different native object; the base version takes
        /// ownership with autoDestroy true.
        /// </summary>
        protected virtual void ConstructNative()
        {
            InitSelf(SWFFile_Construct());
        }
        #endregion
        #region Public methods methods

        /// <summary>
        /// Loads the file into the native object; the constructor passes the full path from
        /// GlfStream.GetFullPath.
        /// </summary>
        public void load(string fname)
        {
            SWFFile_load(((INativeReference)this).Self,fname);
        }

        /// <summary>
        /// The Disposing handler calls this after all definitions have been disposed.
        /// </summary>
        public void Unload()
        {
            SWFFile_Unload(((INativeReference)this).Self);
        }

        public Int32 GetFPS()
        {
            return SWFFile_GetFPS(((INativeReference)this).Self);
        }

        public Int32 getCharactersCount()
        {
            return SWFFile_getCharactersCount(((INativeReference)this).Self);
        }

        /// <summary>
        /// The native side writes into the caller's buffer; GetSWFDataFromNative passes a pinned
        /// array of charsCount + 1 ints.
        /// </summary>
        public void getCharacterIds(IntPtr ids)
        {
            SWFFile_getCharacterIds(((INativeReference)this).Self,ids);
        }

        public void getCharacterTypes(IntPtr types)
        {
            SWFFile_getCharacterTypes(((INativeReference)this).Self,types);
        }

        public Int32 getFrameCount(Int32 id)
        {
            return SWFFile_getFrameCount(((INativeReference)this).Self,id);
        }

        public Int32 getPlaylistEventCount(Int32 id, Int32 frame)
        {
            return SWFFile_getPlaylistEventCount(((INativeReference)this).Self,id,frame);
        }

        /// <summary>
        /// Fills the caller's buffer with one playlist event and returns whether it succeeded.
        /// </summary>
        public bool getPlaylistEvent(Int32 id, Int32 frame, Int32 eventNo, IntPtr swf)
        {
            return SWFFile_getPlaylistEvent(((INativeReference)this).Self,id,frame,eventNo,swf);
        }

        public bool GetFilter(Int32 id, Int32 frame, Int32 eventNo, Int32 filterIndex, IntPtr data)
        {
            return SWFFile_GetFilter(((INativeReference)this).Self,id,frame,eventNo,filterIndex,data);
        }

        public Int32 getFrameLabelCount(Int32 id)
        {
            return SWFFile_getFrameLabelCount(((INativeReference)this).Self,id);
        }

        public void getFrameLabel(Int32 id, Int32 frame, IntPtr label)
        {
            SWFFile_getFrameLabel(((INativeReference)this).Self,id,frame,label);
        }

        public bool GetEditTextDefinition(Int32 id, IntPtr data)
        {
            return SWFFile_GetEditTextDefinition(((INativeReference)this).Self,id,data);
        }

        /// <summary>
        /// Returns a raw native pointer for the bitmap character with this id.
        /// </summary>
        public IntPtr GetBitmapTexture(Int32 id)
        {
            return SWFFile_GetBitmapTexture(((INativeReference)this).Self,id);
        }

        public Int32 getSymbolCount()
        {
            return SWFFile_getSymbolCount(((INativeReference)this).Self);
        }

        public void getSymbols(IntPtr s)
        {
            SWFFile_getSymbols(((INativeReference)this).Self,s);
        }

        /// <summary>
        /// The MarshalAs attribute here does not affect the call; marshalling follows the extern
        /// declaration.
        /// </summary>
        public void getSymbol(Int32 id, [MarshalAs(UnmanagedType.LPStr)]StringBuilder symb, Int32 length)
        {
            SWFFile_getSymbol(((INativeReference)this).Self,id,symb,length);
        }

        public Int32 getImportURLCount()
        {
            return SWFFile_getImportURLCount(((INativeReference)this).Self);
        }

        public bool getImportURL(Int32 index, [MarshalAs(UnmanagedType.LPStr)]StringBuilder url, Int32 length)
        {
            return SWFFile_getImportURL(((INativeReference)this).Self,index,url,length);
        }

        public float GetCameraDistance()
        {
            return SWFFile_GetCameraDistance(((INativeReference)this).Self);
        }

        public void BeginRender()
        {
            SWFFile_BeginRender(((INativeReference)this).Self);
        }

        public void EndRender()
        {
            SWFFile_EndRender(((INativeReference)this).Self);
        }

        /// <summary>
        /// PreRender pairs this with EndPreRender around all of its prerender attempts.
        /// </summary>
        public void BeginPreRender()
        {
            SWFFile_BeginPreRender(((INativeReference)this).Self);
        }

        public void EndPreRender()
        {
            SWFFile_EndPreRender(((INativeReference)this).Self);
        }

        /// <summary>
        /// PreRender calls this between its first and second attempts.
        /// </summary>
        public void ResetGlyphTextureCaches()
        {
            SWFFile_ResetGlyphTextureCaches(((INativeReference)this).Self);
        }

        /// <summary>
        /// Passes the RenderShapeData value to the native renderer along with the handle.
        /// </summary>
        public void RenderShape(RenderShapeData data)
        {
            SWFFile_RenderShape(((INativeReference)this).Self,data);
        }

        /// <summary>
        /// The data pointer must reference a buffer prepared by the caller; the result is the
        /// native boolean, read as one byte.
        /// </summary>
        public bool HitTest(IntPtr data)
        {
            return SWFFile_HitTest(((INativeReference)this).Self,data);
        }

        public void GetBound(Int32 id, IntPtr bound)
        {
            // Writes the bounds of the character with this id into the caller's buffer.
            SWFFile_GetBound(((INativeReference)this).Self,id,bound);
        }

        #endregion

    }

}
