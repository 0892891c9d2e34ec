using System;
using System.Net;
using System.Threading.Tasks;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using Newtonsoft.Json;

namespace FoodJournal.BL.Server
{
    /// <summary>
    /// The "More options" online food search: the server answers the foods it has for a query, one result set (page) at a time.
    /// </summary>
    public class MoreFoodService : BLService
    {
        static Func<SiteRequest, Task<string>> requester;
        static int generation;

        public static bool IsSupported { get; private set; }

        /// <summary>
        /// Asks the server, through the given requester, whether it offers the search; the requester is kept for the searches.
        /// </summary>
        public static void CheckSupported(Func<SiteRequest, Task<string>> makeOne)
        {
            requester = makeOne;
            Task.Run(async () =>
            {
                try
                {
                    var ret = await makeOne(new SiteRequest { URL = "https://api.foodsync.example/api/morefood/supported" });
                    IsSupported = ret != null && JsonConvert.DeserializeObject<bool>(ret);
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex, "CheckSupported");
                }
            });
        }

        /// <summary>
        /// Reports each found item, then the number found; nothing more once Cancel was called.
        /// </summary>
        public static async Task GetMoreFood(string query, int pageId, Action<string, MoreFoodItem> onItem, Action<string, int> onFinished)
        {
            int current = generation;
            var appStats = AppStats;
            string url = $"https://api.foodsync.example/api/morefood/{appStats.AppInstanceID}?ClientSecret={appStats.ClientSecret}&Page={pageId}&Query={WebUtility.UrlEncode(query)}";
            var ret = requester == null ? null : await requester(new SiteRequest { URL = url });
            var found = ret == null ? new MoreFood() : JsonConvert.DeserializeObject<MoreFood>(ret);
            foreach (var item in found.FoodItems)
            {
                if (current != generation) return;
                onItem(query, item);
            }
            if (current == generation) onFinished(query, found.FoodItems.Count);
        }

        public static void Cancel()
        {
            generation++;
        }

        public static FoodItem MakeFoodItem(MoreFoodItem item)
        {
            var food = new FoodItem(item.Name) { SourceID = item.ItemID, Image = item.Image };
            food.ServingSizes.Read(item.ServingSizes);
            food.Nutrition.Read(item.Nutrition);
            return food;
        }
    }
}
