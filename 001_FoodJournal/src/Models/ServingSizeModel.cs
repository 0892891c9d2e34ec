using System;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;

namespace FoodJournal.Models
{
    /// <summary>
    /// One serving size of a food item, times a multiplier: the entry amount is Amount times
    /// TotalScale, e.g. 1.5 x "1 cup". The selected size is edited in place when it has a
    /// multiplier; changing the multiplier reports the size as chosen again.
    /// </summary>
    public class ServingSizeModel : BaseModel
    {
        readonly ServingSizeCollection sizes;
        readonly bool isMetric;
        readonly Action<ServingSizeModel> onSelected;
        float multiplier;
        bool isSelected;
        bool isMulti = true;

        public ServingSizeModel(ServingSizeCollection sizes, ServingSize size, float? multiplier, bool isSelected, bool isDefault, bool isMetric, Action<ServingSizeModel> onSelected)
        {
            this.sizes = sizes;
            ServingSize = size;
            this.multiplier = multiplier ?? 1;
            this.isSelected = isSelected;
            CanDelete = !isDefault;
            this.isMetric = isMetric;
            this.onSelected = onSelected;
        }

        public ServingSize ServingSize { get; }
        public Amount Amount => ServingSize.Amount;
        public float TotalScale => multiplier;
        public bool CanDelete { get; }
        public string AmountText => Amount.ToString();
        public string Caption => (Amount * TotalScale).ToString();

        public float TotalGram => (sizes.GetWeight(Amount) ?? ServingSize.Gram) * TotalScale;

        /// <summary>
        /// The weight beside sizes that are not a standard unit, in grams or ounces.
        /// </summary>
        public string WeightCaption => Amount.IsStandardUnit || TotalGram <= 0 ? ""
            : isMetric ? $"{TotalGram.ToUIString()} g" : $"{(TotalGram * Conversion.OZperGram).ToUIString()} oz";

        public float Multiplier
        {
            get => multiplier;
            set
            {
                if (multiplier == value) return;
                multiplier = value;
                Refresh();
                OnPropertyChanged(nameof(Multiplier));
                onSelected(this);
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(IsEditMode));
            }
        }

        public bool IsMulti
        {
            get => isMulti;
            set
            {
                if (isMulti == value) return;
                isMulti = value;
                OnPropertyChanged(nameof(IsMulti));
                OnPropertyChanged(nameof(IsEditMode));
            }
        }

        public bool IsEditMode => IsSelected && IsMulti;

        public void Refresh()
        {
            OnPropertyChanged(nameof(Caption));
            OnPropertyChanged(nameof(WeightCaption));
        }
    }
}
