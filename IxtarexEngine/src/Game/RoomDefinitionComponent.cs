using Ixtarex.Engine;

namespace Game
{
	/// <summary>
	/// A kind of room that a RoomGridFieldComponent paints its tiles with, shown in Color.
	/// </summary>
	[Component("Scripting/Room Definition", true)]
	public class RoomDefinitionComponent : Component
	{
		public Color Color { get; set; } = Color.Grey;
	}
}
