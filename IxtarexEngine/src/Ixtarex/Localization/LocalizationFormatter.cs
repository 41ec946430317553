using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Localization
{
	/// <summary>
	/// The game's texts and their formatting. A table is a JSON object of id to text, read from
	/// "{TablesFolder}/{language code}/{table}.json" in the data path (an empty table when there
	/// is none). Texts take named arguments as {name} and positional ones as {0}. Fonts, sizes,
	/// direction and alignment are given as markup around the text.
	/// </summary>
	[Ixtarex.Engine.Component("Game Definition/Localization Formatter", false)]
	[KeepInHeadlessMode(true)]
	public class LocalizationFormatter : Ixtarex.Engine.Component
	{
		public const string DefaultTableId = "Common";

		private readonly Dictionary<string, StringTable> tables = new Dictionary<string, StringTable>();

		public string DefaultLanguageCode { get; set; } = "en";

		public List<string> SupportedLanguages { get; set; } = new List<string> { "en" };

		public string TablesFolder { get; set; } = "Localization";

		/// <summary>
		/// The font of each language's texts, by language code.
		/// </summary>
		public Dictionary<string, string> FontsByLanguage { get; set; } = new Dictionary<string, string>();

		public LanguageInfo DefaultLanguage => LanguageInfo.FindLanguage(DefaultLanguageCode) ?? LanguageInfo.English;

		public Culture DefaultCulture => new Culture(DefaultLanguage, "");

		public bool IsLanguageSupported(LanguageInfo language)
		{
			return language != null && SupportedLanguages.Contains(language.LanguageCode);
		}

		private static string Key(LanguageInfo language, string tableId)
		{
			return (language ?? LanguageInfo.English).LanguageCode + "/" + tableId;
		}

		public bool IsTableLoaded(LanguageInfo language, string tableId)
		{
			return tables.ContainsKey(Key(language, tableId));
		}

		public StringTable LoadTable(LanguageInfo language, string tableId)
		{
			string file = $"{TablesFolder}/{(language ?? LanguageInfo.English).LanguageCode}/{tableId}.json";
			JToken token = GlfStream.Exists(file) ? Json.Load(AssetStream.ReadAllText(file, false)) : new JObject();
			return LoadTable(language, tableId, token);
		}

		public StringTable LoadTable(LanguageInfo language, string tableId, JToken token)
		{
			StringTable table = new StringTable { TableId = tableId };
			if (token is JObject texts)
			{
				foreach (JProperty text in texts.Properties())
				{
					table.StringMap[text.Name] = (string)text.Value;
				}
			}
			tables[Key(language, tableId)] = table;
			return table;
		}

		public StringTable GetTable(LanguageInfo language, string tableId)
		{
			return tables.TryGetValue(Key(language, tableId), out StringTable table) ? table : LoadTable(language, tableId);
		}

		/// <summary>
		/// Forgets the tables of every language but the one kept.
		/// </summary>
		public void CleanTables(LanguageInfo keep)
		{
			string prefix = (keep ?? LanguageInfo.English).LanguageCode + "/";
			foreach (string key in tables.Keys.Where(x => !x.StartsWith(prefix, StringComparison.Ordinal)).ToList())
			{
				tables.Remove(key);
			}
		}

		public int CountIdsThatContainsFilter(LanguageInfo language, string tableId, string filter)
		{
			return GetTable(language, tableId).StringMap.Keys.Count(x => x.Contains(filter));
		}

		/// <summary>
		/// The text of the id in the culture's language (the id itself when it has none), with its
		/// {name} arguments replaced when mustFormat.
		/// </summary>
		public string FormatString(Culture culture, LocId locId, LocParams locParams, bool mustFormat, Dictionary<string, object> arguments)
		{
			string text = Lookup(culture, locId);
			if (mustFormat && arguments != null && arguments.Count > 0)
			{
				text = Regex.Replace(text, @"\{([A-Za-z_][A-Za-z0-9_]*)\}", m => arguments.TryGetValue(m.Groups[1].Value, out object value) ? FormatNumber(culture, value) : m.Value);
			}
			return ApplyParams(text, culture.Language, locParams);
		}

		public string FormatString(Culture culture, LocId locId, LocParams locParams, bool mustFormat, object[] arguments)
		{
			string text = Lookup(culture, locId);
			if (mustFormat && arguments != null && arguments.Length > 0)
			{
				text = string.Format(culture.CultureInfo, text, arguments);
			}
			return ApplyParams(text, culture.Language, locParams);
		}

		private string Lookup(Culture culture, LocId locId)
		{
			StringTable table = GetTable(culture.Language ?? DefaultLanguage, locId.TableId);
			if (table.StringMap.TryGetValue(locId.Id ?? "", out string text))
			{
				return text;
			}
			if (culture.Language != DefaultLanguage && GetTable(DefaultLanguage, locId.TableId).StringMap.TryGetValue(locId.Id ?? "", out text))
			{
				return text;
			}
			return locId.Id ?? "";
		}

		private string ApplyParams(string text, LanguageInfo language, LocParams locParams)
		{
			if (locParams == null || locParams == LocParams.Default)
			{
				return text;
			}
			if (locParams.VirtualFont != null)
			{
				text = ApplyVirtualFont(text, locParams.VirtualFont);
			}
			if (locParams.FontSize.HasValue)
			{
				text = ApplyFontSize(text, locParams.FontSize.Value);
			}
			if (locParams.Direction.HasValue)
			{
				text = ApplyFontDirection(text, locParams.Direction.Value);
			}
			if (locParams.Alignment.HasValue)
			{
				text = ApplyFontAlignment(text, locParams.Alignment.Value);
			}
			return text;
		}

		/// <summary>
		/// The text in its language's font; unchanged for a language without one.
		/// </summary>
		public string ApplyFontFromLanguage(string text, LanguageInfo language)
		{
			return language != null && FontsByLanguage.TryGetValue(language.LanguageCode, out string font) ? ApplyVirtualFont(text, font) : text;
		}

		/// <summary>
		/// As ApplyFontFromLanguage, the markup's length given first ("length:markup"), for texts
		/// that are cut by length.
		/// </summary>
		public string ApplyFontAsLengthEncode(string text, LanguageInfo language)
		{
			string markup = ApplyFontFromLanguage(text, language);
			return $"{markup.Length}:{markup}";
		}

		/// <summary>
		/// The text in the font of the default language.
		/// </summary>
		public string ApplyIdealFont(string text)
		{
			return ApplyFontFromLanguage(text, DefaultLanguage);
		}

		public string ApplyVirtualFont(string text, string font)
		{
			return $"<font face=\"{font}\">{text}</font>";
		}

		public string ApplyFontSize(string text, int size)
		{
			return $"<font size=\"{size}\">{text}</font>";
		}

		public string ApplyFontDirection(string text, LocDirection direction)
		{
			return direction == LocDirection.RightToLeft ? $"<p dir=\"rtl\">{text}</p>" : text;
		}

		public string ApplyFontAlignment(string text, LocAlignment alignment)
		{
			return $"<p align=\"{alignment.ToString().ToLowerInvariant()}\">{text}</p>";
		}

		public string FormatNumber(Culture culture, object value)
		{
			switch (value)
			{
			case null:
				return "";
			case long l:
				return FormatNumber(culture, l);
			case int i:
				return FormatNumber(culture, (long)i);
			case double d:
				return FormatNumber(culture, d);
			case float f:
				return FormatNumber(culture, (double)f);
			case string s:
				return FormatNumber(culture, s);
			default:
				return Convert.ToString(value, culture.CultureInfo);
			}
		}

		/// <summary>
		/// A text that is a number is formatted as one; any other text is returned as it is.
		/// </summary>
		public string FormatNumber(Culture culture, string text)
		{
			if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l))
			{
				return FormatNumber(culture, l);
			}
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
			{
				return FormatNumber(culture, d);
			}
			return text;
		}

		public string FormatNumber(Culture culture, long value)
		{
			return value.ToString("N0", culture.CultureInfo);
		}

		public string FormatNumber(Culture culture, double value)
		{
			return value.ToString("N2", culture.CultureInfo);
		}

		/// <summary>
		/// An amount in cents, in the culture's currency format.
		/// </summary>
		public string FormatMoney(Culture culture, long cents)
		{
			return (cents / 100m).ToString("C", culture.CultureInfo);
		}

		public string FormatDate(Culture culture, DateTime date, string format)
		{
			return date.ToString(format ?? "d", culture.CultureInfo);
		}

		public string FormatDate(Culture culture, DateTimeOffset date, string format)
		{
			return date.ToString(format ?? "d", culture.CultureInfo);
		}

		public string FormatDuration(Culture culture, Time duration, int maxNumberOfUnits)
		{
			return FormatDuration(culture, TimeSpan.FromMilliseconds(duration.Milliseconds), maxNumberOfUnits);
		}

		/// <summary>
		/// The largest units first, at most maxNumberOfUnits of them: "1d 2h", "5m 3s", "0s".
		/// </summary>
		public string FormatDuration(Culture culture, TimeSpan duration, int maxNumberOfUnits)
		{
			List<string> parts = new List<string>();
			int[] amounts = { (int)duration.TotalDays, duration.Hours, duration.Minutes, duration.Seconds };
			string[] units = { "d", "h", "m", "s" };
			for (int i = 0; i < amounts.Length && parts.Count < maxNumberOfUnits; i++)
			{
				if (amounts[i] > 0 || (parts.Count > 0))
				{
					parts.Add(amounts[i].ToString(culture.CultureInfo) + units[i]);
				}
			}
			return parts.Count == 0 ? "0s" : string.Join(" ", parts);
		}

		/// <summary>
		/// A player's name, shown in the font of the language preferred for it.
		/// </summary>
		public string FormatName(LanguageInfo language, string name)
		{
			return ApplyFontFromLanguage(name, language);
		}
	}
}
