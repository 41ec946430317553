using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Layout
{
	/// <summary>
	/// Places the children of a container.
	/// </summary>
	public interface ILayout
	{
		DisplayObjectContainer Container { get; set; }

		void UpdateLayout();

		void SuspendLayout();

		void ResumeLayout();
	}
}
