namespace Ixtarex.Engine.UI.Flash.Display
{
    public static class BlendModeExtensions
    {
        /// <summary>
        /// The value that the native engine takes.
        /// </summary>
        public static int ToInt(this BlendMode blendMode)
        {
            return (int)blendMode;
        }
    }
}
