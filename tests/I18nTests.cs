/*
 * Checks I18n loading against throwaway folders. Each test calls Layout to write a settings file
 * and one language's strings file and to point I18n's static paths at them. It then calls Load or
 * LoadTranslations and inspects language, status and TXT lookups.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SolsaVia
{
    // One class: I18n keeps static state, so these tests must not run in parallel.
    public class I18nTests
    {
        /// <summary>
        /// Lays out a temp base folder with settings text in Config/LANGUAGE.txt and the given lines
        /// as language's strings file, points I18n at it and clears language and status.
        /// </summary>
        private static string Layout(string settings, string language, params string[] lines)
        {
            var basePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var strDir = Path.Combine(basePath, "Config", "Languages", language, "str");
            Directory.CreateDirectory(strDir);
            File.WriteAllLines(Path.Combine(strDir, language + ".txt"), lines);
            I18n.langFile = Path.Combine(basePath, "Config", "LANGUAGE.txt");
            I18n.langDir = Path.Combine(basePath, "Config", "Languages");
            File.WriteAllText(I18n.langFile, settings);
            // Clearing these matters because a language that is already set wins over the settings
            // file, so a value left by an earlier test would redirect Load.
            I18n.language = "";
            I18n.status = "";
            return basePath;
        }

        /// <summary>Sets or clears the immutable flag, which makes a file read-only even for root.</summary>
        private static void Chattr(string flag, string path)
        {
            var info = new ProcessStartInfo("chattr");
            info.ArgumentList.Add(flag);
            info.ArgumentList.Add(path);
            using (var process = Process.Start(info))
            {
                process.WaitForExit();
                // A nonzero exit fails the test, so a run where the flag could not be changed does
                // not pass without having tested read-only access.
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void LoadReadsLanguageFromSettingsAndTxtReturnsTexts()
        {
            // The file lines read like (list "LOAD_QUOTE" "diga \"oi\""), so TXT is expected to
            // drop the outer quotes, keep parentheses inside the value, and turn \", \t and \n
            // into a quote, a tab and a newline.
            Layout("pt-BR\nignored\n", "pt-BR",
                "(list \"LOAD_PARENS\" \"Salvar (Ctrl+S)\")",
                "(list \"LOAD_QUOTE\" \"diga \\\"oi\\\"\")",
                "(list \"LOAD_ESCAPES\" \"a\\tb\\nc\")");

            Assert.True(I18n.Load());
            Assert.Equal("pt-BR", I18n.language);
            Assert.Equal("Salvar (Ctrl+S)", I18n.TXT("LOAD_PARENS"));
            Assert.Equal("diga \"oi\"", I18n.TXT("LOAD_QUOTE"));
            Assert.Equal("a\tb\nc", I18n.TXT("LOAD_ESCAPES"));
            // An unknown key yields an empty string.
            Assert.Equal("", I18n.TXT("LOAD_MISSING"));

            var strings = Path.Combine(I18n.langDir, "pt-BR", "str", "pt-BR.txt");
            // With the strings file made immutable, Load must still succeed, so it has to read the
            // file without asking for write access.
            Chattr("+i", strings);
            try
            {
                Assert.True(I18n.Load(), I18n.status);
                Assert.Equal("Salvar (Ctrl+S)", I18n.TXT("LOAD_PARENS"));
            }
            finally
            {
                Chattr("-i", strings);
            }
        }

        [Fact]
        public void LoadTranslationsFindsConfigUnderBasePath()
        {
            var basePath = Layout("pt-BR\n", "pt-BR", "(list \"BASE_HELLO\" \"Olá\")");

            I18n.LoadTranslations(basePath);

            Assert.Equal("Olá", I18n.TXT("BASE_HELLO"));
        }

        [Fact]
        public void LanguageSetBeforeLoadTakesPrecedence()
        {
            // The settings name pt-BR but strings exist only for de, so finding Hallo shows that
            // the preset language was used.
            Layout("pt-BR\n", "de", "(list \"PRECEDENCE\" \"Hallo\")");
            I18n.language = "de";

            Assert.True(I18n.Load());
            Assert.Equal("de", I18n.language);
            Assert.Equal("Hallo", I18n.TXT("PRECEDENCE"));
        }

        [Fact]
        public void LoadFailsWithoutStringsFileSettingsFileOrLanguage()
        {
            // The settings name xx, but only pt-BR has a strings file, so Load fails.
            Layout("xx\n", "pt-BR");
            Assert.False(I18n.Load());

            // A blank first settings line gives no language, and language stays empty.
            Layout("\n", "pt-BR");
            Assert.False(I18n.Load());
            Assert.Equal("", I18n.language);

            Layout("pt-BR\n", "pt-BR");
            // Without the settings file, Load fails and status names the missing path.
            File.Delete(I18n.langFile);
            Assert.False(I18n.Load());
            Assert.Contains(I18n.langFile, I18n.status);
        }

        [Fact]
        public void LoadSkipsOtherLinesAndKeepsLastValueOfRepeatedKey()
        {
            // Only lines shaped as (list "KEY" "VALUE"), with exactly two quoted items inside
            // parentheses, define a key; for a repeated key the later line wins.
            Layout("pt-BR\n", "pt-BR",
                "(other \"SKIP_OTHER\" \"x\")",
                "(list \"SKIP_ONE\")",
                "(list \"SKIP_THREE\" \"a\" \"b\")",
                "list \"SKIP_NO_PARENS\" \"x\"",
                "(list \"SKIP_REPEAT\" \"first\")",
                "(list \"SKIP_REPEAT\" \"last\")");

            Assert.True(I18n.Load());
            Assert.Equal("", I18n.TXT("SKIP_OTHER"));
            Assert.Equal("", I18n.TXT("SKIP_ONE"));
            Assert.Equal("", I18n.TXT("SKIP_THREE"));
            Assert.Equal("", I18n.TXT("SKIP_NO_PARENS"));
            Assert.Equal("last", I18n.TXT("SKIP_REPEAT"));
        }
    }
}
