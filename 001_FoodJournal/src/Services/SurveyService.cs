/*
 * Builds the in-app feedback survey and carries out the choices made in it.
 * FeedbackSurvey.GetSurvey builds one list of options with dotted keys. Outside the listed locales
 * it keeps only options flagged All, and it replaces each English text with a localized one.
 * GetCurrentOptions is handed to the model so the popup can ask which options follow a selection.
 * ShowStandardSurvey opens the rating popup or the survey popup; on dismissal each chosen action
 * goes to PerformSurveyAction before the caller's callback runs. The static SurveyOption instances
 * are shared by every survey built, and their Text is overwritten on each build.
 */
using FoodJournal.BL;
using FoodJournal.BL.Monetization;
using FoodJournal.Framework.Models;
using FoodJournal.Interfaces;
using FoodJournal.Pages.Popup.Survey;
using FoodJournal.PageModels.Base;
using FoodJournal.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FoodJournal.Pages;
using Xamarin.Forms.Xaml;
using FoodJournal.Helpers;
using FoodJournal.Controls;
using FoodJournal.PageModels;

namespace FoodJournal.Services
{
    /// <summary>
    /// Entry point for showing surveys. It reads and writes the shared settings and stats inherited
    /// from BLService, such as UserSettings, AppStats and Storage.
    /// </summary>
    public class SurveyService : BLService, ISurveyService
    {


        /// <summary>
        /// Comma-joined culture codes that get the full option list. GetSurvey tests it with
        /// string.Contains, so this is a substring check on the whole string, not a split into a
        /// list.
        /// </summary>
        public static string LongSurveyLocales = "de,en,es,fr,it,nl,pl,pt,ru";

        /// <summary>
        /// Holds the feedback survey's definition and its next-options logic. The option objects
        /// below are static, so every survey built shares them.
        /// </summary>
        public class FeedbackSurvey
        {
            /// <summary>
            /// Generic checkbox appended by GetCurrentOptions to a leaf option that sets
            /// ShowCanContact; selecting it adds the email field.
            /// </summary>
            public static SurveyOption ContactOption = new SurveyOption()
            {
                Key = "Contact",
                Text = "I would like to be contacted for more help",
                Action = SurveyAction.Contact,
                IsCheckMark = true
            };

            /// <summary>
            /// Generic checkbox appended after a leaf option that sets ShowInformWhenFixed.
            /// </summary>
            public static SurveyOption InformOption = new SurveyOption()
            {
                Key = "Inform",
                Text = "Let me know when this is improved",
                Action = SurveyAction.Inform,
                IsCheckMark = true
            };

            /// <summary>
            /// Not placed in any survey list; GetSurvey includes it only so its text gets
            /// translated.
            /// </summary>
            public static SurveyOption Price = new SurveyOption()
            {
                Key = "Price",
                Text = "What is a reasonable price?",
            };

            /// <summary>
            /// Like Price, used in GetSurvey only for translation; it carries the same
            /// SwitchToAdsOnly action as the SwitchToAds options.
            /// </summary>
            public static SurveyOption WantAds = new SurveyOption()
            {
                Key = "WantAds",
                Text = "I want to see advertisements",
                Action = SurveyAction.SwitchToAdsOnly,
            };

            /// <summary>
            /// Free-text and email fields built from SurveyData flags. GetCurrentOptions uses them
            /// when a leaf has no children of its own.
            /// </summary>
            public static SurveyOption DetailsOption = new SurveyOptionData(SurveyData.Details);
            public static SurveyOption EmailOption = new SurveyOptionData(SurveyData.Email);

