// Stand-in for the Language/LanguageCode localisation package: strings come from the text asset
// "Languages/<code>" (lines of key=value, \n for a line break), chosen by the system's language, English otherwise.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public enum LanguageCode
{
    EN,
    DE,
    ES,
    FR,
    IT,
    PT
}

public static class Language
{
    private static LanguageCode ms_loadedLanguage;
    private static List<KeyValuePair<string, string>> ms_strings;

    public static LanguageCode CurrentLanguage()
    {
        LanguageCode code;
        return Enum.TryParse(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant(), out code) ? code : LanguageCode.EN;
    }

    private static List<KeyValuePair<string, string>> Strings
    {
        get
        {
            LanguageCode lang = CurrentLanguage();
            if (ms_strings == null || ms_loadedLanguage != lang)
            {
                ms_loadedLanguage = lang;
                ms_strings = new List<KeyValuePair<string, string>>();
                TextAsset asset = Resources.Load("Languages/" + lang) as TextAsset ?? Resources.Load("Languages/EN") as TextAsset;
                foreach (string line in asset == null ? new string[0] : asset.text.Split('\n'))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        ms_strings.Add(new KeyValuePair<string, string>(line.Substring(0, eq).Replace("\\n", "\n"), line.Substring(eq + 1).TrimEnd('\r').Replace("\\n", "\n")));
                    }
                }
            }
            return ms_strings;
        }
    }

    /// <summary>The text for a key in the current language, or "" when it has none.</summary>
    public static string Get(string key)
    {
        foreach (KeyValuePair<string, string> entry in Strings)
        {
            if (entry.Key == key)
            {
                return entry.Value;
            }
        }
        return "";
    }

    /// <summary>Replaces the texts of the given keys (the sheet argument is not used here).</summary>
    public static void OverrideStrings(string sheet, Dictionary<string, string> strings)
    {
        List<KeyValuePair<string, string>> all = Strings;
        foreach (KeyValuePair<string, string> s in strings)
        {
            int index = all.FindIndex(e => e.Key == s.Key);
            if (index >= 0)
            {
                all[index] = s;
            }
            else
            {
                all.Add(s);
            }
        }
    }

    /// <summary>Replaces texts by their line number in the strings file.</summary>
    public static void OverrideStringsByIndex(string sheet, Dictionary<string, string> strings)
    {
        List<KeyValuePair<string, string>> all = Strings;
        foreach (KeyValuePair<string, string> s in strings)
        {
            int index;
            if (int.TryParse(s.Key, out index) && index >= 0 && index < all.Count)
            {
                all[index] = new KeyValuePair<string, string>(all[index].Key, s.Value);
            }
        }
    }
}
