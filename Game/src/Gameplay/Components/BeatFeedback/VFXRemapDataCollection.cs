/*
 * Table rows that map a bone name to a replacement bone. The lookup returns the replacement from
 * the first row whose BoneName matches exactly, or null when none does.
 */
using System.Linq;

using Ixtarex.Engine.TableLoader;

namespace Game.Gameplay.Components.BeatFeedback
{
	public class VFXRemapData : GenericElement<string>
	{
		public string Id { get; set; }
		public string BoneName { get; set; }
		public string RemapBoneTo { get; set; }
	}

	public class VFXRemapDataCollection : GenericTable<string, VFXRemapData>
	{
		public string GetVFXRemapData(string BoneName)
		{
			var result = this.Table.FirstOrDefault(x => x.Value.BoneName == BoneName).Value;
			if (result != null)
			{
				return result.RemapBoneTo;
			}
			else
			{
				return null;
			}
		}
	}

}
