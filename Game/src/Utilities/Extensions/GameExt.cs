/*
 * Collects static extension helpers used across the game. They cover bit counting, colour and
 * number interpolation, dirty marking and enable overrides on components, server-time checks, and
 * scene-graph component search. They also cover int clamping and scaling, enum flag arithmetic and
 * hex colour parsing. SetValue marks properties dirty through SetDirty, ToDebug builds on IsValid
 * and SmartSeconds, and the combined FindComponents modes call FindComponent. Bonify builds on
 * Multiply and LerpI on Lerp, while every enum operator funnels through two private helpers. The
 * class holds no state of its own.
 */
namespace Game.Utilities.Extensions
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using BitArray = System.Collections.BitArray;
    using Ixtarex.Engine;
    using System;
    using Game.Utils;
    using Ixtarex.Templates;
    using Ixtarex.Util;
    using Math = System.Math;
    using System.Globalization;
    using System.Linq;

    public static class GameExt
    {
        /// <summary>
        /// Counts set bits; a null array gives 0.
        /// </summary>
        public static int GetCardinality(this System.Collections.BitArray self)
        {
            int result = 0;
            if (self != null)
            {
                // One extra int is allocated so the partial tail always fits. For example, Count
                // 40 gives 2 words and Count 32 also gives 2, with the second left zero.
                int[] words = new int[(self.Count >> 5) + 1];
                self.CopyTo(words, 0);
                // Masks the last word to its low Count%32 bits. For Count 40 the mask is 0xFF and
                // keeps 8 bits. When Count%32 is 0 the mask is 0, so the unused extra word is
                // zeroed.
                words[words.Length - 1] &= ~(-1 << (self.Count % 32));
                for (int i = 0; i < words.Length; ++i)
                {
                    int n = words[i];
                    // This is a parallel popcount: it counts bits in each 2-bit pair, then each
                    // nibble, then each byte. The multiply by 0x1010101 adds the four byte counts
                    // into the top byte, which the shift by 24 extracts.
                    n -= (n >> 1) & 0x55555555;
                    n = (n & 0x33333333) + ((n >> 2) & 0x33333333);
                    n = (((n + (n >> 4)) & 0xF0F0F0F) * 0x1010101) >> 24;
                    result += n;
                }
            }
            return result;
        }

        public static Color Lerp(this Color self, Color other, float fraction)
        {
            // Clamp fraction between [0f, 1f]
            fraction = System.Math.Max(0f, System.Math.Min(1f, fraction));

            // For example, with fraction 0.25, R moves a quarter of the way from self.R toward
            // other.R.
            float r = self.R + (other.R - self.R) * fraction;
            float g = self.G + (other.G - self.G) * fraction;
            float b = self.B + (other.B - self.B) * fraction;

            // Alpha is always 1, whatever the alpha of either input colour.
            return new Color(r, g, b, 1);
        }

        public static void SetDirty(this Component self, string propertyName, bool dirty = true)
        {
            // Components not attached to a world are silently skipped, and so are worlds without
            // synchronization.
            World world = self.World;
            if (world == null)
            {
                return;
            }

            world.GetSynchronization()?.SetComponentPropertyDirtyValue(self, propertyName, dirty);
        }

        public static bool SetValue<T>(this Component self, ref T field, T value, [CallerMemberName]string name = null)
        {
            // Uses the type's default equality. Dirty is marked only when the value actually
            // changes, and before the field is written.
            if (!EqualityComparer<T>.Default.Equals(value, field))
            {
                self.SetDirty(name);
                field = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the enabled status to the value passed, and tags
        /// the template override for the "Enabled" property.
        /// </summary>
        /// <param name="enabled">enable value to set the component to</param>
        /// <returns>The same enabled value that it is passed in</returns>
        public static bool SetEnabled(this Component self, bool enabled)
        {
            if (self != null)
            {
                // Enabling clears the "Enabled" template override and disabling sets it. A null
                // component is ignored but the value is still returned.
                self.Enabled = enabled;
                self.SetTemplateOverride(TName.PropertyName("Enabled"), !enabled);
            }
            return enabled;
        }

        public static bool IsValid(this DateTime self)
        {
            // ServerTime.Epoch serves as the "unset" value, so IsPast and IsFutur both return
            // false for it.
            return self != ServerTime.Epoch;
        }

        public static bool IsPast(this DateTime self)
        {
            return self.IsValid() && self < ServerTime.Now;
        }

        public static bool IsFutur(this DateTime self)
        {
            return self.IsValid() && self > ServerTime.Now;
        }

        public static string ToDebug(this DateTime self)
        {
            if (self.IsValid())
            {
                // Both times are shown in local time. The elapsed seconds go through SmartSeconds,
                // so they round up and never go below zero.
                DateTime now = ServerTime.Now.ToLocalTime();
                DateTime val = self.ToLocalTime();
                string s = val.ToString("yyyy-MM-dd HH:mm:ss");

                if (now > self)
                {
                    return $"{s} ({(now - val).SmartSeconds()} seconds ago.)";
                }
                else
                {
                    return $"{s} (In {(val - now).SmartSeconds()} seconds.)";
                }
            }
            else
            {
                return "Epoch";
            }
        }

        /// <summary>
        /// Returns a TimeSpan in whole seconds, rounded up and never negative.
        /// The result fits in an Int32.
        /// </summary>
        public static int SmartSeconds(this TimeSpan self)
        {
            // Rounds up: for example, 1.2 seconds gives 2 and -3.5 seconds gives 0 after the Max.
            int seconds = (int)Math.Ceiling(self.TotalSeconds);
            return Math.Max(0, seconds);
        }

        public static int LerpI(this double value, int low, int high)
        {
            // Floors the interpolated value: for example, value 0.5 between 0 and 5 gives 2.5,
            // which becomes 2.
            return (int)Math.Floor(Lerp(value, low, high));
        }

        public static double Lerp(this double value, double low, double high)
        {
            // The value is not clamped, so values outside 0 to 1 extrapolate: for example, value 2
            // between 0 and 10 gives 20.
            return (1.0 - value) * low + value * high;
        }

        public static IEnumerable<T> ToEnumerable<T>(this T obj)
        {
            // Lazily wraps a single object in a one-element sequence.
            yield return obj;
        }

        /// <summary>
        /// Root walks up through Parent, and Leaf searches breadth-first through Children. The
        /// combined values do one search and then the other.
        /// </summary>
        public enum FindDirection { Root, Leaf, RootThenLeaf, LeafThenRoot }
        /// <summary>
        /// Root and Leaf yield every matching component, including the one on self. Each combined
        /// mode instead yields exactly two items, the first match of each search, either of which
        /// may be null. Both may also be the same component from self.
        /// </summary>
        public static IEnumerable<T> FindComponents<T>(this GameObject self, FindDirection direction) where T : Component
        {
            switch (direction)
            {
                case FindDirection.Root: // search from node to root
                    for (GameObject go = self; go != null; go = go.Parent)
                    {
                        var comp = go.GetComponent<T>();
                        if (comp != null)
                        {
                            yield return comp;
                        }
                    }
                    break;
                case FindDirection.Leaf: // search from node down
                    {
                        // The linked list acts as a FIFO queue. Each node is checked before its
                        // children are appended, which gives breadth-first order.
                        LinkedList<GameObject> objs = new LinkedList<GameObject>();
                        objs.AddLast(self);
                        while (objs.Count > 0)
                        {
                            var comp = objs.First.Value.GetComponent<T>();
                            if (comp != null)
                            {
                                yield return comp;
                            }

                            (objs.First.Value.Children).ForEach((child) => objs.AddLast(child));
                            objs.RemoveFirst();
                        }
                        break;
                    }
                case FindDirection.RootThenLeaf: // search from node to root then search from node down
                    yield return self.FindComponent<T>(FindDirection.Root);
                    yield return self.FindComponent<T>(FindDirection.Leaf);
                    break;
                case FindDirection.LeafThenRoot: //  search from node down then search from node to root
                    yield return self.FindComponent<T>(FindDirection.Leaf);
                    yield return self.FindComponent<T>(FindDirection.Root);
                    break;
            }
        }

        /// <summary>
        /// Returns only the first match, or null when none is found. Leaf is breadth-first, so the
        /// shallowest match wins. An unrecognised direction falls through to default(T).
        /// </summary>
        public static T FindComponent<T>(this GameObject self, FindDirection direction) where T : Component
        {
            switch (direction)
            {
                case FindDirection.Root: // search from node to root
                    for (GameObject go = self; go != null; go = go.Parent)
                    {
                        var comp = go.GetComponent<T>();
                        if (comp != null)
                        {
                            return comp;
                        }
                    }
                    break;
                case FindDirection.Leaf: // search from node down
                    {
                        LinkedList<GameObject> objs = new LinkedList<GameObject>();
                        objs.AddLast(self);
                        while (objs.Count > 0)
                        {
                            GameObject go = objs.First.Value;

                            var comp = go.GetComponent<T>();
                            if (comp != null)
                            {
                                return comp;
                            }

                            (go.Children).ForEach((child) => objs.AddLast(child));
                            objs.RemoveFirst();
                        }
                        break;
                    }
                case FindDirection.RootThenLeaf: // search from node to root then search from node down
                    var firstResult = self.FindComponent<T>(FindDirection.Root);
                    // Searches downward only when no ancestor (including self) has the component.
                    if (firstResult == null)
                        firstResult = self.FindComponent<T>(FindDirection.Leaf);
                    return firstResult;
                case FindDirection.LeafThenRoot: //  search from node down then search from node to root
                    var secondResult = self.FindComponent<T>(FindDirection.Leaf);
                    if (secondResult == null)
                        secondResult = self.FindComponent<T>(FindDirection.Root);
                    return secondResult;
            }
            return default(T);
        }

        public static void DestroyAllChildren(this GameObject obj)
        {
            // Copies the children into a list first, so destroying them doesn't happen while the
            // live Children collection is being enumerated. A null object does nothing.
            var children = (obj?.Children ?? Enumerable.Empty<GameObject>()).ToList();
            for (int i = 0, c = children.Count; i < c; i++)
            {
                children[i].Destroy();
            }
        }

        /// <summary>
        /// Sets the enabled status to the value passed, and tags
        /// the template override for the "Enabled" property.
        /// </summary>
        /// <param name="enabled">enable value to set the component to</param>
        /// <returns>The same enabled value that it is passed in</returns>
        public static bool SetEnabled(this GameObject self, bool enabled)
        {
            if (self != null)
            {
                self.Enabled = enabled;
                self.SetTemplateOverride(TName.PropertyName("Enabled"), !enabled);
            }
            return enabled;
        }


        /// <summary>
        /// Clamps into [lowerBound, higherBound], so 15 with bounds 0 and 10 gives 10. It throws if
        /// the bounds are reversed.
        /// </summary>
        public static int Limit(this int value, int lowerBound, int higherBound)
        {
            if (lowerBound > higherBound)
            {
                throw new ArgumentException("Invalid input for lowerBound and higherBound.");
            }
            return Math.Max(lowerBound, Math.Min(higherBound, value));
        }

        public static bool TryLimit(this int value, int lowerBound, int higherBound, ref int result)
        {
            // On reversed bounds, result is left untouched and false is returned.
            if (lowerBound > higherBound)
                return false;

            result = Math.Max(lowerBound, Math.Min(higherBound, value));

            return true;
        }

        public static int SafeLimit(this int value, int lowerBound, int higherBound)
        {
            // Does no bounds check: with reversed bounds the lower bound always wins, so 5 with
            // bounds 10 and 0 gives 10.
            return Math.Max(lowerBound, Math.Min(higherBound, value));
        }

        public static bool IsOdd(this int value)
        {
            // Tests the low bit, which also works for negatives in two's complement: -3 is odd.
            return (value & 1) != 0;
        }

        public static bool IsEven(this int value)
        {
            return (value & 1) == 0;
        }

        public static int Multiply(this int value, double factor)
        {
            // Multiplies in decimal and then rounds up. For example, 10 times 1.15 gives 11.5,
            // which becomes 12, while -10 times 0.15 gives -1.5, which becomes -1.
            decimal result = (decimal)factor * value;
            return (int)Math.Ceiling(result);
        }

        public static int Bonify(this int value, double bonusPct)
        {
            // The bonus is a fraction added to 1: 7 with bonusPct 0.1 gives 7.7, which rounds up
            // to 8.
            return Multiply(value, bonusPct + 1.0);
        }

        private delegate int _EnumOperator(int a, int b);
        private delegate bool _EnumBoolOperator(int a, int b);

        /// <summary>
        /// Applies op to the two enum values as ints and converts the result back to TEnum. For a
        /// type that is not an enum, the first value is returned unchanged.
        /// </summary>
        private static TEnum _EnumOperation<TEnum>(TEnum valOne, TEnum valTwo, _EnumOperator op)
        {
            Type typeInfo = typeof(TEnum);

            // Make sure we're dealing with an enum
            if (typeInfo.IsEnum)
            {
                int iOne = Convert.ToInt32(valOne);
                int iTwo = Convert.ToInt32(valTwo);

                int result = op(iOne, iTwo);

                return (TEnum)Enum.ToObject(typeInfo, result);
            }
            else
            {
                return valOne;
            }
        }

        /// <summary>
        /// For a type that is not an enum, this returns false.
        /// </summary>
        private static bool _EnumBoolOperation<TEnum>(TEnum valOne, TEnum valTwo, _EnumBoolOperator op)
        {
            Type typeInfo = typeof(TEnum);

            // Make sure we're dealing with an enum
            if (typeInfo.IsEnum)
            {
                int iOne = Convert.ToInt32(valOne);
                int iTwo = Convert.ToInt32(valTwo);

                return op(iOne, iTwo);
            }
            else
            {
                return false;
            }
        }


        public static TEnum Or<TEnum>(this TEnum e, TEnum v) where TEnum : struct => _EnumOperation(e, v, (a, b) => a | b);
        public static TEnum And<TEnum>(this TEnum e, TEnum v) where TEnum : struct => _EnumOperation(e, v, (a, b) => a & b);
        public static TEnum Xor<TEnum>(this TEnum e, TEnum v) where TEnum : struct => _EnumOperation(e, v, (a, b) => a ^ b);
        /// <summary>
        /// Set does the same as Or; Unset clears every bit of v from e.
        /// </summary>
        public static TEnum Set<TEnum>(this TEnum e, TEnum v) where TEnum : struct => _EnumOperation(e, v, (a, b) => a | b);
        public static TEnum Unset<TEnum>(this TEnum e, TEnum v) where TEnum : struct => _EnumOperation(e, v, (a, b) => a & ~b);

        /// <summary>
        /// TestAll is true when every bit of v is set in e, so an empty v always passes. TestAny is
        /// false for an empty v.
        /// </summary>
        public static bool TestAll<TEnum>(this TEnum e, TEnum v) where TEnum : struct => _EnumBoolOperation(e, v, (a, b) => (a & b) == b);
        public static bool TestAny<TEnum>(this TEnum e, TEnum v) where TEnum : struct => _EnumBoolOperation(e, v, (a, b) => (a & b) != 0);

        /// <summary>
        /// Parse hex string to UInt
        /// This method makes it easier to deal with hex colours with a leading 0x
        /// </summary>
        public static uint ToUintColour(this string self, uint defaultValue = 0xffffff)
        {
            if (!string.IsNullOrWhiteSpace(self))
            {
                // The "0x" prefix is matched case-insensitively and stripped before parsing.
                if (self.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                {
                    self = self.Substring(2); // Get rid of 0x leading marker
                }

                // Parses as hexadecimal with the invariant culture, so "0xFF8800" gives 0xFF8800.
                // Null, blank or unparsable text returns defaultValue.
                if (uint.TryParse(self, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint result))
                {
                    return result;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// syntax sugar: copy two Vector2 into one Vector4
        /// </summary>
        public static void Merge(this Vector2 self, Vector2 other, ref Vector4 outVec)
        {
            // Writes self into X and Y and other into Z and W of the caller's vector through the
            // ref.
            outVec.X = self.X;
            outVec.Y = self.Y;
            outVec.Z = other.X;
            outVec.W = other.Y;
        }
    }
}
