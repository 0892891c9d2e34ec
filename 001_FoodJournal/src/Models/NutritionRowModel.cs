/*
 * One editable nutrient row. The shown amount is the per-100-gram figure scaled to the displayed
 * grams, and editing that amount back-solves the per-100-gram figure and reports it through a
 * callback. The lock and pending flags hide the value, and tapping a hidden row hands it to a
 * caller-supplied handler. Rows with null or non-positive display grams are disabled and show NaN.
 */
using System.Windows.Input;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.MvvmHelpers;
using FoodJournal.Resources;
using Xamarin.Forms;

namespace FoodJournal.Models
{
    public class NutritionRowModel : BaseModel
    {
        public NutritionPoint Property;
        public float? Per100Gram;
        private float? displayGrams;
        /// <summary>
        /// Called after Per100Gram has already been recalculated from an edited Value, so the
        /// handler reads the new figure.
        /// </summary>
        public System.Action<NutritionRowModel> Per100GramChanged;
        private bool _IsLocked;
        private bool _IsPending;

        public System.Action<NutritionRowModel> LockedItemTappedCommand;

        public NutritionRowModel(NutritionPoint property,
                                 float? per100Gram,
                                 float? displayGrams,
                                 System.Action<NutritionRowModel> Per100GramChanged = null,
                                 bool IsLocked = false,
                                 bool IsPending = false, 
                                 System.Action<NutritionRowModel> LockedItemTappedCommand = null)
        {
            this.Property = property;
            this.Per100Gram = per100Gram;
            this.displayGrams = displayGrams;
            this.Per100GramChanged = Per100GramChanged;
            this.IsLocked = IsLocked;
            this.IsPending = IsPending;
            this.LockedItemTappedCommand = LockedItemTappedCommand;
        }

        public string Caption => Property.GetLocalizedText();
        /// <summary>
        /// Null or zero grams make the lifted comparison false, so the row disables.
        /// </summary>
        public bool IsEnabled => displayGrams > 0f;
        public bool IsLocked
        {
            get => _IsLocked;
            set
            {
                if (_IsLocked == value) return;
                _IsLocked = value;
                OnPropertyChanged(nameof(IsValueVisible));
                OnPropertyChanged(nameof(ItemTappedCommand));
                OnPropertyChanged(nameof(IsLocked));
            }
        }
        public bool IsPending
        {
            get => _IsPending;
            set
            {
                if (_IsPending == value) return;
                _IsPending = value;
                OnPropertyChanged(nameof(IsValueVisible));
                OnPropertyChanged(nameof(ItemTappedCommand));
                OnPropertyChanged(nameof(IsPending));
            }
        }
        public bool IsValueVisible => !IsLocked && !IsPending;

        /// <summary>
        /// Each read builds a new SafeCommand, which is why the lock and pending setters raise a
        /// notice for it.
        /// </summary>
        public ICommand ItemTappedCommand => new SafeCommand(ExecuteItemTappedCommand);
        private void ExecuteItemTappedCommand() {
            Session.RecordEvent("NutritionRow.ItemTapped");
            // Visible rows do nothing beyond logging; only locked or pending rows reach the
            // handler, so it must be supplied for such rows.
            if (IsValueVisible)
                return;
            LockedItemTappedCommand(this);
        }

        public float? DisplayGrams
        {
            get => displayGrams;
            // No equality check here: every assignment notifies the enabled flag, the value and
            // its text.
            set
            {
                displayGrams = value;
                OnPropertyChanged(nameof(IsEnabled));
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(ValueString));
            }
        }
        public string ValueString => (Per100Gram * displayGrams / 100f).ToUIString();
        public float? Value {
            get
            {
                if (!IsEnabled) return float.NaN;
                return (Per100Gram * displayGrams) / 100f;
            }
            set
            {
                // When disabled, Per100Gram is left alone but the notice still fires, so the
                // binding rereads NaN and the edit is dropped.
                if (System.Nullable.Equals(Value, value)) return;
                if (IsEnabled)
                {
                    if (value != Value)
                    {
                        // Example: Per100Gram 20 and 150 display grams give Value 30; setting
                        // Value to 45 stores 45 × 100 / 150 = 30 as the new Per100Gram.
                        Per100Gram = (value * 100f) / displayGrams;
                        Per100GramChanged?.Invoke(this);
                    }
                }
                OnPropertyChanged(nameof(Value));
            }
        }
    }
}
