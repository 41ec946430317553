using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;

namespace Ixtarex.Engine.UI.Flash
{
    /// <summary>
    /// A character of a loaded SWF file: a definition from which display objects are made.
    /// </summary>
    public abstract class CharacterDefinition : IDisposable
    {
        protected CharacterDefinition(SWFFile file, int id)
        {
            File = file;
            ID = id;
        }

        public SWFFile File { get; private set; }

        public int ID { get; private set; }

        /// <summary>
        /// The character's bounds in its own space, as the file reports them.
        /// </summary>
        public unsafe Rectangle Bounds
        {
            get
            {
                Rectangle bound = new Rectangle();
                File.GetBound(ID, (IntPtr)(&bound));
                return bound;
            }
        }

        public abstract DisplayObject CreateInstance();

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// A timeline: per frame the placements (PlaylistData) to apply, the frame labels and the
    /// filters that the placements refer to by index. ClassType is the code class named by the
    /// symbol, if any.
    /// </summary>
    public class MovieClipDefinition : CharacterDefinition
    {
        public MovieClipDefinition(SWFFile file, int id, PlaylistData[][] playlist, FrameLabel[] labels, Filter[] filters)
            : base(file, id)
        {
            Playlist = playlist;
            Labels = labels;
            Filters = filters;
        }

        public PlaylistData[][] Playlist { get; private set; }

        public FrameLabel[] Labels { get; private set; }

        public Filter[] Filters { get; private set; }

        public Type ClassType { get; set; }

        /// <summary>
        /// An instance of ClassType when the symbol names a MovieClip class, otherwise a plain
        /// MovieClip.
        /// </summary>
        public override DisplayObject CreateInstance()
        {
            MovieClip clip = ClassType != null && typeof(MovieClip).IsAssignableFrom(ClassType)
                ? (MovieClip)Activator.CreateInstance(ClassType)
                : new MovieClip();
            clip.SetDefinition(this);
            return clip;
        }
    }

    public class ShapeCharacterDefinition : CharacterDefinition
    {
        public ShapeCharacterDefinition(SWFFile file, int id)
            : base(file, id)
        {
        }

        public override DisplayObject CreateInstance()
        {
            return new Shape(this);
        }
    }

    public class EditTextDefinition : CharacterDefinition
    {
        public EditTextDefinition(SWFFile file, EditTextDefinitionData data, int id)
            : base(file, id)
        {
            Data = data;
        }

        public EditTextDefinitionData Data { get; private set; }

        public override DisplayObject CreateInstance()
        {
            Textfield textfield = new Textfield(Data);
            textfield.ID = ID;
            return textfield;
        }
    }

    /// <summary>
    /// A button character; its states are drawn by the native file, so an instance is an empty
    /// sprite that takes touches over the character's bounds.
    /// </summary>
    public class ButtonDefinition : CharacterDefinition
    {
        public ButtonDefinition(SWFFile file, int id)
            : base(file, id)
        {
        }

        public override DisplayObject CreateInstance()
        {
            Sprite sprite = new Sprite();
            sprite.ID = ID;
            sprite.HitRect = Bounds;
            return sprite;
        }
    }

    public class BitmapDefinition : CharacterDefinition
    {
        public BitmapDefinition(SWFFile file, int id)
            : base(file, id)
        {
        }

        public override DisplayObject CreateInstance()
        {
            Bitmap bitmap = new Bitmap(BitmapData.FromTexture(File.GetBitmapTexture(ID)));
            bitmap.ID = ID;
            return bitmap;
        }
    }

    /// <summary>
    /// One placement event of a frame. Sequential layout that must match the native playlist
    /// event.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PlaylistData
    {
        public enum CharacterDefType : int
        {
            NONE,
            ANIM_DEF,
            SHAPE_DEF,
            EDIT_TEXT_DEF,
            BUTTON_DEF,
            BITMAP_DEF
        }

        public enum EventType : int
        {
            PLACE,
            MOVE,
            REMOVE
        }

        public EventType eventType;
        public int characterID;
        public int depth;
        public int clipDepth;
        public Matrix matrix;
        public ColorTransform colorTransform;
        public Display.BlendMode blendMode;
        [MarshalAs(UnmanagedType.LPStr)]
        public string name;
        public int filterCount;
        public int filterIndex;
    }

    /// <summary>
    /// Sequential layout that must match the native frame label.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FrameLabel
    {
        public int frame;
        [MarshalAs(UnmanagedType.LPStr)]
        public string label;
    }
}
