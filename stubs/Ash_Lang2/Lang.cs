// Stand-in for the vendor's language library. A language table is a plain text file
// <module>.<language id>.lang in the language folder, one "key=text" a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using LangID2.Interop;

namespace LangID2.Interop
{
    public class LanguageID
    {
        public LanguageID(string fullId)
        {
            FullID = (fullId ?? "").ToLowerInvariant();
        }

        /// <summary>The id in "en-us" form.</summary>
        public string FullID { get; private set; }

        public static LanguageID SystemLanguageID
        {
            get { return new LanguageID(CultureInfo.CurrentUICulture.Name); }
        }
    }
}

namespace Ash_Lang2
{
    public static class AshLangManager
    {
        private static readonly List<KeyValuePair<string, string>> modules = new List<KeyValuePair<string, string>>();
        private static LanguageID currentLanguage;
        private static Dictionary<string, string> table;

        public static LanguageID CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                currentLanguage = value;
                table = null;
            }
        }

        /// <summary>Adds the tables of a module from a language folder, given as a file URI.</summary>
        public static void AddEx(string folderUri, string module)
        {
            modules.Add(new KeyValuePair<string, string>(new Uri(folderUri).LocalPath, module));
            table = null;
        }

        /// <summary>The ids of the languages that have a table in the folder.</summary>
        public static IEnumerable<string> Languages(string folder)
        {
            if (!Directory.Exists(folder))
                return Enumerable.Empty<string>();
            return Directory.GetFiles(folder, "*.lang")
                .Select(file => Path.GetExtension(Path.GetFileNameWithoutExtension(file)).TrimStart('.'))
                .Where(id => id.Length > 0)
                .Distinct();
        }

        internal static string Text(string key)
        {
            if (table == null)
                table = Load();
            string text;
            return table.TryGetValue(key, out text) ? text : null;
        }

        private static Dictionary<string, string> Load()
        {
            var texts = new Dictionary<string, string>();
            if (currentLanguage == null)
                return texts;
            foreach (KeyValuePair<string, string> module in modules)
            {
                string file = Path.Combine(module.Key, module.Value + "." + currentLanguage.FullID + ".lang");
                if (!File.Exists(file))
                    continue;
                foreach (string line in File.ReadAllLines(file))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                        texts[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Replace("\\n", "\n");
                }
            }
            return texts;
        }
    }
}

namespace Ash_Lang2.Interop
{
    public static class Lang
    {
        /// <summary>The current language's text for the key, else the default text.</summary>
        public static string _(string key, string defaultText)
        {
            return AshLangManager.Text(key) ?? defaultText;
        }

        public static string _to(string key, string defaultText, DependencyObject target, DependencyProperty property)
        {
            return _(key, defaultText);
        }
    }
}
