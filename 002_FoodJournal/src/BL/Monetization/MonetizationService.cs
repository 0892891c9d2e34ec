/*
 * Decides whether journal items are locked behind payment or ads, and what happens when the user
 * asks to open one. A process-wide singleton picks a MonetizationStrategy from the stored price
 * strategy name, caches which lock types it handles, and loads the persisted locked and unlocked
 * id sets. Lock checks go first through the unlocked set, then the locked set, then the strategy.
 * Unlock requests ask the strategy for an action, which may become a premium popup, and successful
 * unlocks are saved and broadcast. Premium status, held in the static IsDisabled flag, turns every
 * check off.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FoodJournal.BL.Store;
using FoodJournal.BL.UserInteraction;
using FoodJournal.Database;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FreshMvvm;
using Xamarin.Forms;

namespace FoodJournal.BL.Monetization
{
    public class MonetizationService : BLService, IDisposable
    {
        /// <summary>
        /// Message name sent with the unlocked lock id, or with a null id when premium status
        /// changes so that listeners treat every item as changed.
        /// </summary>
        public const String LockedItemUnlocked = "LockedItemUnlocked"; 

        /// <summary>
        /// Static so the static accessors can return early without touching the instance's
        /// strategy; set from stored premium status at construction and from PremiumChanged.
        /// </summary>
        public static bool IsDisabled;

        IDataRepository dataRepository;

        /// <summary>
        /// Set false just before an unlock interstitial is requested and true once
        /// InterstitialShown or the five second counter has run; InterstitialShown logs a delayed
        /// show only while it is true.
        /// </summary>
        bool LastRequestResultedInInterstitial;

        MonetizationStrategy MonetizationStrategy;

        /// <summary>
        /// Ids explicitly marked locked; an id in unlockedItems wins over this set in isItemLocked,
        /// and both sets are saved together whenever either grows.
        /// </summary>
        HashSet<string> lockedItems;
        HashSet<string> unlockedItems;

        IAdvertisementService AdvertisementService;

        static MonetizationService instance;
        public static MonetizationService Instance
        {
            // Built on first access, so the first caller triggers strategy selection, lock loading
            // and the message subscriptions.
            get { return instance ?? (instance = new MonetizationService()); }
        }

        HashSet<LockType> lockableTypes = new HashSet<LockType>();

        MonetizationService()
        {
            // For premium users construction stops here, leaving the strategy, lock sets and
            // subscriptions unset; the static accessors test IsDisabled before reaching them.
            IsDisabled = AppStats.IsPremium;
            if (IsDisabled)
                return;
            // A missing strategy name is stored as "default", which matches no case below and so
            // gets the LockPercentageStore strategy.
            if (AppStats.PriceStrategy == null)
            {
                AppStats.PriceStrategy = "default";
                Storage.SaveAppStats();
                Session.RecordMilestoneEvent("DefaultStrategy", AppStats.PriceSkus, "");
            }
            // Any unrecognised name also falls to the default branch.
            switch (AppStats.PriceStrategy)
            {
                case "LockAdsForever":
                    MonetizationStrategy = new MonetizationStrategyLockPercentageAdsForever();
                    break;
                case "AfterEnteringForever":
                    MonetizationStrategy = new MonetizationStrategyLockPercentageAfterEnteringForever();
                    break;
                case "AfterEnteringEachTime":
                    MonetizationStrategy = new MonetizationStrategyLockPercentageAfterEnteringEachTime();
                    break;
                case "LockMeals":
                    MonetizationStrategy = new MonetizationStrategyLockMeal();
                    break;
                case "LockPercentageStore":
                default:
                    MonetizationStrategy = new MonetizationStrategyLockPercentageStore();
                    break;
            }
            // Lockable types are read once; isItemLocked rejects any other type before consulting
            // the strategy.
            lockableTypes = MonetizationStrategy.GetLockableTypes();
            dataRepository = FreshIOC.Container.Resolve<IDataRepository>();
            Tuple<HashSet<string>, HashSet<String>> locks = dataRepository.LoadLocks();
            lockedItems = locks.Item1;
            unlockedItems = locks.Item2;
            MessagingCenter.Subscribe<StoreInfo, bool>(this, StoreInfo.PremiumChanged, PremiumChanged);
            MessagingCenter.Subscribe<InterstitialAdsService>(this, InterstitialAdsService.InterstitialShown, InterstitialShown);
            AdvertisementService = DependencyService.Get<IAdvertisementService>();
            // Requests an interstitial at startup only for strategies that support image-style
            // ads.
            if (MonetizationStrategy.SupportImageStyleAd)
                InterstitialAdsService.RequestInterstitial(true);
                
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<StoreInfo, bool>(this, StoreInfo.PremiumChanged);
            MessagingCenter.Unsubscribe<InterstitialAdsService>(this, InterstitialAdsService.InterstitialShown);
        }

        #region START - Subscribe to events

        /// <summary>
        /// Called when Premium changed.
        /// </summary>
        public void PremiumChanged(StoreInfo storeInfo, bool IsPremium)
        {
            // Only flips the flag; lock data is kept, so a later return to non-premium reuses it.
            IsDisabled = IsPremium;
            MessagingCenter.Send(this, LockedItemUnlocked, (string)null);
        }

        #endregion

        #region START - Static Methods

        public static bool Show3dayInterstitials
        {
            get { return !IsDisabled && Instance.MonetizationStrategy.Show3dayInterstitials; }
        }

        public static bool SupportImageStyleAd
        {
            get { return !IsDisabled && Instance.MonetizationStrategy.SupportImageStyleAd; }
        }

        public static bool CanEntryBeLocked()
        {
            // Entry locks are checked under LockType.Meal, so only strategies listing Meal lock
            // entries.
            return !IsDisabled && Instance.lockableTypes.Contains(LockType.Meal);
        }

        public static string MakeEntryLockID(DateTime date, Period period, string Item)
        {
            return Instance.MonetizationStrategy.MakeEntryLockID(date, period, Item);
        }

        /// <summary>
        /// The entry's date, period and text are turned into a lock id by the strategy, which
        /// decides how entries group under one lock.
        /// </summary>
        public static bool IsEntryLocked(Entry entry)
        {
            if (!CanEntryBeLocked())
                return false;
            return Instance.isItemLocked(LockType.Meal, MakeEntryLockID(entry.Date, entry.Period, entry.Text));
        }

        public static bool IsItemLocked(ILockable item)
        {
            return !IsDisabled && Instance.isItemLocked(item);
        }
        public static bool IsItemLocked(LockType locktype, string lockid)
        {
            return !IsDisabled && Instance.isItemLocked(locktype, lockid);
        }

        #endregion

        #region START - Public Methods

        /// <summary>
        /// Returns true when the caller may go ahead: when premium, when the item has no lock id,
        /// when the strategy lets it continue, or after an unlock ad. It returns false after
        /// showing the payment popup, which the caller supplies.
        /// </summary>
        public bool RequestUnlock(ILockable Item, Action PaymentPopup)
        {
            if (IsDisabled)
                return true;
            bool WasUnlocked = false;

            LockType locktype = Item.LockType;
            string lockid = Item.GetLockID();
            if (String.IsNullOrEmpty(lockid))
                return true;

            MonetizationStrategy.UnlockAction ActionToBeTaken = MonetizationStrategy.GetUnlockAction(locktype, lockid, this);
            if (ActionToBeTaken == MonetizationStrategy.UnlockAction.interstitialad)
            {
                AppStats.ActionUnlockRequestCount += 1;
                // Every tenth interstitial request, counting from the fourth, shows the premium
                // popup instead: counts 4, 14 and 24 give a remainder of 4, while 5 does not.
                if (AppStats.ActionUnlockRequestCount % 10 == 4)
                {
                    ActionToBeTaken = MonetizationStrategy.UnlockAction.premiumpopup;
                }
                Storage.SaveAppStats();
            }
            switch (ActionToBeTaken)
            {
                // Continues without recording an unlock, so the item stays locked for later
                // checks.
                case MonetizationStrategy.UnlockAction.continuebutdontunlock:
                    return true;
                case MonetizationStrategy.UnlockAction.premiumpopup:
                    PaymentPopup();
                    WasUnlocked = false;
                    break;
                case MonetizationStrategy.UnlockAction.interstitialad:
                    // The unlock is recorded right after the ad is requested, without waiting for
                    // InterstitialShown.
                    LastRequestResultedInInterstitial = false;
                    InterstitialAdsService.ShowForUnlock();
                    StartMilestoneCounter();
                    WasUnlocked = true;
                    break;
            }
            if (WasUnlocked)
            {
                registerUnlockedItem(lockid);
                MessagingCenter.Send(this, LockedItemUnlocked, lockid);
            }
            return WasUnlocked;
        }
        void SendItemUnlockedMessage(string LockID)
        {
            MessagingCenter.Send(this, LockedItemUnlocked, LockID);
        }

        //Record whether the interstitial was shown immediately or delayed.
        public void InterstitialShown(InterstitialAdsService interstitialAdsService)
        {
            // The flag is still false only when this fires within the five seconds after an unlock
            // request; later shows find it true and are logged as delayed.
            if (LastRequestResultedInInterstitial)
                Session.RecordMilestoneEvent("UnlockInterstitial", "Delayed", AppStats.ActionUnlockRequestCount.ToString());
            LastRequestResultedInInterstitial = true;
        }
        async void StartMilestoneCounter()
        {
            // After five seconds, records whether the ad was shown in that window, then marks the
            // request as handled so later shows count as delayed.
            await Task.Delay(TimeSpan.FromSeconds(5));
            Session.RecordMilestoneEvent("UnlockInterstitial", LastRequestResultedInInterstitial.ToString(), AppStats.ActionUnlockRequestCount.ToString());
            LastRequestResultedInInterstitial = true;
        }
        #endregion

        #region START - Internal Methods

        bool isItemLocked(ILockable item)
        {
            LockType type = item.LockType;
            if (!lockableTypes.Contains(type))
                return false;

            string lockid = item.GetLockID();
            return isItemLocked(type, lockid);
        }

        /// <summary>
        /// Checks run in this order: unsupported type or empty id means unlocked, an explicit
        /// unlock beats an explicit lock, and only unlisted ids reach the strategy. This order also
        /// keeps the strategies from seeing an empty id.
        /// </summary>
        bool isItemLocked(LockType locktype, string lockid)
        {

            if (!lockableTypes.Contains(locktype))
                return false;

            if (String.IsNullOrEmpty(lockid))
                return false;
            if (unlockedItems.Contains(lockid))
                return false;
            if (lockedItems.Contains(lockid))
                return true;

            return MonetizationStrategy.IsItemLockedEx(locktype, lockid, this);

        }


        void registerUnlockedItem(string item)
        {
            if (IsDisabled)
                return;
            if (unlockedItems.Contains(item))
                return;  //already unlocked - can get multiple unlocks simultaneously if scrolling quickly.

            unlockedItems.Add(item);
            dataRepository.SaveLocks(lockedItems, unlockedItems);
        }

        /// <summary>
        /// Called by strategies when an item is first opened, so that later meal checks find it;
        /// duplicates are ignored and do not trigger a save.
        /// </summary>
        public void RegisterLock(string item)
        {
            if (IsDisabled)
                return;
            if (lockedItems.Contains(item))
                return;

            lockedItems.Add(item);
            dataRepository.SaveLocks(lockedItems, unlockedItems);
        }

        public bool LocksContain(string item)
        {
            return lockedItems.Contains(item);
        }

        #endregion
    }
}
