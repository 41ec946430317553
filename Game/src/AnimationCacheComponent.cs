using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

#pragma warning disable 0414
namespace Game
{
	/// <summary>
	/// Component to create a new bind pose from the game's current state. This pose can then be used to reset the animation system to that state.
	/// </summary>
	[Ixtarex.Engine.Component("Animation/Animation Cache", false)]
	public class AnimationCacheComponent : Component, IFastAccess
	{
		/// <summary>
		/// Token map shared by every instance; built lazily on first lookup and filled with fixed
		/// token numbers 1 to 15 that must match the cases in SetFastValue and GetFastValue.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// If true we save the local transform for each bone in the hierarchy, otherwise we save the world position of each bone
		/// </summary>
		public bool SaveLocalTransform { get { return saveLocalTransform; } set { saveLocalTransform = value; if (value) {SelectedBones = new List<string>();}} }
		private bool saveLocalTransform = false;

		/// <summary>
		/// The list of saved presets.
		/// </summary>
		[Browsable(false)]
		public List<BaseAnimationPreset> SavedPresets{get; set;} = new List<BaseAnimationPreset>();

		/// <summary>
		/// List of bone we want to save, if empty or SaveLocalTransform is true it would mean all bone
		/// </summary>
		[VisibleIfNot("SaveLocalTransform")]
		public List<string> SelectedBones { get; set; } = new List<string>();

		/// <summary>
		/// The binder component associated with this cache component
		/// </summary>
		private AnimationBinderComponent animationBinder;

		/// <summary>
		/// Returns true if the animation binder is not null and loaded
		/// </summary>
		public bool BinderLoaded { get { return animationBinder?.Loaded ?? false; } }

		/// <summary>
		/// The GameObject we want to do work on, usually this is the hips bone of an animated character
		/// </summary>
		public GameObject TargetGameObject { get; set; }

		/// <summary>
		/// The name of the selected preset
		/// </summary>
		private string selectedPreset = null;
		/// <summary>
		/// The name of the animation clip associated to the current selected preset.
		/// </summary>
		[InfoText]
		[TemplateIgnore(true)]
		public string SelectedAnimationClip { get; set; } = null;

		/// <summary>
		/// The time of the animation clip associated to the current selected preset.
		/// </summary>
		[InfoText]
		[TemplateIgnore(true)]
		public string SelectedAnimationTime { get; set; } = null;

		/// <summary>
		/// The name of the new preset. If not set no new preset will be created
		/// </summary>
		[TemplateIgnore(true)]
		public string NewPresetId { get; set; } = null;
		/// <summary>
		/// The name of the animation clip to use when creating a new preset. If not set the current clip will be used
		/// </summary>
		[TemplateIgnore(true)]
		public string NewPresetAnimationClip { get; set; } = null;
		/// <summary>
		/// The time of the animation clip to use when creating a new preset. If not set the current time will be used
		/// </summary>
		[TemplateIgnore(true)]
		public float NewPresetAnimationTime { get; set; } = -1f;

		/// <summary>
		/// The name of the selected preset
		/// </summary>
		[Choice("SelectedPreset_Values")]
		public string SelectedPreset
		{
			get
			{
				return selectedPreset;
			}
			set
			{
				selectedPreset = value;
				// Presets are matched by Id with FirstOrDefault, so if two presets share an Id
				// only the first one is ever found here.
				var pres = SavedPresets.FirstOrDefault(x => x.Id == selectedPreset);
				SelectedAnimationClip = pres?.ClipName;
				// With no match the clip becomes null but the time shows "0", so the info fields
				// still have a time to display when nothing is selected.
				SelectedAnimationTime = pres != null ? pres.ClipTime.ToString() : "0";
			}
		}

		/// <summary>
		/// Compiles a list of the possible presets
		/// </summary>
		[TemplateIgnore(true)]
		[Browsable(false)]
		public Dictionary<string, string> SelectedPreset_Values
		{
			get
			{
				// "(None)" maps to an empty string, which matches no preset Id and so clears the
				// selection.
				var res = new Dictionary<string, string>() { { "(None)", "" } };
				for (int i = 0; i < SavedPresets.Count; i++)
				{
					// Dictionary.Add throws on a duplicate key, so two presets with the same Id,
					// or one with Id "(None)", make this list fail to build.
					res.Add(SavedPresets[i].Id, SavedPresets[i].Id);
				}
				return res;
			}
		}

