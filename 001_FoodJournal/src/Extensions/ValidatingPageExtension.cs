/*
 * Finds every view on a page that carries a Required effect, subscribes to that view's change
 * event, and keeps PageValidation.IsValid up to date. The constructor walks the content tree once
 * through Traverse and Register, and Validate reruns after each change. GetInvalidViews does the
 * shared check: it skips views hidden anywhere up their parent chain and asks ErrorMessage for a
 * message on each remaining one. A RequiredFunctionEffect replaces the built-in empty-text or
 * no-selection test with its own Message.
 */
using FoodJournal.Controls;
using FoodJournal.Controls.Cells;
using FoodJournal.Controls.Containers;
using FoodJournal.Controls.Effects;
using FoodJournal.Models;
using FoodJournal.Resources;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FoodJournal.Extensions
{
    public class ValidatingPageExtension
    {
        public ValidatingPageModel PageValidation = new ValidatingPageModel();
        /// <summary>
        /// Views are added in the depth-first order of the tree walk, and that order sets the order
        /// of the joined error messages.
        /// </summary>
        private List<View> requiredViews = new List<View>();
        private Dictionary<View, RequiredFunctionEffect> functioneffects = new Dictionary<View, RequiredFunctionEffect>();

        /// <summary>
        /// Only views present in page.Content at construction are registered, and the first
        /// Validate sets IsValid before any user change.
        /// </summary>
        public ValidatingPageExtension(ContentPage page)
        {
            Traverse(page.Content);
            Validate();
        }

        void Traverse(View view)
        {
            foreach (var eff in view.Effects)
            {
                // For a Required effect that is not a RequiredFunctionEffect, the as-cast gives
                // null, so only RequiredFunctionEffect brings a custom message. A second
                // RequiredFunctionEffect on one view makes the dictionary Add throw.
                if (eff is Required)
                {
                    Register(view, eff as RequiredFunctionEffect);
                }
            }
            if (view is Layout<View>)
            {
                foreach (var child in (view as Layout<View>).Children)
                {
                    Traverse(child);
                }
            }
            if (view is ScrollView)
            {
                Traverse((view as ScrollView).Content);
            }
            if (view is ContentView)
            {
                Traverse((view as ContentView).Content);
            }
        }

        void Register(View view, RequiredFunctionEffect functionEffect)
        {
            // A ControlLine is swapped for its inner control, so the event subscription, the
            // dictionary key and the message lookup all use that control.
            if (view is ControlLine)
            {
                view = (view as ControlLine).ValidatingControl;
            }
            if (view is Entry)
            {
                var entry = (view as Entry);
                entry.TextChanged += Validate;
            }
            if (view is Picker)
            {
                var picker = (view as Picker);
                picker.SelectedIndexChanged += Validate;
            }
            if (view is Options)
            {
                var options = (view as Options);
                options.SelectedItemChanged += Validate;
            }
            // ButtonCell only triggers revalidation. ErrorMessage has no branch for it, so without
            // a function effect it gets the fallback text and counts as invalid.
            if (view is ButtonCell)
            {
                var button = (view as ButtonCell);
                button.ButtonTapped += Validate;
            }

            requiredViews.Add(view);
            if (functionEffect != null)
            {
                functioneffects.Add(view, functionEffect);
            }
        }

        string ErrorMessage(View view)
        {
            // The effect's Message is returned as is, so the view counts as valid exactly when
            // that Message is null.
            if (functioneffects.ContainsKey(view))
            {
                var eff = functioneffects[view];
                return eff.Message;
            }
            if (view is Entry)
            {
                var entry = (view as Entry);
                if (string.IsNullOrEmpty(entry.Text))
                {
                    return AppResources.Validation_RequiredEntry;
                }
                else
                {
                    return null;
                }
            }
            if (view is Picker)
            {
                var picker = (view as Picker);
                if (picker.SelectedItem == null)
                {
                    return AppResources.Validation_RequiredChoice;
                }
                else
                {
                    return null;
                }
            }
            if (view is Options)
            {
                var options = (view as Options);
                if (options.SelectedItem == null)
                {
                    return AppResources.Validation_RequiredChoice;
                }
                else
                {
                    return null;
                }
            }
            return $"ERROR: Don't know how to validate View of type {view}";
        }

        bool IsViewActuallyVisible(Element element)
        {
            // Non-View elements such as the page are passed over. One hidden View ancestor hides
            // the whole branch, and reaching a parentless element means visible.
            if (element is View && !(element as View).IsVisible) return false;
            if (element.Parent == null) return true;
            return IsViewActuallyVisible(element.Parent);
        }

        public List<View> GetInvalidViews(bool SetMessages)
        {
            var views = new List<View>();
            var allErrorMessages = new StringBuilder();
            // For example, two empty visible Entries give a list holding both views and a text
            // with two required-entry messages on separate lines.
            foreach (var view in requiredViews)
            {
                if (IsViewActuallyVisible(view))
                {
                    var errorMessage = ErrorMessage(view);
                    if (errorMessage != null)
                    {
                        if (allErrorMessages.Length > 0)
                        {
                            allErrorMessages.AppendLine();
                        }
                        allErrorMessages.Append(errorMessage);
                        views.Add(view);
                    }
                }
            }
            // Messages are cleared whenever SetMessages is false, so each Validate call, which
            // passes false, also empties ValidationErrorMessages.
            if (SetMessages && allErrorMessages.Length > 0)
            {
                PageValidation.ValidationErrorMessages = allErrorMessages.ToString();
            }
            else
            {
                PageValidation.ValidationErrorMessages = null;
            }
            return views;
        }

        public async void Validate()
        {
            // The check runs 50 ms later, after the event handler that triggered it has returned.
            await Task.Delay(50);
            PageValidation.IsValid = GetInvalidViews(false).Count == 0;
        }

        /// <summary>
        /// Handler form subscribed in Register; any exception raised while starting Validate is
        /// swallowed.
        /// </summary>
        private void Validate(object sender, EventArgs e)
        {
            try
            {
                Validate();
            }
            catch (Exception) { }
        }
    }
}