            /// <summary>
            /// Returns what the popup shows after the given option, or at the root when option is
            /// null, since the key then becomes "". Children found through MatchesKey always come
            /// first. The generic Details, Contact, Email and Inform entries are added only when no
            /// child matches. For example, "UX.Faster" with ShowCanContact set and Contact already
            /// ticked yields Contact followed by Email.
            /// </summary>
            public static List<SurveyOption> GetCurrentOptions(SurveyModel survey, SurveyOption option, HashSet<SurveyAction> SelectedActions)
            {
                var key = option?.Key ?? "";

                var children = survey.Options.Where(o => o.MatchesKey(key)).ToList();
                var newOptions = new List<SurveyOption>();

                newOptions.AddRange(children);

                // The fallback below reads option's Show flags, so it needs a non-null option.
                // That holds whenever the root key has matching options.
                if (children.Count==0)
                {
                    // If a field doesn't exist, but it set to show, we return a generic one
                    if (option.ShowProvideDetails)
                    {
                        newOptions.Add(DetailsOption);
                    }
                    if (option.ShowCanContact)
                    {
                        newOptions.Add(ContactOption);
                    }
                    // The email field appears only once the user has ticked Contact, so a survey
                    // shown again after that selection now includes it.
                    if (option.ShowCanContact && SelectedActions.Contains(SurveyAction.Contact))
                    {
                        newOptions.Add(EmailOption);   
                    }
                    if (option.ShowInformWhenFixed)
                    {
                        newOptions.Add(InformOption);
                    }
                }

                // Covers option lists that hold the "help translating" checkbox, such as the
                // children of "Bug.Translations". The email field is added once that box is
                // selected.
                if (newOptions.Any(o => o.Action == SurveyAction.HelpWithTranslation))
                {
                    if (SelectedActions.Contains(SurveyAction.HelpWithTranslation))
                    {
                        newOptions.Add(EmailOption);
                    }
                }

                return newOptions;
            }

            /// <summary>
            /// Looks up a resource key in the "survey" text group.
            /// </summary>
            private static string GetTranslation(string key)
            {
                return LocalizationUtils.GetLocalizedText(key, "survey");
            }

