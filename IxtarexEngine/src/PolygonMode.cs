/*
 * How polygons are drawn: filled, as lines, or as points.
 */
namespace Ixtarex.Engine
{
    public enum PolygonMode
    {
        Fill,
        Line,
        Point
    }
}
