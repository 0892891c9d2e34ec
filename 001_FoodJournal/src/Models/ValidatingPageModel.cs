/*
 * Keeps a page's validity flag and its error text; each setter raises its change notification only
 * when the value actually differs.
 */
namespace FoodJournal.Models
{
    /// <summary>
    /// Validation state of a page's required fields, kept by ValidatingPageExtension.
    /// </summary>
    public class ValidatingPageModel : BaseModel
    {
        bool isValid;
        string validationErrorMessages;

        public bool IsValid
        {
            get => isValid;
            set
            {
                if (isValid == value) return;
                isValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        public string ValidationErrorMessages
        {
            get => validationErrorMessages;
            set
            {
                // String equality is by value, so reassigning identical message text, including
                // null to null, raises no notification.
                if (validationErrorMessages == value) return;
                validationErrorMessages = value;
                OnPropertyChanged(nameof(ValidationErrorMessages));
            }
        }
    }
}
