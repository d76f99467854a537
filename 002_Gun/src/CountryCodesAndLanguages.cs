/*
 * Static lookup tables for country codes: a list of two-letter codes, a map from Unity's
 * SystemLanguage to one country, and a list of rival pairs. The code list is built once, when the
 * class is first used, by splitting a space-separated string; the rival pairs are split again on
 * every call to GetCountriesHatedBy. The lookups return US when a language has no entry and an
 * empty list when a country has no rival.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ISO 3166-1 alpha-2 country codes (the flags' names), the country a device language points to,
/// and the rivals PvP bots of a player's country like to come from.
/// </summary>
public static class CountryCodesAndLanguages
{
    /// <summary>
    /// Returned by Lang2CountryISOCode for any language missing from _languageCountries.
    /// </summary>
    private const string DEFAULT_COUNTRY = "US";

    /// <summary>
    /// Split(' ') makes one entry per code, so the pieces join codes with single spaces and each
    /// piece ends with a space to keep the last code apart from the next piece's first.
    /// </summary>
    private static readonly List<string> _isoCodes = new List<string>(
        ("AD AE AF AG AI AL AM AO AQ AR AS AT AU AW AX AZ BA BB BD BE BF BG BH BI BJ BL BM BN BO BQ BR BS BT BV BW BY BZ " +
         "CA CC CD CF CG CH CI CK CL CM CN CO CR CU CV CW CX CY CZ DE DJ DK DM DO DZ EC EE EG EH ER ES ET FI FJ FK FM FO FR " +
         "GA GB GD GE GF GG GH GI GL GM GN GP GQ GR GS GT GU GW GY HK HM HN HR HT HU ID IE IL IM IN IO IQ IR IS IT JE JM JO " +
         "JP KE KG KH KI KM KN KP KR KW KY KZ LA LB LC LI LK LR LS LT LU LV LY MA MC MD ME MF MG MH MK ML MM MN MO MP MQ MR " +
         "MS MT MU MV MW MX MY MZ NA NC NE NF NG NI NL NO NP NR NU NZ OM PA PE PF PG PH PK PL PM PN PR PS PT PW PY QA RE RO " +
         "RS RU RW SA SB SC SD SE SG SH SI SJ SK SL SM SN SO SR SS ST SV SX SY SZ TC TD TF TG TH TJ TK TL TM TN TO TR TT TV " +
         "TW TZ UA UG UM US UY UZ VA VC VE VG VI VN VU WF WS YE YT ZA ZM ZW").Split(' '));

    /// <summary>
    /// Several languages share a country, e.g. Basque, Catalan and Spanish all give ES; languages
    /// not listed, such as SystemLanguage.Unknown, fall back to US.
    /// </summary>
    private static readonly Dictionary<SystemLanguage, string> _languageCountries = new Dictionary<SystemLanguage, string>
    {
        { SystemLanguage.Afrikaans, "ZA" }, { SystemLanguage.Arabic, "SA" }, { SystemLanguage.Basque, "ES" },
        { SystemLanguage.Belarusian, "BY" }, { SystemLanguage.Bulgarian, "BG" }, { SystemLanguage.Catalan, "ES" },
        { SystemLanguage.Chinese, "CN" }, { SystemLanguage.Czech, "CZ" }, { SystemLanguage.Danish, "DK" },
        { SystemLanguage.Dutch, "NL" }, { SystemLanguage.English, "US" }, { SystemLanguage.Estonian, "EE" },
        { SystemLanguage.Faroese, "FO" }, { SystemLanguage.Finnish, "FI" }, { SystemLanguage.French, "FR" },
        { SystemLanguage.German, "DE" }, { SystemLanguage.Greek, "GR" }, { SystemLanguage.Hebrew, "IL" },
        { SystemLanguage.Hungarian, "HU" }, { SystemLanguage.Icelandic, "IS" }, { SystemLanguage.Indonesian, "ID" },
        { SystemLanguage.Italian, "IT" }, { SystemLanguage.Japanese, "JP" }, { SystemLanguage.Korean, "KR" },
        { SystemLanguage.Latvian, "LV" }, { SystemLanguage.Lithuanian, "LT" }, { SystemLanguage.Norwegian, "NO" },
        { SystemLanguage.Polish, "PL" }, { SystemLanguage.Portuguese, "BR" }, { SystemLanguage.Romanian, "RO" },
        { SystemLanguage.Russian, "RU" }, { SystemLanguage.SerboCroatian, "RS" }, { SystemLanguage.Slovak, "SK" },
        { SystemLanguage.Slovenian, "SI" }, { SystemLanguage.Spanish, "ES" }, { SystemLanguage.Swedish, "SE" },
        { SystemLanguage.Thai, "TH" }, { SystemLanguage.Turkish, "TR" }, { SystemLanguage.Ukrainian, "UA" },
        { SystemLanguage.Vietnamese, "VN" }, { SystemLanguage.ChineseSimplified, "CN" }, { SystemLanguage.ChineseTraditional, "TW" }
    };

    /// <summary>
    /// Rival pairs (sporting and neighbourly); each side counts as hated by the other.
    /// </summary>
    private static readonly string[] _rivalries =
    {
        "US RU", "US CN", "US MX", "US CA", "GB FR", "GB DE", "GB AR", "FR DE", "DE NL", "DE PL", "PL RU",
        "RU UA", "UA BY", "ES PT", "ES IT", "IT FR", "BR AR", "AR UY", "CN JP", "JP KR", "KR KP", "IN PK",
        "GR TR", "AM AZ", "RS HR", "CZ SK", "SE NO", "SE FI", "NO DK", "AU NZ", "IL IR", "SA IR", "EG DZ"
    };

    public static List<string> ISOCodes
    {
        // Hands out the list itself rather than a copy, so a caller that edits it changes what
        // GetRandomCountryISOCode draws from.
        get { return _isoCodes; }
    }

    public static string GetRandomCountryISOCode()
    {
        // The integer Random.Range excludes its upper bound, so the index runs from 0 to Count - 1
        // and each code is equally likely.
        return _isoCodes[Random.Range(0, _isoCodes.Count)];
    }

    /// <summary>
    /// The country of a device language; US when the language has none.
    /// </summary>
    public static string Lang2CountryISOCode(SystemLanguage language)
    {
        string code;
        return _languageCountries.TryGetValue(language, out code) ? code : DEFAULT_COUNTRY;
    }

    /// <summary>
    /// Empty for a country without rivals.
    /// </summary>
    public static List<string> GetCountriesHatedBy(string isoCode)
    {
        List<string> hated = new List<string>();
        // A country gets one entry per pair it is in, in the order of _rivalries, e.g. US gives
        // RU, CN, MX, CA.
        foreach (string rivalry in _rivalries)
        {
            string[] pair = rivalry.Split(' ');
            // Matching is exact and case-sensitive: "us" finds nothing, and a null code matches no
            // pair and gives an empty list.
            if (pair[0] == isoCode)
            {
                hated.Add(pair[1]);
            }
            else if (pair[1] == isoCode)
            {
                hated.Add(pair[0]);
            }
        }
        return hated;
    }
}
