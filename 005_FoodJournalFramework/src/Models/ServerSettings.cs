/*
 * Plain property bag of server-provided settings: an id and number, locked and unlocked counts,
 * pricing and ad strings, a database version, variations and debugging text. It holds no logic or
 * validation.
 */
namespace FoodJournal.Framework.Models
{
    public class ServerSettings
    {
        public string ID { get; set; }
        public int Nr { get; set; }
        public int LockedTop { get; set; }
        public int LockedBottom { get; set; }
        public int Unlocked { get; set; }
        public string FreeAds { get; set; }
        public string PriceSkus { get; set; }
        public string PriceOptions { get; set; }
        public string PriceStrategy { get; set; }
        public int DBVersion { get; set; }
        public string Variations { get; set; }
        public string Debugging { get; set; }
    }
}
