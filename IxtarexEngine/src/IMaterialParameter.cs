using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Interface for accessing material parameters.
    /// </summary>
    public interface IMaterialParameter
    {
        // For debugging purpose - not meant to be used by game programmer.
        void SetValue(int value);
        // For debugging purpose - not meant to be used by game programmer.
        void SetValue(float value);

        /// <summary>
        /// Each overload fits one shader value type. Passing a type that does not match the
        /// parameter's declared type, as reported by GetValueType, is the caller's mistake to
        /// avoid.
        /// </summary>
        void SetValue(Vector2 value);
        void SetValue(Vector3 value);
        void SetValue(Vector4 value);

        /// <summary>
        /// Binds a managed texture. SetValueTexture binds a raw native handle instead.
        /// </summary>
        void SetValue(Texture value);

        void SetValue(Color value);
        void SetValue(Color32 value);

        /// <summary>
        /// Array overloads fill uniform arrays; the element count comes from the array length.
        /// </summary>
        void SetValue(int[] value);
        void SetValue(float[] value);
        void SetValue(Vector2[] value);
        void SetValue(Vector3[] value);
        void SetValue(Vector4[] value);
        void SetValue(Matrix4 value);
        void SetValue(Matrix4[] value);

        /// <summary>
        /// Takes a native texture pointer and bypasses the managed Texture wrapper.
        /// </summary>
        void SetValueTexture(IntPtr value);

        /// <summary>
        /// Each getter reads the value back as one type. It is meaningful only when that type
        /// matches GetValueType.
        /// </summary>
        int GetInt();
        float GetFloat();
        Vector2 GetVector2();
        Vector3 GetVector3();
        Vector4 GetVector4();
        Matrix4 GetMatrix4();
        Color GetColor();
        Color32 GetColor32();

        Texture GetTexture();

        /// <summary>
        /// The managed type of the stored value, used to pick the right overload.
        /// </summary>
        Type GetValueType();

        /// <summary>
        /// False when the parameter is not found in the material's shader.
        /// </summary>
        bool IsValid { get; }
        /// <summary>
        /// A global parameter is shared by every material, so setting it affects them all.
        /// </summary>
        bool IsGlobal { get; }
        /// <summary>
        /// Looks up metadata attached to the parameter by key.
        /// </summary>
        string GetMetadata(string key);
    }
}
