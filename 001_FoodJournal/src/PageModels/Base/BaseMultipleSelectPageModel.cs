/*
 * Base for pages where the user can switch several items of type T on and off. Items holds the
 * selectable wrappers. Tapping an unlocked wrapper flips its IsSelected, while tapping a locked
 * one opens the payment popup. A premium change unlocks every wrapper in the current collection,
 * and each subclass decides what Done does.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FoodJournal.Framework;

using System.Collections.ObjectModel;
using FoodJournal.Extensions;
using FoodJournal.Helpers;
using FoodJournal.Models;
using FoodJournal.Resources;
using Xamarin.Forms;

namespace FoodJournal.PageModels.Base
{
    public abstract class BaseMultipleSelectPageModel<T> : BasePageModel
    {
        ObservableCollection<SelectableItemModel<T>> items;
        public ObservableCollection<SelectableItemModel<T>> Items
        {
            get { return this.items; }
            set
            {
                // object.Equals is true for the same reference or for two nulls, so assigning the
                // current collection again raises no change notification.
                if (object.Equals(this.items, value))
                {
                    return;
                }

                this.items = value;

                RaisePropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Each read of this property builds a new command object.
        /// </summary>
        public ICommand DoneCommand => new FoodJournal.MvvmHelpers.SafeCommand(ExecuteDoneCommand);
        protected abstract void ExecuteDoneCommand();


        public ICommand ItemSelectedCommand => new FoodJournal.MvvmHelpers.SafeCommand<SelectableItemModel<T>>(ExecuteItemSelectedCommand);


        protected override void OnPremiumChanged(bool IsPremium)
        {
            base.OnPremiumChanged(IsPremium);
            // Expects Items to be assigned by the time premium status changes, since the loop
            // walks the current collection.
            foreach (var item in Items)
            {
                item.IsLocked = false;
            }
        }

        void ExecuteItemSelectedCommand(SelectableItemModel<T> model)
        {
            if (model.IsLocked)
            {
                // The popup gets a tag made of "MultiSelect:" and the item's ToString text.
                PaymentPopup.ShowPaymentPopup(this, "MultiSelect:" + model.Item.ToString());
            }
            else
            {
                model.IsSelected = !model.IsSelected;
            }
        }
    }
}