            /// <summary>
            /// Builds a fresh SurveyModel on each call, while reusing the shared static option
            /// objects. Step by step: it filters the options by locale, then builds a tab-separated
            /// list of resource keys and English texts, and replaces each option's Text with its
            /// translation.
            /// </summary>
            public static SurveyModel GetSurvey()
            {
                var survey = new SurveyModel()
                {
                    Key = StandardSurvey.Survey,
                    Title = GetTranslation("feedback_ImproveWhat"),
                    Options = new List<SurveyOption>() {
                        // Nothing
                        new SurveyOption() { All = true, Key = "Nothing", Text = "Nothing / I don't know", Data = SurveyData.None, Action = SurveyAction.Navigate },
                        new SurveyOption() { All = true, Key = "Nothing.Stop", Text = "Please stop asking these questions", IsCheckMark=true, Action=SurveyAction.StopFeedback },

                        // Food DB
                        new SurveyOption() { All = true, Key = "FoodDB", Text = "The food database" },
                        new SurveyOption() { Key = "FoodDB.MoreOptions", Text = "More food options", Data = SurveyData.ProvideMultiple },
                        new SurveyOption() { Key = "FoodDB.FewerLocked", Text = "Fewer locked items" },
                        new SurveyOption() { Key = "FoodDB.FewerLocked.Discount", Text = "I would like a discount", Action=SurveyAction.Discount, Data=SurveyData.None },
                        new SurveyOption() { Key = "FoodDB.FewerLocked.SwitchToAds", Text = "I would prefer to see advertisements instead", Action = SurveyAction.SwitchToAdsOnly, Data=SurveyData.None },
                        new SurveyOption() { Key = "FoodDB.Servings", Text = "Better serving size information", Data = SurveyData.ProvideMultiple },
                        new SurveyOption() { Key = "FoodDB.SpecificDiet", Text = "More options for my diet; vegan, vegetarian, etc" },
                        new SurveyOption() { Key = "FoodDB.Local", Text = "More foods from where I live", Data = SurveyData.ProvideMultiple},
                        new SurveyOption() { Key = "FoodDB.Accurate", Text = "More accurate, or better nutrition facts" },
                        new SurveyOption() { Key = "FoodDB.Other", Text = "Something else" },

                        // UX
                        new SurveyOption() { All = true, Key = "UX", Text = "Make it easier to use" },
                        new SurveyOption() { Key = "UX.AddingEntriesOrItems", Text = "Improve adding new entries / adding new food items" },
                        new SurveyOption() { Key = "UX.SeeProgress", Text = "Make it easier to see my progress / how I'm doing" },
                        new SurveyOption() { Key = "UX.Recipes", Text = "Easier to add and use recipe's" },
                        new SurveyOption() { Key = "UX.Exercise", Text = "Improve the exercise screen" },
                        new SurveyOption() { Key = "UX.Weight", Text = "Make it easier to track my weight" },
                        new SurveyOption() { Key = "UX.Faster", Text = "Make the app faster" },
                        new SurveyOption() { Key = "UX.Other", Text = "Something else" },

                        // Help
                        new SurveyOption() { All = true, Key = "Help", Text = "I need some help", Data = SurveyData.Details | SurveyData.Email | SurveyData.ProvideMultiple, Action = SurveyAction.Navigate },
                        new SurveyOption() { Key = "Help.DietSuggestions", Text = "Recommendations on what to eat", Data = SurveyData.ProvideMultiple, Action = SurveyAction.Navigate },
                        new SurveyOption() { Key = "Help.HealthTips", Text = "Health tips", Data = SurveyData.ProvideMultiple, Action = SurveyAction.Navigate },
                        new SurveyOption() { Key = "Help.Instructions", Text = "Instructions on how to use the app", Data = SurveyData.Details | SurveyData.Email | SurveyData.ProvideMultiple, Action = SurveyAction.Navigate },
                        new SurveyOption() { Key = "Help.Other", Text = "Something else" },

                        // Bug
                        new SurveyOption() { All = true, Key = "Bug", Text = "There's a bug" },
                        new SurveyOption() { Key = "Bug.DataLoss", Text = "I've lost data", Action = SurveyAction.ReportBug, Data = SurveyData.Details | SurveyData.Email | SurveyData.ProvideMultiple },
                        new SurveyOption() { Key = "Bug.HangOrCrash", Text = "The app freezes, or crashes", Action = SurveyAction.ReportBug, Data = SurveyData.Details | SurveyData.Email | SurveyData.ProvideMultiple },
                        new SurveyOption() { Key = "Bug.Translations", Text = "Incorrect / hard to understand translation", Action = SurveyAction.ReportBug, Data = SurveyData.Details | SurveyData.Email | SurveyData.ProvideMultiple },
                        new SurveyOption() { Key = "Bug.Translations.HelpTranslating", Text = "I'd like to help improve translations", Action = SurveyAction.HelpWithTranslation, IsCheckMark = true },
                        new SurveyOption() { Key = "Bug.Other", Text = "Something else", Action = SurveyAction.ReportBug, Data = SurveyData.Details | SurveyData.Email | SurveyData.ProvideMultiple },

                        // Premium
                        new SurveyOption() { All = true, Key = "Premium", Text = "Subscriptions / locked features" },
                        new SurveyOption() { All = true, Key = "Premium.TooExpensive", Text = "It’s too expensive" },
                        new SurveyOption() { All = true, Key = "Premium.TooExpensive.Discount", Text = "I would like a discount", Action=SurveyAction.Discount, Data=SurveyData.None },
                        new SurveyOption() { All = true, Key = "Premium.TooExpensive.SwitchToAds", Text = "I would prefer to see advertisements instead", Action = SurveyAction.SwitchToAdsOnly, Data=SurveyData.None },
                        new SurveyOption() { All = true, Key = "Premium.Other", Text = "Something else", Data = SurveyData.Details | SurveyData.Email | SurveyData.ProvideMultiple },

                        // Features
                        new SurveyOption() { All = true, Key = "Feature", Text = "Add a feature" },
                        new SurveyOption() { Key = "Feature.BarCodeScanner", Text = "Bar code scanning" },
                        new SurveyOption() { Key = "Feature.WaterTracking", Text = "Water / drink tracking" },
                        new SurveyOption() { Key = "Feature.OtherMeasurements", Text = "Other measurements (like blood sugar, or body sizes)", Data = SurveyData.Details | SurveyData.Email | SurveyData.ProvideMultiple },
                        new SurveyOption() { Key = "Feature.Pictures", Text = "Pictures" },
                        new SurveyOption() { Key = "Feature.Reports", Text = "Better reports" },
                        new SurveyOption() { Key = "Feature.MealPlanning", Text = "Meal planning" },
                        new SurveyOption() { Key = "Feature.CopyPasteMove", Text = "Copy / paste / move entries" },
                        new SurveyOption() { Key = "Feature.Other", Text = "Something else" },
                    },
                    GetCurrentOptionsFunc = GetCurrentOptions
                };

                // AppStats.DBCulture may be null; "-" stands in for it and is not in the locale
                // list, so that case gets the short survey.
                var dbCulture = FoodJournal.BL.BLService.AppStats.DBCulture ?? "-";
                // For example, "fr" is found and the full tree stays. "ja" is not found, so only
                // the All options remain, such as Nothing, Help, Bug, every Premium entry and the
                // Feature root.
                if (!SurveyService.LongSurveyLocales.Contains(dbCulture))
                {
                    // Only some culture codes are shown the 'full' survey. 
                    survey.Options.RemoveAll(o => o.All == false);
                }

                // A separate list, so the four shared options are translated too without being
                // added to survey.Options.
                var otherOptions = new List<SurveyOption>();
                otherOptions.AddRange(survey.Options);

                otherOptions.Add(ContactOption);
                otherOptions.Add(InformOption);
                otherOptions.Add(Price);
                otherOptions.Add(WantAds);

                // Keys whose last segment is Discount, SwitchToAds or Other share one resource
                // entry per segment instead of one per full key.
                var otherKeys = new Dictionary<string, string>();
                // Each value starts empty and ends up holding the English text of the last option
                // seen with that ending.
                foreach (var k in "Discount,SwitchToAds,Other".Split(','))
                {
                    otherKeys.Add(k, "");
                }
                var textBuilder = new StringBuilder();
                foreach (var option in otherOptions)
                {
                    // For example, "Premium.TooExpensive.Discount" gives "Discount" and is looked
                    // up as "Survey_Discount". "UX.Recipes" gives "Recipes" and is looked up as
                    // "Survey_UX_Recipes".
                    var lastkey = option.Key.Split('.').Last();
                    if (otherKeys.ContainsKey(lastkey))
                    {
                        var resxKey = $"Survey_{lastkey}";
                        otherKeys[lastkey] = option.Text;
                        // This overwrites Text on an object that may be static and shared. On a
                        // later call, the text recorded for these shared options is therefore the
                        // already translated one.
                        option.Text = GetTranslation(resxKey);
                    }
                    else
                    {
                        // Dots become underscores to form the resource name. The builder keeps
                        // "name<TAB>English text" per line.
                        var resxKey = $"Survey_{option.Key.Replace(".", "_")}";
                        textBuilder.AppendLine($"{resxKey}\t{option.Text}");
                        option.Text = GetTranslation(resxKey);
                    }
                }

                // The shared entries go last, one line each, after every per-key line.
                foreach (var kvp in otherKeys)
                {
                    textBuilder.AppendLine($"Survey_{kvp.Key}\t{kvp.Value}");
                }
                var text = textBuilder.ToString();
                return survey;
            }



        }


