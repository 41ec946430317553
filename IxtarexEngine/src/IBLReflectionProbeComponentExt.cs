/*
 * Gives token-based get and set access to InfluenceVolume. ComputeFastToken maps a type-and-member
 * key to an integer token, and the IFastAccess methods take that token with a level that counts
 * how many steps up the class hierarchy the member lives. Level 0 is handled here, and any higher
 * level is passed to the base class.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Ixtarex.Aspects;
using Ixtarex.Collections; 
using Ixtarex.Logs;

namespace Ixtarex.Engine
{
    public partial class IBLReflectionProbeComponent : IFastAccess
    {
        /// <summary>
        /// Built lazily on the first ComputeFastToken call; it holds only this class's own member,
        /// as token 1.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                // The base class sees the level one lower, because it is one step closer to the
                // member's owner.
                base.SetFastValue(token, level - 1, value);
                return;
            }

            switch (token)
            {
                case 1:
                    // A value of another type makes this cast throw InvalidCastException.
                    InfluenceVolume = (Ixtarex.Engine.VolumeComponent)value;
                    break;
            default:
                throw new FastAccessException(token);
            }
        }
        object IFastAccess.GetFastValue(int token, int level)
        {
            switch (level)
            {
                case 0:
                    switch (token)
                    {
                        case 1:
                            return InfluenceVolume;
                default:
                    throw new FastAccessException(token);
                }
                default:
                    return base.GetFastValue(token, level - 1);
            }
        }
        /// <summary>
        /// Synchronized on a static method locks on the type, so two threads do not run the lazy
        /// map creation at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected new static int ComputeFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<FastTokenKey, int>(1);
                __FastAccessMap[new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.IBLReflectionProbeComponent", "InfluenceVolume")] = 1;
            }
            int val;
            // A key not declared here goes to the base class with level+1. A local hit keeps the
            // token in the low bits and puts the level from bit 24 up; for example, level 2 gives
            // 1 | (2 << 24) = 33554433.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out val))
                val = IBLProbeComponent.ComputeFastToken(fastTokenKey, level + 1);
            else
                val |= level << 24;
            return val;
        }
    }
}
