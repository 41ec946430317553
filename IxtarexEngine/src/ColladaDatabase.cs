using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A Collada file loaded by the native engine (see ColladaManager): its tree of scene nodes
	/// and its materials.
	/// </summary>
	public class ColladaDatabase
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int ColladaDatabase_GetNodeCount(IntPtr database);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ColladaDatabase_GetNode(IntPtr database, int index);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ColladaDatabase_GetMaterial(IntPtr database, string uid);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int ColladaDatabase_GetAnimationClipCount(IntPtr database);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ColladaDatabase_GetAnimationClip(IntPtr database, int index);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ColladaDatabase_ConstructAnimatorPackage(string fileName, string packageId);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ColladaDatabase_ConstructAnimator(string fileName);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ColladaDatabase_ConstructScene(string fileName, IntPtr world);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ColladaDatabase_ReleaseScene(IntPtr scene);

		private ColladaDatabase(IntPtr handle, string fileName)
		{
			Handle = handle;
			FileName = fileName;
		}

		public IntPtr Handle { get; private set; }

		public string FileName { get; private set; }

		/// <summary>
		/// The database of the file, through the application's ColladaManager (which keeps it
		/// cached); with a factory, the scenes are built by that factory.
		/// </summary>
		public static ColladaDatabase FromFile(string fileName, IntPtr? factory = null)
		{
			ColladaManager manager = GameApplication.Instance.GetSystem<ColladaManager>();
			IntPtr handle = factory.HasValue ? manager.GetDatabase(fileName, factory.Value) : manager.GetDatabase(fileName);
			return handle == IntPtr.Zero ? null : new ColladaDatabase(handle, fileName);
		}

		/// <summary>
		/// The top scene nodes of the file.
		/// </summary>
		public IEnumerable<ColladaDatabaseNode> Children
		{
			get
			{
				int count = ColladaDatabase_GetNodeCount(Handle);
				for (int i = 0; i < count; i++)
				{
					yield return new ColladaDatabaseNode(ColladaDatabase_GetNode(Handle, i));
				}
			}
		}

		/// <summary>
		/// The number of animation clips in the file.
		/// </summary>
		public int GetAnimationClipCount()
		{
			return ColladaDatabase_GetAnimationClipCount(Handle);
		}

		public string GetAnimationClip(int index)
		{
			return Marshal.PtrToStringAnsi(ColladaDatabase_GetAnimationClip(Handle, index));
		}

		/// <summary>
		/// An animator of the animation package of that id (the file's current one without) in
		/// the file; IntPtr.Zero when it has none.
		/// </summary>
		public static IntPtr ConstructAnimatorPackacge(string fileName, string packageId = null)
		{
			return ColladaDatabase_ConstructAnimatorPackage(fileName, packageId);
		}

		/// <summary>
		/// An animator of all the animation clips of the file; IntPtr.Zero when it has none.
		/// </summary>
		public static IntPtr ConstructAnimator(string fileName)
		{
			return ColladaDatabase_ConstructAnimator(fileName);
		}

		/// <summary>
		/// The native scene of the file, built in the world; release it with ReleaseScene.
		/// </summary>
		public static IntPtr ConstructScene(string fileName, World world)
		{
			return ColladaDatabase_ConstructScene(fileName, ((INativeReference)world).Self);
		}

		public static void ReleaseScene(IntPtr scene)
		{
			ColladaDatabase_ReleaseScene(scene);
		}

		public ColladaMaterial GetMaterial(string uid)
		{
			IntPtr material = ColladaDatabase_GetMaterial(Handle, uid);
			return material == IntPtr.Zero ? null : new ColladaMaterial(material);
		}
	}

	/// <summary>
	/// A scene node of a Collada file: a game object, or a component of its parent node.
	/// </summary>
	public class ColladaDatabaseNode
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern SceneNodeType ColladaDatabaseNode_GetType(IntPtr node);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ColladaDatabaseNode_GetName(IntPtr node);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ColladaDatabaseNode_GetUID(IntPtr node);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int ColladaDatabaseNode_GetChildCount(IntPtr node);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ColladaDatabaseNode_GetChild(IntPtr node, int index);

		internal ColladaDatabaseNode(IntPtr handle)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; private set; }

		public SceneNodeType Type => ColladaDatabaseNode_GetType(Handle);

		public string Name => Marshal.PtrToStringAnsi(ColladaDatabaseNode_GetName(Handle));

		/// <summary>
		/// The node's id in the file, unique in it.
		/// </summary>
		public string UID => Marshal.PtrToStringAnsi(ColladaDatabaseNode_GetUID(Handle));

		public IEnumerable<ColladaDatabaseNode> Children
		{
			get
			{
				int count = ColladaDatabaseNode_GetChildCount(Handle);
				for (int i = 0; i < count; i++)
				{
					yield return new ColladaDatabaseNode(ColladaDatabaseNode_GetChild(Handle, i));
				}
			}
		}
	}

	/// <summary>
	/// A material of a Collada file, as its exporter wrote it: IsDefault for the exporter's
	/// standard material, whose textures and blending are given here.
	/// </summary>
	public class ColladaMaterial
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ColladaMaterial_GetName(IntPtr material);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ColladaMaterial_IsDefault(IntPtr material);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ColladaMaterial_IsAlpha(IntPtr material);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr ColladaMaterial_GetBaseColor(IntPtr material);

		internal ColladaMaterial(IntPtr handle)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; private set; }

		public string Name => Marshal.PtrToStringAnsi(ColladaMaterial_GetName(Handle));

		public bool IsDefault => ColladaMaterial_IsDefault(Handle);

		public bool Alpha => ColladaMaterial_IsAlpha(Handle);

		/// <summary>
		/// The base color texture file, relative to the data path.
		/// </summary>
		public string BaseColor => Marshal.PtrToStringAnsi(ColladaMaterial_GetBaseColor(Handle));
	}
}