        /// <summary>
        /// When survey is a kind other than Rating, GetSurvey may return null, and then no popup
        /// opens and onSurveyCompleted is never called. Otherwise the callback runs once, when the
        /// popup is dismissed.
        /// </summary>
        public void ShowStandardSurvey(BasePageModel pagemodel, StandardSurvey standardSurvey, Action<SurveyResponse> onSurveyCompleted)
        {
            // The rating is asked with the star popup; its response carries the stars chosen.
            if (standardSurvey == StandardSurvey.Rating)
            {
                // The star popup's response carries only LastRating, read when the close button is
                // pressed.
                var rate = new RatePageModel();
                rate.CloseDialogPressed += (sender, e) => onSurveyCompleted(new SurveyResponse { LastRating = rate.Rating });
                pagemodel.CoreMethods.ShowPopup<RatePopup>(pagemodel, rate);
                return;
            }
            var survey = GetSurvey(standardSurvey);
            if (survey != null)
            {
                // Recorded before the popup opens, so a start is logged even if the user closes it
                // right away.
                Session.RecordMilestoneEvent("SurveyStarted", survey.Key.ToString(), "");
                var viewModel = new SurveyPageModel(pagemodel.CoreMethods, survey);

                // The response may be null. Then no actions run, but the callback still receives
                // null.
                viewModel.DialogDismissed += (object sender, SurveyResponse response) =>
                {
                    if (response != null)
                    {
                        // Actions run in the order the response lists them, and always before
                        // onSurveyCompleted. Since PerformSurveyAction is async void, any action
                        // that awaits may still be running when the callback fires.
                        foreach (var action in response.Actions)
                        {
                            PerformSurveyAction(pagemodel, action);
                        }
                    }

                    onSurveyCompleted(response);
                };

                pagemodel.CoreMethods.ShowPopup<SurveyPopup>(pagemodel, viewModel);
            }
        }

