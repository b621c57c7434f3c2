/*
 * Spell-checks text with Hunspell for the current culture. One Hunspell instance per culture code
 * is kept in a static dictionary and built on first use. Its .aff and .dic data come from a
 * resource path on disk or, failing that, from resources embedded in the assembly, with en_US as
 * the fallback culture. Both entry points take the shared lock before using the instance and turn
 * any exception into an error result or an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Teltera.AdHoc.Toolkits;
using NHunspell;
using Debug = System.Diagnostics.Debug;

namespace Teltera.AdHoc.Webservices
{
    /// <summary>
    /// Result shape returned to the client: outcome is "success" or "error", and data holds one
    /// list of misspelled words, or null on error.
    /// </summary>
    internal class SpellCheckResults
    {
        public string outcome = "error";
        public List<List<string>> data;
    }

    internal static class SpellChecker
    {
        /// <summary>
        /// Keyed by AdHocSettings.CurrentCultureCode exactly as given, hyphen included; read and
        /// written only inside GetHunspellInstance, whose callers hold _locker.
        /// </summary>
        private static Dictionary<string, NHunspell.Hunspell> _hunspells = new Dictionary<string, NHunspell.Hunspell>();
        private static readonly object _locker = new object();

        /// <summary>
        /// Returns true only when both streams were obtained. Files at the paths from
        /// StaticResourceToolkit are tried first. If either file is missing or cannot be opened,
        /// both streams are taken instead from embedded resources named
        /// AdHoc.Resources.SpellCheckDicts.&lt;culture&gt;.aff and .dic.
        /// </summary>
        private static bool GetDictionaryStreams(string cultureCode, out Stream affStreamOut, out Stream dicStreamOut)
        {
            Stream affStream = null;
            Stream dicStream = null;
            var affPath = StaticResourceToolkit.GetDllResourcePath("Resources.SpellCheckDicts." + cultureCode + ".aff", false, true);
            var dicPath = StaticResourceToolkit.GetDllResourcePath("Resources.SpellCheckDicts." + cultureCode + ".dic", false, true);
            if (!string.IsNullOrEmpty(affPath) && !string.IsNullOrEmpty(dicPath))
            {
                try
                {
                    affStream = File.Exists(affPath) ? new FileStream(affPath, FileMode.Open) : null;
                    dicStream = File.Exists(dicPath) ? new FileStream(dicPath, FileMode.Open) : null;
                }
                catch
                {
                    affStream = null;
                    dicStream = null;
                }
            }
            if (affStream == null || dicStream == null)
            {
                try
                {
                    affStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AdHoc.Resources.SpellCheckDicts." + cultureCode + ".aff");
                    dicStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AdHoc.Resources.SpellCheckDicts." + cultureCode + ".dic");
                }
                catch
                {
                    affStream = null;
                    dicStream = null;
                }
            }
            affStreamOut = affStream;
            dicStreamOut = dicStream;
            return (affStream != null && dicStream != null);
        }

        /// <summary>
        /// Must be called while holding _locker, since the dictionary is not synchronized. Culture
        /// en-US is looked up as en_US, and en_US is tried when the current culture has no
        /// dictionary. The stream contents are copied into byte arrays and the streams are disposed
        /// before Hunspell is built from the bytes. When neither culture has data, or loading
        /// throws, null is stored and returned.
        /// </summary>
        private static Hunspell GetHunspellInstance()
        {
            var currentCulture = AdHocSettings.CurrentCultureCode;
            Hunspell hunspell;
            // use existing hunspell if found
            if (_hunspells.TryGetValue(currentCulture, out hunspell) && hunspell != null)
                return hunspell;

            // create new hunspell instance and add into dictionary
            Stream affStreamArr = null;
            Stream dicStreamArr = null;
            var found = GetDictionaryStreams(AdHocSettings.CurrentCultureCode.Replace("-", "_"), out affStreamArr, out dicStreamArr);
            if (!found)
            {
                found = GetDictionaryStreams("en_US", out affStreamArr, out dicStreamArr);
            }
            try
            {
                if (!found)
                    throw new Exception();

                var affStreamBytes = new byte[affStreamArr.Length];
                affStreamArr.Read(affStreamBytes, 0, (int)affStreamArr.Length);

                var dicStreamBytes = new byte[dicStreamArr.Length];
                dicStreamArr.Read(dicStreamBytes, 0, (int)dicStreamArr.Length);

                try
                {
                    affStreamArr.Dispose();
                    dicStreamArr.Dispose();
                }
                catch
                {
                }

                hunspell = new Hunspell(affStreamBytes, dicStreamBytes);
            }
            catch
            {
                hunspell = null;
            }
            _hunspells.Add(currentCulture, hunspell);
            return hunspell;
        }

        /// <summary>
        /// Splits the text on whitespace with Split(null), so consecutive spaces yield empty
        /// entries that are checked too. Misspelled words are collected in input order with
        /// duplicates kept: "teh cat teh" gives [teh, teh] if Hunspell rejects teh. A null text, a
        /// null Hunspell instance or any other exception makes the outcome error with null data.
        /// </summary>
        internal static SpellCheckResults GetIncorrectWords(string text)
        {
            var spellCheckResults = new SpellCheckResults();
            var success = true;
            var incorrectWords = new List<string>();
            var currentResults = new List<List<string>>();
            try
            {
                var phraseWords = text.Split(null);
                lock (_locker)
                {
                    var hunspell = GetHunspellInstance();
                    foreach (var word in phraseWords)
                    {
                        if (!hunspell.Spell(word))
                        {
                            incorrectWords.Add(word);
                        }
                    }
                    currentResults.Add(incorrectWords);
                }
            }
            catch
            {
                success = false;
            }
            spellCheckResults.outcome = success ? "success" : "error";
            spellCheckResults.data = success ? currentResults : null;
            return spellCheckResults;
        }

        /// <summary>
        /// Returns Hunspell's suggestions for the whole text as one word, or an empty list on any
        /// failure, including when no dictionary could be loaded.
        /// </summary>
        internal static List<string> GetWordSuggestions(string text)
        {
            try
            {
                lock (_locker)
                {
                    return GetHunspellInstance().Suggest(text);
                }
            }
            catch
            {
                return new List<string>();
            }
        }
    }
}
