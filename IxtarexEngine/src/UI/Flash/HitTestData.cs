/*
 * A hit-test query: a character ID and an x, y point.
 */
namespace Ixtarex.Engine.UI.Flash
{
    public struct HitTestData
    {
        public int characterID;
        public float x;
        public float y;
    }
}
