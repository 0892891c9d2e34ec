/*
 * Selectable onboarding goal captioned by its localized text, holding a list of onboarding pages
 * for that goal.
 */
using System.Collections.Generic;
using FoodJournal.Framework.Enums;
using FoodJournal.Helpers;

namespace FoodJournal.Models
{
    public class OnboardingGoalModel : SelectableItemModel<OnboardingGoal>
    {
        private List<OnboardingPageModel> _Pages;

        public OnboardingGoalModel(OnboardingGoal OnboardingGoal)
            : base(OnboardingGoal, OnboardingGoal.GetLocalizedText(), false) { }

        public List<OnboardingPageModel> Pages {
            get => _Pages;
            set
            {
                // Equals on a List is reference equality, so only a new list instance notifies;
                // edits inside the list raise nothing here.
                if (Equals(_Pages, value)) return;
                _Pages = value;
                OnPropertyChanged(nameof(Pages));
            }
        }
    }
}
