/*
 * Orders search results best match first, by their accuracy score for the given terms. Ties are
 * broken by text, ignoring case, and a null result is placed first.
 */
namespace FoodJournal.Framework.Models
{
    using System.Collections.Generic;

    public class SearchResultComparer : IComparer<SearchResult>
    {
        readonly SearchTerms searchterms;

        public SearchResultComparer(SearchTerms terms)
        {
            this.searchterms = terms;
        }

        public int Compare(SearchResult x, SearchResult y)
        {
            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            // y is scored against x, which reverses the order so that higher scores sort first.
            int cmp = y.GetAccuracyScoreHigherIsBetter(this.searchterms).CompareTo(
                x.GetAccuracyScoreHigherIsBetter(this.searchterms));
            if (cmp == 0)
            {
                return string.Compare(x.Text, y.Text, System.StringComparison.CurrentCultureIgnoreCase);
            }
            return cmp;
        }
    }
}
