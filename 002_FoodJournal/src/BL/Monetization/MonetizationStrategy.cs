/*
 * Holds the rules each pricing strategy applies to lock ids: which lock types can be locked, how
 * an entry's lock id is built, whether an unlisted id is locked, and what an unlock request does.
 * Several strategies lock entries by the first character of the id, checked against a shared
 * static set filled by SetLockedBottom. The "after entering" strategies record opened entries
 * through the service so that meals containing them become locked.
 */
using System.Collections.Generic;
using FoodJournal.Framework.Enums;
using FoodJournal.Database;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;

namespace FoodJournal.BL.Monetization
{
    public abstract class MonetizationStrategy
    {
        /// <summary>
        /// Shared by every strategy and instance, so one SetLockedBottom call changes the locking
        /// for all of them.
        /// </summary>
        protected static HashSet<char> lockedbottoms = new HashSet<char>();

        /// <summary>
        /// Adds the first character of each number from 0 to value - 1; SetLockedBottom(3) gives
        /// '0', '1' and '2', so an id starting with '1' is locked. From 10 on, the first characters
        /// repeat digits already in the set.
        /// </summary>
        public static void SetLockedBottom(int value)
        {
            lockedbottoms.Clear();
            for (int ix = 0; ix < value; ix++)
            {
                lockedbottoms.Add(ix.ToString()[0]);
            }
        }

        /// <summary>
        /// MonetizationService.RequestUnlock maps these to continue without unlocking, show the
        /// payment popup, or show an ad and unlock.
        /// </summary>
        public enum UnlockAction
        {
            continuebutdontunlock,
            premiumpopup,
            interstitialad
        }

        public virtual bool Show3dayInterstitials
        {
            get { return false; }
        }



        public virtual bool SupportImageStyleAd
        {
            get { return true; }
        }

        public abstract HashSet<LockType> GetLockableTypes();
        public abstract string MakeEntryLockID(System.DateTime date, Period period, string Item);
        public abstract bool IsItemLockedEx(LockType locktype, string lockid, MonetizationService service);
        public abstract UnlockAction GetUnlockAction(LockType locktype, string lockid, MonetizationService service);

    }

    /// <summary>
    /// Locks entries whose first character is in lockedbottoms; unlocking always asks for payment,
    /// and entry lock ids are null, so IsEntryLocked never reports a lock.
    /// </summary>
    public class MonetizationStrategyLockPercentageStore : MonetizationStrategy
    {
        public override bool Show3dayInterstitials
        {
            get { return true; }
        }
        public override bool SupportImageStyleAd
        {
            get { return false; }
        }
        public override HashSet<LockType> GetLockableTypes()
        {
            return new HashSet<LockType>() { LockType.Entry };
        }
        public override string MakeEntryLockID(System.DateTime date, Period period, string Item)
        {
            return null;
        }
        public override bool IsItemLockedEx(LockType locktype, string lockid, MonetizationService service)
        {
            // lockid is non-empty here because isItemLocked returns early on empty ids.
            return lockedbottoms.Contains(lockid[0]);
        }
        public override UnlockAction GetUnlockAction(LockType locktype, string lockid, MonetizationService service)
        {
            return UnlockAction.premiumpopup;
        }
    }
    /// <summary>
    /// Same locking by first character as the store strategy, but unlocking shows an ad.
    /// </summary>
    public class MonetizationStrategyLockPercentageAdsForever : MonetizationStrategy
    {
        public override HashSet<LockType> GetLockableTypes()
        {
            return new HashSet<LockType>() { LockType.Entry };
        }
        public override string MakeEntryLockID(System.DateTime date, Period period, string Item)
        {
            return null;
        }
        public override bool IsItemLockedEx(LockType locktype, string lockid, MonetizationService service)
        {
            return lockedbottoms.Contains(lockid[0]);
        }
        public override UnlockAction GetUnlockAction(LockType locktype, string lockid, MonetizationService service)
        {
            return UnlockAction.interstitialad;
        }
    }