		/// <summary>
		/// Adds a preset to the list of available poses, using the NewPresetId, NewPresetAnimationClip and NewPresetAnimationTime settings.
		/// </summary>
		[Verb]
		public void AddPreset()
		{
			AddPresetAtTime(NewPresetAnimationClip, NewPresetAnimationTime, NewPresetId);
			// The selection is set even when the add failed, so the info fields then show a null
			// clip and time "0".
			SelectedPreset = NewPresetId;
		}

		/// <summary>
		/// Removes a preset from the list of available poses.
		/// </summary>
		[Verb]
		public void RemovePreset()
		{
			RemovePreset(SelectedPreset);
		}
		/// <summary>
		/// Updates a preset, overwriting its saved animation state, using the NewPresetId, NewPresetAnimationClip and NewPresetAnimationTime settings.
		/// </summary>
		[Verb]
		public void UpdatePreset()
		{
			UpdatePreset(SelectedPreset);
			// Assigning the property to itself runs its setter again, which refreshes the clip and
			// time info fields from the preset list.
			SelectedPreset = SelectedPreset;
		}

		/// <summary>
		/// Resets the preset list (for command prompt use in particular)
		/// </summary>
		public void ResetPresets()
		{
			// Replaces the list rather than clearing it, so any reference held to the old list
			// keeps its presets.
			SavedPresets = new List<BaseAnimationPreset>();
		}

		/// <summary>
		/// Method called to initialize the component
		/// </summary>
		protected override void OnCreate()
		{
			base.OnCreate();
			// The binder is looked up once here; every preset creation needs it loaded, so without
			// one creation always returns null.
			animationBinder = GetComponent<AnimationBinderComponent>();
			if (animationBinder == null)
			{
				Ixtarex.Log.Error("No AnimationBinderComponent found on character, please add one.");
			}
		}

