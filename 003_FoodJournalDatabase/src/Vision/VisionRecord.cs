/*
 * Builds one vision record from a tab-split vdata line, reading missing trailing fields as null,
 * and derives a LockID as a group number and the name.
 */
using FoodJournal.Database.V3;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;

namespace FoodJournal.Database.Vision
{
    /// <summary>
    /// One vdata line: Key (the label), ID, Name, RatingKey, Image, Weights, Nutrition. The
    /// LockID is computed as in IndexRecord.
    /// </summary>
    public struct VisionRecord
    {
        public string Key;
        public string ID;
        public string Name;
        public QualityRating Rating;
        public string Image;
        public string Weights;
        public string Nutrition;
        public string LockID;

        public VisionRecord(string[] fields, int position)
        {
            Key = Field(fields, 0);
            ID = Field(fields, 1);
            Name = Field(fields, 2);
            // A missing rating column is passed on as an empty key.
            Rating = QualityRatingExtensions.ParseQualityRatingKey(Field(fields, 3) ?? "");
            Image = Field(fields, 4);
            Weights = Field(fields, 5);
            Nutrition = Field(fields, 6);

            var lockid = IndexRecord.PictureToLockID(Image, position) + StaticSettings.LockSeed;
            // A LockedTop of 0 or 1 falls back to 6 groups. For example, a lockid of 14 with
            // LockedTop 0 gives 14 % 6 = 2, so LockID is "2|" + Name.
            var nLockGroups = StaticSettings.LockedTop;
            if (nLockGroups <= 1)
                nLockGroups = 6;
            LockID = string.Format("{0}|{1}", lockid % nLockGroups, Name);
        }

        static string Field(string[] fields, int i)
        {
            // Short lines are allowed, and their absent columns become null instead of throwing.
            return i < fields.Length ? fields[i] : null;
        }
    }
}
