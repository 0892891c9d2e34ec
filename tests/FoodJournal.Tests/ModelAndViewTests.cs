/*
 * Tests of view models, validation models, converters and page creation. They cover merging of
 * meal rows, serving-size captions under a multiplier, and email and body-weight validation. They
 * also check the mapping of every page model to a page and three value converters. Most tests run
 * inside a TestApp; the serving-size test uses plain models only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using FoodJournal.Converters;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Helpers;
using FoodJournal.Models;
using FreshMvvm;
using Xamarin.Forms;
using Xunit;

namespace FoodJournal.Tests
{
    public class ModelAndViewTests
    {
        [Fact]
        public void MealRowsMergeByValueSoUnchangedRowsStay()
        {
            using (new TestApp())
            {
                var day = DateTime.Today;
                var rows = new ObservableCollection<EntryModel> { new EntryModelNote(day, Period.Lunch, "soup"), new EntryModelAdd(day, Period.Lunch) };
                var note = rows[0];
                // MergeOneChange compares rows with the given equality. The new time row is
                // inserted at the front, and the equal note row keeps its old instance rather than
                // being replaced.
                rows.MergeOneChange(new List<EntryModel> { new EntryModelTime(day, Period.Lunch, new TimeSpan(12, 0, 0)), new EntryModelNote(day, Period.Lunch, "soup"), new EntryModelAdd(day, Period.Lunch) },
                    (one, two) => one.Equals(two), model => model, "test");
                Assert.Equal(3, rows.Count);
                // The same instance at index 1 proves that the note row was kept, not recreated.
                Assert.Same(note, rows[1]);
                // Note rows are equal only when both their text and their period match.
                Assert.NotEqual<EntryModel>(note, new EntryModelNote(day, Period.Lunch, "salad"));
                Assert.NotEqual<EntryModel>(note, new EntryModelNote(day, Period.Dinner, "soup"));
            }
        }

        [Fact]
        public void ServingSizeMultiplierScalesCaptionWeightAndSelection()
        {
            var sizes = new ServingSizeCollection();
            sizes.Read("1 medium=182|1 cup=125");
            ServingSizeModel selected = null;
            // The multiplier is 2 medium / 1 medium = 2, so the caption reads "2 medium" and the
            // weight 2 × 182 = 364 g.
            var medium = new ServingSizeModel(sizes, sizes.BestMatch("2 medium"), Amount.Parse("2 medium") / sizes.BestMatch("2 medium").Amount, true, false, true, m => selected = m);
            Assert.Equal(("2 medium", "364 g"), (medium.Caption, medium.WeightCaption));
            // Changing Multiplier calls the selection callback with the model itself.
            medium.Multiplier = 1.5f;
            Assert.Same(medium, selected);
            // 1.5 × 182 = 273 g.
            Assert.Equal(("1.5 medium", 273f), (medium.Caption, medium.TotalGram));
            // With the first flag false, the weight caption is empty even though the cup has a
            // weight.
            Assert.Equal("", new ServingSizeModel(sizes, sizes.BestMatch("1 cup"), 1, false, false, true, m => { }).WeightCaption);
        }

        [Fact]
        public void EmailAndBodyWeightValidation()
        {
            using (new TestApp())
            {
                var email = new ValidateEmailModel { Email = "me@mail.example" };
                Assert.True(email.IsValid);
                // An empty value, a missing domain, a space before the at sign and a missing local
                // part are each refused with a message.
                foreach (var bad in new[] { "", "me@", "me mail@x.example", "@mail.example" })
                {
                    email.Email = bad;
                    Assert.False(email.IsValid, bad);
                    Assert.NotNull(email.InvalidMessage);
                }

                var weight = new BodyWeightModel { Unit = WeightUnit.Pounds, ValueString = "154" };
                // Pounds are stored as kilograms: 154 / 2.20462 ≈ 69.85.
                Assert.Equal(154 / 2.20462f, weight.InnerValue, 2);
                Assert.True(weight.IsValid);
                weight.Unit = WeightUnit.Kilogram;
                // Switching the unit rewrites ValueString in kilograms using the current culture,
                // hence the culture-aware parse.
                Assert.Equal(69.9f, float.Parse(weight.ValueString, CultureInfo.CurrentCulture), 1);
                weight.ValueString = "5";
                // Five kilograms is refused as a body weight.
                Assert.False(weight.IsValid);
            }
        }

        [Fact]
        public void EveryPageAPageModelResolvesToIsCreatedWithItsXaml()
        {
            using (new TestApp())
            {
                var mapper = new FreshPageModelMapper();
                // Every concrete, non-generic page model in the app assembly.
                var models = typeof(App).Assembly.GetTypes().Where(t => typeof(FreshBasePageModel).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters);
                // Page models whose mapped page name resolves to no type are left out here; the
                // assertion below lists them.
                var pages = models.Select(m => Type.GetType(mapper.GetPageTypeName(m))).Where(p => p != null).ToList();
                // The rest are shown as popups (ContentViews) over a page.
                Assert.Equal("BuyNowPageModel,EditorPopupPageModel,LongRunningActionPopupPageModel,PaidFoodItemPopupPageModel,RatePageModel,ReminderPageModel,ReviewPageModel,SurveyPageModel,WeightMeasurementPopupModel",
                    string.Join(",", models.Where(m => Type.GetType(mapper.GetPageTypeName(m)) == null).Select(m => m.Name).OrderBy(n => n)));
                // Constructing each non-abstract page must succeed and yield a Xamarin.Forms Page.
                foreach (var page in pages.Where(p => !p.IsAbstract))
                    Assert.IsAssignableFrom<Page>(Activator.CreateInstance(page));
            }
        }

        [Fact]
        public void ConvertersShowDefaultsListsAndAtMostFourNutrients()
        {
            using (new TestApp())
            {
                var date = new DateTimeToStringConverter { DefaultString = "None" };
                // DateTime.MinValue is shown as DefaultString, while a real date is not.
                Assert.Equal("None", date.Convert(DateTime.MinValue, typeof(string), null, CultureInfo.InvariantCulture));
                Assert.NotEqual("None", date.Convert(DateTime.Today, typeof(string), null, CultureInfo.InvariantCulture));
                var list = new ListToVisibilityConverter();
                // An empty list gives false and a non-empty list gives true.
                Assert.Equal((false, true), ((bool)list.Convert(new List<int>(), null, null, null), (bool)list.Convert(new List<int> { 1 }, null, null, null)));
                var amounts = NutritionPoint.All.Take(6).Select(p => Tuple.Create(p, (float?)1)).ToList();
                var text = (FormattedString)new PropertyListToFormattedStringConverter().Convert(amounts, null, null, null);
                // Six nutrients go in. The 4 × 2 + 3 = 11 spans match four nutrients of two spans
                // each with three spans between them, so the last two are left out.
                Assert.Equal(4 * 2 + 3, text.Spans.Count);
            }
        }
    }
}
