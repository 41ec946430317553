namespace Ixtarex.Engine
{
	/// <summary>
	/// The key of a world-wide event whose handlers get arguments of type T (see
	/// World.AddHandler and World.RaiseEvent).
	/// </summary>
	public class WorldEvent<T>
	{
		public string Name { get; private set; }

		public WorldEvent(string name)
		{
			Name = name;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
