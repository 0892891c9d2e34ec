namespace FoodJournal.Framework.Models
{
    /// <summary>
    /// Pairs a target URL with the data payload sent to it.
    /// </summary>
    public class SiteRequest
    {
        public string URL { get; set; }
        public string Data { get; set; }
    }
}
