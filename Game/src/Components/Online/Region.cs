/*
 * Names the selectable regions as numbered values: two non-country entries first, then countries
 * in alphabetical order, each with an explicit number so inserting a name does not shift the
 * others.
 */
namespace Game.Components.Online
{
	public enum Region
	{
		/// <summary>
		/// Being zero, Default is what an unassigned Region field or default(Region) holds.
		/// </summary>
		Default = 0,
		Current = 1,
		/// <summary>
		/// Countries run alphabetically from 2 to 54.
		/// </summary>
		Albania = 2,
		Argentina = 3,
		Armenia = 4,
		Australia = 5,
		Austria = 6,
		Azerbaijan = 7,
		Bangladesh = 8,
		Belgium = 9,
		BosniaAndHerzegovina = 10,
		Brazil = 11,
		Bulgaria = 12,
		Canada = 13,
		China = 14,
		Colombia = 15,
		CostaRica = 16,
		Denmark = 17,
		Egypt = 18,
		England = 19,
		Estonia = 20,
		Finland = 21,
		France = 22,
		Georgia = 23,
		Germany = 24,
		Greece = 25,
		Hungary = 26,
		India = 27,
		Iran = 28,
		Israel = 29,
		Italy = 30,
		Japan = 31,
		Korea = 32,
		Mexico = 33,
		Morocco = 34,
		Nepal = 35,
		Netherlands = 36,
		NewZealand = 37,
		Nigeria = 38,
		Norway = 39,
		Pakistan = 40,
		Poland = 41,
		Portugal = 42,
		Romania = 43,
		Russia = 44,
		SaudiArabia = 45,
		Slovakia = 46,
		Slovenia = 47,
		Spain = 48,
		Sweden = 49,
		Switzerland = 50,
		Turkey = 51,
		Ukraine = 52,
		UnitedStates = 53,
		Vietnam = 54
	}
}