    /// <summary>
    /// Opening an entry records its item text as locked; meal locks use the bare item text, so
    /// meals containing that item are locked through the service's lockedItems set.
    /// </summary>
    public class MonetizationStrategyLockPercentageAfterEnteringForever : MonetizationStrategy
    {
        public override HashSet<LockType> GetLockableTypes()
        {
            return new HashSet<LockType>() { LockType.Entry, LockType.Meal };
        }
        public override string MakeEntryLockID(System.DateTime date, Period period, string Item)
        {
            return Item;
        }
        public override bool IsItemLockedEx(LockType locktype, string lockid, MonetizationService service)
        {
            if (locktype == LockType.Entry)
                return lockedbottoms.Contains(lockid[0]);
            return false;
        }
        public override UnlockAction GetUnlockAction(LockType locktype, string lockid, MonetizationService service)
        {
            if (locktype == LockType.Entry)
            {
                // For "3|Apple" the check sees '|' at index 1 and registers "Apple"; ids without
                // that shape register nothing, but the entry still continues.
                if (lockid.Length > 2 && lockid[1] == '|')
                {
                    string item = lockid.Substring(2);
                    service.RegisterLock(item);
                }
                return UnlockAction.continuebutdontunlock;
            }
            return UnlockAction.interstitialad;
        }
    }

    /// <summary>
    /// Like the forever strategy, but meal lock ids also carry the date and period, so the lock is
    /// checked for each dated entry.
    /// </summary>
    public class MonetizationStrategyLockPercentageAfterEnteringEachTime : MonetizationStrategy
    {
        public override HashSet<LockType> GetLockableTypes()
        {
            return new HashSet<LockType>() { LockType.Entry, LockType.Meal };
        }
        public override string MakeEntryLockID(System.DateTime date, Period period, string Item)
        {
            // Produces "date,period|item", with the date in the form given by ToStorageStringDate;
            // the meal check reads the part after the first '|'.
            return string.Format("{0},{1}|{2}", date.ToStorageStringDate(), period, Item);
        }
        public override bool IsItemLockedEx(LockType locktype, string lockid, MonetizationService service)
        {
            if (locktype == LockType.Entry)
            {
                // An entry is locked only if it has the "x|..." shape and its first character is
                // in lockedbottoms.
                return (lockid.Length > 2 && lockid[1]=='|' && lockedbottoms.Contains(lockid[0]));
            }
            // With no '|', IndexOf gives -1, so Substring(0) checks the whole id.
            int ix = lockid.IndexOf("|");
            string item = lockid.Substring(ix + 1);
            return service.LocksContain(item);

        }
        public override UnlockAction GetUnlockAction(LockType locktype, string lockid, MonetizationService service)
        {
            if (locktype == LockType.Entry)
            {
                if (lockid.Length > 2 && lockid[1] == '|')
                {
                    string item = lockid.Substring(2);
                    service.RegisterLock(item);
                }
                return UnlockAction.continuebutdontunlock;
            }
            return UnlockAction.interstitialad;
        }
    }

    /// <summary>
    /// Locks every meal lock id, one per date and period, unless it is already unlocked; each
    /// unlock shows an ad.
    /// </summary>
    public class MonetizationStrategyLockMeal : MonetizationStrategy
    {
        public override HashSet<LockType> GetLockableTypes()
        {
            return new HashSet<LockType>() { LockType.Meal };
        }
        public override string MakeEntryLockID(System.DateTime date, Period period, string Item)
        {
            return string.Format("{0},{1}", date.ToStorageStringDate(), period);
        }
        public override bool IsItemLockedEx(LockType locktype, string lockid, MonetizationService service)
        {
            return true;
        }
        public override UnlockAction GetUnlockAction(LockType locktype, string lockid, MonetizationService service)
        {
            return UnlockAction.interstitialad;
        }
    }

}
