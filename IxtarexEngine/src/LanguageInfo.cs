using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Localization;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A language the games can be played in: its two-letter code ("zt" stands for traditional
	/// Chinese), its expanded code (language and region, as the platforms name it) and its
	/// fixed index.
	/// </summary>
	public sealed class LanguageInfo
	{
		private LanguageInfo(int languageIndex, string languageCode, string expandedLanguageCode, bool rightToLeft = false)
		{
			LanguageIndex = languageIndex;
			LanguageCode = languageCode;
			ExpandedLanguageCode = expandedLanguageCode;
			RightToLeft = rightToLeft;
		}

		public int LanguageIndex { get; private set; }

		public string LanguageCode { get; private set; }

		public string ExpandedLanguageCode { get; private set; }

		public bool RightToLeft { get; private set; }

		public static readonly LanguageInfo English = new LanguageInfo(0, "en", "en-US");

		public static IReadOnlyList<LanguageInfo> Languages { get; } = new List<LanguageInfo>
		{
			English,
			new LanguageInfo(1, "fr", "fr-FR"),
			new LanguageInfo(2, "de", "de-DE"),
			new LanguageInfo(3, "it", "it-IT"),
			new LanguageInfo(4, "es", "es-ES"),
			new LanguageInfo(5, "ja", "ja-JP"),
			new LanguageInfo(6, "ko", "ko-KR"),
			new LanguageInfo(7, "zh", "zh-CN"),
			new LanguageInfo(8, "pt", "pt-BR"),
			new LanguageInfo(9, "ru", "ru-RU"),
			new LanguageInfo(10, "tr", "tr-TR"),
			new LanguageInfo(11, "ar", "ar-SA", true),
			new LanguageInfo(12, "zt", "zh-TW"),
			new LanguageInfo(13, "id", "id-ID"),
			new LanguageInfo(14, "th", "th-TH"),
			new LanguageInfo(15, "vi", "vi-VN")
		};

		/// <summary>
		/// The language of that code (two-letter or expanded), null when none has it.
		/// </summary>
		public static LanguageInfo FindLanguage(string code)
		{
			if (string.IsNullOrEmpty(code))
			{
				return null;
			}
			return Languages.FirstOrDefault(x => string.Equals(x.LanguageCode, code, StringComparison.OrdinalIgnoreCase) || string.Equals(x.ExpandedLanguageCode, code, StringComparison.OrdinalIgnoreCase));
		}

		public override string ToString()
		{
			return LanguageCode;
		}
	}

	/// <summary>
	/// A language with the player's country, for formatting numbers, money and dates.
	/// </summary>
	public struct Culture
	{
		public Culture(LanguageInfo language, string country)
		{
			Language = language;
			Country = country ?? "";
		}

		public LanguageInfo Language { get; private set; }

		public string Country { get; private set; }

		/// <summary>
		/// The .NET culture of the language in the country (the language's own region when the
		/// pair is unknown).
		/// </summary>
		public System.Globalization.CultureInfo CultureInfo
		{
			get
			{
				string language = Language?.ExpandedLanguageCode ?? LanguageInfo.English.ExpandedLanguageCode;
				if (!string.IsNullOrEmpty(Country))
				{
					try
					{
						return new System.Globalization.CultureInfo(language.Substring(0, 2) + "-" + Country);
					}
					catch (System.Globalization.CultureNotFoundException)
					{
					}
				}
				try
				{
					return new System.Globalization.CultureInfo(language);
				}
				catch (System.Globalization.CultureNotFoundException)
				{
					return System.Globalization.CultureInfo.InvariantCulture;
				}
			}
		}

		public override string ToString()
		{
			return $"{Language}-{Country}";
		}
	}

	/// <summary>
	/// A localized text: the table it is in and its id there, written "Table:Id".
	/// </summary>
	public struct LocId
	{
		public LocId(string tableId, string id)
		{
			TableId = tableId;
			Id = id;
		}

		/// <summary>
		/// Reads "Table:Id"; without a table the id is looked up in the default table.
		/// </summary>
		public LocId(string text)
		{
			int separator = (text ?? "").IndexOf(':');
			TableId = separator < 0 ? LocalizationFormatter.DefaultTableId : text.Substring(0, separator);
			Id = separator < 0 ? text : text.Substring(separator + 1);
		}

		public string TableId { get; private set; }

		public string Id { get; private set; }

		public override string ToString()
		{
			return $"{TableId}:{Id}";
		}
	}

	/// <summary>
	/// How a localized text is laid out: its font, size, direction and alignment; Default changes
	/// nothing.
	/// </summary>
	public class LocParams
	{
		public static readonly LocParams Default = new LocParams();

		public string VirtualFont { get; set; }

		public int? FontSize { get; set; }

		public LocDirection? Direction { get; set; }

		public LocAlignment? Alignment { get; set; }
	}

	public enum LocDirection
	{
		LeftToRight,
		RightToLeft
	}

	public enum LocAlignment
	{
		Left,
		Center,
		Right,
		Justify
	}
}
