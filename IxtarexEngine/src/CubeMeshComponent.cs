/*
 * Builds a cube mesh from an axis-aligned box, by default created at the origin with size 1.
 * Setting AxisBox through NotifySet makes the base class rebuild the geometry.
 */
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    [Component("Geometry/Cube Mesh")]
    public class CubeMeshComponent : GeometryMeshComponent
    {
        private AxisBox3 axisBox = AxisBox3.FromPointSize(Vector3.Zero, 1);
        public AxisBox3 AxisBox
        {
            get { return axisBox; }
            set { NotifySet(ref axisBox, value); }
        }

        /// <summary>
        /// Color is converted from gamma to linear space before it is packed as the Color32 vertex
        /// colour.
        /// </summary>
        protected override void UpdateGeometry()
        {
            ClearParts();
            GeometryFactory.CreateCube(this, axisBox.Center,
                                             axisBox.Extent,
                                             Color.GammaToLinear(Color).ToColor32());
        }
    }
}
