//------------------------[Generated code]------------------------------

namespace UserInterface.Controls.Beat {
	using Ixtarex.Engine;
	using Ixtarex.Engine.UI.Controls;
	using Ixtarex.Engine.UI;
	using Ixtarex.Engine.Math;
	using Ixtarex.Aspects;
	using Ixtarex.Engine.UI.Animation;
	using Ixtarex.Engine.UI.Flash.Filters;
	using Ixtarex.Engine.UI.Flash.Text;
	using Ixtarex.Engine.UI.Sprites;
	using Ixtarex.Engine.UI.Flash.Display;
	using Game.Gameplay;
	using UserInterface.Controls.Beat;
	using UserInterface.Controls.Beat.Parts;
	using UserInterface.Controls.Menus.Debug;
	using UserInterface.GameExtensions;
	using System.Runtime.CompilerServices;

	public partial class BeatActionControl  : IFastAccess 
	{

		/// <summary>
		/// Writes the member picked by token when level is 0, meaning a member declared in this
		/// class; any other level goes to the base class's WriteFastValue with the level reduced by
		/// one, so each level counts one step up the inheritance chain.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A level of 1 reaches Button's own members as level 0 there, which matches the level
			// + 1 that ResolveFastAccessToken adds when it hands an unknown name to Button.
			if (level != 0) base.WriteFastValue(token, level - 1, value);
			else switch (token)
			{
				// Tokens 24 to 42 belong to get-only members: CurrentTime, IsDisabled and the
				// child-lookup properties. Writes to them are accepted and discarded without
				// throwing.
				case 24: break;
				case 25: break;
				case 26: break;
				case 27: break;
				case 28: break;
				case 29: break;
				case 30: break;
				case 31: break;
				case 32: break;
				case 33: break;
				case 34: break;
				case 35: break;
				case 36: break;
				case 37: break;
				case 38: break;
				case 39: break;
				case 40: break;
				case 41: break;
				case 42: break;
		
			// The value is unboxed with an exact cast. A boxed double or int passed for this float
			// throws InvalidCastException, and null throws for every int, float and bool case.
			case 1: ReferenceRadius = (float)value;   break;

			// Cases 2 and 3 write the fields directly and bypass the BeatPattern setter. No
			// listeners move, BeatTimeData is not refreshed, and beatAction is not re-derived from
			// the pattern.
			case 2: beatPattern = ((Game.Gameplay.BeatPattern)value);   break;

			case 3: beatAction = ((Game.Gameplay.BeatAction)value);   break;

			case 4: touchPosition = ((Ixtarex.Engine.Vector2)value);   break;

			case 5: touchID = (int)value;   break;

			case 6: resultCompleteDelayedCall = ((Ixtarex.Engine.UI.Animation.Tween)value);   break;

			case 7: isHintShown = (bool)value;   break;

			case 8: relativeX = (float)value;   break;

			case 9: relativeY = (float)value;   break;

			case 10: isTouchDown = (bool)value;   break;

			case 11: isTouchOver = (bool)value;   break;

			case 12: result = ((Game.Gameplay.BeatActionResult)value);   break;

			case 13: wasInPerfectRange = (bool)value;   break;

			case 14: wasInGreatRange = (bool)value;   break;

			case 15: wasInGoodRange = (bool)value;   break;

			case 16: bumpRangeNewlyEntered = (bool)value;   break;

			case 17: outRangesPaintedBlack = (bool)value;   break;

			case 18: this.ActionId = (string)value;   break;

			case 19: this.AnimationBoneNoteId = (string)value;   break;

			// Going through the Hint setter, the text is dropped when no HintText child exists,
			// and a later read then returns an empty string.
			case 20: this.Hint = (string)value;   break;

			// Unlike case 2, this goes through the setter. It removes the listeners from the old
			// pattern and action, stores the value, and takes beatAction from CurrentAction. It
			// then refreshes BeatTimeData, position and clips, and registers the listeners again.
			// A null value leaves both fields null and skips the refresh.
			case 21: this.BeatPattern = ((Game.Gameplay.BeatPattern)value);   break;

			case 22: this.BeatTimeData = ((UserInterface.Controls.Beat.BeatTimeData)value);   break;

			case 23: this.Sequencer = ((Game.Gameplay.SequencerComponent)value);   break;
		
				// Any token without a case, including 0 and negative values, throws
				// FastAccessException carrying that token.
				default:
					throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Reads the member picked by token using the same level rule as SetFastValue. Value-typed
		/// members such as ReferenceRadius or the bool flags are boxed into the returned object.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level) 
		{
			object ret;
			// Passing the level down by one keeps reads and writes routed to the same class for
			// the same token and level pair.
			if (level != 0) ret = base.ReadFastValue(token, level - 1);
			else switch (token)
			{
		
				case 1: ret = ReferenceRadius;   break;

				case 2: ret = beatPattern;   break;

				case 3: ret = beatAction;   break;

				case 4: ret = touchPosition;   break;

				case 5: ret = touchID;   break;

				case 6: ret = resultCompleteDelayedCall;   break;

				case 7: ret = isHintShown;   break;

				case 8: ret = relativeX;   break;

				case 9: ret = relativeY;   break;

				case 10: ret = isTouchDown;   break;

				case 11: ret = isTouchOver;   break;

				case 12: ret = result;   break;

				case 13: ret = wasInPerfectRange;   break;

				case 14: ret = wasInGreatRange;   break;

				case 15: ret = wasInGoodRange;   break;

				case 16: ret = bumpRangeNewlyEntered;   break;

				case 17: ret = outRangesPaintedBlack;   break;

				case 18: ret = this.ActionId;   break;

				case 19: ret = this.AnimationBoneNoteId;   break;

				case 20: ret = this.Hint;   break;

				case 21: ret = this.BeatPattern;   break;

				case 22: ret = this.BeatTimeData;   break;

				case 23: ret = this.Sequencer;   break;

				// CurrentTime yields default(Time) when Sequencer is null. IsDisabled yields false
				// when there is no beatAction.
				case 24: ret = this.CurrentTime;   break;

				case 25: ret = this.IsDisabled;   break;

				// Cases 26 to 42 do a fresh child lookup by name on every read. They return null
				// when the child is missing or is not of the expected type.
				case 26: ret = this.PerfectRangeSprite;   break;

				case 27: ret = this.GreatRangeSprite;   break;

				case 28: ret = this.GoodRangeSprite;   break;

				case 29: ret = this.RingSprite;   break;

				case 30: ret = this.BeatSprite;   break;

				case 31: ret = this.ResultContainer;   break;

				case 32: ret = this.ResultStars;   break;

				case 33: ret = this.SwfFXLoader;   break;

				case 34: ret = this.FXClip;   break;

				case 35: ret = this.HintContainer;   break;

				case 36: ret = this.HintText;   break;

				case 37: ret = this.DebugSprite;   break;

				case 38: ret = this.DebugProgress;   break;

				case 39: ret = this.DebugPerfectRange;   break;

				case 40: ret = this.DebugGreatRange;   break;

				case 41: ret = this.DebugGoodRange;   break;

				case 42: ret = this.DebugBeat;   break;
		
				// Reads cover tokens 1 to 42; anything else throws.
				default:
					throw new FastAccessException(token);
			}
			return ret;
		}

		/// <summary>
		/// Maps a type-and-member key to this class's token, from 1 to 42. It is static, so every
		/// instance shares it, and it stays null until the first resolve builds it.
		/// </summary>
		private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Synchronized on a static method locks on the class's Type. Concurrent first calls cannot
		/// both build the map, and every later lookup is serialized as well.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int ResolveFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
			// The capacity of 42 equals the entry count, so the dictionary never grows. Keys hold
			// the member's declared name, so renaming or adding a member means updating its key
			// here and its case in both switches.
			if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(42)
			{
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "ReferenceRadius")] = 1,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "beatPattern")] = 2,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "beatAction")] = 3,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "touchPosition")] = 4,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "touchID")] = 5,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "resultCompleteDelayedCall")] = 6,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "isHintShown")] = 7,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "relativeX")] = 8,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "relativeY")] = 9,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "isTouchDown")] = 10,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "isTouchOver")] = 11,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "result")] = 12,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "wasInPerfectRange")] = 13,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "wasInGreatRange")] = 14,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "wasInGoodRange")] = 15,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "bumpRangeNewlyEntered")] = 16,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "outRangesPaintedBlack")] = 17,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "ActionId")] = 18,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "AnimationBoneNoteId")] = 19,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "Hint")] = 20,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "BeatPattern")] = 21,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "BeatTimeData")] = 22,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "Sequencer")] = 23,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "CurrentTime")] = 24,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "IsDisabled")] = 25,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "PerfectRangeSprite")] = 26,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "GreatRangeSprite")] = 27,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "GoodRangeSprite")] = 28,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "RingSprite")] = 29,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "BeatSprite")] = 30,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "ResultContainer")] = 31,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "ResultStars")] = 32,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "SwfFXLoader")] = 33,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "FXClip")] = 34,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "HintContainer")] = 35,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "HintText")] = 36,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "DebugSprite")] = 37,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "DebugProgress")] = 38,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "DebugPerfectRange")] = 39,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "DebugGreatRange")] = 40,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "DebugGoodRange")] = 41,
				[new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Beat.BeatActionControl", "DebugBeat")] = 42,
			};

			// val ends up either as Button's answer or as this class's token with the level packed
			// in.
			int val;
			// A name not found here goes to Button with level + 1. A local hit puts the level into
			// bits 24 and up; for example, token 5 at level 1 becomes 5 | (1 << 24) = 16777221,
			// while level 0 leaves the token unchanged.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out val)) val = Ixtarex.Engine.UI.Controls.Button.ResolveFastToken(fastTokenKey, level + 1);
			else val |= (level << 24);
			// For a local hit, the low bits carry the token (1 to 42) and the high bits carry how
			// many classes up the chain the caller started.
			return val;
		}

	}
}

//------------------------[End of Generated code]------------------------------
