namespace FoodJournal.BL.Store
{
    /// <summary>
    /// What a free user gets on a locked item, as AppStats.CurrentLockResponse holds it (from the variation pattern).
    /// </summary>
    public static class LockResponse
    {
        public const int None = 0;
        public const int Purchase = 1;
        public const int ShowAd = 2;
        public const int ViewAd = 3;
        public const int OfferFreeTrial = 4;
        public const int Info = 5;
    }
}
