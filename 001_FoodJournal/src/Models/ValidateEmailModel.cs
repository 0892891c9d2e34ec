using System.Text.RegularExpressions;
using FoodJournal.Resources;

namespace FoodJournal.Models
{
    /// <summary>
    /// An e-mail address being typed, with its validity and the message to show while invalid.
    /// </summary>
    public class ValidateEmailModel : BaseModel
    {
        static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        string email;

        public string Email
        {
            get => email;
            set
            {
                if (email == value) return;
                email = value;
                OnPropertyChanged(nameof(Email));
                OnPropertyChanged(nameof(IsValid));
                OnPropertyChanged(nameof(InvalidMessage));
            }
        }

        public bool IsValid => EmailPattern.IsMatch(email?.Trim() ?? "");
        public string InvalidMessage => IsValid ? null : AppResources.Validation_Email;
    }
}
