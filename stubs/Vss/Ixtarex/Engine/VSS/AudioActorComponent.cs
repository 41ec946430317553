// Stand-in for the sound engine's engine side (Ixtarex.Engine.VSS): a component that plays sound through an
// actor of the sound system. It plays nothing: its actions and variables go to the sound system stand-in.

using Ixtarex.Templates;
using Ixtarex.VSSFramework;

namespace Ixtarex.Engine.VSS
{
	[Component("Audio/Audio Actor", false)]
	public class AudioActorComponent : Component
	{
		/// <summary>
		/// The sound system's actor; 0 before OnCreate and after OnDestroy.
		/// </summary>
		[TemplateIgnore(true)]
		public uint Id { get; private set; }

		protected override void OnCreate()
		{
			base.OnCreate();
			Id = SoundSystem.CreateActor();
		}

		protected override void OnDestroy()
		{
			SoundSystem.DestroyActor(Id);
			Id = 0;
			base.OnDestroy();
		}

		public void StartAction(string actionLabel)
		{
			SoundSystem.StartAction(Id, actionLabel);
		}

		public void SetVariable(string name, float value)
		{
			SoundSystem.SetVariable(Id, name, value);
		}
	}
}
