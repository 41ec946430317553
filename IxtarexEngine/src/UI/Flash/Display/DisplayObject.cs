/*
 * Defines the abstract base of every node in the display list. Each node keeps a local transform
 * as scale, rotation, translation and an optional pivot, rebuilds it lazily into a matrix, and
 * chains world-matrix caches to its parent through version numbers. Setters only raise dirty
 * flags, and the getters for Matrix, LocalBounds, WorldBounds and the world cache recompute on
 * demand. Static type maps let templates rebuild object trees from files by short type name.
 * Display turns a node into queued callbacks that DisplayRender later replays, and hit tests,
 * capture-and-bubble events and stage attachment also walk the Parent chain.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// Every instance registers itself with FlashEngine.Instance while it is being built. The
    /// constructor also records, once per runtime type, whether Advance is overridden.
    /// </summary>
    [FastAccess]
    public abstract class DisplayObject : EventDispatcher, ITemplatable
    {
       
        #region Templates

        #region ITemplatable
        /// <summary>
        /// Every instance of one runtime type shares a single default template, which
        /// GetDefaultTemplate builds once.
        /// </summary>
        [TemplateIgnore(true), Browsable(false)]
        TObject ITemplatable.DefaultTemplate => GetDefaultTemplate();

        /// <summary>
        /// This is a read-only public view of the explicitly implemented Template. It can only be
        /// assigned through the ITemplatable interface.
        /// </summary>
        [Browsable(false)]
        public TObject Template
        {
            get
            {
                return ((ITemplatable)this).Template;
            }
        }

        [TemplateIgnore(true), Browsable(false)]
        TObject ITemplatable.Template { get; set; }

        [TemplateIgnore(true), Browsable(false)]
        ITemplateConverter ITemplatable.TemplateConverter { get; set; }

        [TemplateIgnore(true), Browsable(false)]
        string ITemplatable.TemplateLayer { get; set; }
        #endregion

        #region flags

        /// <summary>
        /// CanSave is the only flag, with the value 2. It is stored in a single byte.
        /// </summary>
        [Flags]
        public enum FlagsType : byte
        {
            CanSave = 1 << 1,
        }

        /// <summary>
        /// Clearing works on the byte values. For example, with flags = 2, clearing CanSave gives 2
        /// &amp; ~2 = 0. Setting a flag that is already set, or clearing one that is already clear,
        /// leaves flags unchanged.
        /// </summary>
        public void SetFlag(FlagsType flag, bool value)
        {
            if (value)
                flags |= flag;
            else
                flags = (FlagsType)(((byte)flags) & ~((byte)flag));
        }

        /// <summary>
        /// If flag combines several bits, this returns true as soon as any one of them is set.
        /// </summary>
        public bool GetFlag(FlagsType flag)
        {
            return (flags & flag) != 0;
        }

        /// <summary>
        /// New objects start with CanSave set, so they are saved unless the caller clears it.
        /// </summary>
        FlagsType flags = FlagsType.CanSave;

        /// <summary>
        /// GetTemplateChildren leaves out any child whose CanSave is false, so that child is not
        /// listed as a template child.
        /// </summary>
        [TemplateIgnore(true), Browsable(false)]
        public bool CanSave
        {
            get { return GetFlag(FlagsType.CanSave); }
            set { SetFlag(FlagsType.CanSave, value); }
        }
        #endregion

        #region overrides

		/// <summary>
		/// The set is created on the first override and reset to null when its last entry is
		/// removed. A null value therefore means there are no overrides.
		/// </summary>
		HashSet<TName> overrides;

		/// <summary>
		/// Adding a name that is already present changes nothing. Removing a name when no set
		/// exists does nothing.
		/// </summary>
		public void SetTemplateOverride(TName name, bool value)
		{
		    if (value)
		    {
		        if (overrides == null)
		            overrides = new HashSet<TName>();

                overrides.Add(name);
            }
		    else
		    {
		        if (overrides != null)
		        {
		            overrides.Remove(name);

		            if (overrides.Count == 0)
		                overrides = null;
                }
            }
		}

		/// <summary>
		/// Returns false without a lookup when no set exists.
		/// </summary>
		public bool GetTemplateOverride(TName name)
		{
			if (overrides == null || overrides.Count == 0)
                return false;

            return overrides.Contains(name);
		}

		/// <summary>
		/// Returns the live set itself, not a copy. Changing overrides through SetTemplateOverride
		/// while a caller enumerates the result makes the HashSet enumerator throw.
		/// </summary>
		public IEnumerable<TName> GetTemplateOverrides()
		{
			return overrides ?? Enumerable.Empty<TName>();
		}

		#endregion

		#region ITemplatable hierarchy

		/// <summary>
		/// Only containers report children, and only those that have a non-empty Name and CanSave.
		/// A child with an empty name therefore never appears as a template child. A non-container
		/// yields an empty sequence.
		/// </summary>
		IEnumerable<string> ITemplatable.GetTemplateChildren()
        {
            DisplayObjectContainer container = this as DisplayObjectContainer;

            if (container != null)
            {
                foreach (DisplayObject child in container.Children)
                {
                    if (!string.IsNullOrEmpty(child.Name) && child.CanSave)
                        yield return child.Name;
                }                
            }

            yield break;
        }

        /// <summary>
        /// Looks the child up by name through the container. A non-container always returns null.
        /// </summary>
        ITemplatable ITemplatable.GetTemplateChild(string name)
        {
            DisplayObjectContainer container = this as DisplayObjectContainer;

            if (container != null)
            {
                return container.GetChildByName(name);
            }

            return null;
        }

        /// <summary>
        /// A root object with no parent returns null here.
        /// </summary>
        ITemplatable ITemplatable.GetTemplateParent()
        {
            return Parent;
        }
        
        void ITemplatable.SetTemplateChild(string name, ITemplatable child)
        {

        }

        /// <summary>
        /// Maps each concrete runtime type to its default template. Entries are never removed.
        /// </summary>
        static Dictionary<Type, TObject> defaultTemplates = new Dictionary<Type, TObject>();

        /// <summary>
        /// The first call for a type creates the template from whichever instance asks first and
        /// caches it. Every later call for that type returns that same object, whichever instance
        /// asks.
        /// </summary>
        internal TObject GetDefaultTemplate()
        {
            TObject template;
            Type thisType = GetType();
            if (!defaultTemplates.TryGetValue(thisType, out template))
            {
                template = (TObject)TemplateActivator.CreateTemplate(this);
                defaultTemplates.Add(thisType, template);
            }
            return template;
        }
        #endregion

        /// <summary>
        /// Reads the file's default template and closes the reader before conversion starts. It
        /// then converts the template into a container, with UI value converters and a resolver
        /// that maps short type names to display types.
        /// </summary>
        public static DisplayObjectContainer CreateFromFile(string filename)
        {
            TObject tObject = null;

            using (TemplateReader reader = TemplateReader.FromFile(filename))
            {
                tObject = reader.ReadDefaultTemplate();
            }

            // Rescanning first lets the resolver find display types from assemblies that loaded
            // after the static constructor ran.
            MapTypes();
            TemplateContext tContext = new TemplateContext(true);
            tContext.AddConverter(new UITemplateConverter());
            tContext.AddTypeResolver(new DictionaryTemplateTypeResolver(mapping));

            DisplayObjectContainer o = tObject.ToObject<DisplayObjectContainer>(tContext);

            o.UnbindTemplate();

            return o;
        }

        /// <summary>
        /// If T carries a UIAssetAttribute, the object is loaded from that file and the arguments
        /// are ignored. A file whose root is not a T makes the cast throw InvalidCastException. On
        /// the activator path, a result that is not a T comes back as null instead.
        /// </summary>
        public static T Create<T>(params object[] arguments) where T : DisplayObjectContainer
        {
            var atts = typeof(T).GetCustomAttribute(typeof(UIAssetAttribute)) as UIAssetAttribute;

            if (atts != null)
            {
                return (T)CreateFromFile(atts.Filename);
            }

            var res = SuperActivator.CreateInstance(typeof(T), arguments);

            return res as T;
        }

        /// <summary>
        /// Works like Create&lt;T&gt;, except that both paths return null through the as-cast when
        /// the result is not a DisplayObjectContainer.
        /// </summary>
        public static DisplayObjectContainer Create(Type type, params object[] arguments)
        {
            var atts = type.GetCustomAttribute(typeof(UIAssetAttribute)) as UIAssetAttribute;

            if (atts != null)
            {
                return CreateFromFile(atts.Filename);
            }

            var res = SuperActivator.CreateInstance(type, arguments);

            return res as DisplayObjectContainer;
        }

        /// <summary>
        /// Maps a simple type name, without its namespace, to a display type. When two types share
        /// a name, the first one registered keeps the entry.
        /// </summary>
        private static Dictionary<string, Type> mapping = new Dictionary<string, Type>();

        /// <summary>
        /// The display type of that short name, as templates name it, or null.
        /// </summary>
        internal static Type GetTypeByShortName(string name)
        {
            Type type;
            // A miss triggers a scan of any assemblies not yet mapped, followed by one retry. An
            // unknown name still returns null after that scan.
            if (!mapping.TryGetValue(name, out type))
            {
                MapTypes();
                mapping.TryGetValue(name, out type);
            }
            return type;
        }

        /// <summary>
        /// Maps whatever component assemblies are available the first time DisplayObject is used.
        /// </summary>
        static DisplayObject()
        {
            MapTypes();
        }

        /// <summary>
        /// Records the assemblies already scanned, so each one is walked only once however often
        /// MapTypes runs.
        /// </summary>
        private static HashSet<System.Reflection.Assembly> mappedAssemblies = new HashSet<System.Reflection.Assembly>();

        /// <summary>
        /// Maps the display types of the assemblies loaded since the last call (the screens' assembly
        /// may load after the first display object is made).
        /// </summary>
        private static void MapTypes()
        {
            foreach (var asm in ComponentAssemblies.Assemblies)
            {
                // HashSet.Add returns false for an assembly that is already recorded, so that
                // assembly is skipped.
                if (!mappedAssemblies.Add(asm))
                    continue;
                foreach (var t in asm.GetTypes())
                {
                    // Any type assignable to DisplayObject is mapped, including abstract types and
                    // DisplayObject itself.
                    if (typeof(DisplayObject).IsAssignableFrom(t))
                    {
                        if (!mapping.ContainsKey(t.Name))
                            mapping.Add(t.Name, t);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// This is the size of the comparer's index arrays. A chain of more than 128 objects from a
        /// node up to its root would run past the arrays.
        /// </summary>
        private const int MaxDepth = 128;

        /// <summary>
        /// DisplayObjectOrderComparer reads this value at each level of the chain. It starts at -1.
        /// </summary>
        internal int cachedIndex = -1;

        #region Order comparer
        /// <summary>
        /// Orders two objects by their cachedIndex paths, read from the root downwards, and the
        /// first level that differs decides. For example, paths [0,2,1] and [0,3] give 2 - 3 &lt;
        /// 0, so x sorts first. An ancestor sorts before its descendants. The arrays are reused by
        /// every call, so each call overwrites the previous one's data.
        /// </summary>
        public class DisplayObjectOrderComparer : IComparer<DisplayObject>
        {
            int indicesCount1;
            int[] indices1;
            int indicesCount2;
            int[] indices2;

            public DisplayObjectOrderComparer()
            {
                indices1 = new int[MaxDepth];
                indices2 = new int[MaxDepth];
            }

            /// <summary>
            /// The same object compares equal without walking either chain.
            /// </summary>
            public int Compare(DisplayObject x, DisplayObject y)
            {
                if (x == y)
                    return 0;

                // Index 0 holds x's own cachedIndex, and the last filled slot holds the root's.
                indicesCount1 = 0;
                DisplayObject curParent = x;
                while (curParent != null)
                {
                    indices1[indicesCount1] = curParent.cachedIndex;
                    indicesCount1++;

                    curParent = curParent.Parent;
                }


                indicesCount2 = 0;
                curParent = y;
                while (curParent != null)
                {
                    indices2[indicesCount2] = curParent.cachedIndex;
                    indicesCount2++;
                    curParent = curParent.Parent;
                }

                // The walk starts at the root ends of both paths and moves toward the leaves.
                int i = indicesCount1 - 1;
                int j = indicesCount2 - 1;

                while (i >= 0 && j >= 0)
                {
                    // The raw difference is returned. Indices 5 and 3 give 2, so x sorts after y.
                    int cmp = indices1[i] - indices2[j];
                    if (cmp != 0)
                        return cmp;
                    i--; j--;
                }

                // x's path ran out first, so x is an ancestor of y. If both paths run out
                // together, two distinct objects with identical index paths also get -1.
                if (i == -1)
                    return -1;

                if (j == -1)
                    return 1;

                // The loop only exits with i or j at -1, so this line is not reached.
                throw new AssertException("This case should be covered by trivial.");
            }
        }

        #endregion

        #region MatrixCache
        /// <summary>
        /// Because this is a struct, fields of this type are changed in place, while
        /// AbsoluteMatrixCache and GetAbsoluteMatrixCache hand out copies. Assigning Matrix marks
        /// the cache clean and increases VersionID, which is how dependants notice a new value.
        /// Invalidate only marks the cache dirty.
        /// </summary>
        protected internal struct MatrixCache
        {
            Matrix matrix;
            public int VersionID { get; private set; }
            public bool IsDirty { get; private set; }

            /// <summary>
            /// The cache starts as identity, dirty, with VersionID -1, and the first assignment
            /// moves the version to 0.
            /// </summary>
            public static MatrixCache Default()
            {
                return new MatrixCache
                {
                    matrix = Matrix.Identity,
                    VersionID = -1,
                    IsDirty = true
                };
            }

            public Matrix Matrix
            {
                get
                {
                    return matrix;
                }
                set
                {
                    matrix = value;
                    IsDirty = false;
                    VersionID++;
                }
            }

            public void Invalidate()
            {
                IsDirty = true;
            }
        }

        /// <summary>
        /// worldMatrixCache holds the local matrix times the parent's world matrix.
        /// parentWorldMatrixCache keeps the parent cache seen at the last recompute, for version
        /// comparison. worldMatrixInverseCache holds the inverse of the world matrix, built only
        /// when it is needed.
        /// </summary>
        MatrixCache worldMatrixCache = MatrixCache.Default();
        MatrixCache parentWorldMatrixCache = MatrixCache.Default();
        MatrixCache worldMatrixInverseCache = MatrixCache.Default();

        /// <summary>
        /// Returns the cached value as it stands, without refreshing it, so it can be stale.
        /// </summary>
        protected internal MatrixCache AbsoluteMatrixCache
        {
            get
            {
                return worldMatrixCache;
            }
        }

        /// <summary>
        /// Refreshes the ancestors first by recursion up to the root. An object without a parent
        /// uses a Default cache in place of its parent's.
        /// </summary>
        protected internal MatrixCache GetAbsoluteMatrixCache()
        {
            var parentWorldMatrixCacheLocal = Parent != null ? 
                                                Parent.GetAbsoluteMatrixCache() : 
                                                MatrixCache.Default();

            // The world matrix is recomputed when it is dirty, when no parent snapshot has been
            // taken yet (VersionID -1), or when the parent's version differs from the stored
            // snapshot.
            if (worldMatrixCache.IsDirty || parentWorldMatrixCache.VersionID == -1 ||
                parentWorldMatrixCacheLocal.VersionID != parentWorldMatrixCache.VersionID)
            {
                parentWorldMatrixCache = parentWorldMatrixCacheLocal;
                worldMatrixCache.Matrix = Matrix * parentWorldMatrixCacheLocal.Matrix;
                // The inverse now describes an outdated world matrix, so it is marked dirty.
                worldMatrixInverseCache.Invalidate();
            }

            return worldMatrixCache;
        }

        /// <summary>
        /// Inverts whatever worldMatrixCache currently holds. Callers must refresh the world matrix
        /// first, as GlobalToLocal(Line3) does.
        /// </summary>
        Matrix AbsoluteMatrixInverseCache
        {
            get
            {
                if (worldMatrixInverseCache.IsDirty)
                {
                    worldMatrixInverseCache.Matrix = worldMatrixCache.Matrix.Inverse();
                }
                return worldMatrixInverseCache.Matrix;
            }
        }

        public Matrix GetAbsoluteMatrix()
        {
            return GetAbsoluteMatrixCache().Matrix;
        }
        #endregion

        #region ColorTransform
        /// <summary>
        /// Multiplies this object's color transform by each ancestor's in turn: self × parent ×
        /// grandparent, and so on up to the root.
        /// </summary>
        public ColorTransform GetAbsoluteColorTransform()
        {
            ColorTransform absColorTransform = ColorTransform.Identity;
            DisplayObject curParent = this;
            while (curParent != null)
            {
                absColorTransform *= curParent.colorTransform;
                curParent = curParent.Parent;
            }
            return absColorTransform;
        }
        #endregion

        #region Getters Local/Global

        /// <summary>
        /// If the target is this object, the local bounds are returned unchanged. Otherwise the
        /// bounds go to global space through this object's absolute matrix and then into the
        /// target's space through the inverse of the target's absolute matrix. A null target throws
        /// NullReferenceException.
        /// </summary>
        public Rectangle GetBounds(DisplayObject targetCoordinateSpace)
        {
            Rectangle localBounds = LocalBounds;

            if (targetCoordinateSpace == this)
            {
                return localBounds;
            }

            var globalRect = GetAbsoluteMatrix() * localBounds;

            return targetCoordinateSpace.GetAbsoluteMatrix().Inverse() * globalRect;
        }

        public Vector2 LocalToGlobal(Vector2 point)
        {
            return GetAbsoluteMatrix() * point;
        }

        public Vector3 LocalToGlobal(Vector3 pos)
        {
            return GetAbsoluteMatrix() * pos;
        }

        /// <summary>
        /// GetLocalPos reads worldMatrixCache and its inverse directly, so the cache is refreshed
        /// first. The intersection flag is dropped, so a ray that misses the plane gives (0,0).
        /// </summary>
        public Vector2 GlobalToLocal(Line3 ray)
        {
            GetAbsoluteMatrixCache();
            bool intersects;
            return GetLocalPos(matrix, ray, out intersects);
        }

        /// <summary>
        /// Computes a fresh inverse on each call instead of using worldMatrixInverseCache.
        /// </summary>
        public Vector2 GlobalToLocal(Vector2 point)
        {
            return GetAbsoluteMatrix().Inverse() * point;
        }

        public Vector3 GlobalToLocal(Vector3 pos)
        {
            return GetAbsoluteMatrix().Inverse() * pos;
        }

        public Rectangle LocalToGlobal(Rectangle rect)
        {
            return GetAbsoluteMatrix() * rect;
        }

        public Rectangle GlobalToLocal(Rectangle rect)
        {
            return GetAbsoluteMatrix().Inverse() * rect;
        }
        #endregion

        #region Getters Parents

        /// <summary>
        /// The stage itself is never a child of anything, and passing this object's own Stage
        /// returns true without walking the chain. The walk starts at Parent, so an object is not
        /// its own child. The walk also stops at the stage.
        /// </summary>
        public bool IsChildOf(DisplayObjectContainer container)
        {
            if (this == Stage)
                return false;

            if (container == Stage)
                return true;

            var curParent = Parent;

            while (curParent != null && curParent != Stage)
            {
                if (curParent == container)
                    return true;

                curParent = curParent.Parent;
            }

            return false;
        }

        /// <summary>
        /// A class matches only on its exact type, not on a subclass. An interface matches any
        /// parent that implements it. Reaching the stage ends the search with null.
        /// </summary>
        public DisplayObjectContainer GetParentOfType(Type type)
        {
            DisplayObjectContainer curParent = Parent;

            while (curParent != null)
            {
                if (curParent == Stage)
                    return null;

                Type curType = curParent.GetType();

                if (curType == type)
                    return curParent;

                if (type.IsInterface && curType.ImplementsInterface(type))
                    return curParent;

                curParent = curParent.Parent;
            }

            return null;
        }

        /// <summary>
        /// Unlike the Type overload, the is test here also matches subclasses of T.
        /// </summary>
        public T GetParentOfType<T>() where T : DisplayObjectContainer
        {
            DisplayObjectContainer curParent = Parent;

            while (curParent != null)
            {
                if (curParent == Stage)
                    return null;

                if (curParent is T)
                    return curParent as T;

                curParent = curParent.Parent;
            }

            return null;
        }
        #endregion

        #region Attributes

        /// <summary>
        /// Assigning the value it already has does nothing. A real change recomputes Advancing.
        /// </summary>
        bool needsAdvance;
	    public bool NeedsAdvance
	    {
	        get { return needsAdvance; }
	        set
	        {
                if (needsAdvance != value)
                {
                    needsAdvance = value;
                    UpdateAdvancing();
                }
            }
	    }

		/// <summary>
		/// Advancing is true only when Advance is overridden, the object is on a stage and
		/// NeedsAdvance is set. UpdateAdvancing keeps this value current.
		/// </summary>
		public bool Advancing { get; private set; }

		readonly internal bool ImplementsAdvance;

        internal bool AddedByPlaylist { get; set; }
	

        /// <summary>
        /// Caches the result of the reflection check once per runtime type, shared across threads.
        /// </summary>
        private static ConcurrentDictionary<Type, bool> implementsAdvanceCache = new ConcurrentDictionary<Type, bool>();

	    /// <summary>
	    /// This is true when the public Advance found on the type is declared below its base
	    /// definition. For example, a subclass that overrides Advance gives DeclaringType subclass
	    /// versus DisplayObject, so the result is true. A subclass without an override gives false.
	    /// </summary>
	    private static bool AddToImplementsAdvanceCache(Type type)
	    {
	        var methodInfo = type.GetMethod("Advance");
	        return methodInfo != null && methodInfo.GetBaseDefinition().DeclaringType != methodInfo.DeclaringType;
	    }

		public ClassType ClassType { get { return new ClassType(GetType()); } }

		private DisplayObjectContainer parent;

		/// <summary>
		/// The container of which we're a child.
		/// </summary>
		public DisplayObjectContainer Parent
		{
			get { return this.parent; }
			// Clears all three matrix caches, so the next refresh recomputes them against the new
			// parent.
			internal set
			{
				this.parentWorldMatrixCache.Invalidate();
				this.worldMatrixCache.Invalidate();
				this.worldMatrixInverseCache.Invalidate();
				this.parent = value;
			}
		}
		
		/// <summary>
		/// Position matrix.
		/// <para>Scale, Rotation and Position of the DisplayObject.</para>
		/// </summary>
		Matrix matrix = Matrix.Identity;

		/// <summary>
		/// Component setters raise this flag, and the Matrix getter rebuilds the local matrix from
		/// posParams when it finds the flag set.
		/// </summary>
		bool matrixIsDirty;

		/// <summary>
		/// The Pivot setters set this flag, and assigning Matrix directly clears it.
		/// </summary>
		bool hasPivot;
		
		[Browsable(false)]
		public Matrix Matrix
		{
			get
			{
				if (matrixIsDirty)
				{
					// Builds the local matrix from posParams, with rotation stored as Deg2Rad
					// produced it. When hasPivot is set, the matrix is wrapped between
					// translations by minus and plus the pivot. A pivot of (0,0) leaves the result
					// unchanged.
					matrix = new Matrix(posParams.Scale, posParams.Rotation, posParams.Translation);
					if (hasPivot)
					{
						var pivot3d = new Vector3(pivot.X, pivot.Y, 0);
						matrix = Matrix.TranslationMatrix(-pivot3d) * matrix * Matrix.TranslationMatrix(pivot3d);
					}
					matrixIsDirty = false;
				}
				return matrix;
			}
			set
			{
				// Decomposes the matrix into posParams, so later component edits start from this
				// value. The assigned matrix is returned as it is until something marks the matrix
				// dirty; after that it is rebuilt from the decomposed parts. The pivot field keeps
				// its value, so setting Pivot to that same value later does not switch the pivot
				// back on.
				value.ToParams(out posParams.Scale, out posParams.Rotation, out posParams.Translation);
				this.matrix = value;
				this.worldMatrixCache.Invalidate();
                this.hasPivot = false;
				this.InvalidateCache();
			}
		}

		PositionParams posParams = new PositionParams();

		/// <summary>
		/// A class, so the component setters can write single vector elements in place. Scale
		/// starts at (1,1,1).
		/// </summary>
		class PositionParams
		{
			public Vector3 Rotation;
			public Vector3 Translation;
			public Vector3 Scale = new Vector3(1f, 1f, 1f);
		}

		ColorTransform colorTransform = ColorTransform.Identity;

		[Category("Color Effect")]
		public ColorTransform ColorTransform
		{
			get { return colorTransform; }
			// InvalidateCache also runs up through every ancestor.
			set { colorTransform = value; InvalidateCache(); }
		}

		Stage stage;

		/// <summary>
		/// The parent Stage.
		/// </summary>
		public Stage Stage
		{
			get { return stage; }
			// SetStage is only called on a real change, so its detach branch always has a stage to
			// notify.
			internal set
			{
				if (value != stage)
				{
					SetStage(value);
				}
			}
		}

		public event EventHandler AddedToStage;
		public event EventHandler RemovedFromStage;


		/// <summary>
		/// Reserved.
		/// </summary>
		public int ID { get; internal set; }

		/// <summary>
		/// Special depth of the object in the display list.
		/// </summary>
		public int Depth { get; internal set; }

		/// <summary>
		/// Cliping depth value.
		/// </summary>
		public int ClipDepth { get; internal set; }

		/// <summary>
		/// The instance name of the object.
		/// <para>It can be null of Empty.</para>
		/// </summary>
		public string Name { get; set; }


		/// <summary>
		/// Alpha (Integrated in ColorTransform. Accessor for convenience).
		/// <para>Use to perform a simple effect on the Alpha part of the rendered DisplayObject.</para>
		/// </summary>
		[Category("Display")]
		public float Alpha
		{
			get { return colorTransform.Alpha; }
			// Writes into the colorTransform field directly, so GetAbsoluteColorTransform picks
			// the change up.
			set { colorTransform.Alpha = value; InvalidateCache(); }
		}

		/// <summary>
		/// Alpha resulting from rendering + relevant parent Alpha values.
		/// </summary>
		[Category("Display")]
		public float AbsoluteAlpha
		{
			get { return GetAbsoluteColorTransform().Alpha; }
		}

		/// <summary>
		/// Whether the DisplayObject is visible or not.
		/// </summary>

		bool visible;

		[Category("Display")]
		public bool Visible
		{
			get { return visible; }
			set
			{
				// Hiding or showing the object invalidates the bitmap and bounds caches up the
				// chain and marks both the local and the world matrix dirty.
				if (value != visible)
				{
					visible = value;
					this.InvalidateCache();
					this.matrixIsDirty = true;
					this.worldMatrixCache.Invalidate();
				}
			}
		}

		/// <summary>
		/// Visibility resulting from rendering + relevant parent Visibility values.
		/// </summary>
		[Category("Display")]
		public bool AbsoluteVisible
		{
			get { return GetAbsoluteVisible(); }
		}

		/// <summary>
		/// Width of the DisplayObject (integrated in its Matrix).
		/// </summary>
		[Browsable(false)]
		public virtual float Width
		{
			// Scale affects the width by its absolute value. The setter does nothing while Width
			// is 0, for example with empty bounds or ScaleX at 0. With bounds 50 wide and ScaleX
			// -2, setting Width to 25 gives ScaleX 25/50 = 0.5, which drops the flip.
			get { return LocalBounds.Width * System.Math.Abs(ScaleX); }
			set
			{
				if (Width > 0f)
					ScaleX = value / LocalBounds.Width;
			}
		}

		/// <summary>
		/// Height of the DisplayObject (integrated in its Matrix).
		/// </summary>
		[Browsable(false)]
		public virtual float Height
		{
			// Follows the same rules as Width, applied to the local bounds height and ScaleY.
			get { return LocalBounds.Height * System.Math.Abs(ScaleY); }
			set
			{
				if(Height > 0f)
					ScaleY = value / LocalBounds.Height;
			}
		}

		[Category("Size")]
		public Vector2 Size
		{
			get
			{
				return new Vector2(Width, Height);
			}
			// Width is set first, then Height, and each setter applies its own zero guard.
			set
			{
				Width = value.X;
				Height = value.Y;
			}
		}

		/// <summary>
		/// X component of the Matrix.
		/// </summary>
		[Browsable(false)]
		public float X
		{
			get { return posParams.Translation[0]; }
			// The same three steps follow every component setter below. They invalidate the bitmap
			// and bounds caches up the chain, mark the local matrix for rebuild, and mark the
			// world matrix dirty.
			set
			{
				posParams.Translation[0] = value;
				this.InvalidateCache();
				this.matrixIsDirty = true;
				this.worldMatrixCache.Invalidate();
			}
		}

		/// <summary>
		/// Y component of the Matrix.
		/// </summary>
		[Browsable(false)]
		public float Y
		{
			get { return posParams.Translation[1]; }
			set
			{
				posParams.Translation[1] = value;
				this.InvalidateCache();
				this.matrixIsDirty = true;
				this.worldMatrixCache.Invalidate();
			}
		}

		/// <summary>
		/// Z component of the Matrix.
		/// </summary>
		[Browsable(false)]
		public float Z
		{
			get { return posParams.Translation[2]; }
			set
			{
				posParams.Translation[2] = value;
				this.InvalidateCache();
				this.matrixIsDirty = true;
				this.worldMatrixCache.Invalidate();
			}
		}

		/// <summary>
		/// Scale value on the X axis (integrated in its Matrix).
		/// </summary>
		[Browsable(false)]
		public float ScaleX
		{
			get { return posParams.Scale[0]; }
			set
			{
				posParams.Scale[0] = value;
				this.InvalidateCache();
				this.matrixIsDirty = true;
				this.worldMatrixCache.Invalidate();
			}
		}

		/// <summary>
		/// Scale value on the Y axis (integrated in its Matrix).
		/// </summary>
		[Browsable(false)]
		public float ScaleY
		{
			get { return posParams.Scale[1]; }
			set
			{
				posParams.Scale[1] = value;
				this.InvalidateCache();
				this.matrixIsDirty = true;
				this.worldMatrixCache.Invalidate();
			}
		}

		/// <summary>
		/// Scale value on the Z axis (integrated in its Matrix).
		/// </summary>
		[Browsable(false)]
		public float ScaleZ
		{
			get { return posParams.Scale[2]; }
			set
			{
				posParams.Scale[2] = value;
				this.InvalidateCache();
				this.matrixIsDirty = true;
				this.worldMatrixCache.Invalidate();
			}
		}

		/// <summary>
		/// X Rotation value (degrees) (integrated in its Matrix).
		/// </summary>
		[Browsable(false)]
		public float RotationX
		{
			// The value is given in degrees and stored in posParams through Deg2Rad, then read
			// back through Rad2Deg.
			get { return Matrix.Rad2Deg(posParams.Rotation[0]); }
			set
			{
				posParams.Rotation[0] = Matrix.Deg2Rad(value);
				this.InvalidateCache();
				this.matrixIsDirty = true;
				this.worldMatrixCache.Invalidate();
			}
		}

		/// <summary>
		/// Y Rotation value (degrees) (integrated in its Matrix).
		/// </summary>
		[Browsable(false)]
		public float RotationY
		{
			get { return Matrix.Rad2Deg(posParams.Rotation[1]); }
			set
			{
				posParams.Rotation[1] = Matrix.Deg2Rad(value);
				this.InvalidateCache();
				this.matrixIsDirty = true;
				this.worldMatrixCache.Invalidate();
			}
		}

		/// <summary>
		/// Z Rotation value (degrees) (integrated in its Matrix).
		/// </summary>
		[Browsable(false)]
		public float RotationZ
		{
			get { return Matrix.Rad2Deg(posParams.Rotation[2]); }
			set
			{
				posParams.Rotation[2] = Matrix.Deg2Rad(value);
				this.InvalidateCache();
				this.matrixIsDirty = true;
				this.worldMatrixCache.Invalidate();
			}
		}

		/// <summary>
		/// Position of the DisplayObject (integrated in its Matrix).
		/// </summary>
		[Category("Transform")]
		public Vector3 Translation
		{
			get { return posParams.Translation; }
			set
			{
				posParams.Translation = value;
				this.InvalidateCache();
				this.matrixIsDirty = true;
				this.worldMatrixCache.Invalidate();
			}
		}

		/// <summary>
		/// Scale of the DisplayObject (integrated in its Matrix).
		/// </summary>
		[Category("Transform")]
		public Vector3 Scale
		{
			get { return posParams.Scale; }
			set
			{
				posParams.Scale = value;
				this.InvalidateCache();
				this.matrixIsDirty = true;
				this.worldMatrixCache.Invalidate();
			}
		}

		/// <summary>
		/// Rotation of the DisplayObject (integrated in its Matrix) (degrees).
		/// </summary>
		[Category("Transform")]
		public Vector3 Rotation
		{
			get { return Matrix.Rad2Deg(posParams.Rotation); }
			set
			{
				posParams.Rotation = Matrix.Deg2Rad(value);
				this.InvalidateCache();
				this.matrixIsDirty = true;
				this.worldMatrixCache.Invalidate();
			}
		}

		Vector2 pivot;

		[Category("Transform")]
		public Vector2 Pivot
		{
			get
			{
				return pivot;
			}
			// Only a change has an effect. The pivot is in local coordinates, and setting it
			// switches the pivot on.
			set
			{
				if (pivot != value)
				{
					this.InvalidateCache();
					pivot = value;
					hasPivot = true;
					this.matrixIsDirty = true;
					this.worldMatrixCache.Invalidate();
				}
			}
		}

		/// <summary>
		/// Gives the pivot as a fraction of the local bounds. With bounds X = 10 and Width = 100, a
		/// pivot X of 60 reads as 0.5, and setting 0.5 gives back 10 + 50 = 60. A bounds side of
		/// zero width or height makes the float division give Infinity or NaN.
		/// </summary>
		[Category("Transform")]
		public Vector2 NormalizedPivot
		{
			get
			{
				return new Vector2((pivot.X - LocalBounds.X) / LocalBounds.Width, (pivot.Y - LocalBounds.Y) / LocalBounds.Height);
			}
			set
			{
				var newPivot = new Vector2(LocalBounds.X + value.X * LocalBounds.Width,
                                          LocalBounds.Y + value.Y * LocalBounds.Height);
				if(pivot != newPivot)
				{
					this.InvalidateCache();
					pivot = newPivot;
					hasPivot = true;
					this.matrixIsDirty = true;
					this.worldMatrixCache.Invalidate();
				}
			}
		}

		[Category("AbsoluteTransform")]
		[Browsable(true)]
		public Vector3 AbsoluteTranslation
		{
			// Read from a freshly refreshed absolute matrix on each call.
			get
			{
				return GetAbsoluteMatrix().GetTranslation();
			}
		}

		[Category("AbsoluteTransform")]
		[Browsable(true)]
		public Vector3 AbsoluteScale
		{
			get
			{
				return GetAbsoluteMatrix().GetScale();
			}
		}

		[Category("AbsoluteTransform")]
		[Browsable(true)]
		public Vector3 AbsoluteRotation
		{
			get
			{
				return Matrix.Rad2Deg(GetAbsoluteMatrix().GetRotation());
			}
		}

		/// <summary>
		/// Viewport relative to the DisplayObject.
		/// </summary>
		[Category("Display")]
		public Rectangle LocalViewport
		{
			// An object that is not on a stage gets an empty rectangle.
			get
			{
				if (Stage == null)
					return new Rectangle();
				else
					return GlobalToLocal(Stage.GlobalViewport);
			}
		}

		/// <summary>
		/// Mask.
		/// </summary>
		private DisplayObject mask;

		[Category("Display")]
		public DisplayObject Mask
		{
			get { return mask; }
			// SetMask also updates the isMask flags on the old and the new mask.
			set
			{
				SetMask(value);
			}
		}

        /// <summary>
        /// Instance is going to be rendered through a texture cache.
        /// It fixes some performance issues because DisplayObject Display method become
        /// constant.
        /// But it requires some free graphic memory.
        /// </summary>
		[Category("Display")]
		public bool CacheAsBitmap { get; set; }

		/// <summary>
		/// How the instance is rendered.
		/// </summary>
		[Category("Display")]
		public BlendMode BlendMode { get; set; }

		/// <summary>
		/// Local definition of filters.
		/// </summary>
		protected Filter[] filters = new Filter[] { };

		/// <summary>
		/// Both the getter and the setter clone the array, so callers cannot change the internal
		/// array. The Filter objects in it are still shared. Assigning null throws
		/// NullReferenceException from Clone.
		/// </summary>
		[Category("Filters")]
		[AllowNull(false)]
        [Browsable(false)]
		public virtual Filter[] Filters
		{
			get { return (Filter[])filters.Clone(); }
			set { filters = (Filter[])value.Clone(); }
		}

		#endregion

		#region Constructor

		/// <summary>
		/// This base constructor runs before any subclass constructor body.
		/// </summary>
		public DisplayObject()
		{
			ID = -1;
			Depth = -1;
			// The field starts as false, so this goes through the setter's change path and marks
			// the bitmap, bounds and local matrix caches dirty.
			Visible = true;
			Alpha = 1f;
			Name = "";
			AddedByPlaylist = true;

			// Flags the bounds as stale, so the first reads compute them.
			boundChanged = true;
			worldBoundChanged = true;

			// This runs before ImplementsAdvance is assigned, so the engine sees it as false here.
			FlashEngine.Instance.OnObjectCreated(this);

		    // Each runtime type is checked once, and later instances reuse the cached result.
		    ImplementsAdvance = implementsAdvanceCache
		        .GetOrAdd(GetType(), AddToImplementsAdvanceCache);
		}

		#endregion

		#region Bitmap Cache

		/// <summary>
		/// Visible = true in the constructor calls InvalidateCache, which sets this flag, so the
		/// first cached display renders.
		/// </summary>
		bool bitmapContentChanged = false;
		BitmapData bitmapCache;
		
		/// <summary>
		/// Redraws only after InvalidateCache has run. The bitmap is reallocated when its size
		/// differs from the local bounds, and otherwise it is cleared and reused.
		/// </summary>
		private void UpdateBitmapCache()
		{
			if (bitmapContentChanged)
			{
				var local = LocalBounds;

				if (bitmapCache == null ||
					bitmapCache.Width != local.Width ||
					bitmapCache.Height != local.Height)
				{
					if (bitmapCache != null)
						bitmapCache.Dispose();

					// The casts truncate the size. Bounds 50.7 wide give a bitmap 50 pixels wide.
					bitmapCache = new BitmapData((int)local.Width, (int)local.Height, true);
				}

				// During rendering, disable CacheAsBitmap
				// to avoid endless loop
				CacheAsBitmap = false;

				bitmapCache.Clear();

				// Shifts the bounds' top-left corner to the bitmap origin. For example, bounds at
				// (-20, 5) are drawn shifted by (20, -5).
				Matrix m = Matrix.TranslationMatrix(new Vector3(-LocalBounds.X, -LocalBounds.Y, 0f));

				bitmapCache.Draw(this, m);

				bitmapCache.RenderList();

				// The bitmap has just been rendered, so it is taken off the engine's dirty list.
				FlashEngine.Instance.RemoveDirtyBitmapData(bitmapCache);

				CacheAsBitmap = true;

				bitmapContentChanged = false;
			}
		}
		
		/// <summary>
		/// Does nothing while the local bounds are invalid. Otherwise it draws the cached bitmap
		/// back at the bounds origin, through the local and incoming matrices.
		/// </summary>
		private void DisplayBitmapCache(DisplayParams displayParams)
		{
			if (!LocalBounds.IsValid)
				return;

			UpdateBitmapCache();

			// The translation by the bounds origin undoes the shift that UpdateBitmapCache applied
			// when drawing.
			Matrix m = Matrix.TranslationMatrix(new Vector3(LocalBounds.X, LocalBounds.Y, 0)) * Matrix;
			
			displayParams.matrix = m * displayParams.matrix;
			// The accumulated color transform is not passed on to the cached image here.
			displayParams.colorTransform = ColorTransform.Identity;
			
			// A mask that is itself cached as a bitmap is applied as an alpha mask. An object that
			// serves as a mask draws nothing. In every other case the bitmap is drawn unmasked.
			if (Mask != null && Mask.CacheAsBitmap)
			{
				bitmapCache.DisplayAlphaMask(displayParams, Mask.bitmapCache, Mask.GetAbsoluteMatrix());
			}
			else if (!isMask)
			{
				bitmapCache.Display(displayParams);
			}
		}
		#endregion
		#region Display Cache

		/// <summary>
		/// Set and cleared by SetMask on the object that uses this one as its mask.
		/// </summary>
		bool isMask;

		internal bool IsMask { get { return isMask; } }

		/// <summary>
		/// If the stage has changed since the last report, the previous stage is told that this
		/// object no longer advances, and then the current stage gets the current state. For
		/// example, after removal advancingStage becomes null, so only the old stage hears about
		/// it.
		/// </summary>
		void OnAdvancingChanged()
		{
			if(this.Stage != advancingStage)
			{
                if (advancingStage != null)
                    advancingStage.OnDisplayObjectAdvancingStatusChanged(this, false);

				advancingStage = this.Stage;
			}

			if (advancingStage != null)
			{
				advancingStage.OnDisplayObjectAdvancingStatusChanged(this, this.Advancing);
			}
		}

		/// <summary>
		/// Marks the bitmap, local bounds and world bounds as stale on this object and on every
		/// ancestor up to the root.
		/// </summary>
		internal void InvalidateCache()
		{
			bitmapContentChanged = true;
			boundChanged = true;
			worldBoundChanged = true;

			if (Parent != null)
				Parent.InvalidateCache();
		}

		/// <summary>
		/// Returns false as soon as this object or any ancestor is off-stage, has alpha 0, is
		/// hidden, or has a width or height of zero. A scale of 0 therefore counts as invisible.
		/// </summary>
		internal bool GetAbsoluteVisible()
		{
			var curPar = this;
			while (curPar != null)
			{
				if (curPar.Stage == null ||
					curPar.Alpha == 0f ||
					curPar.Visible == false ||
					curPar.Width == 0f ||
					curPar.Height == 0f)
				    return false;

				curPar = curPar.Parent;
			}
			return true;
		}

		#endregion


		#region Advance

		/// <summary>
		/// The base does nothing. Overriding this method is what ImplementsAdvance detects.
		/// </summary>
		public virtual void Advance(ref TimeSpan dt)
		{
		}

		#endregion

		#region Display

		internal void Display(DisplayParams displayParams)
		{
			// An object cached as a bitmap is queued as a single callback carrying the incoming
			// parameters, instead of being displayed now.
			if (CacheAsBitmap)
			{
				displayParams.displayCallbackList.Add(new DisplayCallback(this, displayParams));
				return;
			}

			// Recomputes when the object's own world matrix is dirty, when the caller reports a
			// changed matrix, or when the parent's version differs from the stored snapshot. The
			// flag is passed down, so descendants recompute too.
			bool matrixHasChanged = worldMatrixCache.IsDirty || displayParams.matrixHasChanged ||
									(Parent != null && parentWorldMatrixCache.VersionID != Parent.AbsoluteMatrixCache.VersionID);

			if (matrixHasChanged)
			{
				// The incoming matrix is taken as the parent's world matrix.
				parentWorldMatrixCache.Matrix = displayParams.matrix;
				worldMatrixCache.Matrix = Matrix * displayParams.matrix;
				worldMatrixInverseCache.Invalidate();
			}

			// Compute color transform
			var absColorTransform = colorTransform * displayParams.colorTransform;

			// Compute display params
			var proceedParams = new DisplayParams(worldMatrixCache.Matrix, absColorTransform,
												displayParams.blendMode, matrixHasChanged,
												displayParams.displayCallbackList, DisplayMode.Normal);

			// Filters are handled by queuing BeginFiltering and EndFiltering callbacks around this
			// object's own display callbacks. Subclasses that return true from HandlesOwnFilters
			// skip this bracket.
			if (filters.Length != 0 && !HandlesOwnFilters())
			{
				var b = LocalBounds;

				DisplayParams filterActionParamsStart = new DisplayParams(Matrix.Identity,
					ColorTransform.Identity,
					BlendMode.Normal,
					false,
					displayParams.displayCallbackList,
					DisplayMode.BeginFiltering);

				displayParams.displayCallbackList.Add(new DisplayCallback(this, filterActionParamsStart));

				DoDisplay(proceedParams);

				DisplayParams filterActionParamsEnd = filterActionParamsStart;
				filterActionParamsEnd.displayMode = DisplayMode.EndFiltering;

				displayParams.displayCallbackList.Add(new DisplayCallback(this, filterActionParamsEnd));
			}
			else
			{
				DoDisplay(proceedParams);
			}
		}

		internal virtual bool PreRender()
		{
			return true;
		}

        /// <summary>
        /// Replays one queued callback according to its mode. Most modes change engine state.
        /// Normal mode and the bitmap cache path draw content.
        /// </summary>
        internal unsafe void DisplayRender(DisplayParams displayParams)
        {
			if (displayParams.displayMode == DisplayMode.SetBlendMode)
			{
				FlashEngine.Instance.SetBlendMode(displayParams.blendMode.ToInt());
			}
			else if (displayParams.displayMode == DisplayMode.DisableMask)
			{
				FlashEngine.Instance.DisableMask();
			}
			else if (displayParams.displayMode == DisplayMode.BeginSubmitMask)
			{
				FlashEngine.Instance.BeginSubmitMask();
			}
			else if (displayParams.displayMode == DisplayMode.EndSubmitMask)
			{
				FlashEngine.Instance.EndSubmitMask();
			}
			else if (displayParams.displayMode == DisplayMode.BeginFiltering)
			{
				// The filter condition is checked again at replay, against the current filters.
				if (filters.Length != 0 && !HandlesOwnFilters())
				{
						Rectangle r;

						foreach (var filt in filters)
                    {
							// Each filter's bytes stay pinned only for the AddFilter call. A
							// non-blur filter passes a null second pointer, because fixed on a
							// null array yields a null pointer.
							fixed (byte* ptr = filt.ToByteArray())
                        {
								var blurFil = filt as BlurFilter;

								var byteArray = blurFil == null ? null : blurFil.BlurParamsToByteArray();

								fixed (byte* blurPtr = byteArray)
                            {
									var t1 = (IntPtr)ptr;
									var t2 = (IntPtr)blurPtr;

									FlashEngine.Instance.AddFilter(t1, t2, (int)filt.ID);
								}
							}
						}
						
						// The filter region is the object's absolute bounds, recomputed at this
						// moment.
						r = AbsoluteBounds;
						FlashEngine.Instance.BeginFilter(r.X, r.Y, r.Right, r.Bottom);
					}
			}
			else if (displayParams.displayMode == DisplayMode.EndFiltering)
			{
					Rectangle r = AbsoluteBounds;
					FlashEngine.Instance.EndFilter(r.X, r.Y, r.Right, r.Bottom);
			}
			else if (displayParams.displayMode == DisplayMode.DoHitShape)
			{
				this.DoHitShape(displayParams);
			}
			else
			{
					// Uncached objects only draw in Normal mode, and any other mode that reaches
					// this branch draws nothing.
					if (CacheAsBitmap)
					{
						DisplayBitmapCache(displayParams);
					}
					else
					{
						if (displayParams.displayMode == DisplayMode.Normal)
                    {
							DisplayParams proceedParams = new DisplayParams(displayParams.matrix, 
																		displayParams.colorTransform,
																		displayParams.blendMode, 
																		displayParams.matrixHasChanged,
																		displayParams.displayCallbackList, 
																		displayParams.displayMode);

							DoDisplay(proceedParams);
                    }
                }
			}
		}

        internal virtual void Trace(string padding)
        { }


		/// <summary>
		/// Hook for subclasses. The base has no hit shape.
		/// </summary>
		internal virtual void DoHitShape(DisplayParams displayParams)
        {
        }

        /// <summary>
        /// Hook for subclasses to emit their drawing. The base draws nothing.
        /// </summary>
        internal virtual void DoDisplay(DisplayParams displayParams)
        {
        }


		#endregion

		#region HitTest
	   
		/// <summary>
		/// A Sprite named "btn" adds "Sprite : btn". An empty name adds only the type name. A null
		/// name is not equal to "", so it adds "Sprite : ".
		/// </summary>
		public virtual void Trace(List<string> l)
		{
			string space = " : ";

			if (Name == "")
				space = "";

			l.Add(GetType().Name + space + Name);
		}

		/// <summary>
		/// A null object leaves outPath untouched, without clearing it. Otherwise the path is
		/// collected leaf-first and then reversed, so it reads from the root down to the object.
		/// </summary>
		public static void BuildObjectPath(DisplayObject displayObject, List<string> outPath)
		{
			if (displayObject == null)
				return;

			outPath.Clear();

			while (displayObject != null)
			{
				displayObject.Trace(outPath);
				displayObject = displayObject.Parent;
			}

			outPath.Reverse();
		}

		/// <summary>
		/// Projects the ray into local space and asks the local hit test. It relies on
		/// worldMatrixCache having been refreshed. The base local test always returns null.
		/// </summary>
		internal virtual DisplayObject GetTopMost(Matrix matrix, Line3 ray, SelectionFlags selectionFlags)
		{
			bool intersects = false;

			var localPos = GetLocalPos(matrix, ray, out intersects);

			if (!intersects)
				return null;

			var hit = GetTopMost(localPos);

			return hit;
		}

		/// <summary>
		/// Intersects the ray with this object's plane: the world origin, with the world +Z axis as
		/// its normal. The hit point is then mapped into local space, and Z is dropped.
		/// </summary>
		internal Vector2 GetLocalPos(Matrix matrix, Line3 ray, out bool intersects)
		{
			Matrix transform = worldMatrixCache.Matrix;

			Vector3 p = transform * new Vector3(0, 0, 0);
			Vector3 n = transform.TransformNoTranslate(new Vector3(0, 0, 1));
			n.Normalize();

			Plane plane = Plane.FromPointNormal(p, n);

			Vector3 pt = plane.IntersectWithLine(ray);

			// A NaN intersection, such as a ray parallel to the plane, counts as a miss.
			if (pt.IsNaN)
			{
				intersects = false;
				return new Vector2();
			}

			Vector3 localPos3 = AbsoluteMatrixInverseCache * pt;

			// A NaN after the inverse transform, as a non-invertible world matrix may give, also
			// counts as a miss.
			if (localPos3.IsNaN)
			{
				intersects = false;
				return new Vector2();
			}

			Vector2 localPos = new Vector2(localPos3.X, localPos3.Y);

			intersects = true;

			return localPos;
		}

		bool boundChanged;

		internal virtual DisplayObject GetTopMost(Vector2 localPos)
		{
			return null;
		}

		/// <summary>
		/// Subclasses that take touch input return true. The base returns false.
		/// </summary>
		internal virtual bool CanHandleTouchEvents()
		{
			return false;
		}

		#endregion

		#region Bounds

		Rectangle boundCache;

		[Category("Size")]
		[Browsable(true)]
		public Rectangle LocalBounds
		{
			// Recomputes only after invalidation. The world bounds are flagged as stale only when
			// the new value actually differs from the cached one.
			get
			{
				if (boundChanged)
				{
					var bounds = UpdateLocalBounds();
					if (bounds != boundCache)
					{
						this.worldBoundChanged = true;
						boundCache = bounds;
					}
					boundChanged = false;
				}
				return boundCache;
			}
		}

		bool worldBoundChanged;
		Rectangle worldBoundCache;

		/// <summary>
		/// Maps the local bounds through the local matrix only, which gives them in parent space,
		/// not absolute space. Invalid bounds are copied as they are.
		/// </summary>
		public Rectangle WorldBounds
		{
			get
			{
				if (worldBoundChanged)
				{
					if (LocalBounds.IsValid)
                    {
						worldBoundCache = Matrix * LocalBounds;
                    }
					else
                    {
						worldBoundCache = LocalBounds;
                    }
					worldBoundChanged = false;
				}
				return worldBoundCache;
			}
		}

		/// <summary>
		/// Maps through the full absolute matrix and recomputes on each call.
		/// </summary>
		public Rectangle AbsoluteBounds
		{
			get
			{
				return LocalToGlobal(LocalBounds);
			}
		}

		/// <summary>
		/// Subclasses supply their content bounds. The base returns an empty rectangle.
		/// </summary>
		public virtual Rectangle UpdateLocalBounds()
		{
			return new Rectangle();
		}
        #endregion

        #region Events

		/// <summary>
		/// Collects this object and its ancestors that listen for captureFunc, then dispatches
		/// root-first. The loop stops dispatching once the event is consumed. A non-bubbling event
		/// skips both the capture and the target dispatch.
		/// </summary>
		internal void DispatchCaptureEvent(FunctionDelegate captureFunc, FunctionDelegate bubbleFunc, object sender, Event e)
		{
			e.Phase = EventPhase.Capturing;
			e.Target = this;

			var hierarchy = new List<DisplayObject>();

			DisplayObject curParent = this;

			while (curParent != null)
			{
				if (curParent.HasListener(captureFunc))
				{
					hierarchy.Add(curParent);
				}
				
				curParent = curParent.Parent;
			}


			for (int i = hierarchy.Count - 1; i >= 0; i--)
			{
				var d = hierarchy[i];

				if (e.Bubbles && !e.Consumed)
				{
					// The phase is still Capturing, so the override below does not forward this
					// dispatch to parents.
					d.DispatchEvent(captureFunc, sender, e);
				}
			}

			if (e.Bubbles)
			{
				e.Phase = EventPhase.Target;
				// In the target phase, the override then passes the event up to each parent as
				// Bubbling.
				DispatchEvent(bubbleFunc, sender, e);
			}
		}

		/// <summary>
		/// Delivers the event here, then passes it to the parent, which repeats the step up to the
		/// root. Capture-phase events, non-bubbling events and the root stop the climb.
		/// </summary>
		internal override void DispatchEvent(FunctionDelegate func, object sender, Event e)
		{
			base.DispatchEvent(func, sender, e);

			if (e.Phase == EventPhase.Capturing || !e.Bubbles || Parent == null)
				return;

			e.Phase = EventPhase.Bubbling;
			Parent.DispatchEvent(func, sender, e);
		}

		#endregion

		#region Stage

		/// <summary>
		/// On attach, Stage is set before AddedToStage is raised, so handlers can see it. On
		/// detach, RemovedFromStage is raised and the old stage is notified while Stage is still
		/// set.
		/// </summary>
		internal virtual void SetStage(Stage value)
        {
			if (value != null)
			{
				this.worldMatrixCache.Invalidate();

				stage = value;

				if (AddedToStage != null)
					AddedToStage(this, new EventArgs());

				stage.OnHierarchyChanged(this, true);
			}
			else
			{
				if (RemovedFromStage != null)
					RemovedFromStage(this, new EventArgs());

				stage.OnHierarchyChanged(this, false);

				this.stage = null;
			}

			// Stage membership is part of Advancing, so it is recomputed after any change.
			UpdateAdvancing();
        }

		/// <summary>
		/// OnAdvancingChanged runs only when the computed value actually flips.
		/// </summary>
		private void UpdateAdvancing()
		{
			var wasAdvancing = this.Advancing;
			this.Advancing = this.ImplementsAdvance && (this.Stage != null) && this.NeedsAdvance;

			if (this.Advancing != wasAdvancing)
			{
				this.OnAdvancingChanged();
			}
		}
		#endregion

		#region Mask

			 /// <summary>
			 /// The stage last told this object's advancing state, so OnAdvancingChanged can
			 /// withdraw it from that stage after a move.
			 /// </summary>
			 Stage advancingStage;

		/// <summary>
		/// The old mask is cleared before the new one is flagged, so assigning the same mask again
		/// leaves it flagged.
		/// </summary>
		internal void SetMask(DisplayObject newMask)
		{
			if (mask != null)
				mask.isMask = false;

			if (newMask != null)
				newMask.isMask = true;

			mask = newMask;
			InvalidateCache();
		}

		/// <summary>
		/// Subclasses return true to skip the filtering bracket in both Display and DisplayRender.
		/// </summary>
		internal virtual bool HandlesOwnFilters()
		{
			return false;
		}
		#endregion

		#region Fast Access
		/// <summary>
		/// The end of the fast access chain (see Ixtarex.Aspects.IFastAccess): no member of
		/// DisplayObject has a token.
		/// </summary>
		protected static int ResolveDisplayObjectFastToken(FastTokenKey fastTokenKey, int level)
		{
			throw new MissingMemberException(fastTokenKey.TypeKey, fastTokenKey.MemberName);
		}

		/// <summary>
		/// Every token ends here in FastAccessException, and level is not examined.
		/// </summary>
		public void SetFastValue(int token, int level, object value)
		{
			throw new FastAccessException(token);
		}

		public object GetFastValue(int token, int level)
		{
			throw new FastAccessException(token);
		}

		/// <summary>
		/// The links that woven subclasses call on their base: the token resolver and the reads
		/// and writes of a deeper level.
		/// </summary>
		protected static int ResolveFastToken(FastTokenKey fastTokenKey, int level)
		{
			// WriteFastValue and ReadFastValue below forward in the same way, so at this level
			// they always throw.
			return ResolveDisplayObjectFastToken(fastTokenKey, level);
		}

		protected void WriteFastValue(int token, int level, object value)
		{
			SetFastValue(token, level, value);
		}

		protected object ReadFastValue(int token, int level)
		{
			return GetFastValue(token, level);
		}
		#endregion

		#region Inner Property Changed
		
		/// <summary>
		/// Hook for subclasses. The base ignores the notification.
		/// </summary>
		public virtual void InnerPropertyChanged(object innerObject)
		{ }
        #endregion
    }
}
