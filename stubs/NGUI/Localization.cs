// Stand-in for NGUI (Tasharen): Localization, the text of each key in the current language.
using System;
using System.Collections.Generic;

public static class Localization
{
    static Dictionary<string, string> mText;

    // Not NGUI: the host gives the text of each key (in place of any loaded before).
    public static void Load(IDictionary<string, string> text)
    {
        mText = text == null ? null : new Dictionary<string, string>(text);
    }

    // Not NGUI: the same from "key=value" lines; empty lines, lines starting with '#' and lines
    // with no '=' are skipped, and "\n" in a value stands for a line break.
    public static void LoadLines(string text)
    {
        Dictionary<string, string> entries = new Dictionary<string, string>();
        foreach (string raw in (text ?? "").Split('\n'))
        {
            string line = raw.TrimEnd('\r');
            int eq = line.IndexOf('=');
            if (line.Length == 0 || line[0] == '#' || eq <= 0) continue;
            entries[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
        }
        Load(entries);
    }

    // The key itself when it has no text, as NGUI does.
    public static string Get(string key)
    {
        if (key == null) return null;
        string value;
        if (mText != null && mText.TryGetValue(key, out value)) return value;
        return key;
    }
}
