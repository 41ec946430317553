using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// The .ui layout that a UI class is built from: DisplayObject.Create reads this file
    /// instead of calling a constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class UIAssetAttribute : Attribute
    {
        public UIAssetAttribute(string filename)
        {
            Filename = filename;
        }

        public string Filename { get; private set; }
    }

    /// <summary>
    /// Marks a UI class that the designer edits; the arguments name the source file, a layout
    /// and the line of the class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class UIDesignerAttribute : Attribute
    {
        public UIDesignerAttribute()
        {
        }

        public UIDesignerAttribute(string sourceFile, string layout, int line)
        {
            SourceFile = sourceFile;
            Layout = layout;
            Line = line;
        }

        public string SourceFile { get; private set; }

        public string Layout { get; private set; }

        public int Line { get; private set; }
    }
}
