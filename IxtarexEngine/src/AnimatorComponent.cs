/*
 * Wraps a native animator object so that a game object's animation is driven from managed
 * properties. Setting the database path, character, package or root state machine rebuilds the
 * native root context, but only after the component has been created. Dictionary and
 * ignored-target changes only raise dirty flags, and OnUpdate reapplies them before advancing the
 * native animation each frame. Runtime animation variables are read and written by index through
 * thin pass-through calls, and the name lists behind the editor choices are read back from the
 * native side.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Ixtarex.Templates;

#pragma warning disable CS0114
#pragma warning disable CS0108

namespace Ixtarex.Engine
{
	/// <summary>
	/// Each frame OnUpdate first applies any pending clip-dictionary and filter changes and then
	/// advances the native animation, so a list assigned during a frame takes effect on the next
	/// update.
	/// </summary>
	[Component("Animation/Animator", false)]
	[KeepInHeadlessMode(false)]
	public class AnimatorComponent : BaseAnimatorComponent, IFastAccess
	{
		/// <summary>
		/// Null or empty means no database: UpdateRootContext then resets the root context, and
		/// CharacterNames returns an empty dictionary.
		/// </summary>
		private string databasePath;
		/// <summary>
		/// UpdateRootContext needs both this and databasePath to be non-empty before it builds a
		/// root context.
		/// </summary>
		private string character;
		/// <summary>
		/// Passed to the native side as it stands, with no empty or null check.
		/// </summary>
		private string animationPackage;
		/// <summary>
		/// Applied only when non-empty, and only right after a root context has been created.
		/// </summary>
		private string rootStateMachine;
		/// <summary>
		/// Set by the Dictionaries setter and by every root context rebuild; OnUpdate clears it
		/// once UpdateDictionary has run.
		/// </summary>
		private bool dictionaryIsDirty;
		/// <summary>
		/// Each non-null entry is applied in list order through OverrideClips_private.
		/// </summary>
		private List<string> dictionaries;
		/// <summary>
		/// Set by the IgnoredTargets setter and by every root context rebuild; OnUpdate clears it
		/// once UpdateAnimationFilter has run.
		/// </summary>
		private bool animationFilterIsDirty;
		/// <summary>
		/// Target names without a suffix; UpdateAnimationFilter appends "-node" before passing each
		/// one on.
		/// </summary>
		private List<string> ignoredTargets;

		/// <summary>
		/// All of these entry points use the Cdecl convention and the "nativeengine" library; most
		/// take the component's native handle as their first argument.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_Construct", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr AnimatorComponent_Construct();
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_CreateRootContext_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_CreateRootContext_private(IntPtr self, string databasePath, IntPtr gameObject, string actor, string animPackRef);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_ResetRootContext_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_ResetRootContext_private(IntPtr self);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_SetStateMachine_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_SetStateMachine_private(IntPtr self, string stateMachine);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_RaiseEvent", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_RaiseEvent(IntPtr self, string eventName);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetVariableIndex", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AnimatorComponent_GetVariableIndex(IntPtr self, string variableName);
		/// <summary>
		/// Marshals the bool as one byte, which the native signature needs; the default four-byte
		/// marshaling would not match it.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_SetBoolValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_SetBoolValue(IntPtr self, int idx, [MarshalAs(UnmanagedType.U1)] bool value);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_SetIntValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_SetIntValue(IntPtr self, int idx, int value);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_SetUIntValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_SetUIntValue(IntPtr self, int idx, uint value);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_SetFloatValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_SetFloatValue(IntPtr self, int idx, float value);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_SetVector2Value", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_SetVector2Value(IntPtr self, int idx, IntPtr value);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_SetVector3Value", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_SetVector3Value(IntPtr self, int idx, IntPtr value);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_SetQuaternionValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_SetQuaternionValue(IntPtr self, int idx, IntPtr value);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_SetColorValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_SetColorValue(IntPtr self, int idx, IntPtr value);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_SetStringValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_SetStringValue(IntPtr self, int idx, string value);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetBoolValue", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool AnimatorComponent_GetBoolValue(IntPtr self, int idx);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetIntValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AnimatorComponent_GetIntValue(IntPtr self, int idx);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetUIntValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern uint AnimatorComponent_GetUIntValue(IntPtr self, int idx);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetFloatValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern float AnimatorComponent_GetFloatValue(IntPtr self, int idx);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetVector2Value", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_GetVector2Value(IntPtr self, int idx, IntPtr ret);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetVector3Value", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_GetVector3Value(IntPtr self, int idx, IntPtr ret);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetQuaternionValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_GetQuaternionValue(IntPtr self, int idx, IntPtr ret);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetColorValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_GetColorValue(IntPtr self, int idx, IntPtr ret);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetStringValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr AnimatorComponent_GetStringValue(IntPtr self, int idx);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_Reload", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_Reload(IntPtr self, string databasePath);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_RestoreClips_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_RestoreClips_private(IntPtr self);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_OverrideClips_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_OverrideClips_private(IntPtr self, string dictionaryName);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_ResolveDictionaryClips_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_ResolveDictionaryClips_private(IntPtr self);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_IgnoreTarget_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_IgnoreTarget_private(IntPtr self, string name);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_ResetAnimationFilter_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_ResetAnimationFilter_private(IntPtr self);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_SetAnimSystem_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_SetAnimSystem_private(IntPtr self, IntPtr animSystem);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_Update_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_Update_private(IntPtr self, float dtMs);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_LoadDatabase_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_LoadDatabase_private(IntPtr self, string databasePath);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetCharacterCount", CallingConvention = CallingConvention.Cdecl)]
		private static extern uint AnimatorComponent_GetCharacterCount(IntPtr self, string databasePath);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetCharacterName", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr AnimatorComponent_GetCharacterName(IntPtr self, string databasePath, uint index);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetAnimationPackageCount", CallingConvention = CallingConvention.Cdecl)]
		private static extern uint AnimatorComponent_GetAnimationPackageCount(IntPtr self);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetAnimationPackageName", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr AnimatorComponent_GetAnimationPackageName(IntPtr self, uint index);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetAnimationStateMachineCount", CallingConvention = CallingConvention.Cdecl)]
		private static extern uint AnimatorComponent_GetAnimationStateMachineCount(IntPtr self);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetAnimationStateMachineName", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr AnimatorComponent_GetAnimationStateMachineName(IntPtr self, uint index);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetGlobalTimeScale_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern float AnimatorComponent_GetGlobalTimeScale_private(IntPtr self);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_SetGlobalTimeScale_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_SetGlobalTimeScale_private(IntPtr self, float newTimeScale);
		/// <summary>
		/// The pointer this returns is released with MoreMarshal.DestroyNativeString once
		/// CurrentStates has copied the text.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetCurrentStates_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr AnimatorComponent_GetCurrentStates_private(IntPtr self);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetAnimationVariables", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr AnimatorComponent_GetAnimationVariables(IntPtr self);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetAnimationTrackWeightTables", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr AnimatorComponent_GetAnimationTrackWeightTables(IntPtr self);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetAnimationEvents", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr AnimatorComponent_GetAnimationEvents(IntPtr self);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_GetCurrentClips", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr AnimatorComponent_GetCurrentClips(IntPtr self);
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_IsDatabaseWatcherSupported", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool AnimatorComponent_IsDatabaseWatcherSupported();
		[DllImport("nativeengine", EntryPoint = "AnimatorComponent_OpenGlitchAGE", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AnimatorComponent_OpenGlitchAGE(string databasePath);

		/// <summary>
		/// Subscribes to the application-wide data-change event so that an edited database file can
		/// trigger a reload.
		/// </summary>
		public AnimatorComponent()
		{
			GameApplication.Instance.DataChanged += Game_DataChanged;
			Disposing += AnimatorComponent_Disposing;
		}

		/// <summary>
		/// Runs on Disposing and removes the handler, so the application instance no longer holds
		/// this component or calls into it after disposal.
		/// </summary>
		public void AnimatorComponent_Disposing()
		{
			GameApplication.Instance.DataChanged -= Game_DataChanged;
		}

		/// <summary>
		/// Setting a new path loads that database and rebuilds the root context; assigning the same
		/// value does nothing.
		/// </summary>
		[FileName("Collada Databases", "*.bdae")]
		public string DatabasePath
		{
			get { return databasePath; }
			set
			{
				if (databasePath != value)
				{
					databasePath = value;

					// The field already holds the new value when this throws, so the getter
					// returns the missing path even though nothing was loaded.
					if (!string.IsNullOrEmpty(databasePath) && !GlfStream.Exists(databasePath))
					{
						throw new System.IO.FileNotFoundException(databasePath);
					}

					// The anim system handle is passed to the native object before the database is
					// loaded.
					AnimSystem_private = World.GetAnimSystemHandle();
					LoadDatabase_private(databasePath);

					UpdateRootContext();
				}
			}
		}

		/// <summary>
		/// The Choice argument matches the name of the CharacterNames property, which supplies the
		/// selectable values.
		/// </summary>
		[Choice("CharacterNames")]
		public string Character
		{
			get { return character; }
			set
			{
				if (character != value)
				{
					character = value;
					UpdateRootContext();
				}
			}
		}

		[Choice("AnimationPackageNames")]
		public string AnimationPackage
		{
			get { return animationPackage; }
			set
			{
				if (animationPackage != value)
				{
					animationPackage = value;
					UpdateRootContext();
				}
			}
		}

		[Choice("AnimationStateMachineNames")]
		public string RootStateMachine
		{
			get { return rootStateMachine; }
			set
			{
				if (rootStateMachine != value)
				{
					rootStateMachine = value;
					UpdateRootContext();
				}
			}
		}

		/// <summary>
		/// Reads and writes go straight to the native object; no managed copy is kept.
		/// </summary>
		public float GlobalTimeScale
		{
			get => GlobalTimeScale_private;
			set => GlobalTimeScale_private = value;
		}

		/// <summary>
		/// Builds the list on every read by asking the native side for each character name in the
		/// current database.
		/// </summary>
		[TemplateIgnore(true)]
		public Dictionary<string, string> CharacterNames
		{
			get
			{
				List<string> characterNames = new List<string> { };
				if (!string.IsNullOrEmpty(databasePath))
				{
					uint count = GetCharacterCount(databasePath);
					for (uint i = 0; i < count; i++)
					{
						characterNames.Add(GetCharacterName(databasePath, i));
					}
				}

				// Each name becomes both key and value, for example "Hero" maps to "Hero"; a name
				// that repeats would make ToDictionary throw.
				return characterNames.ToDictionary(s => s) ?? new Dictionary<string, string>();
			}
		}

		[TemplateIgnore(true)]
		public Dictionary<string, string> AnimationPackageNames
		{
			// Takes no path and reads whatever package list the native object currently holds.
			get
			{
				List<string> animationPackageNames = new List<string> { };
				uint count = GetAnimationPackageCount();
				for (uint i = 0; i < count; i++)
				{
					animationPackageNames.Add(GetAnimationPackageName(i));
				}
				return animationPackageNames.ToDictionary(s => s);
			}
		}

		[TemplateIgnore(true)]
		public Dictionary<string, string> AnimationStateMachineNames
		{
			get
			{
				List<string> animationStateMachineNames = new List<string> { };
				uint count = GetAnimationStateMachineCount();
				for (uint i = 0; i < count; i++)
				{
					animationStateMachineNames.Add(GetAnimationStateMachineName(i));
				}


				// Distinct drops repeated names first, so a repeated state machine name yields one
				// entry and ToDictionary does not throw.
				return animationStateMachineNames.Distinct().ToDictionary(s => s) ?? new Dictionary<string, string>();
			}
		}


		[TemplateIgnore(true)]
		public string CurrentStates
		{
			// Copies the native text into a managed string and then frees the native buffer, which
			// is why the pointer is kept in a local.
			get
			{
				IntPtr cppStr = CurrentStates_private;
				string str = MoreMarshal.NativeStringToString(cppStr);
				MoreMarshal.DestroyNativeString(cppStr);
				return str;
			}
		}

		/// <summary>
		/// Rebuilds or clears the native root context from the four stored fields.
		/// </summary>
		void UpdateRootContext()
		{
			// Before creation the setters only store their values; OnActivate calls this again,
			// which applies them.
			if (Created)
			{
				if (!string.IsNullOrEmpty(databasePath) && !string.IsNullOrEmpty(character))
				{
					AnimSystem_private = World.GetAnimSystemHandle();
					// For example, with databasePath "hero.bdae" and character "Hero", a root
					// context is built for this game object's native handle using those names and
					// the current package.
					CreateRootContext_private(databasePath, ((INativeReference)GameObject).Self, character, animationPackage);

					if (!string.IsNullOrEmpty(rootStateMachine))
					{
						SetStateMachine_private(rootStateMachine);
					}

					// A new root context needs the dictionaries and filter applied again, so both
					// are marked for the next OnUpdate.
					dictionaryIsDirty = true;
					animationFilterIsDirty = true;
				}
				else
				{
					// Reached when either the path or the character is empty, so clearing one of
					// them tears down any existing context.
					ResetRootContext_private();
				}
			}
		}

		/// <summary>
		/// Builds the root context from the stored fields once the component becomes active.
		/// </summary>
		public override void OnActivate()
		{
			UpdateRootContext();
		}

		/// <summary>
		/// Releases the root context; reactivating rebuilds it through OnActivate.
		/// </summary>
		public override void OnDeactivate()
		{
			ResetRootContext_private();
		}

		/// <summary>
		/// The pending dictionary and filter changes are applied before Update_private, so the
		/// animation advanced this frame already uses them.
		/// </summary>
		public override void OnUpdate()
		{
			base.OnUpdate();

			if (dictionaryIsDirty)
			{
				UpdateDictionary();
				dictionaryIsDirty = false;
			}

			if (animationFilterIsDirty)
			{
				UpdateAnimationFilter();
				animationFilterIsDirty = false;
			}

			// Passes the Milliseconds value of the world's delta time as the native update's time
			// step.
			Update_private(World.DeltaTime.Milliseconds);
		}

		void Game_DataChanged(object sender, GameApplication.DataChangedEventArgs e)
		{
			// Uses a substring match, so a changed file "hero.bdae" matches the path
			// "chars/hero.bdae"; a reload happens only when the native side reports no database
			// watcher of its own.
			if (!IsDatabaseWatcherSupported() && databasePath != null && databasePath.Contains(e.FilePath)) { Reload(databasePath); }
		}

		/// <summary>
		/// Only assigning a list raises the dirty flag; adding to or removing from the current list
		/// in place is not noticed.
		/// </summary>
		public List<string> Dictionaries
		{
			get => dictionaries;
			set
			{
				dictionaries = value;
				dictionaryIsDirty = true;
			}
		}

		/// <summary>
		/// Restores the clips first and then applies each dictionary in order, so rerunning it
		/// starts from the same base instead of stacking overrides; the final resolve runs even
		/// when the list is null.
		/// </summary>
		void UpdateDictionary()
		{
			RestoreClips_private();
			if (dictionaries != null)
			{
				foreach (string dictionary in dictionaries)
				{
					if (dictionary != null) { OverrideClips_private(dictionary); }
				}
			}
			ResolveDictionaryClips_private();
		}

		/// <summary>
		/// As with Dictionaries, only a new assignment marks the filter for reapplication.
		/// </summary>
		public List<string> IgnoredTargets
		{
			get => ignoredTargets;
			set
			{
				ignoredTargets = value;
				animationFilterIsDirty = true;
			}
		}

		/// <summary>
		/// Clears the filter and then adds back every non-empty target, so the native filter ends
		/// up matching the current list.
		/// </summary>
		void UpdateAnimationFilter()
		{
			ResetAnimationFilter_private();
			if (ignoredTargets != null)
			{
				foreach (string ignoredTarget in ignoredTargets)
				{
					// For example, "Spine" is passed on as "Spine-node".
					if (!string.IsNullOrEmpty(ignoredTarget)) { IgnoreTarget_private(ignoredTarget + "-node"); }
				}

			}
		}

		/// <summary>
		/// A null path is passed on as an empty string; an empty path is still passed through
		/// GetAbsolutePath.
		/// </summary>
		[Verb("Edit Graphs")]
		public void EditGraphs()
		{
			OpenGlitchAGE(databasePath != null ? GameApplication.GetAbsolutePath(databasePath) : string.Empty);
		}

		/// <summary>
		/// Creates the native object and stores its handle, which every wrapper below reads through
		/// INativeReference.Self.
		/// </summary>
		protected override void ConstructNative()
		{
			InitSelf(AnimatorComponent_Construct(), true);
		}

		/// <summary>
		/// This wrapper and the ones below pass the component's native handle with their arguments
		/// and add no checks of their own.
		/// </summary>
		protected void CreateRootContext_private(string databasePath, IntPtr gameObject, string actor, string animPackRef)
		{
			AnimatorComponent_CreateRootContext_private(((INativeReference)this).Self, databasePath, gameObject, actor, animPackRef);
		}

		protected void ResetRootContext_private()
		{
			AnimatorComponent_ResetRootContext_private(((INativeReference)this).Self);
		}

		protected void SetStateMachine_private(string stateMachine)
		{
			AnimatorComponent_SetStateMachine_private(((INativeReference)this).Self, stateMachine);
		}

		public void RaiseEvent(string eventName)
		{
			AnimatorComponent_RaiseEvent(((INativeReference)this).Self, eventName);
		}

		/// <summary>
		/// The returned index is what the Set and Get value methods take, so it can be looked up
		/// once and reused.
		/// </summary>
		public int GetVariableIndex(string variableName)
		{
			return AnimatorComponent_GetVariableIndex(((INativeReference)this).Self, variableName);
		}

		public void SetBoolValue(int idx, [MarshalAs(UnmanagedType.U1)] bool value)
		{
			AnimatorComponent_SetBoolValue(((INativeReference)this).Self, idx, value);
		}

		public void SetIntValue(int idx, int value)
		{
			AnimatorComponent_SetIntValue(((INativeReference)this).Self, idx, value);
		}

		public void SetUIntValue(int idx, uint value)
		{
			AnimatorComponent_SetUIntValue(((INativeReference)this).Self, idx, value);
		}

		public void SetFloatValue(int idx, float value)
		{
			AnimatorComponent_SetFloatValue(((INativeReference)this).Self, idx, value);
		}

		/// <summary>
		/// Passes the address of the parameter's local copy, which remains valid only for the
		/// duration of the native call.
		/// </summary>
		public unsafe void SetVector2Value(int idx, Vector2 value)
		{
			AnimatorComponent_SetVector2Value(((INativeReference)this).Self, idx, (IntPtr)(&value));
		}

		public unsafe void SetVector3Value(int idx, Vector3 value)
		{
			AnimatorComponent_SetVector3Value(((INativeReference)this).Self, idx, (IntPtr)(&value));
		}

		public unsafe void SetQuaternionValue(int idx, Quaternion value)
		{
			AnimatorComponent_SetQuaternionValue(((INativeReference)this).Self, idx, (IntPtr)(&value));
		}

		public unsafe void SetColorValue(int idx, Color value)
		{
			AnimatorComponent_SetColorValue(((INativeReference)this).Self, idx, (IntPtr)(&value));
		}

		public void SetStringValue(int idx, string value)
		{
			AnimatorComponent_SetStringValue(((INativeReference)this).Self, idx, value);
		}

		public bool GetBoolValue(int idx)
		{
			return AnimatorComponent_GetBoolValue(((INativeReference)this).Self, idx);
		}

		public int GetIntValue(int idx)
		{
			return AnimatorComponent_GetIntValue(((INativeReference)this).Self, idx);
		}

		public uint GetUIntValue(int idx)
		{
			return AnimatorComponent_GetUIntValue(((INativeReference)this).Self, idx);
		}

		public float GetFloatValue(int idx)
		{
			return AnimatorComponent_GetFloatValue(((INativeReference)this).Self, idx);
		}

		/// <summary>
		/// The native side fills the default-initialised struct through its address, and the filled
		/// struct is then returned by value.
		/// </summary>
		public unsafe Vector2 GetVector2Value(int idx)
		{
			Vector2 result = default(Vector2);
			AnimatorComponent_GetVector2Value(((INativeReference)this).Self, idx, (IntPtr)(&result));
			return result;
		}

		public unsafe Vector3 GetVector3Value(int idx)
		{
			Vector3 result = default(Vector3);
			AnimatorComponent_GetVector3Value(((INativeReference)this).Self, idx, (IntPtr)(&result));
			return result;
		}

		public unsafe Quaternion GetQuaternionValue(int idx)
		{
			Quaternion result = default(Quaternion);
			AnimatorComponent_GetQuaternionValue(((INativeReference)this).Self, idx, (IntPtr)(&result));
			return result;
		}

		public unsafe Color GetColorValue(int idx)
		{
			Color result = default(Color);
			AnimatorComponent_GetColorValue(((INativeReference)this).Self, idx, (IntPtr)(&result));
			return result;
		}

		/// <summary>
		/// PtrToStringAnsi copies the text into a managed string; a null pointer gives null.
		/// </summary>
		public string GetStringValue(int idx)
		{
			return Marshal.PtrToStringAnsi(AnimatorComponent_GetStringValue(((INativeReference)this).Self, idx));
		}

		/// <summary>
		/// Uses the argument rather than the databasePath field; Game_DataChanged passes the field.
		/// </summary>
		public void Reload(string databasePath)
		{
			AnimatorComponent_Reload(((INativeReference)this).Self, databasePath);
		}

		protected void RestoreClips_private()
		{
			AnimatorComponent_RestoreClips_private(((INativeReference)this).Self);
		}

		protected void OverrideClips_private(string dictionaryName)
		{
			AnimatorComponent_OverrideClips_private(((INativeReference)this).Self, dictionaryName);
		}

		protected void ResolveDictionaryClips_private()
		{
			AnimatorComponent_ResolveDictionaryClips_private(((INativeReference)this).Self);
		}

		protected void IgnoreTarget_private(string name)
		{
			AnimatorComponent_IgnoreTarget_private(((INativeReference)this).Self, name);
		}

		protected void ResetAnimationFilter_private()
		{
			AnimatorComponent_ResetAnimationFilter_private(((INativeReference)this).Self);
		}

		protected void Update_private(float dtMs)
		{
			AnimatorComponent_Update_private(((INativeReference)this).Self, dtMs);
		}

		protected void LoadDatabase_private(string databasePath)
		{
			AnimatorComponent_LoadDatabase_private(((INativeReference)this).Self, databasePath);
		}

		/// <summary>
		/// Takes an explicit path, so it can query a database other than the one this component has
		/// loaded.
		/// </summary>
		public uint GetCharacterCount(string databasePath)
		{
			return AnimatorComponent_GetCharacterCount(((INativeReference)this).Self, databasePath);
		}

		public string GetCharacterName(string databasePath, uint index)
		{
			return Marshal.PtrToStringAnsi(AnimatorComponent_GetCharacterName(((INativeReference)this).Self, databasePath, index));
		}

		public uint GetAnimationPackageCount()
		{
			return AnimatorComponent_GetAnimationPackageCount(((INativeReference)this).Self);
		}

		public string GetAnimationPackageName(uint index)
		{
			return Marshal.PtrToStringAnsi(AnimatorComponent_GetAnimationPackageName(((INativeReference)this).Self, index));
		}

		public uint GetAnimationStateMachineCount()
		{
			return AnimatorComponent_GetAnimationStateMachineCount(((INativeReference)this).Self);
		}

		public string GetAnimationStateMachineName(uint index)
		{
			return Marshal.PtrToStringAnsi(AnimatorComponent_GetAnimationStateMachineName(((INativeReference)this).Self, index));
		}

		/// <summary>
		/// Static and handle-free, so it can be called before any component exists.
		/// </summary>
		public static bool IsDatabaseWatcherSupported()
		{
			return AnimatorComponent_IsDatabaseWatcherSupported();
		}

		/// <summary>
		/// Static; EditGraphs calls it with an absolute path or an empty string.
		/// </summary>
		public static void OpenGlitchAGE(string databasePath)
		{
			AnimatorComponent_OpenGlitchAGE(databasePath);
		}

		/// <summary>
		/// Write-only; both DatabasePath and UpdateRootContext set it from
		/// World.GetAnimSystemHandle before loading or building.
		/// </summary>
		protected IntPtr AnimSystem_private
		{
			set { AnimatorComponent_SetAnimSystem_private(((INativeReference)this).Self, value); }
		}

		protected float GlobalTimeScale_private
		{
			get { return AnimatorComponent_GetGlobalTimeScale_private(((INativeReference)this).Self); }
			set { AnimatorComponent_SetGlobalTimeScale_private(((INativeReference)this).Self, value); }
		}

		/// <summary>
		/// Returns a raw native string that the caller must free; CurrentStates does this.
		/// </summary>
		protected IntPtr CurrentStates_private
		{
			get { return AnimatorComponent_GetCurrentStates_private(((INativeReference)this).Self); }
		}

		/// <summary>
		/// This property and the three below copy native text with PtrToStringAnsi on every read.
		/// </summary>
		[TemplateIgnore(true)]
		public string AnimationVariables
		{
			get { return Marshal.PtrToStringAnsi(AnimatorComponent_GetAnimationVariables(((INativeReference)this).Self)); }
		}

		[TemplateIgnore(true)]
		public string AnimationTrackWeightTables
		{
			get { return Marshal.PtrToStringAnsi(AnimatorComponent_GetAnimationTrackWeightTables(((INativeReference)this).Self)); }
		}

		[TemplateIgnore(true)]
		public string AnimationEvents
		{
			get { return Marshal.PtrToStringAnsi(AnimatorComponent_GetAnimationEvents(((INativeReference)this).Self)); }
		}

		[TemplateIgnore(true)]
		public string CurrentClips
		{
			get { return Marshal.PtrToStringAnsi(AnimatorComponent_GetCurrentClips(((INativeReference)this).Self)); }
		}
	}
}
