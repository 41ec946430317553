/*
 * Relative folder paths for UI data and menu assets. Each resolves against the process working
 * directory and ends with a slash, ready for concatenation.
 */
namespace UserInterface.Config
{
    public class Paths
    {
        public const string DATA = "./";
        public const string ASSETS = "./Menus/Textures/";
        public const string ATLAS_ASSETS = "./Menus/Textures/Atlas/";
        public const string LOADED_ASSETS = "./Menus/Textures/Loaded/";
        public const string TEMPLATES = "./Menus/Templates/";
    }
}
