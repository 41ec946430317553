namespace Ixtarex.Engine
{
    /// <summary>
    /// Chooses where bone transforms are computed.
    /// </summary>
    public enum SkinningMode
    {
        // the bone transformations are performed on the cpu and the result is updated in batch in the vertex buffer.
        Software,
        // the bone transformations are performed on the gpu using a lookuptable of bone matrices.
        Hardware
    }
}
