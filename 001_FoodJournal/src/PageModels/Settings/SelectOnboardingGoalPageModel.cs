/*
 * Lists the onboarding goals, and choosing one pushes the onboarding settings page with that goal
 * and 0. When that page returns, ReverseInit pops this page too, passing no data back.
 */
using FoodJournal.Framework.Enums;
using FoodJournal.Helpers;
using FoodJournal.Models;
using FoodJournal.PageModels.Base;
using Xamarin.Forms;

namespace FoodJournal.PageModels.Settings
{
	public class SelectOnboardingGoalPageModel : BaseSelectSingleItemPageModel<OnboardingGoal>
	{
		protected override void ExecuteItemSelectedCommand(SelectableItemModel<OnboardingGoal> model)
		{
			base.ExecuteItemSelectedCommand(model);

			var action = model as OnboardingGoalModel;

			// The cast gives null if the item is not an OnboardingGoalModel, and that null is
			// passed on.
			this.SafePushPageModel<OnboardingSettingsPageModel>(new System.Tuple<OnboardingGoalModel, int>(action, 0), false, true);
		}

		public override void Init(object initData)
		{
			base.Init(initData);
			this.Items = WelcomePageModel.MakeGoalCollection();
		}

		public override void ReverseInit(object returnedData)
		{
			base.ReverseInit(returnedData);

			SafePopPageModel(null, true, true);
		}

	}

}
