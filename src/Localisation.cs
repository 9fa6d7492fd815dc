/*
 * Translates interface strings and tutorial pages when the device language is a listed non-English
 * one and a matching text resource exists. needsTranslation decides this once and caches the
 * answer. The lazily built singleton loads key,value lines from language/<code> into a lowercase
 * lookup, and it turns the cached flag off if that resource is missing. Tutorial pages come from a
 * separate language/tut<code> resource and replace the given pages in order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Localisation
{
    static SystemLanguage[] supportedLangs = new SystemLanguage[] {
        SystemLanguage.English, SystemLanguage.French, SystemLanguage.German, SystemLanguage.Italian, SystemLanguage.Japanese, SystemLanguage.Korean,
        SystemLanguage.Russian, SystemLanguage.Spanish, SystemLanguage.Chinese, SystemLanguage.ChineseTraditional
    };

    public static Localisation singleton;

    /// <summary>
    /// Hold the cached answer of needsTranslation. checkedNeedsTrans is set once the answer is
    /// known.
    /// </summary>
    static bool needsTrans = false, checkedNeedsTrans = false;

    Dictionary<string, string> translation = new Dictionary<string, string>();

    public Localisation()
    {
        if (!needsTranslation())
            return;

        // The name comes from LanguageCode, for example language/FRE for French.
        TextAsset ta = Resources.Load("language/" + LanguageCode(getLanguage())) as TextAsset;
        if(ta == null)
        {
            // A missing file turns translation off for all later needsTranslation calls, including
            // the tutorial helpers.
            needsTrans = false;
            checkedNeedsTrans = true;
            return;
        }

        string[] lines = ta.text.Split('\n');
        foreach (string line in lines)
        {
            // Only the first two comma-separated fields are kept, so text after a second comma is
            // dropped. A repeated key keeps its last value.
            string[] parts = line.Split(new char[] { ',' });
            if (parts.Length > 1)
            {
                string key = parts[0], value = parts[1];
                translation[key.ToLower()] = value;
            }
        }
    }

    public static SystemLanguage getLanguage()
    {
        return Application.systemLanguage;
    }

    public static bool needsTranslation()
    {
        if (!checkedNeedsTrans)
        {
            needsTrans = false;

            SystemLanguage sl = getLanguage();
            // English is listed but is never translated.
            if (sl != SystemLanguage.English)
            {
                foreach (SystemLanguage supported in supportedLangs)
                {
                    if (supported == sl)
                    {
                        needsTrans = true;
                        break;
                    }
                }
            }
            checkedNeedsTrans = true;
        }

        return needsTrans;
    }

    public static void printSupportedLanguages()
    {
        Debug.Log("Supported Languages:");

        string s = string.Empty;
        foreach(SystemLanguage sl in supportedLangs)
        {
            s += LanguageCode(sl) + "\n";
        }

        Debug.Log(s);
    }

    public static string LanguageCode(SystemLanguage lang)
    {
        // The first three letters would give CHI, the same code as Chinese.
        if (lang == SystemLanguage.ChineseTraditional)
            return "CHT";

        string s = lang + string.Empty;
        // Takes the first three letters of the enum name in upper case: French gives FRE, German
        // gives GER.
        s = s.Substring(0, Mathf.Min(3, s.Length)).ToUpper();
        return s;
    }

    public static string Translate(string s)
    {
        instance();
        return singleton.translate(s);
    }

    public static Localisation instance()
    {
        if(singleton == null)
        {
            singleton = new Localisation();
        }
        return singleton;
    }

    public static List<string> getTutorialText()
    {
        if (!needsTranslation())
            return null;

        List<string> tutList = new List<string>();
        TextAsset ta = Resources.Load("language/tut" + LanguageCode(getLanguage())) as TextAsset;

        // Blank lines separate pages, and the lines of one page are joined again with newlines.
        // The lines a, b, an empty line, then c give two pages: a\nb and c.
        string[] lines = ta.text.Split('\n');
        string str = string.Empty;
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            if (line.Length == 0)
            {
                if (str.Length > 0)
                    tutList.Add(str);
                str = string.Empty;
            }
            else
            {
                if (str.Length > 0)
                    str += "\n";
                str += line;
            }
        }
        if (str.Length > 0)
            tutList.Add(str);

        return tutList;
    }

    public static string[] transalteTutorialText(string[] tt)
    {
        List<string> tutList = getTutorialText();
        if (tutList == null)
            return tt;

        // The result is one slot longer than the input. Empty entries are copied, and each
        // non-empty entry takes the next page. A leftover page fills the extra slot; otherwise
        // that slot stays null. Input x, empty, y with pages p1, p2, p3 gives p1, empty, p2, p3.
        string[] strs = new string[tt.Length + 1];
        for (int i = 0; i < tt.Length; i++)
        {
            if (tt[i].Length == 0) { strs[i] = tt[i]; continue; }
            strs[i] = tutList[0];
            tutList.RemoveAt(0);
        }
        if (tutList.Count > 0)
            strs[strs.Length - 1] = tutList[0];

        return strs;
    }

    public string translate(string s)
    {
        // Keys are matched in lowercase, with newlines turned into spaces. Trailing colons, spaces
        // and newlines are removed and added back after the found translation.
        string bits = s.ToLower();
        bits = bits.Replace('\n', ' ');
        string end = string.Empty;
        while(bits.Length > 0)
        {
            // Read from s, which has the same length as bits, so a stripped newline is restored as
            // a newline. "Name: " becomes the key name with end ": ".
            char c = s[bits.Length - 1];
            if(c == ':' || c == ' ' || c == '\n')
            {
                end = c + end;
                bits = bits.Substring(0, bits.Length - 1);
            }
            else
            {
                break;
            }
        }

        if (translation.ContainsKey(bits))
            s = translation[bits];

        return s + end;
    }
}
