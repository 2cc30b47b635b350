// Stand-in for I2 Localization: terms read from the terms file that ships with the scripts (src/Localization).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static string[] languages;
        static Dictionary<string, string[]> terms;

        public static string CurrentLanguage = "English";

        // The translation of the term in the current language, null when the term is unknown
        public static string GetTranslation(string Term)
        {
            if (terms == null)
            {
                string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "I2Languages.csv"));
                languages = lines[0].Split(';');
                terms = lines.Skip(1).Where(l => l != "").Select(l => l.Split(';')).ToDictionary(row => row[0]);
            }
            int column = Array.IndexOf(languages, CurrentLanguage);
            return terms.TryGetValue(Term, out string[] row) && column > 0 ? row[column] : null;
        }
    }
}
