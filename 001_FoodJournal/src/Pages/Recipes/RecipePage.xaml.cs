using System;
using System.Threading.Tasks;
using FoodJournal.Controls;
using FoodJournal.Controls.Animations;
using FoodJournal.Extensions;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Recipes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Recipes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecipePage : ContentPage
    {
        private ValidatingPageExtension validator;

        private object oldbin;

        public RecipePage()
        {
            InitializeComponent();
            DoneButton.Command = new SafeCommand(() => DoneClicked());
        }

        public void DoneClicked()
        {
            // Done does nothing until the delayed hookup has created the validator.
            if (validator == null)
            {
                return;
            }

            var invalidViews = validator.GetInvalidViews(true);

            if (invalidViews.Count == 0)
            {
                (this.BindingContext as RecipePageModel)?.DoneCommand.Execute(null);

                // Validates again after the save command so the page's error display reflects the
                // saved state.
                validator.Validate();
            }
            else
            {
                // Each invalid view shakes on its own so the user sees every field that blocks
                // saving.
                foreach (var invalidView in invalidViews)
                {
                    (new Shake()).Go(invalidView);
                }
            }
        }

        //This is a ComboBox feature of XAML for Xamarin forms
        //The ContentPage assigns a new, empty binding context when
        //it can't find a binding context that it understands.
        //So, we set the binding context after we explicitly
        //set it to be the view model.
        protected override void OnBindingContextChanged()
        {
            if (validator == null)
            {
                HookupValidation();
            }

            // A null context is treated as the page resetting it, so the last non-null model is
            // restored; without this the bindings would lose the recipe.
            if (this.BindingContext == null && oldbin != null)
            {
                this.BindingContext = oldbin;
            }

            oldbin = this.BindingContext;

            base.OnBindingContextChanged();
        }

        private async void HookupValidation()
        {
            // Waits briefly so the binding context is set before checking it; if it is not a
            // RecipePageModel then, validation is never hooked up.
            await Task.Delay(100);

            if (this.BindingContext is RecipePageModel pageModel)
            {
                validator = new ValidatingPageExtension(this);
                pageModel.PageValidation = validator.PageValidation;
            }

            this.InstructionsEditor.MeasureNow();
        }
    }
}
