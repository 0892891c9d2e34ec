/*
 * Finds dictionary words within two single-character edits of a search word, where an edit is a
 * delete, an adjacent swap, or a replace or insert using the given alphabet. ValidEdits caches
 * each word's list in a concurrent dictionary. GetEdits lists the word itself at distance 0, then
 * dictionary words one edit away, then those reachable by a second edit, keeping each word only at
 * its smallest distance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using WordSplit = System.Collections.Generic.KeyValuePair<string,string>;
using SplitWithChar = System.Collections.Generic.KeyValuePair<System.Collections.Generic.KeyValuePair<string, string>,char>;

namespace FoodJournal.Database.V3
{
    public class SpellCorrector
    {
        public HashSet<string> validwords;
        public char[] alphabet;

        private ConcurrentDictionary<string, List<Edit>> validEdits = new ConcurrentDictionary<string, List<Edit>>();

        public SpellCorrector(HashSet<string> validwords, string alphabet)
        {
            this.alphabet = alphabet.ToCharArray();
            this.validwords = validwords;
        }

        /// <summary>
        /// Two callers that miss the cache at the same time may both compute the list; TryAdd keeps
        /// the first one, and each caller returns the list it computed.
        /// </summary>
        public List<Edit> ValidEdits(string word)
        {
            if (!validEdits.ContainsKey(word))
            {
                var ret = GetEdits(word);
                validEdits.TryAdd(word, ret);
                return ret;
            }
            return validEdits[word];
        }

        public struct Edit
        {
            public string word;
            public int minedits;

            public Edit(string word, int edits)
            {
                this.word = word;
                this.minedits = edits;
            }
            public override string ToString()
            {
                return string.Format("{0} {1}", word, minedits);
            }
        }

        /// <summary>
        /// Example for "ab": the deletes are "b" and "a" and the transpose is "ba", while replaces
        /// and inserts try every alphabet character at each split. Union drops repeated strings,
        /// such as "ab" produced by replacing either letter with itself.
        /// </summary>
        private IEnumerable<string> edits1(string word)
        {
            IEnumerable<WordSplit> splits = (from i in Enumerable.Range(0, word.Length + 1)
                                     select new WordSplit(word.Substring(0, i), word.Substring(i)));

            IEnumerable<string> deletes = from s in splits where s.Value != "" select s.Key + s.Value.Substring(1);

            IEnumerable<string> transposes = from s in splits where s.Value.Length > 1 select s.Key + s.Value[1] + s.Value[0] + s.Value.Substring(2);

            IEnumerable<string> replaces = from a in (from s in splits select s).SelectMany(x => alphabet, (s, c) => new SplitWithChar(s, c))
                                           where a.Key.Value != ""
                                           select a.Key.Key + a.Value + a.Key.Value.Substring(1);

            IEnumerable<string> inserts = from s in splits
                                          from c in alphabet
                                          select s.Key + c + s.Value;

            return deletes.Union(transposes).Union(replaces).Union(inserts);
        }

        private List<Edit> GetEdits(string word)
        {
            List<Edit> ret = new List<Edit>();
            HashSet<string> done = new HashSet<string>();

            if (validwords.Contains(word))
            {
                ret.Add(new Edit(word, 0));
                done.Add(word);
            }

            // Turned into a list because it is walked twice: once for distance-1 hits and once as
            // the base for distance-2 edits.
            var edit1 = edits1(word).ToList();
            foreach (var w in (from w in edit1 where validwords.Contains(w) select w))
            {
                if (!done.Contains(w))
                {
                    ret.Add(new Edit(w, 1));
                    done.Add(w);
                }
            }

            // Each candidate expands again into about (2n+1)·k strings for length n and alphabet
            // size k, so this second level is where most of the work happens.
            foreach (var we in edit1)
            {
                foreach (var w in (from w in edits1(we) where validwords.Contains(w) select w))
                {
                    if (!done.Contains(w))
                    {
                        ret.Add(new Edit(w, 2));
                        done.Add(w);
                    }
                }
            }

            return ret;
        }
    }
}
