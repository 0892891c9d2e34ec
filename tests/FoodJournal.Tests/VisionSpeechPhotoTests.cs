/*
 * Runs the app end to end through the food search's camera and speech rows, and through taking,
 * choosing and deleting photos of entries and recipes. Each test starts a TestApp and a Camera.
 * The Camera sets the bytes that the media plugin hands back as a photo; those bytes are just
 * UTF-8 text. Helpers reach today's breakfast, open its search and pick the vision row, then check
 * the saved picture files by name prefix. Most commands are preceded by a short TestApp.Run so
 * that the app's double-tap guard lets them through. Camera's Dispose clears the static photo,
 * speech and picture state shared by every test in the process.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FoodJournal.BL.Pictures;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Host;
using FoodJournal.Models;
using FoodJournal.PageModels.Photos;
using FoodJournal.PageModels.Recipes;
using FoodJournal.PageModels.Today;
using CameraService = FoodJournal.Services.CameraService;
using Plugin.Media;
using Xunit;

namespace FoodJournal.Tests
{
    public class VisionSpeechPhotoTests
    {
        /// <summary>
        /// Holds a picture up to the camera stand-in (null: no camera) and lets the app read the camera again, as it does on start;
        /// CameraService keeps the picture folder of the first app in this process, so it is pointed at this app's.
        /// </summary>
        sealed class Camera : IDisposable
        {
            public Camera(string sees)
            {
                // The picture is the text's UTF-8 bytes, so the same strings can later be passed
                // as frames; null leaves the plugin without a photo.
                MediaImplementation.Photo = sees == null ? null : Encoding.UTF8.GetBytes(sees);
                // Init runs after the photo is set, so the picture service sees whether a camera
                // is present.
                PictureService.Init();
                // The field is private and static, so it is set through reflection with a null
                // target.
                typeof(CameraService).GetField("pictureFolder", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, IOCContainer.Resolve<ISystemPath>().GetPictureFolder());
            }
            /// <summary>
            /// Resets all three statics so the next test starts with no camera and nothing heard.
            /// </summary>
            public void Dispose() { MediaImplementation.Photo = null; PictureService.Init(); SpeechService.Heard = null; }
        }

        static MealViewModel Breakfast(TestApp app)
        {
            var today = app.PageModel<PhoneMealContainerPageModel>();
            // Waits for the meal view models to load, because the list is null or incomplete right
            // after the page opens.
            Assert.True(TestApp.RunUntil(() => today.PeriodViewModels?.Any(m => m.Date == DateTime.Today && m.Period == Framework.Enums.Period.Breakfast) == true));
            // More than one model can match today's breakfast, so the one that is not a token is
            // taken.
            return today.PeriodViewModels.First(m => m.Date == DateTime.Today && m.Period == Framework.Enums.Period.Breakfast && !m.IsToken);
        }

        static SearchPageModel OpenSearch(TestApp app)
        {
            Breakfast(app).AddEntryCommand.Execute(null);
            var search = app.PageModel<SearchPageModel>();
            // GroupedItems stays null until the search has loaded its starting rows.
            Assert.True(TestApp.RunUntil(() => search.GroupedItems != null));
            // Waits past the double-tap guard so that the caller's next command is not swallowed.
            TestApp.Run(0.6);
            return search;
        }

        static VisionSearchPageModel OpenVisionSearch(TestApp app)
        {
            var search = OpenSearch(app);
            // Single also asserts that exactly one vision row is offered, which holds only when a
            // camera is present.
            search.ItemSelectedCommand.Execute(search.GroupedItems.SelectMany(g => g).OfType<SelectableFoodItemVisionModel>().Single());
            return app.PageModel<VisionSearchPageModel>();
        }

        /// <summary>
        /// The photos kept in the picture folder (a deleted one is left empty for sync).
        /// </summary>
        static string[] Pictures(TestApp app, string prefix) =>
            new DirectoryInfo(Path.Combine(app.Folder, "Pictures")).GetFiles(prefix + "*").Where(f => f.Length > 0).Select(f => f.Name).ToArray();

        static void Frame(VisionSearchPageModel vision, string sees)
        {
            // A frame is text bytes, matched the same way as the Camera's photo.
            vision.ReportFrameCommand.Execute(Encoding.UTF8.GetBytes(sees));
            // Gives recognition time to update SearchResults before the caller reads them.
            TestApp.Run(0.6);
        }

        /// <summary>
        /// Opens the main picture on the photo page and deletes it there, confirming the alert.
        /// </summary>
        static void DeleteOnPhotoPage(TestApp app, System.Windows.Input.ICommand tapPicture)
        {
            TestApp.Run(0.6);
            tapPicture.Execute(null);
            var page = app.PageModel<PhotoPageModel>();
            // Counts alerts before the delete, so the wait below sees only the new confirmation.
            var alerts = FormsPlatform.Alerts.Count;
            TestApp.Run(0.6);
            page.DeleteCommand.Execute(null);
            Assert.True(TestApp.RunUntil(() => FormsPlatform.Alerts.Count > alerts));
            // Answering true confirms the delete.
            FormsPlatform.Alerts.Last().SetResult(true);
        }

        [Fact]
        public void AFrameListsTheFoodsItShowsAndThePickedOneIsAddedToTheMeal()
        {
            using (var app = new TestApp())
            using (new Camera("a plate"))
            {
                var vision = OpenVisionSearch(app);
                Frame(vision, "a plate with an apple");
                // The first frame lists only the apple.
                Assert.Equal(new[] { "Apple, raw" }, vision.SearchResults.Select(r => r.Caption));
                Frame(vision, "a plate with a salad");
                // The second frame adds the salad and tomato but keeps the apple, so results build
                // up across frames rather than being replaced.
                Assert.Equal(new[] { "Apple, raw", "Salad, tossed, no dressing", "Tomato, raw" }, vision.SearchResults.Select(r => r.Caption));

                // Index 1 is "Salad, tossed, no dressing", per the order asserted above.
                vision.SearchItemSelectedCommand.Execute(vision.SearchResults[1]);
                var item = app.PageModel<FoodItemPageModel>();
                // Vision is paused while the food item page is open.
                Assert.False(vision.IsEnabled);
                var request = vision.RequestNr;
                item.DoneCommand.Execute(null);
                app.PageModel<PhoneMealContainerPageModel>();
                TestApp.Run(1.5);
                // An unchanged RequestNr after 1.5 seconds back on Today shows that no new
                // recognition request was sent.
                Assert.Equal(request, vision.RequestNr);
                Assert.Contains(TestApp.Storage.GetPeriodEntries(DateTime.Today, Framework.Enums.Period.Breakfast), e => e.Text == "Salad, tossed, no dressing");
                // The frame is kept under the picked food's caption, with each comma and space
                // turned into an underscore: "Salad, tossed, no dressing" becomes
                // "Salad__tossed__no_dressing_".
                Assert.Single(Pictures(app, "Vision_Salad__tossed__no_dressing_"));
            }
        }

        [Fact]
        public void SpokenTextBecomesTheSearchAndNoTextKeepsTheVisionPage()
        {
            using (var app = new TestApp())
            using (new Camera("a plate"))
            {
                // Speech is set before the vision page opens, so the speech row can pick up what
                // was heard.
                SpeechService.Heard = "banana";
                var vision = OpenVisionSearch(app);
                // Waits over five seconds so the speech result is in place before the frame.
                TestApp.Run(5.1);
                Frame(vision, "a plate");
                // The speech row comes first in the results.
                var speech = Assert.IsType<SelectableFoodItemSpeechModel>(vision.SearchResults[0]);

                // With nothing heard, choosing the speech row keeps the vision page open but still
                // saves the frame under "unknown".
                SpeechService.Heard = null;
                vision.SearchItemSelectedCommand.Execute(speech);
                TestApp.Run(0.5);
                Assert.Same(vision, app.PageModel<VisionSearchPageModel>());
                Assert.Single(Pictures(app, "Speech_unknown_"));

                // Once a word is heard, the same row opens the text search with that word and
                // saves the frame under it.
                SpeechService.Heard = "banana";
                vision.SearchItemSelectedCommand.Execute(speech);
                var search = app.PageModel<SearchPageModel>();
                Assert.Equal("banana", search.SearchText);
                Assert.True(TestApp.RunUntil(() => search.SearchItems?.Any(i => i.Caption == "Banana, raw") == true));
                Assert.Single(Pictures(app, "Speech_banana_"));
                TestApp.Run(0.6);
                search.SearchItemSelectedCommand.Execute(search.SearchItems.First(i => i.Caption == "Banana, raw"));
                app.PageModel<PhoneMealContainerPageModel>();
                // The entry carries the spoken word as its SpeechTag.
                Assert.Equal("banana", TestApp.Storage.GetPeriodEntries(DateTime.Today, Framework.Enums.Period.Breakfast).Single().SpeechTag);
            }
        }

        [Fact]
        public void APhotoTakenOfAnEntryIsKeptWithItAndDeletedFromThePhotoPage()
        {
            using (var app = new TestApp())
            using (new Camera("a bowl of apples"))
            {
                var search = OpenSearch(app);
                search.SearchText = "apple";
                Assert.True(TestApp.RunUntil(() => search.SearchItems?.Any(i => i.Caption == "Apple, raw") == true));
                search.SearchItemSelectedCommand.Execute(search.SearchItems.First(i => i.Caption == "Apple, raw"));
                var meal = Breakfast(app);
                // The new entry appears in the meal asynchronously, so the test waits for it
                // before editing.
                Assert.True(TestApp.RunUntil(() => meal.OfType<EntryModelFoodItem>().Any()));
                meal.EditEntryCommand.Execute(meal.OfType<EntryModelFoodItem>().Single());
                var item = app.PageModel<FoodItemPageModel>();
                item.TakePictureCommand.Execute(null);
                Assert.True(TestApp.RunUntil(() => item.EntryPhotos?.Photos?.Count == 1));
                app.CurrentPage.SendBackButtonPressed();
                app.PageModel<PhoneMealContainerPageModel>();
                // Leaving the item page keeps the photo under the entry's caption, with commas and
                // spaces as underscores, and stores that file name on the entry.
                var photo = Assert.Single(Pictures(app, "Entry_Apple__raw_"));
                Assert.Equal(photo, TestApp.Storage.GetPeriodEntries(DateTime.Today, Framework.Enums.Period.Breakfast).Single().Picture);

                // Waits past the guard, and lets the save settle, before editing the entry again.
                TestApp.Run(1);
                meal.EditEntryCommand.Execute(meal.OfType<EntryModelFoodItem>().Single());
                item = app.PageModel<FoodItemPageModel>();
                Assert.True(TestApp.RunUntil(() => item.EntryPhotos?.Photos?.Count == 1));
                item.TakePictureCommand.Execute(null);
                Assert.True(TestApp.RunUntil(() => item.EntryPhotos.Photos.Count == 2));
                // The new photo's name begins with "tempfile_"; the final assert relies on that
                // prefix.
                var first = item.Entry.Picture;
                TestApp.Run(1);
                item.TapPictureCommand.Execute(null);
                var page = app.PageModel<PhotoPageModel>();
                Assert.NotNull(page.Image);
                // A photo taken on the photo page becomes the entry's main picture once the user
                // goes back.
                page.TakePhotoCommand.Execute(null);
                Assert.True(TestApp.RunUntil(() => page.Filename != first));
                app.CurrentPage.SendBackButtonPressed();
                Assert.Same(item, app.PageModel<FoodItemPageModel>());
                Assert.True(TestApp.RunUntil(() => item.EntryPhotos.Photos.Count == 3));
                Assert.Equal(page.Filename, item.Entry.Picture);

                // Deleting the main picture leaves the entry with no picture and one photo fewer.
                DeleteOnPhotoPage(app, item.TapPictureCommand);
                Assert.Same(item, app.PageModel<FoodItemPageModel>());
                Assert.True(TestApp.RunUntil(() => item.EntryPhotos.Photos.Count == 2));
                Assert.Null(item.Entry.Picture);
                app.CurrentPage.SendBackButtonPressed();
                app.PageModel<PhoneMealContainerPageModel>();
                Assert.Empty(Pictures(app, "tempfile_"));
                // On leaving, temporary files lose their "tempfile_" prefix, and the deleted photo
                // counts as gone because its file is empty; only the first photo and the second
                // one remain.
                Assert.Equal(new[] { photo, first.Substring("tempfile_".Length) }.OrderBy(f => f), Pictures(app, "Entry_").OrderBy(f => f));
            }
        }

        [Fact]
        public void TheRecipePhotoTappedInTheStripIsSavedAsItsPictureAndDeletedFromThePhotoPage()
        {
            using (var app = new TestApp())
            using (new Camera("a bowl of fruit"))
            {
                var list = RecipeTests.OpenList(app);
                RecipeTests.NewFruitSalad(app, list).Name = "Fruit salad";
                RecipeTests.Done(app);
                app.PageModel<RecipeListPageModel>();
                TestApp.Run(0.6);
                list.EditEntryCommand.Execute(list.Items.Single());
                var recipe = app.PageModel<RecipePageModel>();
                recipe.TakePictureCommand.Execute(null);
                Assert.True(TestApp.RunUntil(() => recipe.RecipePhotos?.Photos?.Count == 1));
                TestApp.Run(1);
                recipe.TakePictureCommand.Execute(null);
                Assert.True(TestApp.RunUntil(() => recipe.RecipePhotos.Photos.Count == 2));
                // After the second picture exactly one photo is not selected.
                var other = recipe.RecipePhotos.Photos.Single(p => !p.IsSelected);
                // Tapping it in the strip makes it the recipe's picture.
                recipe.RecipePhotos.PhotoTappedCommand.Execute(other);
                // The picture is read back from the repository, so the tap is shown to be saved
                // and not just displayed; the wait is given a limit of 3.
                Assert.True(TestApp.RunUntil(() => IOCContainer.Resolve<IDataRepository>().LoadRecipes().Single().Picture == other.Filename, 3));

                DeleteOnPhotoPage(app, recipe.TapPictureCommand);
                Assert.Same(recipe, app.PageModel<RecipePageModel>());
                Assert.True(TestApp.RunUntil(() => recipe.RecipePhotos.Photos.Count == 1));
                // After the delete the recipe is left with no picture.
                Assert.Null(recipe.Recipe.Picture);
            }
        }

        [Fact]
        public void WithoutACameraSearchOffersNoVisionAndTakingAPhotoDoesNothing()
        {
            using (var app = new TestApp())
            using (new Camera(null))
            {
                var search = OpenSearch(app);
                // Without a camera, the search offers no vision row.
                Assert.Empty(search.GroupedItems.SelectMany(g => g).OfType<SelectableFoodItemVisionModel>());
                search.SearchText = "apple";
                Assert.True(TestApp.RunUntil(() => search.SearchItems?.Any() == true));
                // The new-item row opens an empty food item page.
                search.SearchItemSelectedCommand.Execute(search.SearchItems.First(i => i.IsNewItem));
                var item = app.PageModel<FoodItemPageModel>();
                // The camera button is hidden without a camera.
                Assert.False(item.ShowFab);
                item.TakePictureCommand.Execute(null);
                TestApp.Run(0.5);
                Assert.Null(item.Entry.Picture);
                // An empty prefix matches every non-empty file, so no picture was written at all.
                Assert.Empty(Pictures(app, ""));
            }
        }
    }
}
