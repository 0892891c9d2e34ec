/*
 * Shows the onboarding step whose control type the bound page model supplies, and lets the user
 * move on only when validation passes. Binding an OnboardingSettingsPageModel creates that control
 * and a ValidatingPageExtension, and hands the extension's PageValidation to the model. Tapping
 * NextLayout either runs the model's NextCommand or shakes each invalid view.
 */
using FoodJournal.Controls.Animations;
using FoodJournal.Extensions;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingSettingsPage : ContentPage
    {
        ValidatingPageExtension validator;
        public OnboardingSettingsPage()
        {
            InitializeComponent();
            NextLayout.GestureRecognizers.Add(new TapGestureRecognizer { Command = new SafeCommand(() => { NextClicked(); }) });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is OnboardingSettingsPageModel viewmodel)
            {
                // The control type needs a public parameterless constructor and must derive from
                // View, or this line throws.
                ContentView.Content = (View)System.Activator.CreateInstance(viewmodel.CurrentOnboardingPage.ControlType);
                validator = new ValidatingPageExtension(this);
                viewmodel.PageValidation = validator.PageValidation;
            }
        }

        public void NextClicked()
        {
            // If no OnboardingSettingsPageModel has been bound yet, the validator is null and
            // tapping Next does nothing.
            if (validator == null) return;
            List<View> errorViews = validator.GetInvalidViews(true);

            if (errorViews.Count == 0)
            {
                (BindingContext as OnboardingSettingsPageModel)?.NextCommand.Execute(null);
                validator.Validate();
            }
            else
            {
                foreach (View view in errorViews)
                {
                    new Shake().Go(view);
                }
            }
        }
    }
}
