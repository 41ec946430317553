/*
 * Sprite blending styles: alpha, additive, opaque, or premultiplied alpha.
 */
namespace Ixtarex.Engine
{
    public enum SpriteTechnique
    {
        AlphaBlend,
        Additive,
        Opaque,
        Premultiplied
    }
}
