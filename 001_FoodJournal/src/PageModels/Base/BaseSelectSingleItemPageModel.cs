/*
 * Base for pages where the user picks exactly one item of type T. Tapping an unlocked wrapper
 * marks it selected and clears all others, while a locked one opens the payment popup. A premium
 * change unlocks every wrapper, and Cancel pops the page. Subclasses may override the selection
 * handling.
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
using System.Threading.Tasks;

namespace FoodJournal.PageModels.Base
{
    public abstract class BaseSelectSingleItemPageModel<T> : BasePageModel
    {
        ObservableCollection<SelectableItemModel<T>> items;
        public ObservableCollection<SelectableItemModel<T>> Items
        {
            get { return this.items; }
            set
            {
                // Same rule as above: the same reference or two nulls leave the value unchanged
                // and raise no notification.
                if (object.Equals(this.items, value))
                {
                    return;
                }

                this.items = value;

                RaisePropertyChanged(nameof(Items));
            }
        }

        public ICommand CancelCommand => new FoodJournal.MvvmHelpers.SafeCommand(ExecuteCancelCommand);

        protected override void OnPremiumChanged(bool IsPremium)
        {
            base.OnPremiumChanged(IsPremium);
            foreach (var item in Items)
            {
                item.IsLocked = false;
            }
        }

        void ExecuteCancelCommand()
        {
            // The caller passes true for modal, but SafePopPageModel forces the pop to be
            // non-modal.
            SafePopPageModel(null, true);
        }

        public ICommand ItemSelectedCommand => new FoodJournal.MvvmHelpers.SafeCommand<SelectableItemModel<T>>((SelectableItemModel<T> item) =>
        {
            ExecuteItemSelectedCommand(item);
        });

        protected virtual async void ExecuteItemSelectedCommand(SelectableItemModel<T> model)
        {
            if (model.IsLocked)
            {
                // The popup tag is "SingleSelect:" followed by the item's ToString text.
                PaymentPopup.ShowPaymentPopup(this, "SingleSelect:" + model.Item.ToString());
            }
            else
            {
                foreach (var item in Items)
                {
                    // Reference comparison, so only the tapped wrapper ends up selected and all
                    // others are cleared.
                    item.IsSelected = item == model;
                }

                // Pauses 500 ms after updating the selection; because the method is async void,
                // callers do not wait for this pause.
                await Task.Delay(500);
            }
        }


        /// <summary>
        /// Async void, so a caller resumes at once and does not wait for the 500 ms delay.
        /// </summary>
        private async void WaitABit()
        {
            await Task.Delay(500);
        }

    }
}
