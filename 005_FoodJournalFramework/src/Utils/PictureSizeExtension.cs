/*
 * Converts a PhotoSize to its pixel size: 50, 200 or 400.
 */
using System;
using FoodJournal.Framework.Enums;

namespace FoodJournal.Framework.Utils
{
    public static class PictureSizeExtension
    {
        public static int ToPixels(this PhotoSize size)
        {
            switch (size)
            {
                case PhotoSize.Thumbnail:
                    return 50; 
                case PhotoSize.Preview:
                    return 200;
                case PhotoSize.Large:
                    return 400;
                default:
                    // Any PhotoSize value not listed above throws rather than returning a guessed
                    // size.
                    throw new ArgumentOutOfRangeException("size");
            }
        }
    }
}
