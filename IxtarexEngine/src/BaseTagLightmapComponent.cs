/*
 * Tags mark a game object's meshes for lightmap handling. The ignore tag sets Ignore on
 * construction, and the base class works out which meshes each tag claims.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    public abstract class BaseTagLightmapComponent : TagComponent
    {
        public IEnumerable<MeshComponent> MeshComponents
        {
            get
            {
                // Candidates are active, statically batchable meshes, and the query stays lazy
                // until something enumerates it.
                var selected = GameObject.AllComponents.OfType<MeshComponent>().Where(m => m.Active && m.GetStaticallyBatchable(false));
                BaseTagLightmapComponent firstFound = null;
                foreach (var parent in GameObject.AllComponents.OfType<BaseTagLightmapComponent>())
                {
                    if (!parent.Active) continue;
                    // Of the active tags on this game object, only the first one met is subtracted
                    // and later ones there are skipped. Tags on other objects are subtracted
                    // through their own recursive MeshComponents.
                    if (parent.GameObject == GameObject)
                    {
                        if (firstFound != null) continue;
                        firstFound = parent;
                    }
                    if (parent == this) continue;
                    var parentMeshes = parent.MeshComponents;
                    selected = selected.Except(parentMeshes);
                    if (!selected.Any()) return selected;
                }
                return selected;
            }
        }
    }

    [ComponentAttribute("Graphics/Lightmap/Tag Lightmap Ignore")]
    [KeepInHeadlessMode(false)]
    [EditorOnly]
    public class TagLightmapIgnoreComponent : BaseTagLightmapComponent
    {
        public TagLightmapIgnoreComponent()
        {
            Ignore = true;
        }
    }
}
