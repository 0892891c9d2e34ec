/*
 * Holds one search hit with its display text, source, images, quality, rank and a deferred loader.
 * It computes a cached accuracy score against SearchTerms for ordering hits, where a higher score
 * is better.
 */
using FoodJournal.Framework.Enums;
using System;
using System.Linq;
namespace FoodJournal.Framework.Models
{
    public class SearchResult
    {
        public string Text;
        public SearchSource Source;
        public string Image;
        public string Picture;
        public QualityRating QualityRating;
        public int QualityScore;
        public float Rank;
        public string LockID;
        public bool IsNew;
        public Func<FoodItem> Load;
        private float accuracyScore;
        public SearchResult(string text, SearchSource source, string image, string picture = null, QualityRating qualityrating = QualityRating.none, float rank = 0, Func<FoodItem> load = null, string lockID = null, bool isNew = false, bool AtTop = false)
        {
            this.Text = text;
            this.Source = source;
            this.Image = image;
            this.Picture = picture;
            this.QualityRating = qualityrating;
            // QualityScore is 1 for a high-quality rating and 0 otherwise, so it adds at most 3 to
            // the accuracy score.
            this.QualityScore = qualityrating.IsHighQualityRating() ? 1 : 0;
            this.Rank = rank;
            this.Load = load;
            this.LockID = lockID;
            this.IsNew = isNew;
            // A nonzero preset makes GetAccuracyScoreHigherIsBetter skip its computation and
            // return 10000 directly.
            if (AtTop)
                this.accuracyScore = 10000;
        }

        public float GetAccuracyScoreHigherIsBetter(SearchTerms terms)
        {
            //Better match count is better
            //Shorter text is better
            //Higher quality ratio is better
            //search source is better
            if (this.accuracyScore == 0)
            {
                // Text is lower-cased but the terms are not, and Score uses case-sensitive
                // Contains, so only lower-case term words can match.
                var match = terms.Score(this.Text.ToLower());
                // Only the summed match score (Item1) is used, not the count of matching terms.
                // Example: text "apple pie", term "apple", rank 0, quality 0 and source value 0
                // give 100 + 50 - 9*3 = 123. A result that computes to exactly 0 is recomputed on
                // each call.
                this.accuracyScore = +100 + (match.Item1 * 10)
                                - (Math.Max(Text.Length, terms.termslength) * 3)
                                - (this.Rank * 30)
                                + (QualityScore * 3)
                                - ((int)this.Source * 2)
                                ;
            }
            return accuracyScore;
        }

    }
}
