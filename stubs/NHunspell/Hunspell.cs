// Stands in for NHunspell's Hunspell class (not served): the called members over the managed
// Hunspell port WeCantSpell.Hunspell, loading the same .aff/.dic dictionary data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WeCantSpell.Hunspell;

namespace NHunspell
{
    public class Hunspell : IDisposable
    {
        private readonly WordList wordList;

        public Hunspell(byte[] affixFileData, byte[] dictionaryFileData)
        {
            using (var aff = new MemoryStream(affixFileData))
            using (var dic = new MemoryStream(dictionaryFileData))
                wordList = WordList.CreateFromStreams(dic, aff);
        }

        public bool Spell(string word)
        {
            return wordList.Check(word);
        }

        public List<string> Suggest(string word)
        {
            return wordList.Suggest(word).ToList();
        }

        public void Dispose()
        {
        }
    }
}