		/// <summary>
		/// Adds a preset to the list of available poses.
		/// </summary>
		/// <param name="animationClip">The name of the clip we wish to check</param>
		/// <param name="animationTime">The time in the animation</param>
		/// <param name="newId">The id of the new preset</param>
		/// <param name="mirrored">True if the preset is mirrored</param>
		/// <returns>True if the preset was generated successfully and added to the list.</returns>
		public bool AddPresetAtTime(string animationClip, float animationTime, string newId, bool mirrored = false)
		{
			var pres = CreatePresetAtTime(animationClip, animationTime, newId, mirrored);
			// A null preset from creation is passed on, and AddPreset turns it into a false
			// result.
			return AddPreset(newId, pres);
		}
		/// <summary>
		/// Adds a preset to the list of available poses.
		/// </summary>
		/// <param name="animationClip">The name of the clip we wish to check</param>
		/// <param name="animationTimeMS">The time in the animation in seconds for mamorized animations</param>
		/// <param name="newId">The id of the new preset</param>
		/// <param name="mirrored">True if the preset is mirrored</param>
		/// <returns>True if the preset was generated successfully and added to the list.</returns>
		public bool AddPresetAtTimeMS(string animationClip, float animationTimeMS, string newId, bool mirrored = false)
		{
			var pres = CreatePresetAtTimeMS(animationClip, animationTimeMS, newId, mirrored);
			return AddPreset(newId, pres);
		}
		/// <summary>
		/// Adds a preset to the list of available poses.
		/// </summary>
		/// <param name="newId">The id of the new preset</param>
		/// <returns>True if the preset was generated successfully and added to the list.</returns>
		public bool AddPreset(string newId, BaseAnimationPreset newPreset)
		{
			if (newPreset != null)
			{
				SavedPresets.Add(newPreset);
				// Marks SavedPresets as overridden on this instance so the edited list is kept
				// instead of the template value.
				SetTemplateOverride(TName.PropertyName("SavedPresets"), true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Generates a new preset with the given parameters
		/// </summary>
		/// <param name="animationClip">The name of the clip we wish to check</param>
		/// <param name="animationTime">The time in the animation</param>
		/// <param name="newId">The id of the new preset</param>
		/// <param name="mirrored">True if the preset is mirrored</param>
		/// <returns>The new preset or null if we weren't able to create it</returns>
		public BaseAnimationPreset CreatePresetAtTime(string animationClip, float animationTime, string newId, bool mirrored = false)
		{
			// Nothing is created without a loaded binder, a target and a non-empty id; callers get
			// null in that case.
			if (BinderLoaded && TargetGameObject != null && !string.IsNullOrEmpty(newId))
			{
				// A null or empty clip keeps whatever clip the binder is already playing.
				if (!string.IsNullOrEmpty(animationClip))
					animationBinder.CurrentClipName = animationClip;
				// A negative time, such as the -1 default of NewPresetAnimationTime, keeps the
				// binder's current time.
				if (animationTime >= 0)
					animationBinder.Time = animationTime ;
				// Mirror is always written, so a call with the default false turns mirroring off
				// on the binder.
				animationBinder.Mirror = mirrored;

				return DoCreatePreset(newId);
			}
			return null;
		}
		/// <summary>
		/// Generates a new preset with the given parameters
		/// </summary>
		/// <param name="animationClip">The name of the clip we wish to check</param>
		/// <param name="animationTimeMS">The time in the animation in seconds for mamorized animations</param>
		/// <param name="newId">The id of the new preset</param>
		/// <param name="mirrored">True if the preset is mirrored</param>
		/// <returns>The new preset or null if we weren't able to create it</returns>
		public BaseAnimationPreset CreatePresetAtTimeMS(string animationClip, float animationTimeMS, string newId, bool mirrored = false)
		{
			if (BinderLoaded && TargetGameObject != null && !string.IsNullOrEmpty(newId))
			{
				if (!string.IsNullOrEmpty(animationClip))
					animationBinder.CurrentClipName = animationClip;
				// Same rule as CreatePresetAtTime: a negative time keeps the current one. Here the
				// value goes to TimeMS.
				if (animationTimeMS >= 0)
					animationBinder.TimeMS = animationTimeMS;
				animationBinder.Mirror = mirrored;
				var result = DoCreatePreset(newId);
				// Unlike CreatePresetAtTime, this path also records the mirror flag on the preset.
				result.IsMirror = mirrored;
				return result;
			}
			return null;
		}
		/// <summary>
		/// Captures the binder's clip and time and the bone positions of TargetGameObject under one
		/// new preset. The binder must already be posed, so callers set clip, time and mirror
		/// first.
		/// </summary>
		private BaseAnimationPreset DoCreatePreset(string id)
		{
			var preset = new BaseAnimationPreset
			{
				Id = id,
				ClipName = animationBinder.CurrentClipName,
				ClipTime = animationBinder.Time,
			};

			// Local mode stores LocalPosition for every child. The other two branches store
			// WorldPosition.
			if (SaveLocalTransform)
			{
				for (int i = 0; i < TargetGameObject.AllChildren.Count; ++i)
				{
					var bone = TargetGameObject.AllChildren[i];
					// When bone names repeat, only the first child with that name is kept; Add
					// would throw on a duplicate key.
					if (!preset.BonesPositions.ContainsKey(bone.Name))
					{
						preset.BonesPositions.Add(bone.Name, bone.LocalPosition);
					}
				}
			}
			else if (SelectedBones?.Any() == true)
			{
				// Selected names that are not found are skipped silently, so the preset may hold
				// fewer bones than were selected.
				for (int i = 0; i < SelectedBones.Count; ++i)
				{
					var bone = TargetGameObject.GetChildByName(SelectedBones[i], true);
					if (bone != null)
					{//save world position or the world pos will be overwrite before next child check
						// There is no duplicate check here, so a name listed twice in
						// SelectedBones makes Add throw.
						preset.BonesPositions.Add(SelectedBones[i], bone.WorldPosition);
					}
				}
			}
			else
			{
				// An empty or null selection falls back to storing world positions for all
				// children.
				for (int i = 0; i < TargetGameObject.AllChildren.Count; ++i)
				{
					var bone = TargetGameObject.AllChildren[i];
					if (!preset.BonesPositions.ContainsKey(bone.Name))
					{
						preset.BonesPositions.Add(bone.Name, bone.WorldPosition);
					}
				}
			}

			return preset;
		}

		/// <summary>
		/// Removes a preset from the list of available poses.
		/// </summary>
		/// <param name="id">The name of the preset we wish to remove</param>
		/// <returns>True if the preset exsists and was removed, false otherwise</returns>
		public bool RemovePreset(string id)
		{
			// Only the first preset with a matching Id is removed; any others with the same Id
			// stay in the list.
			var pres = SavedPresets?.FirstOrDefault(x => x.Id == id);
			if (pres != null)
			{
				SavedPresets.Remove(pres);
				SetTemplateOverride(TName.PropertyName("SavedPresets"), true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Updates a preset, overwriting its saved animation state, using the NewPresetId, NewPresetAnimationClip and NewPresetAnimationTime settings.
		/// </summary>
		/// <param name="id">The name of the preset we wish to update</param>
		/// <returns>True if the preset exsists and was updated, false otherwise</returns>
		public bool UpdatePreset(string id)
		{
			var pres = SavedPresets?.FirstOrDefault(x => x.Id == id);
			if (pres != null)
			{
				// The update removes the old preset and adds a new one built from the NewPreset
				// settings, so the result may get a different Id from the one given. If creation
				// fails, the old preset is kept and false is returned.
				var newPres = CreatePresetAtTime(NewPresetAnimationClip, NewPresetAnimationTime, NewPresetId);
				if (newPres == null)
					return false;
				RemovePreset(id);
				AddPreset(NewPresetId, newPres);
				SetTemplateOverride(TName.PropertyName("SavedPresets"), true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Synchronized guards the lazy build of the shared map when several threads look up
		/// tokens.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int ResolveAnimationCacheComponentFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(15) {
[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "animationBinder")]=1,[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "saveLocalTransform")]=2,[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "selectedPreset")]=3,[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "BinderLoaded")]=4,[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "TargetGameObject")]=5,[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "SavedPresets")]=6,[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "SaveLocalTransform")]=7,[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "SelectedBones")]=8,[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "SelectedPreset")]=9,[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "SelectedPreset_Values")]=10,[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "SelectedAnimationClip")]=11,[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "SelectedAnimationTime")]=12,[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "NewPresetId")]=13,[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "NewPresetAnimationClip")]=14,[new FastTokenKey("[Game.dll]Game.AnimationCacheComponent", "NewPresetAnimationTime")]=15};
			int r;
			// Tokens not declared here are passed to the base lookup one level up. Found tokens
			// carry the level in the high byte, for example token 6 at level 1 gives 6 | 1<<24 =
			// 0x01000006.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out r))
				r = ResolveFastToken(fastTokenKey, level + 1);
			else r |= (level << 24);
			return r;
		}

		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A non-zero level means the token belongs to a base type, so the call goes up with
			// the level reduced by one.
			if (level != 0)
				{WriteFastValue(token, level-1, value); return;}

			switch (token)
			{
			// BinderLoaded and SelectedPreset_Values are read-only, so writing to them is ignored.
			case 4: break;
			case 10: break;
			case 1:
				animationBinder = (global::Ixtarex.Engine.AnimationBinderComponent)value;
				break;
			case 2:
				// Writes the field directly, unlike token 7, so SelectedBones is not cleared.
				saveLocalTransform = (global::System.Boolean)value;
				break;
			case 3:
				selectedPreset = (global::System.String)value;
				break;
			case 5:
				this.TargetGameObject = (global::Ixtarex.Engine.GameObject)value;
				break;
			case 6:
				this.SavedPresets = (global::System.Collections.Generic.List<BaseAnimationPreset>)value;
				break;
			case 7:
				// Goes through the property setter, so setting true also clears SelectedBones.
				this.SaveLocalTransform = (global::System.Boolean)value;
				break;
			case 8:
				this.SelectedBones = (global::System.Collections.Generic.List<System.String>)value;
				break;
			case 9:
				// Goes through the setter, which also refreshes SelectedAnimationClip and
				// SelectedAnimationTime.
				this.SelectedPreset = (global::System.String)value;
				break;
			case 11:
				this.SelectedAnimationClip = (global::System.String)value;
				break;
			case 12:
				this.SelectedAnimationTime = (global::System.String)value;
				break;
			case 13:
				this.NewPresetId = (global::System.String)value;
				break;
			case 14:
				this.NewPresetAnimationClip = (global::System.String)value;
				break;
			case 15:
				this.NewPresetAnimationTime = (global::System.Single)value;
				break;
			default:
				throw new FastAccessException(token);
			}
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			// Same level routing as SetFastValue: a non-zero level sends the read to the base
			// type.
			if (level != 0)
				return ReadFastValue(token, level-1);

			switch (token)
			{
			case 1: return animationBinder;
			case 2: return saveLocalTransform;
			case 3: return selectedPreset;
			case 4: return this.BinderLoaded;
			case 5: return this.TargetGameObject;
			case 6: return this.SavedPresets;
			case 7: return this.SaveLocalTransform;
			case 8: return this.SelectedBones;
			case 9: return this.SelectedPreset;
			case 10: return this.SelectedPreset_Values;
			case 11: return this.SelectedAnimationClip;
			case 12: return this.SelectedAnimationTime;
			case 13: return this.NewPresetId;
			case 14: return this.NewPresetAnimationClip;
			case 15: return this.NewPresetAnimationTime;
			default:
				throw new FastAccessException(token);
			}

		}
	}
}
#pragma warning restore 0414
