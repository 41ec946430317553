using Ixtarex.Templates;

namespace Ixtarex.Engine.UI.Flash.Display
{
    public static class DisplayObjectExtensions
    {
        /// <summary>
        /// Marks the member as set on this object, so it is written over the template's value.
        /// </summary>
        public static void SetTemplateOverride(this DisplayObject obj, string name)
        {
            obj.SetTemplateOverride((TName)name, true);
        }
    }
}
