using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.OnlinePlatform;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Clans by id, each good for the given number of seconds after it was put in.
	/// </summary>
	public class ClanCache
	{
		private readonly Dictionary<string, Tuple<DateTime, Clan>> clans = new Dictionary<string, Tuple<DateTime, Clan>>();

		public ClanCache(int expirationSeconds)
		{
			Expiration = TimeSpan.FromSeconds(expirationSeconds);
		}

		public TimeSpan Expiration { get; private set; }

		public void AddOrReplace(Clan clan)
		{
			if (!string.IsNullOrEmpty(clan?.Id))
			{
				clans[clan.Id] = Tuple.Create(DateTime.UtcNow, clan);
			}
		}

		/// <summary>
		/// The clan of that id; null when it is not there or has expired.
		/// </summary>
		public Clan GetClan(string clanId)
		{
			if (clanId != null && clans.TryGetValue(clanId, out var entry) && DateTime.UtcNow - entry.Item1 < Expiration)
			{
				return entry.Item2;
			}
			return null;
		}
	}

	/// <summary>
	/// The clans that searches found, by id, each good for the given number of seconds after the
	/// search that found it.
	/// </summary>
	public class SearchClanCache
	{
		private readonly Dictionary<string, Tuple<DateTime, Clan>> clans = new Dictionary<string, Tuple<DateTime, Clan>>();

		private readonly FastRandom random = new FastRandom();

		public SearchClanCache(int expirationSeconds)
		{
			Expiration = TimeSpan.FromSeconds(expirationSeconds);
		}

		public TimeSpan Expiration { get; private set; }

		public void AddOrReplace(IEnumerable<Clan> found)
		{
			DateTime now = DateTime.UtcNow;
			foreach (Clan clan in found.Where(x => !string.IsNullOrEmpty(x?.Id)))
			{
				clans[clan.Id] = Tuple.Create(now, clan);
			}
		}

		/// <summary>
		/// Up to count cached clans in a random order (only those not expired when
		/// checkExpiration); null when there is none.
		/// </summary>
		public List<Clan> TakeRandom(int count, bool checkExpiration)
		{
			DateTime now = DateTime.UtcNow;
			List<Clan> candidates = clans.Values.Where(x => !checkExpiration || now - x.Item1 < Expiration).Select(x => x.Item2).ToList();
			if (candidates.Count == 0)
			{
				return null;
			}
			List<Clan> taken = new List<Clan>();
			while (taken.Count < count && candidates.Count > 0)
			{
				int index = random.Next(candidates.Count);
				taken.Add(candidates[index]);
				candidates.RemoveAt(index);
			}
			return taken;
		}
	}
}
