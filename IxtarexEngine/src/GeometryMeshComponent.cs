/*
 * Base for procedurally built meshes. Geometry is built on create and rebuilt on each property
 * change after that; the default build makes an empty mesh.
 */
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    public abstract class GeometryMeshComponent : MeshComponent
    {
        /// <summary>
        /// Mid-grey and opaque by default; setting Color through NotifySet triggers a rebuild.
        /// </summary>
        private Color color = new Color(0.5f, 0.5f, 0.5f, 1);
        public Color Color
        {
            get { return color; }
            set { NotifySet(ref color, value); }
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            UpdateGeometry();
        }

        protected virtual void UpdateGeometry()
        {
            ClearParts();
            GeometryFactory.CreateEmpty(this);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Changes before creation don't rebuild, since OnCreate does the first build.
            if (Created)
            {
                UpdateGeometry();
            }
        }
    }
}
