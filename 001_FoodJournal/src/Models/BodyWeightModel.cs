/*
 * Keeps a weight in kilograms and a text in the chosen unit in step. Setting InnerValue rewrites
 * the text, and setting ValueString parses it back into kilograms. Changing Unit runs the
 * InnerValue setter again, so the text is shown in the new unit. Every change notifies all four
 * bindable properties together.
 */
using System.Globalization;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Utils;
using FoodJournal.Resources;

namespace FoodJournal.Models
{
    /// <summary>
    /// A body weight typed in the user's unit and kept in kilograms (InnerValue). Values outside
    /// 20 to 500 kg are invalid; 0 means nothing entered.
    /// </summary>
    public class BodyWeightModel : BaseModel
    {
        const float MinKg = 20, MaxKg = 500;
        WeightUnit unit;
        float innerValue;
        string valueString = "";

        public WeightUnit Unit
        {
            get => unit;
            set
            {
                if (unit == value) return;
                unit = value;
                InnerValue = innerValue;
            }
        }

        public float InnerValue
        {
            get => innerValue;
            set
            {
                innerValue = value;
                // Zero shows as empty text. In pounds the value is multiplied by
                // Conversion.PoundPerKG, and it is shown with at most one decimal.
                valueString = value == 0 ? "" : (unit == WeightUnit.Pounds ? value * Conversion.PoundPerKG : value).ToString("0.#", CultureInfo.CurrentCulture);
                Changed();
            }
        }

        /// <summary>
        /// The text as typed, e.g. "154" in pounds keeps about 69.9 kg.
        /// </summary>
        public string ValueString
        {
            get => valueString;
            set
            {
                if (valueString == value) return;
                valueString = value;
                // Empty text or text that does not parse sets the weight to 0, which IsValid
                // rejects.
                float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out var typed);
                // Only the field is set, not InnerValue, so the text stays exactly as typed and is
                // not reformatted while the user edits.
                innerValue = unit == WeightUnit.Pounds ? typed / Conversion.PoundPerKG : typed;
                Changed();
            }
        }

        public bool IsValid => innerValue >= MinKg && innerValue <= MaxKg;
        public string InvalidMessage => IsValid ? null : AppResources.Validation_WeightRange;

        void Changed()
        {
            OnPropertyChanged(nameof(InnerValue));
            OnPropertyChanged(nameof(ValueString));
            OnPropertyChanged(nameof(IsValid));
            OnPropertyChanged(nameof(InvalidMessage));
        }
    }
}
