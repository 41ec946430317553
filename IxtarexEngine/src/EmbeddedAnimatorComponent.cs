using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Plays the clips embedded in the game object's own Collada file, one at a time, looping or
	/// not; a clip that ends without looping raises "clipEnd".
	/// </summary>
	[Component("Animation/Embedded Animator", false)]
	[KeepInHeadlessMode(false)]
	public class EmbeddedAnimatorComponent : BaseAnimatorComponent
	{
		#region extern

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static IntPtr EmbeddedAnimatorComponent_Construct();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static int EmbeddedAnimatorComponent_GetClipIndex(IntPtr self, string clipName);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void EmbeddedAnimatorComponent_SetCurrentClip(IntPtr self, int clip);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static int EmbeddedAnimatorComponent_GetCurrentClip(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void EmbeddedAnimatorComponent_SetLoop(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool loop);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private extern static bool EmbeddedAnimatorComponent_GetLoop(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private extern static void EmbeddedAnimatorComponent_Update_private(IntPtr self, float dtMs);

		#endregion

		/// <summary>
		/// The index of the clip of that name, -1 when the file has none.
		/// </summary>
		public int GetClipIndex(string clipName)
		{
			return EmbeddedAnimatorComponent_GetClipIndex(((INativeReference)this).Self, clipName);
		}

		/// <summary>
		/// The clip played, from its start when set; -1 plays none.
		/// </summary>
		[Templates.TemplateIgnore(true)]
		public int CurrentClip
		{
			get { return EmbeddedAnimatorComponent_GetCurrentClip(((INativeReference)this).Self); }
			set { EmbeddedAnimatorComponent_SetCurrentClip(((INativeReference)this).Self, value); }
		}

		public bool Loop
		{
			get { return EmbeddedAnimatorComponent_GetLoop(((INativeReference)this).Self); }
			set { EmbeddedAnimatorComponent_SetLoop(((INativeReference)this).Self, value); }
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			FakeUpdate(World.DeltaTime.Milliseconds);
		}

		/// <summary>
		/// Moves the animation on by dtMs milliseconds at once, outside the frame's update (0 poses
		/// the object at the current time).
		/// </summary>
		public void FakeUpdate(float dtMs)
		{
			EmbeddedAnimatorComponent_Update_private(((INativeReference)this).Self, dtMs);
		}

		protected override void ConstructNative()
		{
			InitSelf(EmbeddedAnimatorComponent_Construct(), true);
		}
	}
}
