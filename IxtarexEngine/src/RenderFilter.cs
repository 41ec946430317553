namespace Ixtarex.Engine
{
    /// <summary>
    /// Available filters for rendering the scene 
    /// </summary>
	public enum RenderFilter
	{
        /// <summary>
        /// Bit flags: combine them with OR. All sets every bit, so it also covers flags added
        /// later.
        /// </summary>
        ClearColor = 1,
		Scene3D = 2,
		DrawDebug3D = 4,
        DrawDebug2D = 8,
        PostProcess = 16,
        DrawEditorOnly = 32,
        DrawDebugCulling = 64,
        /// <summary>
        /// int.MaxValue means every bit except the sign bit.
        /// </summary>
        All = int.MaxValue
	}
}
