using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Contains translation, rotation, scaling information about an transform transformation.
    /// </summary>
    [Serializable()]
    [StructLayout(LayoutKind.Sequential)]
    public struct Transform
    {
        /// <summary>
        /// Sequential layout: the order Scale, Rotation, Translation is the memory layout and must
        /// not change.
        /// </summary>
        public Vector3    Scale;
        /// <summary>
        /// Rotation is a quaternion.
        /// </summary>
        public Quaternion Rotation; 
        public Vector3    Translation;
    }
}
