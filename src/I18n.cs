/*
 * Loads a table of translated strings from text files and serves them by key, with helpers that
 * re-decode text as UTF-8 when it holds unexpected characters. LoadTranslations picks the folders
 * and calls Load, which finds the language name and its file. Load hands the file to load, which
 * parses each line into the shared dictionary with help from JoinKeyValues and countEndBars. TXT
 * reads from that dictionary afterwards. The language name and the dictionary are static, so a new
 * Load changes the table for every caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SolsaVia
{
    public static class I18n
    {
        public static string langFile = @"C:\Teltano\AgroCAD\Config\LANGUAGE.txt";
        public static string langDir = @"C:\Teltano\AgroCAD\Interface\Languages";
        /// <summary>
        /// Filled only by load, which clears it first; keys are case-sensitive and a repeated key
        /// keeps its last value.
        /// </summary>
        private static readonly Dictionary<string, string> dict = new Dictionary<string, string>();

        /// <summary>
        /// Once non-empty it is kept, so later Load calls skip the language file and reuse this
        /// name.
        /// </summary>
        public static string language = "";
        /// <summary>
        /// Holds the message of the last exception caught by Load and is not cleared on success.
        /// </summary>
        public static string status = "";

        public static Encoding encoding = Encoding.UTF8;

        public static string TXT(string key)
        {
            string translation;
            if (dict.TryGetValue(key, out translation))
            {
                // Turns the two-character sequences backslash-n and backslash-t kept in the file
                // into a real newline and tab; a missing key yields an empty string, not the key.
                translation = translation.Replace("\\n", "\n");
                translation = translation.Replace("\\t", "\t");
                return translation;
            }
            return "";
        }

        public static void LoadTranslations(string basePath)
        {
            // Each folder falls back to a fixed default when the one under basePath is missing,
            // and the fallback itself is not checked.
            langDir = Path.Combine(basePath, "Config", "Languages");
            if(!Directory.Exists(langDir))
                langDir = @"C:\Teltano\AgroCAD\Interface\Languages";

            langFile = Path.Combine(basePath, "Config", "LANGUAGE.txt");
            if(!File.Exists(langFile))
                langFile = @"C:\Teltano\AgroCAD\Config\LANGUAGE.txt";

            Load();
        }

        public static bool Load()
        {
            CultureInfo.CurrentUICulture = new CultureInfo("pt-BR");

            try
            {
                string language_path;

                if (string.IsNullOrEmpty(language))
                {
                    string lang = string.Empty;

                    using (var sr = new StreamReader(langFile, encoding))
                        lang = sr.ReadLine();

                    if (!string.IsNullOrEmpty(lang))
                        language = lang;
                }

                if (string.IsNullOrEmpty(language))
                    return false;

                // For language "en" this is langDir/en/str/en.txt.
                language_path = Path.Combine(langDir, language + "/str/" + language + ".txt");
                if (!File.Exists(language_path))
                    return false;

                using (var fs = new FileStream(language_path, FileMode.Open, FileAccess.Read))
                    load(fs);

                return true;
            }
            catch (Exception e)
            {
                status = e.Message;
                return false;
            }
        }

        private static void load(Stream fileStream)
        {
            dict.Clear();
            using (var sr = new StreamReader(fileStream, encoding))
            {
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine().Trim();
                    if (line == "" || !line.Contains("(") || !line.Contains(")"))
                        continue;

                    int start = line.IndexOf("(") + 1;
                    int length = line.LastIndexOf(")") - start;
                    if (length < 0)
                        continue;

                    // For the line (list "hello" "Olá") the text between the first "(" and the
                    // last ")" splits on quotes into "list ", "hello", " ", "Olá" and "", so
                    // lex[0] names the entry and the quoted strings sit at odd indexes.
                    var lex = line.Substring(start, length).Split('"');
                    if (lex.Length < 3 || lex[0].Trim().ToLowerInvariant() != "list")
                        continue;

                    var joinedKeyValues = JoinKeyValues(lex);
                    // Only entries with exactly one key and one value are stored; other lists are
                    // skipped.
                    if (joinedKeyValues.Length == 2)
                        dict[joinedKeyValues[0]] = joinedKeyValues[1];
                }
            }
        }

        private static string[] JoinKeyValues(string[] lex)
        {
            var result = new string[lex.Length];
            int resultIndex = 0;
            // Takes each quoted string from lex[i - 1] and skips the blank piece between two
            // strings. A string ending in an odd number of backslashes held an escaped quote, so
            // its last backslash is dropped and it is joined with the next piece: a\"b, split into
            // a\ and b, becomes a"b.
            for (int i = 2; i < lex.Length; i++)
            {
                string value = lex[i - 1];
                while (value.EndsWith("\\") && countEndBars(value) % 2 != 0)
                {
                    i++;
                    value = value.Substring(0, value.Length - 1) + "\"" + lex[i - 1];
                }
                result[resultIndex++] = value;
                if (i < lex.Length && lex[i].Trim() == "") i++;
            }

            string[] final = new string[resultIndex];
            Array.Copy(result, final, resultIndex);
            return final;
        }

        private static int countEndBars(string s)
        {
            // Counts trailing backslashes: two for x followed by two backslashes, and the whole
            // length when s is only backslashes.
            for (int i = s.Length - 1; i >= 0; i--)
                if (s[i] != '\\') return s.Length - (i + 1);

            return s.Length;
        }

        internal static string ToUTF8(this string texto)
        {
            if (string.IsNullOrEmpty(texto))
                return "";

            string textoCorrigido = texto;
            // Reinterprets the text's system-codepage bytes as UTF-8 only when a character outside
            // the allowed set appears and those bytes are valid UTF-8; otherwise the text is kept.
            if (DetectInvalidChars(texto))
                textoCorrigido = Encoding.UTF8.GetString(Encoding.Default.GetBytes(texto));
            if (textoCorrigido.IndexOf('\uFFFD') >= 0)
                textoCorrigido = texto;

            return textoCorrigido;
        }

        internal static bool DetectInvalidChars(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;

            // True when any character is outside the listed punctuation, the ASCII digits and
            // letters, and code points 192 to 255.
            return s.Any(ch => !"\r\n\t .,;:-_!\"'?()[]{}&%$§=*+~#@|<>äöüÄÖÜß/\\^€".Contains(ch)
                                && (ch < '0' || ch > '9') && (ch < 192 || ch > 255) && (ch < 'a' || ch > 'z') && (ch < 'A' || ch > 'Z'));
        }
    }

}
