/*
 * Describes one onboarding step: its title, a control type, and an optional synchronous and an
 * optional asynchronous hook, both of which the constructor leaves unset.
 */
using System;
using FoodJournal.PageModels.Base;

namespace FoodJournal.Models
{
    public class OnboardingPageModel : BaseModel
    {
        public string Title;
        public Type ControlType;
        public Action BeforeNextScreen;
        public Action<BasePageModel, Action, Action> BeforeNextScreenAsync;

        public OnboardingPageModel(string Title, Type controlType)
        {
            this.Title = Title;
            ControlType = controlType;
        }
    }
}
