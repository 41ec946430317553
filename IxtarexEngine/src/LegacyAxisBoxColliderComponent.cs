namespace Ixtarex.Engine
{
	/// <summary>
	/// A box collider aligned with the game object's axes: AxisBox in the object's space, moved,
	/// turned and scaled with the object; the world's line queries (World.CollideAllWithLine)
	/// find it on its collision layer.
	/// </summary>
	[Component("Physics/Legacy Axis Box Collider", true)]
	public class LegacyAxisBoxColliderComponent : Component
	{
		public AxisBox3 AxisBox { get; set; } = AxisBox3.FromPointSize(Vector3.Zero, 1);

		public CollisionLayer CollisionLayer { get; set; } = CollisionLayer.Default;
	}
}
