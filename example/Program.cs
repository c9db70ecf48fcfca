/*
 * Loads translations from the base folder named by the first argument, prints the resulting
 * language and status, then prints each further argument next to its translated text.
 */
using System;

namespace SolsaVia
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            I18n.LoadTranslations(args[0]);
            Console.WriteLine("language: " + I18n.language);
            Console.WriteLine("status: " + I18n.status);
            for (int i = 1; i < args.Length; i++)
                Console.WriteLine(args[i] + " = " + I18n.TXT(args[i]));
        }
    }
}
