/*
 * The kind of a scene node, either a GameObject or a specific component type, with None at 0.
 * Values follow declaration order, so inserting a member shifts every later value.
 */
namespace Ixtarex.Engine
{
	public enum SceneNodeType
	{
		None, 
		GameObject,         
		MaterialComponent,         
		EmbeddedAnimatorComponent,         
		MeshComponent,         
		LightComponent,
		CameraComponent,
		BillboardComponent,         
		ParticleSystemComponent,         
		ParticleSystem3Component,        
		ForceComponent,         
		SnapComponent,
		NodeBinderComponent
	}
}
