/*
 * Keeps recently journaled food rows ordered by date and then meal period, and answers
 * newest-first queries over them. Rows enter through AddRow, or through UpdateList, which replaces
 * the rows of one date and period with the texts of a list of entries. The reverse scans return
 * later rows first because they walk the ordered list from its end.
 */
namespace FoodJournal.Framework.Models
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Enums;
    using Utils;

    public class RecentItemData
    {
        public class RecentItemRowComparer : IComparer<RecentItemRow>
        {
            /// <summary>
            /// Sorts ascending by Date, then by Period. Rows with equal date and period compare
            /// equal, so their relative order is left to AddSorted.
            /// </summary>
            public int Compare(RecentItemRow x, RecentItemRow y)
            {
                var datecmp = x.Date.CompareTo(y.Date);
                if (datecmp == 0)
                {
                    datecmp = x.Period.CompareTo(y.Period);
                }
                return datecmp;
            }
        }

        private SortedList<RecentItemRow> rows = new SortedList<RecentItemRow>(new RecentItemRowComparer());

        public void AddRow(RecentItemRow row)
        {
            rows.AddSorted(row);
        }

        public List<RecentItemRow> GetPeriodItemsReverse(Period period)
        {
            var periodRows = new List<RecentItemRow>();
            for (int i = rows.Count - 1; i >= 0; i--)
            {
                if (rows[i].Period == period)
                {
                    periodRows.Add(rows[i]);
                }
            }
            return periodRows;
        }

        /// <summary>
        /// Returns the date of the last row, in sort order, whose text matches by case-sensitive,
        /// culture-sensitive comparison, or DateTime.MinValue when no row matches.
        /// </summary>
        public DateTime GetLastItemDate(string text)
        {
            for (int i = rows.Count - 1; i >= 0; i--)
            {
                if (string.Compare(rows[i].Text, text) == 0)
                {
                    return rows[i].Date;
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// IsORHit decides each match, and results come last row first.
        /// </summary>
        public List<RecentItemRow> SearchFoodItems(SearchTerms terms)
        {
            var searchResults = new List<RecentItemRow>();
            for (int i = rows.Count - 1; i >= 0; i--)
            {
                if (terms.IsORHit(rows[i].Text))
                {
                    searchResults.Add(rows[i]);
                }
            }
            return searchResults;
        }

        /// <summary>
        /// Returns false and leaves rows untouched when the rows for that date and period already
        /// hold the entries' texts in the same order; Image and Picture are not compared. Otherwise
        /// it removes the old rows, adds one row per entry and returns true. An empty entry list
        /// with no existing rows counts as unchanged.
        /// </summary>
        public bool UpdateList(DateTime date, Period period, List<Entry> entries)
        {
            int index = -1;
            int count = 0;
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i].Date == date && rows[i].Period == period)
                {
                    if (index == -1)
                    {
                        index = i;
                    }
                    count += 1;
                }
            }

            if (count == entries.Count)
            {
                bool equal = true;
                for (int i = 0; i < count; i++)
                {
                    if (string.Compare(rows[index + i].Text, entries[i].Text) != 0)
                    {
                        equal = false;
                    }
                }

                if (equal)
                {
                    return false; // nothing to update
                }
            }

            // Removing count rows from the first match works only because rows with the same date
            // and period sit next to each other in comparer order.
            for (int i = 0; i < count; i++)
            {
                rows.RemoveAt(index);
            }

            foreach (var entry in entries)
            {
                rows.AddSorted(new RecentItemRow(date, period, entry.Text, entry.Image, entry.Picture));
            }
            return true;
        }

        public IEnumerable<RecentItemRow> Rows => rows;
    }

    public class RecentItemRow
    {
        public DateTime Date;
        public Period Period;
        public string Text;
        public string Image;
        public string Picture;

        public RecentItemRow(DateTime date, Period period, string text, string image, string picture)
        {
            this.Date = date;
            this.Period = period;
            this.Text = text;
            this.Image = image;
            this.Picture = picture;
        }
    }
}
