/*
 * Holds the words of a search query, each with a list of accepted variant spellings (edits) scored
 * by how many characters of the term they keep, and scores text against them. The constructor
 * seeds each term's list with the term itself. AddEdit may then append variants, but only until
 * Tokens is first read. Tokens caches an interleaved list of at most eight words, which IsORHit
 * uses. Score ignores that cache and reads the edit lists directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace FoodJournal.Framework.Models
{
    public class SearchTerms
    {
        const int maxtokencount = 8;
        public List<string> terms;
        public int termslength;
        public List<edit>[] edits;
        public SearchTerms(IEnumerable<string> core)
        {
            this.terms = new List<string>(core);
            this.edits = new List<edit>[this.terms.Count];
            for (int i = 0; i < this.terms.Count; i++)
            {
                var term = this.terms[i];
                // termslength is the length of the terms joined by single spaces; for example
                // "green" and "tea" give 5+1+3 = 9.
                this.termslength += term.Length;
                if (i > 0)
                    termslength += 1;//add ' '
                // Each list starts with the exact term at its full match count, so no list is ever
                // empty when Score takes its Max.
                this.edits[i] = new List<edit> { MakeEdit(term, term, 0) };
            }
        }

        private string[] tokens;
        public string[] Tokens
        {
            get
            {
                // Edits are taken round-robin: first every term's own word, then each term's
                // second edit, and so on, so early tokens are spread over all terms. For example,
                // edits [a, a1] and [b] give the tokens a, b, a1.
                if (tokens == null)
                {
                    var l = new List<string>();
                    int tokenindex = 0;
                    bool done;
                    do
                    {
                        done = false;
                        foreach (var term in this.edits)
                        {
                            if (term.Count > tokenindex)
                            {
                                l.Add(term[tokenindex].word);
                                // Stops at eight tokens, even in the middle of a round.
                                if (l.Count == maxtokencount)
                                    break;
                                done = true;
                            }
                        }
                        tokenindex++;
                    } while (done && l.Count < maxtokencount);
                    tokens = l.ToArray();
                }
                return tokens;
            }
        }

        public bool IsORHit(string Text)
        {
            if (string.IsNullOrEmpty(Text))
                return false;
            foreach (var term in this.Tokens)
            {
                // Any token matches as a substring under current-culture case-insensitive
                // comparison; null or empty text never matches.
                if (Text.IndexOf(term, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        public struct edit
        {
            public string word;
            public int matches;
            public override string ToString()
            {
                return $"{word} {matches}";
            }
        }

        private edit MakeEdit(string term, string word, int editcount)
        {
            // matches counts the characters of the term that the edit keeps: the term's length
            // less the edit count.
            return new edit { word = word, matches = term.Length - editcount };
        }

        const int mineditscore = 2;
        /// <summary>
        /// termid indexes both terms and edits. This must run before Tokens is first read, or it
        /// throws.
        /// </summary>
        public void AddEdit(int termid, string word, int editcount)
        {
            if (tokens != null)
                throw new Exception("Cannot add edits after calculating tokens");
            var existing = this.edits[termid];
            var term = this.terms[termid];
            // The threshold uses one less than the stored matches. For "apple", an edit count of 2
            // gives 2 and the edit is kept with matches 3, while an edit count of 3 gives 1 and is
            // dropped.
            var matches = term.Length - editcount - 1;
            if (matches < mineditscore)
                return;

            foreach (var wordalt in existing)
            {
                // A word that contains any listed word, the term itself included, adds nothing to
                // Contains-based scoring; for example, "apples" for "apple".
                if (word.Contains(wordalt.word))
                    return;//no need, contained in existing word
            }
            existing.Add(MakeEdit(term, word, editcount));
        }

        /// <summary>
        /// Returns a pair: the sum over terms of the best matches among edits found in the text,
        /// and the number of terms with any hit. For example, terms green and tea against "green
        /// salad" give (5, 1).
        /// </summary>
        public (int, int) Score(string text)
        {
            var termsmatching = 0;
            var termsscore = 0;
            foreach (var wordedits in this.edits)
            {
                var termscore = wordedits.Max(t => text.Contains(t.word) ? t.matches : 0);
                if (termscore > 0)
                {
                    termsmatching += 1;
                    termsscore += termscore;//adding the max returned closest can lead to skipping over partial matches with small ones for closer ones
                }
            }
            return (termsscore, termsmatching);
        }

    }
}
