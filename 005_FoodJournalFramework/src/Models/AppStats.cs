/*
 * Holds one install's saved state as a data contract: ids, session and version facts, error and
 * request counters, database versions, purchase and premium flags, server-assigned settings and
 * feedback. Every property here is a plain auto-property marked as a data member, so each keeps
 * whatever was last set or read back. Only GetDaysSinceInstall and SetPaid compute anything, and
 * only SetPaid ties members together, by recomputing IsPremium from IsPaid and IsUserPremium.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FoodJournal.Framework.Models
{
    /// <summary>
    /// Per-install state: identity, sessions, databases, purchases, server settings and feedback. Saved as a data contract.
    /// </summary>
    [DataContract]
    public class AppStats
    {
        [DataMember] public Guid AppInstanceID { get; set; }
        [DataMember] public Guid ClientSecret { get; set; }
        [DataMember] public Guid SessionID { get; set; }
        [DataMember] public int SessionCount { get; set; }
        [DataMember] public DateTime InstallDate { get; set; }
        [DataMember] public string InstallVersion { get; set; }
        [DataMember] public string CurrentVersion { get; set; }
        [DataMember] public string Platform { get; set; }
        [DataMember] public string UICulture { get; set; }
        [DataMember] public string UICultureInfo { get; set; }
        [DataMember] public string DBCulture { get; set; }
        [DataMember] public DateTime LastSavedUTC { get; set; }

        [DataMember] public int CrashCount { get; set; }
        [DataMember] public int AnrCount { get; set; }
        [DataMember] public int FailedDBRequests { get; set; }
        [DataMember] public int FailedVisionRequests { get; set; }
        [DataMember] public int VisionSearchCount { get; set; }
        [DataMember] public int ActionUnlockRequestCount { get; set; }
        [DataMember] public int ReactivateRequestCount { get; set; }

        [DataMember] public int AvailableDBVersion { get; set; }
        [DataMember] public int InstalledDBVersion { get; set; }
        [DataMember] public int InstalledVisionVersion { get; set; }
        [DataMember] public DateTime LastIndexRestore { get; set; }

        /// <summary>
        /// Set by SetPaid to IsPaid || IsUserPremium, but it can also be set on its own; setting
        /// IsPaid or IsUserPremium directly leaves it unchanged until the next SetPaid.
        /// </summary>
        [DataMember] public bool IsPremium { get; set; }
        [DataMember] public bool IsPaid { get; set; }
        [DataMember] public bool IsUserPremium { get; set; }
        /// <summary>
        /// Nullable, unlike the other dates, so null means no expiry is stored.
        /// </summary>
        [DataMember] public DateTime? SubscriptionExpiresUTC { get; set; }
        [DataMember] public string LastProduct { get; set; }
        [DataMember] public string LastOrderID { get; set; }
        /// <summary>
        /// Has no initializer, so it is null on a new instance until it is set or read back.
        /// </summary>
        [DataMember] public List<StoreProduct> AvailableStoreProducts { get; set; }
        [DataMember] public string PriceSkus { get; set; }
        [DataMember] public string PriceOptions { get; set; }
        [DataMember] public string PriceStrategy { get; set; }
        [DataMember] public string Class { get; set; }

        [DataMember] public int Experiment { get; set; }
        [DataMember] public string ServerSettingsID { get; set; }
        [DataMember] public string Variations { get; set; }
        [DataMember] public int CurrentDiscount { get; set; }
        [DataMember] public int CurrentBannerLevel { get; set; }
        [DataMember] public int CurrentInterstitialLevel { get; set; }
        [DataMember] public int CurrentFeedbackRequest { get; set; }
        [DataMember] public int CurrentLockResponse { get; set; }
        [DataMember] public int LockSeed { get; set; }
        [DataMember] public int LockedBottom { get; set; }
        [DataMember] public int LockedBottomDelta { get; set; }
        [DataMember] public int MinLockedBottom { get; set; }
        [DataMember] public int Unlocked { get; set; }

        /// <summary>
        /// Also null on a new instance, for the same reason.
        /// </summary>
        [DataMember] public List<UserFeedback> Feedback { get; set; }
        [DataMember] public DateTime LastReactivateRequest { get; set; }
        [DataMember] public DateTime LastEmailDate { get; set; }
        [DataMember] public DateTime LastSync { get; set; }
        [DataMember] public string LastException { get; set; }
        [DataMember] public string LastOnboardingScreen { get; set; }
        [DataMember] public string LoggedInEmail { get; set; }

        /// <summary>
        /// Counts calendar days, because both sides are dates with no time part: an install
        /// yesterday at 23:50 gives 1 at 00:10 today. A new instance, whose InstallDate is
        /// DateTime.MinValue, gives the days since year 1, and a future install date gives a
        /// negative number.
        /// </summary>
        public int GetDaysSinceInstall => (int)(DateTime.Today - InstallDate.Date).TotalDays;

        /// <summary>
        /// Records a store purchase (or its loss); premium follows from it and from the user's server-side premium.
        /// </summary>
        public void SetPaid(bool paid, string productID, int sale, string orderID)
        {
            IsPaid = paid;
            LastProduct = productID;
            LastOrderID = orderID;
            // With IsUserPremium true, SetPaid(false, ...) still leaves IsPremium true, so losing
            // a store purchase does not remove server-side premium.
            IsPremium = IsPaid || IsUserPremium;
        }
    }
}
