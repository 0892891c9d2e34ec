/*
 * Groups additional foods into fetched items, pending item IDs and text requests. Any is true when
 * any of the three lists has entries. WorkCount counts only pending IDs and requests, not fetched
 * items.
 */
using FoodJournal.Framework.Enums;
using System;
using System.Collections.Generic;

namespace FoodJournal.Framework.Models
{
    public class MoreFood
    {
        public List<MoreFoodItem> FoodItems = new List<MoreFoodItem>();
        public List<Guid> PendingItems = new List<Guid>();
        public List<string> Requests = new List<string>();

        public bool Any => FoodItems.Count + PendingItems.Count + Requests.Count > 0;

        public int WorkCount => PendingItems.Count + Requests.Count;
    }

    public class MoreFoodItem
    {
        public string ItemID;
        public int Version;
        public string Name;
        public string Brand;
        public float? Weight;
        public float? Calories;
        public QualityRating QualityRating;
        public string ServingSizes;
        public string Nutrition;
        public string Image;
    }
}
