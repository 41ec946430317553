/*
 * Shows a Flash movie clip loaded from a SWF file as a child of this sprite. Setting Path reloads
 * at once. Load drops the previous clip, which it finds by the child name "Swf", then creates an
 * instance from the file's first definition when that definition is a movie clip and adds it under
 * the same name. Token accessors read and write the path field, the Path property and the Swf
 * child, and pass other names to BaseSprite.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.Collections.Generic;

namespace Ixtarex.Engine.UI.Sprites
{
    public class SwfSprite : BaseSprite, IFastAccess
    {
        private string path = "";

        [FileName("FilePath", "*.swf")]
        public string Path
        {
            get { return path; }
            // Every assignment reloads the clip, even when the path has not changed.
            set
            {
                path = value;
                Load();
            }
        }

        [TemplateIgnore(true)]
        public DisplayObject Swf { get; set; }

        public SwfSprite()
        {
        }

        private void Load()
        {
            string clipName = "Swf";
            // The old clip is removed only when it is a direct child; the fixed name is what lets
            // a later Load find it.
            if (GetChildByName(clipName)?.Parent == this)
            {
                RemoveChild(GetChildByName(clipName));
            }

            Swf = null;

            // Only definition 0 is used, and a definition of any other type leaves Swf null.
            MovieClipDefinition mcDef = FlashEngine.Instance.GetFile(path).GetDefinition(0) as MovieClipDefinition;
            Swf = mcDef != null ? mcDef.CreateInstance() : null;
            if (Swf != null)
            {
                Swf.Name = clipName;
            }
            AddChild(Swf);
        }

        #region “dump Aspects”
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValue(token, level - 1, value);
                return;
            }

            // Token 1 writes the path field without loading, while token 2 goes through Path and
            // reloads the clip.
            switch (-1 ^ token)
            {
                case -1 ^ 1:
                    this.path = (string)value;
                    break;
                case -1 ^ 2:
                    this.Path = (string)value;
                    break;
                case -1 ^ 3:
                    this.Swf = (Ixtarex.Engine.UI.Flash.Display.DisplayObject)value;
                    break;
                default:
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
            {
                return base.GetFastValue(token, level - 1);
            }
            switch (-1 ^ token)
            {
                case -1 ^ 1:
                    return this.path;
                case -1 ^ 2:
                    return this.Path;
                case -1 ^ 3:
                    return this.Swf;
                default:
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Locks on the type so the lazily built map is created once; names not found here are
        /// resolved by BaseSprite one level deeper.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int __Accessor(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap is null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(3)
                {[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.SwfSprite", "path")] = 1, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.SwfSprite", "Path")] = 2, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Sprites.SwfSprite", "Swf")] = 3};
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out var token))
            {
                token = BaseSprite.__Accessor(fastTokenKey, level + 1);
            }
            else
            {
                token |= level << 24;
            }
            return token;
        }
        #endregion
    }

}