        /// <summary>
        /// Only the Feedback survey is defined; every other value returns null.
        /// </summary>
        public SurveyModel GetSurvey(StandardSurvey survey)
        {
            // Only StandardSurvey.Survey is mapped. Rating is handled in ShowStandardSurvey before
            // this is reached.
            if (survey == StandardSurvey.Survey)
            {
                return FeedbackSurvey.GetSurvey();
            }

            return null;
        }

        /// <summary>
        /// Maps one survey action to its side effect. As an async void method it returns to the
        /// caller at its first await, and any exception thrown after that point cannot be caught by
        /// the caller.
        /// </summary>
        public async void PerformSurveyAction(BasePageModel page, SurveyAction action)
        {
            switch (action)
            {
                case SurveyAction.Discount:
                    // The discount value is stored in AppStats before the payment popup opens.
                    AppStats.CurrentDiscount = 3;

                    // The payment popup is shown only after this 250 ms pause; the caller has
                    // already moved on by then.
                    await Task.Delay(250);
                    FoodJournal.Helpers.PaymentPopup.ShowPaymentPopup(page, false, "PerformSurveyAction", false);
                    break;
                case SurveyAction.SwitchToAdsOnly:
                    // The setting is saved before ApplyVariation runs, so the variation is applied
                    // with ads-only mode already stored.
                    UserSettings.AdsOnlyMode = true;
                    BLService.Storage.SaveUserSettings();
                    VariationService.Instance.ApplyVariation();
                    break;
                // Contact and Inform do nothing here; they take effect only through the response
                // that reaches the caller's callback.
                case SurveyAction.Contact:
                    break;
                case SurveyAction.Inform:
                    break;
                case SurveyAction.StopFeedback:
                    // Feedback is switched off until three months after the current UTC time, and
                    // the change is saved right away.
                    UserSettings.FeedbackDisabledTillUTC = DateTime.UtcNow.AddMonths(3);
                    BLService.Storage.SaveUserSettings();
                    break;
                case SurveyAction.HelpWithTranslation:
                    // The event is logged first, then an email is started with a preset subject
                    // tag and body text.
                    BLService.Session.RecordEvent("About.ImproveTranslations");
                    PhoneActions.SendEmail("ImproveTranslations", page, "How can I help improve translations to my language?");
                    break;
            }
        }
    }
}
