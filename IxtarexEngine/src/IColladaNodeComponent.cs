using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A component made from a node of a Collada file, bound to that node of the native scene
	/// once the model's scene is built.
	/// </summary>
	public interface IColladaNodeComponent
	{
		void BindToNode(IntPtr node);
	}
}
