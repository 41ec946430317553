/*
 * Table row describing how a stat is shown and which range table it reads. Type parses the string
 * Id into DancerStats.StatType.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using System;

namespace Game
{
    public class DancerStatSpecsData : GenericElement<string>
    {
        public string Id { get; set; }
        public string LocId { get; set; }
        public string Icon { get; set; }
        public string RangeTableName { get; set; }
        public int OrderId { get; set; }

        public DancerStats.StatType Type {
            get{
                // Parsed on every read and case-sensitive: an Id that is not an exact StatType
                // name throws ArgumentException.
                return ( DancerStats.StatType )System.Enum.Parse( typeof( DancerStats.StatType ), Id );
            }
        }
	}
}
