namespace Ixtarex.Engine
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	using System.ComponentModel;
	using Ixtarex.Util;
	using Ixtarex.Templates;
	using Ixtarex.Aspects;

#pragma warning disable 1591

	// Native proxy for the Ixtarex::Engine::MeshComponent class
	[KeepInHeadlessMode(false)]
	[Component("Graphics/Geometry/Mesh", true)]
	public unsafe class MeshComponent : SceneNodeComponent, IMaterialProvider, IBounded, IUngroupableComponent, Ixtarex.Aspects.IFastAccess
	{

		#region Detour members for class MeshComponent

		// Wrap uses of MeshComponent_Construct
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr MeshComponent_Construct();

		// Wrap uses of MeshComponent_BindToNewSceneNodeCube_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_BindToNewSceneNodeCube_private(IntPtr self, IntPtr gameObject);

		// Wrap uses of MeshComponent_BindToNewSceneNodeSphere_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_BindToNewSceneNodeSphere_private(IntPtr self, IntPtr gameObject);

		// Wrap uses of MeshComponent_GetDataID
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr MeshComponent_GetDataID(IntPtr self);

		// Wrap uses of MeshComponent_SetDepthTestEnable
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetDepthTestEnable(IntPtr self, [MarshalAsAttribute(UnmanagedType.U1)] bool value);

		// Wrap uses of MeshComponent_GetDepthTestEnable
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAsAttribute(UnmanagedType.U1)]
		private static extern bool MeshComponent_GetDepthTestEnable(IntPtr self);

		// Wrap uses of MeshComponent_GetStaticallyBatchable
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAsAttribute(UnmanagedType.U1)]
		private static extern bool MeshComponent_GetStaticallyBatchable(IntPtr self, [MarshalAsAttribute(UnmanagedType.U1)] bool batchSkinnedMesh);

		// Wrap uses of MeshComponent_GetCastShadow_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAsAttribute(UnmanagedType.U1)]
		private static extern bool MeshComponent_GetCastShadow_private(IntPtr self);

		// Wrap uses of MeshComponent_SetCastShadow_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetCastShadow_private(IntPtr self, [MarshalAsAttribute(UnmanagedType.U1)] bool value);

		// Wrap uses of MeshComponent_GetReceiveShadow_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAsAttribute(UnmanagedType.U1)]
		private static extern bool MeshComponent_GetReceiveShadow_private(IntPtr self);

		// Wrap uses of MeshComponent_SetReceiveShadow_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetReceiveShadow_private(IntPtr self, [MarshalAsAttribute(UnmanagedType.U1)] bool value);

		// Wrap uses of MeshComponent_GetPartCount
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MeshComponent_GetPartCount(IntPtr self);

		// Wrap uses of MeshComponent_GetGeometryName
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr MeshComponent_GetGeometryName(IntPtr self);

		// Wrap uses of MeshComponent_InitCustomMesh_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MeshComponent_InitCustomMesh_private(IntPtr self);

		// Wrap uses of MeshComponent_CreateMeshPart_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MeshComponent_CreateMeshPart_private(IntPtr self, PrimitiveType primitive, int vertexCount, int indexCount, GlitchVertexDescriptor vertexDescriptor, IntPtr material, [MarshalAsAttribute(UnmanagedType.U1)] bool dynamicVertex, [MarshalAsAttribute(UnmanagedType.U1)] bool dynamicIndex);

		// Wrap uses of MeshComponent_Clear_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_Clear_private(IntPtr self);

		// Wrap uses of MeshComponent_GetPrimitiveCount_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MeshComponent_GetPrimitiveCount_private(IntPtr self, int bufferIndex);

		// Wrap uses of MeshComponent_SetPrimitiveCount_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetPrimitiveCount_private(IntPtr self, int bufferIndex, int value);

		// Wrap uses of MeshComponent_GetPrimitiveType_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern PrimitiveType MeshComponent_GetPrimitiveType_private(IntPtr self, int bufferIndex);

		// Wrap uses of MeshComponent_GetPartCount_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MeshComponent_GetPartCount_private(IntPtr self);

		// Wrap uses of MeshComponent_GetVertexCount_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MeshComponent_GetVertexCount_private(IntPtr self, int bufferIndex);

		// Wrap uses of MeshComponent_GetVertexData_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MeshComponent_GetVertexData_private(IntPtr self, int bufferIndex, glitch.video.E_VERTEX_ATTRIBUTE attribute, IntPtr destBuffer, int count, int valueSize);

		// Wrap uses of MeshComponent_SetVertexData_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MeshComponent_SetVertexData_private(IntPtr self, int bufferIndex, glitch.video.E_VERTEX_ATTRIBUTE attribute, IntPtr sourceBuffer, int count, int valueSize);

		// Wrap uses of MeshComponent_SetVertexData_private0
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetVertexData_private0(IntPtr self, int bufferIndex, IntPtr data, int dataSize);

		// Wrap uses of MeshComponent_GetIndexCount_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MeshComponent_GetIndexCount_private(IntPtr self, int bufferIndex);

		// Wrap uses of MeshComponent_GetIndexData_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MeshComponent_GetIndexData_private(IntPtr self, int bufferIndex, IntPtr destBuffer, int count, int valueSize, [MarshalAsAttribute(UnmanagedType.U1)] bool translate);

		// Wrap uses of MeshComponent_SetIndexData_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MeshComponent_SetIndexData_private(IntPtr self, int bufferIndex, IntPtr sourceBuffer, int count, int valueSize, [MarshalAsAttribute(UnmanagedType.U1)] bool translate);

		// Wrap uses of MeshComponent_IsVertexAttributeShared_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAsAttribute(UnmanagedType.U1)]
		private static extern bool MeshComponent_IsVertexAttributeShared_private(IntPtr self, glitch.video.E_VERTEX_ATTRIBUTE attribute1, glitch.video.E_VERTEX_ATTRIBUTE attribute2);

		// Wrap uses of MeshComponent_UnsharedVertexAttribute_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_UnsharedVertexAttribute_private(IntPtr self, glitch.video.E_VERTEX_ATTRIBUTE attribute);

		// Wrap uses of MeshComponent_GetMaterialCount_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MeshComponent_GetMaterialCount_private(IntPtr self);

		// Wrap uses of MeshComponent_GetMaterial_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr MeshComponent_GetMaterial_private(IntPtr self, int bufferIndex);

		// Wrap uses of MeshComponent_SetMaterial_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetMaterial_private(IntPtr self, int bufferIndex, IntPtr handle);

		// Wrap uses of MeshComponent_UpdateBoundingBox
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_UpdateBoundingBox(IntPtr self);

		// Wrap uses of MeshComponent_GetAllowImplicitBoundingBoxUpdate
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAsAttribute(UnmanagedType.U1)]
		private static extern bool MeshComponent_GetAllowImplicitBoundingBoxUpdate(IntPtr self);

		// Wrap uses of MeshComponent_SetAllowImplicitBoundingBoxUpdate
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetAllowImplicitBoundingBoxUpdate(IntPtr self, [MarshalAsAttribute(UnmanagedType.U1)] bool allow);

		// Wrap uses of MeshComponent_SetTechniqueModifierEnable
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetTechniqueModifierEnable(IntPtr self, string techniqueModifier, [MarshalAsAttribute(UnmanagedType.U1)] bool enable);

		// Wrap uses of MeshComponent_SetTexCoordScaleOffset
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetTexCoordScaleOffset(IntPtr self, int partIdx, int unit, Vector4 scaleOffset);

		// Wrap uses of MeshComponent_GetTexCoordScaleOffset
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern Vector4 MeshComponent_GetTexCoordScaleOffset(IntPtr self, int partIdx, int unit);

		// Wrap uses of MeshComponent_GetSkinned
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAsAttribute(UnmanagedType.U1)]
		private static extern bool MeshComponent_GetSkinned(IntPtr self);

		// Wrap uses of MeshComponent_GetBoneCount
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int MeshComponent_GetBoneCount(IntPtr self);

		// Wrap uses of MeshComponent_AttachSkeleton
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_AttachSkeleton(IntPtr self, IntPtr skeletonRoot);

		// Wrap uses of MeshComponent_AttachSkeletonByUID
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_AttachSkeletonByUID(IntPtr self, IntPtr skeletonRoot);

		// Wrap uses of MeshComponent_SetSkinningEnabled
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetSkinningEnabled(IntPtr self, [MarshalAsAttribute(UnmanagedType.U1)] bool enable);

		// Wrap uses of MeshComponent_GetVertexBufferHandlePtr_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr MeshComponent_GetVertexBufferHandlePtr_private(IntPtr self, int partIdx);

		// Wrap uses of MeshComponent_GetIndexBufferHandlePtr_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr MeshComponent_GetIndexBufferHandlePtr_private(IntPtr self, int partIdx);

		// Wrap uses of MeshComponent_GetVertexBufferSize_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern uint MeshComponent_GetVertexBufferSize_private(IntPtr self, int partIdx);

		// Wrap uses of MeshComponent_GetVertexBufferStride_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern uint MeshComponent_GetVertexBufferStride_private(IntPtr self, int partIdx);

		// Wrap uses of MeshComponent_GetIndexBufferSize_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern uint MeshComponent_GetIndexBufferSize_private(IntPtr self, int partIdx);

		// Wrap uses of MeshComponent_GetVertexAttributesMask_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern uint MeshComponent_GetVertexAttributesMask_private(IntPtr self, int partIdx);

		// Wrap uses of MeshComponent_GetEnableHardwareSkinning
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAsAttribute(UnmanagedType.U1)]
		private static extern bool MeshComponent_GetEnableHardwareSkinning();

		// Wrap uses of MeshComponent_SetEnableHardwareSkinning
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetEnableHardwareSkinning([MarshalAsAttribute(UnmanagedType.U1)] bool enable);

		// Wrap uses of MeshComponent_SetTransformSceneNodePulseDirty
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetTransformSceneNodePulseDirty(IntPtr self, [MarshalAsAttribute(UnmanagedType.U1)] bool dirty);

		// Wrap uses of MeshComponent_GetTransformSceneNodePulseDirty
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAsAttribute(UnmanagedType.U1)]
		private static extern bool MeshComponent_GetTransformSceneNodePulseDirty(IntPtr self);

		// Wrap uses of MeshComponent_GetTransformSceneNodeDirty
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAsAttribute(UnmanagedType.U1)]
		private static extern bool MeshComponent_GetTransformSceneNodeDirty(IntPtr self);

		// Wrap uses of MeshComponent_SetTransformSceneNodeIsNeverDirty
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetTransformSceneNodeIsNeverDirty(IntPtr self, [MarshalAsAttribute(UnmanagedType.U1)] bool isNeverDirty);

		// Wrap uses of MeshComponent_SetTransformSceneNodeActive
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetTransformSceneNodeActive(IntPtr self, [MarshalAsAttribute(UnmanagedType.U1)] bool active);

		// Wrap uses of MeshComponent_UpdateCachedTransformation
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_UpdateCachedTransformation(IntPtr self);

		// Wrap uses of MeshComponent_SetAutomaticCulling
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetAutomaticCulling(IntPtr self, glitch.scene.E_CULLING_TYPE cullingType);

		// Wrap uses of MeshComponent_SetupHardwareSkinning_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetupHardwareSkinning_private(IntPtr self, int meshBufferIdx);

		// Wrap uses of MeshComponent_SetSkinningMode_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetSkinningMode_private(IntPtr self, int meshBufferIdx, SkinningMode mode);

		// Wrap uses of MeshComponent_GetSkinningMode_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern SkinningMode MeshComponent_GetSkinningMode_private(IntPtr self, int meshBufferIdx);

		// Wrap uses of MeshComponent_Warmup_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_Warmup_private(IntPtr self);

		// Wrap uses of MeshComponent_OnBeforeRender_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_OnBeforeRender_private(IntPtr self);

		// Wrap uses of MeshComponent_SetBoundingBox_private
		[DllImportAttribute("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void MeshComponent_SetBoundingBox_private(IntPtr self, IntPtr boundingBox);
		#endregion
		#region Handwritten code

		List<MeshPart> parts;
		bool canPart;
		ComponentGroup BeforeRenderComponentGroup;
		List<Material> materials;
		static Dictionary<FastTokenKey, int> __FastAccessMap;
		
		void InitParts()
		{
			// A null list means parts were never loaded. Once built, the list is not rebuilt from
			// native code, so later native changes are seen only if parts is reset.
			if (parts == null)
			{
				parts = new List<MeshPart>();
				// A nonzero result means the scene node can hold custom parts. The flag is set
				// once, on the first call that finds parts null, and keeps its value after that.
				canPart = ((InitCustomMesh_private() != 0));
				if (canPart)
				{
					// Wrappers are created for every part the native side already holds, so
					// indices in the list match the native buffer indices.
					int count = GetPartCount_private();
					for (int i = 0; i < count; i++)
						parts.Add(new MeshPart(this, i));
				}
			}
		}

		public MeshPart<T> AddPart<T>(PrimitiveType primitiveType, int vertexCount, int indexCount = 0, Material material = null, MeshOptions options = 0) where T : struct
		{
			InitParts();
			// The check must follow InitParts, because canPart is only known after the native init
			// call.
			if (!canPart)
				throw new Exception("Incompatible scene node type for part creation.");
			
			// A null material is passed to native code as IntPtr.Zero. The vertex layout is
			// derived from T, so T must be a type that VertexDescriptor can describe.
			int index = CreateMeshPart_private(primitiveType, vertexCount, indexCount, VertexDescriptor.FromType(typeof(T)).GlitchDescriptor, (material == null) ? IntPtr.Zero : material.Handle,
				(options & MeshOptions.DynamicVertex) != 0,
				(options & MeshOptions.DynamicIndex) != 0);
			MeshPart<T> subMesh = new MeshPart<T>(this, index);
			// The returned native index is assumed to equal parts.Count. Appending keeps the list
			// aligned with native indices.
			parts.Add(subMesh);
			return subMesh;
		}
		
		public MeshPart GetPart(int index)
		{
			InitParts();
			// No bounds check is done here; an index outside the list throws from List.
			return parts[index];
		}

		public void ClearParts()
		{
			InitParts();
			// The native parts are cleared first, then the managed list, so the two stay the same
			// length. InitParts beforehand ensures the list exists and is not left holding old
			// wrappers.
			Clear_private();
			if (parts != null)
				parts.Clear();
		}
		
		/// <summary>
		/// Indicating the number of parts
		/// </summary>
		public int PartCount{
			// This reads the native count directly and does not use the parts list, so it can
			// differ from Parts.Count if parts were created natively after the list was built.
			get{return GetPartCount_private();
			}}

		/// <summary>
		/// Parts of mesh
		/// </summary>
		public IEnumerable<MeshPart> Parts
		{
			get
			{
				InitParts();
				// After InitParts the list is never null; the fallback only guards the return
				// type.
				return parts ?? Enumerable.Empty<MeshPart>();
			}
		}

		/// <summary>
		/// Get all vertices count
		/// </summary>
		int GetAllVertexCount(VertexAttributes attribute = VertexAttributes.Position)
		{
			// Only parts that carry the attribute are counted. Example: parts with 8 and 24
			// positions give 32.
			return Parts.Where(p => p.HasAttribute(attribute)).Sum(p => p.VertexCount);
		}

		/// <summary>
		/// Get all vertices data
		/// </summary>
		/// <returns></returns>
		unsafe public T[] GetAllVertexData<T>(VertexAttributes attribute) 
		{
			int vertexCount = GetAllVertexCount(attribute);
			T[] vertices = new T[vertexCount];

			// An empty result returns early, because vertices[0] below would throw on a
			// zero-length array.
			if (vertexCount == 0)
				return vertices;

			int count = GetPartCount_private();
			// The element size comes from a boxed default value of T. For Vector3 this is 12
			// bytes, so each part advances the pointer by vertexCount * 12.
			int valueSize = Marshal.SizeOf(vertices[0]);
			using (PinnedPointer pinned = new PinnedPointer(vertices))
			{
				byte* ptr = (byte*)(IntPtr)pinned;
				for (int i = 0; i < count; i++)
				{
					var attributes = new VertexAttributesCollection(GetVertexAttributesMask_private(i));

					// Parts without the attribute are skipped, in the same order GetAllVertexCount
					// uses, so the buffer is filled with no gaps. Example: parts of 8 and 24
					// vertices write bytes 0 to 95, then 96 to 383.
					if (attributes.Contains(attribute))
					{
						int partVertexCount = GetVertexCount_private(i);
						GetVertexData_private(i, (glitch.video.E_VERTEX_ATTRIBUTE)attribute, (IntPtr)ptr, partVertexCount, valueSize);
						ptr += partVertexCount * valueSize;
					}
				}
			}
			return vertices;
		}

		/// <summary>
		/// Set all vertices data
		/// </summary>
		unsafe public void SetAllVertexData<T>(VertexAttributes attribute, T[] data) 
		{
			// This count always uses Position, whatever attribute is requested, and the data
			// length is not checked against it. The caller must supply at least as many elements
			// as the matching parts hold.
			int vertexCount = GetAllVertexCount();
			
			int count = GetPartCount_private();
			// data[0] throws on an empty array, so at least one element is required.
			int valueSize = Marshal.SizeOf(data[0]);
			using (PinnedPointer pinned = new PinnedPointer(data))
			{
				byte* ptr = (byte*)(IntPtr)pinned;
				for (int i = 0; i < count; i++)
				{
					var attributes = new VertexAttributesCollection(GetVertexAttributesMask_private(i));
					if (attributes.Contains(attribute))
					{
						int partVertexCount = GetVertexCount_private(i);
						SetVertexData_private(i, (glitch.video.E_VERTEX_ATTRIBUTE)attribute, (IntPtr)ptr, partVertexCount, valueSize);
						ptr += partVertexCount * valueSize;
					}
				}
			}
		}

		public int GetAllIndicesCount()
		{
			// Strips share indices between neighbouring primitives. A triangle strip of 4
			// triangles needs 3 + 4 - 1 = 6 indices, while a list of 4 triangles needs 4 * 3 = 12.
			return Parts.Sum((p)=> PrimitiveTypeExtensions.IsStrip(p.PrimitiveType) ? PrimitiveTypeExtensions.Size(p.PrimitiveType) + p.PrimitiveCount - 1 : p.PrimitiveCount * PrimitiveTypeExtensions.Size(p.PrimitiveType));
		}

		unsafe public ushort[] GetAllIndices()
		{
			ushort[] indices = new ushort[GetAllIndicesCount()];
			int count = GetPartCount_private();
			// Indices are 16-bit, 2 bytes each. This matches the ushort array and is the valueSize
			// passed to native code.
			int imultiple = 2;
			using (PinnedPointer pinned = new PinnedPointer(indices))
			{
				byte* ptr = (byte*)(IntPtr)pinned;
				for (int i = 0; i < count; i++)
				{
					PrimitiveType primitiveType = GetPrimitiveType_private(i);
					int primitiveCount = GetPrimitiveCount_private(i);
					// This must use the same formula as GetAllIndicesCount, or the pointer would
					// run past the pinned array.
					int partIndicesCount = PrimitiveTypeExtensions.IsStrip(primitiveType) ? primitiveCount - 1 + PrimitiveTypeExtensions.Size(primitiveType) : primitiveCount * PrimitiveTypeExtensions.Size(primitiveType);
					// translate is false, so indices are returned as stored in each part and not
					// offset by the part's base vertex.
					GetIndexData_private(i, (IntPtr)ptr, partIndicesCount, imultiple, false);
					ptr += partIndicesCount * imultiple;
				}
			}
			return indices;
		}

		unsafe public void SetAllIndices(ushort[] indices)
		{
			// This count is computed but not compared with indices.Length. The caller's array must
			// hold at least this many entries.
			int indicesCount = GetAllIndicesCount();
			int count = GetPartCount_private();
			int imultiple = 2;
			using (PinnedPointer pinned = new PinnedPointer(indices))
			{
				byte* ptr = (byte*)(IntPtr)pinned;
				for (int i = 0; i < count; i++)
				{
					PrimitiveType primitiveType = GetPrimitiveType_private(i);
					int primitiveCount = GetPrimitiveCount_private(i);
					int partIndicesCount = PrimitiveTypeExtensions.IsStrip(primitiveType) ? primitiveCount - 1 + PrimitiveTypeExtensions.Size(primitiveType) : primitiveCount * PrimitiveTypeExtensions.Size(primitiveType);
					// translate is false, so the values are written to each part as given, with no
					// base offset applied.
					SetIndexData_private(i, (IntPtr)ptr, partIndicesCount, imultiple, false);
					ptr += partIndicesCount * imultiple;
				}
			}
		}

		/// <summary>
		/// Get all vertices positions
		/// </summary>
		/// <returns></returns>
		public Vector3[] GetAllVertexPositions()
		{
			return GetAllVertexData<Vector3>(VertexAttributes.Position);
		}

		public Color32[] GetAllVertexColors()
		{
			return GetAllVertexData<Color32>(VertexAttributes.Color0);
		}

		public void SetAllVertexColors(Color32[] colors)
		{
			SetAllVertexData(VertexAttributes.Color0, colors);
		}

		/// <summary>
		/// Get all triangles
		/// </summary>
		/// <returns></returns>
		public Vector3[] GetAllTriangles()
		{
			// The size covers triangle-type parts only. Parts whose GetTriangles returns an empty
			// array add nothing and leave the offset unchanged.
			Vector3[] final = new Vector3[GetAllTrianglesCount() * 3];
			int offset = 0;

			foreach (var part in Parts)
			{
				Vector3[] partArray = part.GetTriangles();
				partArray.CopyTo(final, offset);
				offset += partArray.Length;
			}

			return final;
		}

		int GetAllTrianglesCount()
		{
			// PrimitiveCount is triangles per part, so the caller multiplies by 3 to get vertex
			// slots.
			return Parts.Where(p => p.PrimitiveType.IsTriangle()).Sum(p => p.PrimitiveCount);
		}

		public void UnsharedVertexAttribute(VertexAttributes vertexAttributes)
		{
			UnsharedVertexAttribute_private((glitch.video.E_VERTEX_ATTRIBUTE)vertexAttributes);
		}

		public bool IsVertexAttributeShared(VertexAttributes vertexAttributes1, VertexAttributes vertexAttributes2)
		{
			return IsVertexAttributeShared_private((glitch.video.E_VERTEX_ATTRIBUTE)vertexAttributes1, (glitch.video.E_VERTEX_ATTRIBUTE)vertexAttributes2);
		}

		#endregion

		public MeshComponent()
			: this(IntPtr.Zero)
		{
		}

		public MeshComponent(IntPtr sceneNode)
			: base(sceneNode)
		{
			// The shadow defaults are set in native code when the component is constructed. The
			// ReceiveShadow setter also reads World, so World must be available here.
			CastShadow = false;
			ReceiveShadow = true;
			// Skinned meshes never keep a group reference, so IsGroupMember reports true for every
			// group.
			if (!Skinned)
			{
				BeforeRenderComponentGroup = this.World.GetGroup(typeof(Component).GetMethod("OnBeforeRender"));
			}
		}
		public virtual bool IsGroupMember(ComponentGroup group)
		{
			// A non-skinned mesh reports itself outside the OnBeforeRender group only. A skinned
			// mesh stays in every group.
			return BeforeRenderComponentGroup == null || BeforeRenderComponentGroup != group;
		}
		
		/// <summary>
		/// Membership is fixed at construction, so subscribers are accepted and dropped, and the
		/// event is never raised.
		/// </summary>
		public event Action<Component, ComponentGroup> GroupMembershipChanged { add { } remove { } }
		
		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether gets if the mesh cast shadow
		/// </summary>
		public bool CastShadow
		{
			get { return GetCastShadow_private(); }
			set { SetCastShadow_private(value); }
		}

		/// <summary>
		/// Gets a value indicating whether RECEIVE_SHADOW activated on the mesh
		/// </summary>
		public bool ReceiveShadow
		{
			get { return GetReceiveShadow_private(); }
			set
			{
				// The ShadowMap technique modifier is turned on only when a shadow map exists, is
				// active, and shadows are received. Without a shadow map, only the native flag
				// changes.
				if (this.World.GetShadowMap() != null)
				{
					SetTechniqueModifierEnable("ShadowMap", (this.World.GetShadowMap().Active && value));
				}
				SetReceiveShadow_private(value);
			}
		}

		/// <summary>
		/// Return the materials
		/// </summary>
		private IEnumerable<Material> GetMaterials()
		{
			int count = GetMaterialCount_private();
			for (int i = 0; i < count; i++)
			{
				var handle = GetMaterial_private(i);
				yield return Material.FromHandle(handle);
			}
		}

		public IEnumerable<Material> Materials
		{
			get
			{
				// The material list is cached on first read. ClearMaterialCache must be called
				// when materials change outside SetMaterial or OverrideMaterial.
				if (materials == null)
					materials = GetMaterials().ToList();
				return materials;
			}
		}

		/// <summary>
		/// Material count of this mesh
		/// </summary>
		public int MaterialCount { get { return GetMaterialCount_private(); } }

		/// <summary>
		/// The native string is copied as ANSI. A null pointer gives a null string.
		/// </summary>
		public string DataID { get { return Marshal.PtrToStringAnsi(MeshComponent_GetDataID(Self)); } }
		/// <summary>
		/// Indicating if the mesh should use the depth test mecanism
		/// </summary>
		[TemplateIgnore(true)]
		[Browsable(false)]
		public bool DepthTestEnable
		{
			get { return MeshComponent_GetDepthTestEnable(Self); }
			set { MeshComponent_SetDepthTestEnable(Self, value); }
		}

		public bool AllowImplicitBoundingBoxUpdate
		{
			get { return MeshComponent_GetAllowImplicitBoundingBoxUpdate(Self); }
			set { MeshComponent_SetAllowImplicitBoundingBoxUpdate(Self, value); }
		}

		/// <summary>
		/// Check if the model is skinned
		/// </summary>
		public bool Skinned { get { return MeshComponent_GetSkinned(Self); } }

		/// <summary>
		/// This is static and native-wide: it affects every mesh, not just this instance.
		/// </summary>
		public static bool EnableHardwareSkinning { get { return MeshComponent_GetEnableHardwareSkinning(); } set { MeshComponent_SetEnableHardwareSkinning(value); } }

		public event EventHandler OnMaterialsChanged;
		#endregion


		#region Methods
		/// <summary>
		/// Clear material cache, if a material has changed by itself
		/// (not through one of the Override- or SetMaterial method),
		/// you must call that method !
		/// </summary>
		public void ClearMaterialCache(bool sendMaterialChangedEvent = true)
		{
			materials = null;
			if (sendMaterialChangedEvent)
				SendMaterialsChanged();
		}

		protected void SendMaterialsChanged()
		{
			if (OnMaterialsChanged != null)
			{
				OnMaterialsChanged(this, EventArgs.Empty);
			}
		}

		public void SetMaterial(int bufferIndex, IntPtr handle, bool sendMaterialChangedEvent = true)
		{
			SetMaterial_private(bufferIndex, handle);
			// Skinning data is rebuilt for the new material only while the component is active.
			// OnActivate rebuilds every part when it becomes active.
			if (Active)
				SetupHardwareSkinning_private(bufferIndex);
			ClearMaterialCache(sendMaterialChangedEvent);
		}

		public void OverrideMaterial(string name, Material material, bool keepOriginalParameters)
		{
			int index = 0;
			foreach (var childMaterial in Materials)
			{
				// A null or empty name matches the first material. Only the first match is
				// replaced, because of the break.
				if (string.IsNullOrEmpty(name) || string.CompareOrdinal(childMaterial.Name, name) == 0)
				{
					if (keepOriginalParameters)
						material.CopyFrom(childMaterial);
					SetMaterial_private(index, material.Handle);
					if (Active)
						SetupHardwareSkinning_private(index);

					// The cache is patched in place and not cleared, so listeners see the new
					// material without a full reload.
					if (materials != null)
						materials[index] = Material.FromHandle(material.Handle);
					SendMaterialsChanged();
					break;
				}
				index++;
			}
		}

		public int GetGeometryHash()
		{
			AxisBox3 aabb = WorldBoundingBox;
			// The hash combines the triangle count and world box corners. Meshes with the same
			// count and bounds hash equally, whatever their shape.
			return (int)HashSum.FromObjects(new object[] { GetAllTrianglesCount(), aabb.MinEdge, aabb.MaxEdge });
		}

		public override void OnStart()
		{
			// Warmup runs before the base OnStart.
			Warmup_private();
			base.OnStart();
		}

		public override void OnActivate()
		{
			base.OnActivate();

			if (this.World.GetShadowMap() != null)
			{
				// This step comes after base.OnActivate and applies the same shadow-map rule as
				// the ReceiveShadow setter.
				SetTechniqueModifierEnable("ShadowMap", (this.World.GetShadowMap().Active && ReceiveShadow));
			}

			// Skinning setup runs only once the native object exists, once per part.
			if (Created)
			{
				for (int i = 0; i < GetPartCount(); i++)
				{
					SetupHardwareSkinning_private(i);
				}
			}
		}
			
		public override void OnBeforeRender(RenderInfo renderInfo)
		{
			OnBeforeRender_private();
		}


		protected override void ConstructNative()
		{
			InitSelf(MeshComponent_Construct(), true);
		}
		protected void BindToNewSceneNodeCube_private(IntPtr gameObject)
		{
			MeshComponent_BindToNewSceneNodeCube_private(Self, gameObject);
		}


		protected void BindToNewSceneNodeSphere_private(IntPtr gameObject)
		{
			MeshComponent_BindToNewSceneNodeSphere_private(Self, gameObject);
		}


		public bool GetStaticallyBatchable(bool batchSkinnedMesh)
		{
			return MeshComponent_GetStaticallyBatchable(Self, batchSkinnedMesh);
		}


		///<summary>
		///*	\brief Indicating if the mesh should cast a shadow
		///*
		///*	\param	True or false
		///*	\return
		/// */
		protected bool GetCastShadow_private()
		{
			return MeshComponent_GetCastShadow_private(Self);
		}


		///<summary>
		///*	\brief Set the mesh should cast a shadow
		///*
		///*	\param	True or false
		/// */
		protected void SetCastShadow_private(bool value)
		{
			MeshComponent_SetCastShadow_private(Self, value);
		}


		///<summary>
		///*	\brief Indicating if the mesh should receive a shadow
		///*
		///*	\param	True or false
		///*	\return
		/// */
		protected bool GetReceiveShadow_private()
		{
			return MeshComponent_GetReceiveShadow_private(Self);
		}


		///<summary>
		///*	\brief Indicating that the mesh should receive a shadow
		///*
		///*	\param	True or false
		/// */
		protected void SetReceiveShadow_private(bool value)
		{
			MeshComponent_SetReceiveShadow_private(Self, value);
		}


		///<summary>
		///*	\brief Indicating the number of parts
		///*
		///*	\return Number of parts
		/// */
		public int GetPartCount()
		{
			return MeshComponent_GetPartCount(Self);
		}


		/// <summary>
		/// *	\brief Get the name of the mesh component (glitch::scene::IGeometryCreatorSceneNode)
		/// */
		public string GetGeometryName()
		{
			return Marshal.PtrToStringAnsi(MeshComponent_GetGeometryName(Self));
		}


		/// <summary>
		/// *	\brief Init the mesh as custom mesh
		///*			If this mesh not the type of CustomMeshComponent, it will create a new mesh and update the scene tree.
		/// */
		protected int InitCustomMesh_private()
		{
			return MeshComponent_InitCustomMesh_private(Self);
		}


		/// <summary>
		/// *	\brief Create a custom mesh part
		/// */
		protected int CreateMeshPart_private(PrimitiveType primitive, int vertexCount, int indexCount, GlitchVertexDescriptor vertexDescriptor, IntPtr material, bool dynamicVertex, bool dynamicIndex)
		{
			return MeshComponent_CreateMeshPart_private(Self, primitive, vertexCount, indexCount, vertexDescriptor, material, dynamicVertex, dynamicIndex);
		}


		///<summary>
		///*	\brief Clear the custom mesh
		/// */
		protected void Clear_private()
		{
			MeshComponent_Clear_private(Self);
		}


		/// <summary>
		/// *	\brief Get a buffer primitive count
		///*			The primitives is count
		///*			LINE_LIST: number of indices/2
		///*			LINE_STRIP: number of indices - 1
		///*			TRIANGLE_LIST: number of indices/3
		///*			TRIANGLE_STRIP: number of indices - 2
		///*			Else it returns 0
		/// */
		protected int GetPrimitiveCount_private(int bufferIndex)
		{
			return MeshComponent_GetPrimitiveCount_private(Self, bufferIndex);
		}


		///<summary>
		///*	\brief Set a buffer primitive count
		///*	\sa GetPrimitiveCount
		/// */
		protected void SetPrimitiveCount_private(int bufferIndex, int value)
		{
			MeshComponent_SetPrimitiveCount_private(Self, bufferIndex, value);
		}


		///<summary>
		/// ! Get a buffer primitive type
		/// */
		protected PrimitiveType GetPrimitiveType_private(int bufferIndex)
		{
			return MeshComponent_GetPrimitiveType_private(Self, bufferIndex);
		}


		///<summary>
		///*	\brief Indicating the number of chunks
		///*
		///*	\return Number of chunks
		/// */
		protected int GetPartCount_private()
		{
			return MeshComponent_GetPartCount_private(Self);
		}


		///<summary>
		///*	\brief Get the vertex count containing in a part buffer
		///*
		///*	\param	The buffer index
		///*	\return The vertex count
		/// */
		protected int GetVertexCount_private(int bufferIndex)
		{
			return MeshComponent_GetVertexCount_private(Self, bufferIndex);
		}


		///<summary>
		///*	\brief Get the vertex data of certain type from buffer
		///*
		///*	\param	The buffer index
		///*	\param	The type of the vertex data
		///*	\param	The preallocating destination buffer
		///*	\param	The count of vertex data to copy
		///*	\param	The size of the vertex data
		///*	\return The number of copied data
		/// */
		protected int GetVertexData_private(int bufferIndex, glitch.video.E_VERTEX_ATTRIBUTE attribute, IntPtr destBuffer, int count, int valueSize)
		{
			return MeshComponent_GetVertexData_private(Self, bufferIndex, attribute, destBuffer, count, valueSize);
		}


		///<summary>
		/// *	\brief Sets the vertex attribute data
		/// */
		protected int SetVertexData_private(int bufferIndex, glitch.video.E_VERTEX_ATTRIBUTE attribute, IntPtr sourceBuffer, int count, int valueSize)
		{
			return MeshComponent_SetVertexData_private(Self, bufferIndex, attribute, sourceBuffer, count, valueSize);
		}


		///<summary>
		/// *	\brief Set vertex data in a custom mesh
		///*	\sa SetVertexDataFast if you are sure you are providing the condition.
		/// */
		protected void SetVertexData_private(int bufferIndex, IntPtr data, int dataSize)
		{
			MeshComponent_SetVertexData_private0(Self, bufferIndex, data, dataSize);
		}


		///<summary>
		///*	\brief Get the index count containing in a part buffer
		///*
		///*	\param	The buffer index
		///*	\return The index count
		/// */
		protected int GetIndexCount_private(int bufferIndex)
		{
			return MeshComponent_GetIndexCount_private(Self, bufferIndex);
		}


		///<summary>
		///*	\brief Get the index data of certain type from buffer
		///*
		///*	\param	The buffer index
		///*	\param	The preallocating destination buffer
		///*	\param	The count of vertex data to copy
		///*	\param	The size of the value of index
		///*	\param	Indicating if the index should applied by the base number of mesh,
		///*			this is useful when we have more than one part in a mesh
		///*	\return The number of copied data
		/// */
		protected int GetIndexData_private(int bufferIndex, IntPtr destBuffer, int count, int valueSize, bool translate)
		{
			return MeshComponent_GetIndexData_private(Self, bufferIndex, destBuffer, count, valueSize, translate);
		}


		///<summary>
		///*	\brief Sets the index data
		/// */
		protected int SetIndexData_private(int bufferIndex, IntPtr sourceBuffer, int count, int valueSize, bool translate)
		{
			return MeshComponent_SetIndexData_private(Self, bufferIndex, sourceBuffer, count, valueSize, translate);
		}


		///<summary>
		///*	\brief Indicating if the vertex attribute is shared
		/// */
		protected bool IsVertexAttributeShared_private(glitch.video.E_VERTEX_ATTRIBUTE attribute1, glitch.video.E_VERTEX_ATTRIBUTE attribute2)
		{
			return MeshComponent_IsVertexAttributeShared_private(Self, attribute1, attribute2);
		}


		protected void UnsharedVertexAttribute_private(glitch.video.E_VERTEX_ATTRIBUTE attribute)
		{
			MeshComponent_UnsharedVertexAttribute_private(Self, attribute);
		}


		protected int GetMaterialCount_private()
		{
			return MeshComponent_GetMaterialCount_private(Self);
		}


		protected IntPtr GetMaterial_private(int bufferIndex)
		{
			return MeshComponent_GetMaterial_private(Self, bufferIndex);
		}


		protected void SetMaterial_private(int bufferIndex, IntPtr handle)
		{
			MeshComponent_SetMaterial_private(Self, bufferIndex, handle);
		}


		/// <summary>
		/// Updates the bounding box
		/// */
		public void UpdateBoundingBox()
		{
			MeshComponent_UpdateBoundingBox(Self);
		}


		/// <summary>
		///*	\brief Enable or disable on all the materials of the mesh, a technique modifier
		///*
		///*	\param	the modifier is the exact string the appear in the file. exp: EMK_DIFFUSE_MAP
		///*	\param	boolean to tell if you want to enable or disable the modifier
		/// */
		public void SetTechniqueModifierEnable(string techniqueModifier, bool enable)
		{
			MeshComponent_SetTechniqueModifierEnable(Self, techniqueModifier, enable);
		}


		/// <summary>
		/// /*	\brief Sets animated texture coordinate data on all materials for a specific texture unit
		///*			This is strictly just a shortcut for subsequent calls to IMaterial::setParamValue
		///*			with Animator::UVScaleOffset
		///*	\param partIdx		the index of the mesh part
		///*	\param unit			the texture unit index
		///*	\param scaleOffset	the scale and the offset for MD content
		///*	\sa					glitch::scene::Animator::UVScaleOffset
		///*	\sa					glitch::video::createMaterialStateSetter
		/// */
		public void SetTexCoordScaleOffset(int partIdx, int unit, Vector4 scaleOffset)
		{
			MeshComponent_SetTexCoordScaleOffset(Self, partIdx, unit, scaleOffset);
		}


		/// <summary>
		/// /*	\brief Gets animated texture coordinate data of the material of the part for a specific texture unit
		/// */
		public Vector4 GetTexCoordScaleOffset(int partIdx, int unit)
		{
			return MeshComponent_GetTexCoordScaleOffset(Self, partIdx, unit);
		}


		///<summary>
		///*	\brief Get bone count
		///*	\return bone count
		/// */
		public int GetBoneCount()
		{
			return MeshComponent_GetBoneCount(Self);
		}


		///<summary>
		///*	\brief Attach a skeleton to mesh
		/// */
		public void AttachSkeleton(IntPtr skeletonRoot)
		{
			MeshComponent_AttachSkeleton(Self, skeletonRoot);
		}


		public void AttachSkeletonByUID(IntPtr skeletonRoot)
		{
			MeshComponent_AttachSkeletonByUID(Self, skeletonRoot);
		}


		///<summary>
		///** \brief Enable or disable skinning
		/// */
		public void SetSkinningEnabled(bool enable)
		{
			MeshComponent_SetSkinningEnabled(Self, enable);
		}


		protected IntPtr GetVertexBufferHandlePtr_private(int partIdx)
		{
			return MeshComponent_GetVertexBufferHandlePtr_private(Self, partIdx);
		}


		protected IntPtr GetIndexBufferHandlePtr_private(int partIdx)
		{
			return MeshComponent_GetIndexBufferHandlePtr_private(Self, partIdx);
		}


		protected uint GetVertexBufferSize_private(int partIdx)
		{
			return MeshComponent_GetVertexBufferSize_private(Self, partIdx);
		}


		protected uint GetVertexBufferStride_private(int partIdx)
		{
			return MeshComponent_GetVertexBufferStride_private(Self, partIdx);
		}


		protected uint GetIndexBufferSize_private(int partIdx)
		{
			return MeshComponent_GetIndexBufferSize_private(Self, partIdx);
		}


		protected uint GetVertexAttributesMask_private(int partIdx)
		{
			return MeshComponent_GetVertexAttributesMask_private(Self, partIdx);
		}


		/// <summary>
		/// /*	\brief Sets whether the transform node associated with this scene node should be dirty every frame
		///*			When a scene node is created, the SceneNodeTransformationManager doesn't know if that node is going to
		///*			be dirty/change relative to its parent every frame or not. Therefore it sets this to true by default,
		///*			meaning the node will be checked if it's dirty/has changed really often. In order to save this
		///*			check, you can use this function to tell the transformation manager that this node will be dirty,
		///*			or not be dirty all the time.
		///*	\param dirty	A boolean value indicating if the node's transformation is always dirty
		///*	\sa	glitch::scene::SceneNodeTransformationManager
		/// */
		public void SetTransformSceneNodePulseDirty(bool dirty)
		{
			MeshComponent_SetTransformSceneNodePulseDirty(Self, dirty);
		}


		/// <summary>
		/// /*	\brief Gets whether the transform node associated with this scene node is dirty every frame
		///*	\return A boolean value indicating if the node's transformation is always dirty
		///*	\sa	glitch::scene::SceneNodeTransformationManager
		/// */
		public bool GetTransformSceneNodePulseDirty()
		{
			return MeshComponent_GetTransformSceneNodePulseDirty(Self);
		}


		/// <summary>
		/// /*	\brief Gets whether the transform node associated with this scene node is dirty
		///*	\sa	glitch::scene::SceneNodeTransformationManager
		/// */
		public bool GetTransformSceneNodeDirty()
		{
			return MeshComponent_GetTransformSceneNodeDirty(Self);
		}


		/// <summary>
		///*	\brief Sets the scene node transformation matrix to be never dirty
		///*	\param isNeverDirty	A boolean value indicating if the node's transformation is never dirty
		///*	\sa	glitch::scene::SceneNodeTransformationManager
		/// */
		public void SetTransformSceneNodeIsNeverDirty(bool isNeverDirty)
		{
			MeshComponent_SetTransformSceneNodeIsNeverDirty(Self, isNeverDirty);
		}


		/// <summary>
		/// /*	\brief Sets activeness of the transform node associated with this scene node
		///*	\param active	A boolean value indicating if the node's transformation is active or inactive
		///*	\sa	glitch::scene::SceneNodeTransformationManager
		/// */
		public void SetTransformSceneNodeActive(bool active)
		{
			MeshComponent_SetTransformSceneNodeActive(Self, active);
		}


		/// <summary>
		/// /*	\brief Update the cached transformation matrix using the actual absolute transformation of this scene node
		///*			This is strictly used for culling.
		/// */
		public void UpdateCachedTransformation()
		{
			MeshComponent_UpdateCachedTransformation(Self);
		}


		///<summary>
		///*	\brief Set a default culling type for this mesh
		/// */
		public void SetAutomaticCulling(glitch.scene.E_CULLING_TYPE cullingType)
		{
			MeshComponent_SetAutomaticCulling(Self, cullingType);
		}


		/// <summary>
		///*	\brief Setup skinning data for hardware skinning
		/// */
		protected void SetupHardwareSkinning_private(int meshBufferIdx)
		{
			MeshComponent_SetupHardwareSkinning_private(Self, meshBufferIdx);
		}


		protected void SetSkinningMode_private(int meshBufferIdx, SkinningMode mode)
		{
			MeshComponent_SetSkinningMode_private(Self, meshBufferIdx, mode);
		}


		protected SkinningMode GetSkinningMode_private(int meshBufferIdx)
		{
			return MeshComponent_GetSkinningMode_private(Self, meshBufferIdx);
		}


		///<summary>
		///*	\brief Warm up the mesh
		/// */
		protected void Warmup_private()
		{
			MeshComponent_Warmup_private(Self);
		}


		/// <summary>
		/// * \brief Inherited: called before rendering the object
		/// */
		protected void OnBeforeRender_private()
		{
			MeshComponent_OnBeforeRender_private(Self);
		}


		protected void SetBoundingBox_private(AxisBox3 boundingBox)
		{
			// The box is passed by address from this stack copy, so it is valid only for the
			// length of the native call.
			MeshComponent_SetBoundingBox_private(Self, (IntPtr)(&boundingBox));
		}
		#endregion


		public abstract class MeshPartInternal
		{
			MeshComponent meshComponent;
			int partIndex;
			Material material;

			public Type VertexType { get; private set; }

			internal MeshPartInternal(MeshComponent meshComponent, int partIndex, Type vertexType = null)
			{
				this.meshComponent = meshComponent;
				this.partIndex = partIndex;
				this.VertexType = vertexType;
			}

			public void SetVertices<T>(T[] vertices) where T : struct
			{
				// The exact element type must match the type the part was created with; null
				// VertexType rejects all types.
				if (vertices.GetType().GetElementType() != VertexType)
					throw new Exception("Incompatible vertex type in SubMesh.SetVertex().");
				
				// An empty array is skipped, because GetValue(0) below would throw.
				if (vertices.Length == 0)
					return;
				
				using (var ptr = new PinnedPointer(vertices))
					meshComponent.SetVertexData_private(partIndex, (IntPtr)ptr, vertices.Length * (Marshal.SizeOf(vertices.GetValue(0))));
			}

			public void SetVertices<T>(VertexAttributes attribute, T[] vertices) where T : struct
			{
				// An empty array is skipped before GetValue(0) is reached. Unlike the overload
				// above, the element type is not checked here.
				if (vertices.Length == 0)
					return;

				using (var ptr = new PinnedPointer(vertices))
					meshComponent.SetVertexData_private(partIndex, (glitch.video.E_VERTEX_ATTRIBUTE)attribute, (IntPtr)ptr, vertices.Length, Marshal.SizeOf(vertices.GetValue(0)));
			}

			public T[] GetVertices<T>(VertexAttributes attribute) where T : struct
			{
				T[] vertices = new T[meshComponent.GetVertexCount_private(partIndex)];
				using (var ptr = new PinnedPointer(vertices))
					meshComponent.GetVertexData_private(partIndex, (glitch.video.E_VERTEX_ATTRIBUTE)attribute, (IntPtr)ptr, vertices.Length, Marshal.SizeOf(vertices.GetValue(0)));
				return vertices;
			}

			public void SetIndices(int[] indices, MeshIndexOptions options = MeshIndexOptions.Translate)
			{
				// checked makes any index above 65535 or below 0 throw OverflowException, and
				// nothing is sent to native code.
				var indicesArray = indices.Select(x => checked((ushort)x)).ToArray();
				SetIndices(indicesArray, options);
			}

			public void SetIndices(ushort[] indices, MeshIndexOptions options = MeshIndexOptions.Translate)
			{
				using (var ptr = new PinnedPointer(indices))
				{
					// With Translate, which is the default, native code applies the part's base
					// vertex to the indices.
					bool translate = (options & MeshIndexOptions.Translate) != 0;
					meshComponent.SetIndexData_private(partIndex, (IntPtr)ptr, indices.Length, sizeof(ushort), translate);
				}
			}

			public T[] GetIndices<T>(MeshIndexOptions options = MeshIndexOptions.Translate)
			{
				var indices = new ushort[meshComponent.GetIndexCount_private(partIndex)];
				using (var ptr = new PinnedPointer(indices))
				{
					bool translate = (options & MeshIndexOptions.Translate) != 0;
					meshComponent.GetIndexData_private(partIndex, (IntPtr)ptr, indices.Length, sizeof(ushort), translate);
				}

				// Only ushort and int are supported. For int, values are widened from the ushort
				// buffer after the native copy.
				if (typeof(T) == typeof(ushort))
					return (T[])(object)indices;
				else if (typeof(T) == typeof(int))
					return (T[])(object)indices.Select(i => (int)i).ToArray();
				else
					throw new NotSupportedException(string.Format("Index type '{0}' not supported", typeof(T).Name));
			}

			/// <summary>
			/// Get the primitive type
			/// </summary>
			public PrimitiveType PrimitiveType
			{
				get { return meshComponent.GetPrimitiveType_private(partIndex); }
			}


			/// <summary>
			/// Size of primitives, it can be:
			/// Line: number of indices/2
			/// Strip: number of indices - 1
			/// Triangle: number of indices/3
			/// TriangleStip: number of indices/3 - 2
			/// 
			/// Actually this is a ushort instead of a vertex index.
			/// </summary>
			public int PrimitiveCount
			{
				get { return meshComponent.GetPrimitiveCount_private(partIndex); }
				set { meshComponent.SetPrimitiveCount_private(partIndex, value); }
			}

			/// <summary>
			/// Get the amount of the vertices
			/// </summary>
			public int VertexCount
			{
				get { return meshComponent.GetVertexCount_private(partIndex); }
			}

			public int IndexCount
			{
				get { return meshComponent.GetIndexCount_private(partIndex); }
			}

			/// <summary>
			/// Indicating if the mesh has certain vertex buffer
			/// </summary>
			public bool HasAttribute(VertexAttributes attribute)
			{
				return Attributes.Contains(attribute);
			}

			/// <summary>
			/// Attributes of vertices to create if the the part is not initialized.
			/// </summary>
			public VertexAttributesCollection Attributes
			{
				get
				{
					return new VertexAttributesCollection(meshComponent.GetVertexAttributesMask_private(partIndex));
				}
			}

			/// <summary>
			/// Get and set the material to the part of mesh
			/// </summary>
			public Material Material
			{
				get
				{
					if (material == null)
					{
						IntPtr handle = meshComponent.GetMaterial_private(partIndex);
						material = Material.FromHandle(handle);
					}

					return material;
				}

				set
				{
					// A null cached material with a null value goes on to material.Handle and
					// throws. The getter is not used here, so the cache may be null.
					if ((material == null && value != null) || (material.Handle != value.Handle))
					{
						material = value;

						// This goes through SetMaterial, so skinning setup and the
						// material-changed event also run for this part.
						meshComponent.SetMaterial(partIndex, material.Handle, true);
					}

				}
			}

			public Vector3[] GetTriangles()
			{
				PrimitiveType type = PrimitiveType;
				if (!type.IsTriangle())
					return new Vector3[0];

				Vector3[] vertices = GetVertices<Vector3>(VertexAttributes.Position);

				if (type.IsIndexed())
				{
					Vector3[] trianglePositions = new Vector3[PrimitiveCount * 3];
					// Untranslated indices are used to look up this part's own vertex array, so
					// they fall within this part's vertex count.
					var indexesOriginal = GetIndices<ushort>(MeshIndexOptions.None);

					// The array reads PrimitiveCount * 3 indices. Example: 4 triangles read
					// indices 0 to 11.
					for (int i = 0; i < trianglePositions.Length; i++)
						trianglePositions[i] = vertices[indexesOriginal[i]];

					return trianglePositions;
				}
				// A non-indexed triangle part returns its raw positions. For strips this is not
				// expanded into separate triangles.
				return vertices;
			}

			public MeshStatistics Statistics
			{
				get
				{
					return new MeshStatistics
					{
						VertexSizeInBytes = meshComponent.GetVertexBufferSize_private(partIndex),
						IndexSizeInBytes = meshComponent.GetIndexBufferSize_private(partIndex),
						VertexStride = meshComponent.GetVertexBufferStride_private(partIndex),
						VertexHandle = meshComponent.GetVertexBufferHandlePtr_private(partIndex),
						IndexHandle = meshComponent.GetIndexBufferHandlePtr_private(partIndex)
					};
				}
			}

			public SkinningMode SkinningMode
			{
				get { return meshComponent.GetSkinningMode_private(partIndex); }
				set { meshComponent.SetSkinningMode_private(partIndex, value); }
			}

		}

		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A nonzero level means the token belongs to an ancestor class, so the call is handed
			// to the base with the level lowered by one.
			if (level != 0)
			{
				base.SetFastValue(token, level-1, value);
			}
			else
			{
				switch(token)
				{
				case 1:
					parts = (List<MeshPart>)value;
				break;
				case 2:
					canPart = (bool)value;
				break;
				case 3:
					BeforeRenderComponentGroup = (ComponentGroup)value;
				break;
				case 4:
					materials = (List<Material>)value;
				break;
				case 5:
					OnMaterialsChanged = (EventHandler)value;
				break;
				// Tokens 6 and 7 are read-only members (PartCount, Parts), so setting them does
				// nothing and throws no error.
				case 6:
				case 7:
				break;
				case 8:
					this.CastShadow = (bool)value;
				break;
				case 9:
					this.ReceiveShadow = (bool)value;
				break;
				// Tokens 10, 11 and 12 are read-only as well (Materials, MaterialCount, DataID),
				// and token 15 is Skinned, which has no setter. Writes to all of these are
				// ignored.
				case 10:
				case 11:
				case 12:
				break;
				case 13:
					this.DepthTestEnable = (bool)value;
				break;
				case 14:
					this.AllowImplicitBoundingBoxUpdate = (bool)value;
				break;
				case 15:
				break;
				// Any token outside 1 to 15 at this level raises FastAccessException.
				default:
					throw new FastAccessException(token);
				}
			}
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return base.GetFastValue(token, level-1);
			}
			else
			{
				// Read tokens mirror the write switch. Tokens 6 and 7 read live data from native
				// code and are not cached fields.
				switch(token)
				{
				case 1:
				   return parts;
				case 2:
				   return canPart;
				case 3:
				   return BeforeRenderComponentGroup;
				case 4:
				   return materials;
				case 5:
				   return OnMaterialsChanged;
				case 6:
				   return this.PartCount;
				case 7:
				   return this.Parts;
				case 8:
				   return this.CastShadow;
				case 9:
				   return this.ReceiveShadow;
				case 10:
				   return this.Materials;
				case 11:
				   return this.MaterialCount;
				case 12:
				   return this.DataID;
				case 13:
				   return this.DepthTestEnable;
				case 14:
				   return this.AllowImplicitBoundingBoxUpdate;
				case 15:
				   return this.Skinned;
				default:
				   throw new FastAccessException(token);
				}
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static new int GetIndex(FastTokenKey fastTokenKey, int level)
		{
			// The map is built lazily on first use. The method is synchronized, so two threads
			// cannot both build it at once.
			if (__FastAccessMap == null)
			{
				// Token numbers here must match the switch cases in SetFastValue and GetFastValue.
				// Adding a member means updating all three places.
				__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(15)
				{
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "parts"), 1},
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "canPart"), 2},
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "BeforeRenderComponentGroup"), 3},
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "materials"), 4},
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "OnMaterialsChanged"), 5},
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "PartCount"), 6},
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "Parts"), 7},
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "CastShadow"), 8},
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "ReceiveShadow"), 9},
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "Materials"), 10},
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "MaterialCount"), 11},
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "DataID"), 12},
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "DepthTestEnable"), 13},
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "AllowImplicitBoundingBoxUpdate"), 14},
					{ new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MeshComponent", "Skinned"), 15},
				};
			}
			
			int token;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
			{
				// Unknown keys are resolved by the base class one level up; SetFastValue and
				// GetFastValue undo this by passing level - 1 to the base when the level is not 0.
				token = SceneNodeComponent.GetIndex(fastTokenKey, level + 1);
			}
			else
			{
				// A key found in this class's map gets the level packed into the top byte, so
				// token 3 at level 1 becomes 3 | (1 << 24) = 0x01000003. A key not found here is
				// passed to the base class with level + 1, and the base encodes its own level the
				// same way.
				token = token | (level << 24);
			}
			return token;
		}

	}
#pragma warning restore 1591
}
