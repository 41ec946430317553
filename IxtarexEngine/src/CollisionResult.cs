namespace Ixtarex.Engine
{
	/// <summary>
	/// Where a line met a collider: the collider, its game object, the point in the world and
	/// its distance from the line's start.
	/// </summary>
	public class CollisionResult
	{
		public Component Collider { get; set; }

		public GameObject GameObject => Collider?.GameObject;

		public Vector3 Position { get; set; }

		public float Distance { get; set; }
	}
}
