/*
 * Runs a food search page that adds an item either to one meal (a date and period) or to a
 * recipe's ingredient list. Init picks the mode, and ReloadPeriodItems fills GroupedItems with
 * suggestion groups, dropping anything already in the meal or recipe. Each change to SearchText
 * cancels the running search and starts a delayed background search, which builds "new item" rows,
 * merges stored matches in ranked order and publishes SearchItems. A selected row goes through
 * ExecuteItemSelectedCommand, which opens a note popup, fetches more foods (inserted by
 * AddMoreFood), opens vision search, shows a payment lock or an ad, or builds an Entry and moves
 * to the next page. The fields _date, _period, IsPeriodMode, lastSearchString and
 * runningsearchtokensource are shared by all of these paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using FoodJournal.BL.Server;
using FoodJournal.BL.UserInteraction;
using FoodJournal.Controls;
using FoodJournal.Controls.Cells;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using FoodJournal.Helpers;
using FoodJournal.Interfaces;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Resources;
using FoodJournal.Services;
using FreshMvvm;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using FoodJournal.PageModels.Recipes;
using FoodJournal.BL.Pictures;
using FoodJournal.Extensions;
using FoodJournal.BL.Store;
using Entry = FoodJournal.Framework.Models.Entry;
using FoodJournal.BL.Database;

namespace FoodJournal.PageModels.Today
{
    /// <summary>
    /// Both modes share the same lists and commands; only IsPeriodMode, set once in Init, decides
    /// which existing items filter the results and whether a chosen entry is saved before
    /// returning.
    /// </summary>
    public class SearchPageModel : BasePageModel
    {
        /// <summary>
        /// Only the Recipes group is capped, at 10 rows; the recent and common groups show every
        /// item left after filtering.
        /// </summary>
        private const int MaxCommonRecipeCount = 10;

        /// <summary>
        /// Rows are published early when the list reaches exactly 20, counting the new-item and
        /// more-options rows. Each insert adds one row, so this happens at most once per search,
        /// and the full list is published again at the end.
        /// </summary>
        private const int InitialSearchResultCount = 20;

        /// <summary>
        /// Minimum gap between selection interstitials: an ad shown at hour 0 blocks the next one
        /// until after hour 2.
        /// </summary>
        public const int EntryInterstitialTimeoutHours = 2;

        /// <summary>
        /// Backs SearchText. It starts as "", so the SearchText = "" at the end of
        /// ReloadPeriodItems starts no search on first load. AddMoreFood and
        /// MoreFoodSearchCompleted compare against it to drop results from an older query.
        /// </summary>
        string lastSearchString = "";

        /// <summary>
        /// Replaced by every new search after cancelling the previous one, so a slower older search
        /// cannot publish over a newer one.
        /// </summary>
        CancellationTokenSource runningsearchtokensource;

        /// <summary>
        /// In meal mode the title is the localized period name; in ingredient mode it is the
        /// generic Search text. Init raises the change after setting the mode.
        /// </summary>
        public string PageTitle
        {
            get
            {
                if (!IsPeriodMode)
                {
                    return AppResources.Search;
                }
                return LocalizationUtils.GetLocalizedText(_period);
            }
        }

        /// <summary>
        /// True after a date/period tuple, false after an ingredient list. It selects the source of
        /// existing items in RemoveExistingItems and SearchFoodsTask, and whether entries are saved
        /// through the meal repository.
        /// </summary>
        bool IsPeriodMode;

        /// <summary>
        /// In ingredient mode _period is None and _date keeps its default value, yet both still go
        /// into every Entry built here.
        /// </summary>
        public Period _period;
        public DateTime _date;
        /// <summary>
        /// Set only in ingredient mode. It is read to hide foods the recipe already contains.
        /// </summary>
        List<Entry> _ingredients;

        /// <summary>
        /// Set from the background search: true for non-empty text, false otherwise, which switches
        /// the view between the grouped suggestions and the search rows.
        /// </summary>
        public bool IsSearchMode
        {
            get { return _isSearchMode; }
            set
            {
                if (_isSearchMode == value)
                    return;
                _isSearchMode = value;
                RaisePropertyChanged(nameof(IsSearchMode));
            }
        }

        bool _isSearchMode;

        /// <summary>
        /// Replaced as a whole list by ReloadPeriodItems; the groups are never edited in place.
        /// </summary>
        public List<ListGroup> GroupedItems
        {
            get { return _groupedItems; }
            set
            {
                if (object.Equals(_groupedItems, value))
                    return;
                _groupedItems = value;
                RaisePropertyChanged(nameof(GroupedItems));
            }
        }

        List<ListGroup> _groupedItems;

        /// <summary>
        /// A fresh collection is assigned on each publish, while AddMoreFood and the more-options
        /// branch edit the current collection in place.
        /// </summary>
        public ObservableCollection<SelectableFoodItemModel> SearchItems
        {
            get { return _searchItems; }
            set
            {
                if (object.Equals(_searchItems, value))
                    return;
                _searchItems = value;
                RaisePropertyChanged(nameof(SearchItems));
            }
        }

        /// <summary>
        /// MinValue makes the first qualifying selection show an ad right away.
        /// </summary>
        DateTime LastEntryInterstitial = DateTime.MinValue;

        ObservableCollection<SelectableFoodItemModel> _searchItems;

        /// <summary>
        /// Every read of the property builds a new command. Cancelling logs the event and pops the
        /// page without returning data.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new SafeCommand(() =>
                {
                    Session.RecordEvent("Search.Cancel");
                    SafePopPageModel();
                });
            }
        }

        /// <summary>
        /// Used by the grouped suggestion list. The selection task is started without awaiting it,
        /// so its errors do not reach the command.
        /// </summary>
        public ICommand ItemSelectedCommand
        {
            get
            {
                return new SafeCommand<SelectableItemModel>((item) =>
                {
                    _ = ExecuteItemSelectedCommand(item);
                });
            }
        }

        /// <summary>
        /// The same handler as ItemSelectedCommand, typed for rows of the search list.
        /// </summary>
        public ICommand SearchItemSelectedCommand
        {
            get
            {
                return new SafeCommand<SelectableFoodItemModel>((item) =>
                {
                    _ = ExecuteItemSelectedCommand(item);
                });
            }
        }

        /// <summary>
        /// Only a real change updates the text and starts a search; assigning the same text does
        /// nothing.
        /// </summary>
        public string SearchText
        {
            get { return lastSearchString; }
            set
            {
                if (lastSearchString != value)
                {
                    lastSearchString = value;
                    RaisePropertyChanged(nameof(SearchText));
                    ExecuteSearchFoodsCommand(value);
                }
            }
        }

        /// <summary>
        /// Opens the food item page with a blank FoodItem for this page's date and period, flagged
        /// as new.
        /// </summary>
        public ICommand AddNewFoodItemCommand
        {
            get
            {
                return this.SafePushPageModelCommand<FoodItemPageModel>(() =>
                {
                    Session.RecordEvent("Search.AddNewFoodItem");
                    return new TransportEntryModel(new Entry(_date, _period, new FoodItem("")), true, IsPeriodMode);
                }, true);
            }
        }

        public ICommand ClosePopupCommand
        {
            get
            {
                return new SafeCommand(() =>
                {
                    Session.RecordEvent("Search.ClosePopup");

                    CoreMethods.ClosePopup();
                });
            }
        }

        public string SpeechTag;

        /// <summary>
        /// When premium status changes, the current text is searched again so the rows are rebuilt
        /// under the new status.
        /// </summary>
        protected override void OnPremiumChanged(bool IsPremium)
        {
            base.OnPremiumChanged(IsPremium);

            if (lastSearchString != null)
            {
                Session.RecordTrace("Search.OnPremiumChanged", $"IsPremium {IsPremium}");
                ExecuteSearchFoodsCommand(lastSearchString);
            }
        }

        /// <summary>
        /// A date and period tuple opens the page for a meal; a list of entries opens it for recipe
        /// ingredients, with the period set to None.
        /// </summary>
        public override void Init(object initData)
        {
            Session.RecordTrace("Search.Init");
            if (initData is Tuple<DateTime, Period>)
            {
                var td = (Tuple<DateTime, Period>)initData;
                _date = td.Item1;
                _period = td.Item2;
                IsPeriodMode = true;
            }
            // Input of any other type leaves the mode and fields unchanged but still reloads.
            if (initData is List<Entry>)
            {
                _ingredients = (List<Entry>)initData;
                _period = Period.None;
                IsPeriodMode = false;
            }
            RaisePropertyChanged(nameof(PageTitle));

            // Not awaited, so Init returns before the suggestion groups are loaded.
            ReloadPeriodItems();
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            Session.RecordTrace("Search.Appearing");
        }

        /// <summary>
        /// A string result becomes both the SpeechTag and the search text, which starts a search. A
        /// Recipe is stored as a new entry for this page's date and period and passed back. Any
        /// other result is passed straight back to the previous page.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            if (returnedData is string)
            {
                SpeechTag = returnedData as string;
                SearchText = returnedData as string;
                return;
            }
            if (returnedData is Recipe)
            {
                Session.RecordTrace("Search.ReverseInit", "New recipe");

                Entry entry = new Entry(_date, _period, returnedData as Recipe);
                Storage.AddEntry(entry);
                SafePopPageModel(entry);
                return;
            }

            SafePopPageModel(returnedData);
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            // Reloads suggestions when another page reports that the contents of a meal changed;
            // Unsubscribe removes the same subscription.
            MessagingCenter.Subscribe<PeriodMessage>(this, "ContentsChanged", PeriodContentsChanged);
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            MessagingCenter.Unsubscribe<PeriodMessage>(this, "ContentsChanged");
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            // Stops any running more-foods query when the page leaves the screen.
            MoreFoodService.Cancel();
        }

        /// <summary>
        /// Reloads only for the same date, and only when the message names this period or
        /// Period.None, which this handler treats as a match for any period.
        /// </summary>
        public void PeriodContentsChanged(PeriodMessage periodMessage)
        {
            Session.RecordTrace("Search.PeriodContentsChanged", periodMessage.Period.ToString());
            if (periodMessage.Date == _date)
            {
                if (periodMessage.Period == _period || periodMessage.Period == Period.None)
                {
                    ReloadPeriodItems();
                }
            }
        }

        /// <summary>
        /// Removes every result whose text equals an existing item's text, ignoring case under the
        /// current culture; an entry "Apple" removes both "apple" and "APPLE".
        /// </summary>
        void RemoveExistingItems(List<SearchResult> list)
        {
            if (IsPeriodMode)
            {
                foreach (Entry entry in Storage.GetPeriodEntries(_date, _period))
                {
                    list.RemoveAll(i => string.Equals(i.Text, entry.Text, StringComparison.CurrentCultureIgnoreCase));
                }
            }
            else
            {
                foreach (Entry ingredient in _ingredients)
                {
                    list.RemoveAll(i => string.Equals(i.Text, ingredient.Text, StringComparison.CurrentCultureIgnoreCase));
                }
            }
        }

        /// <summary>
        /// Builds the suggestion groups in this order: recent items, recipes (if any), common
        /// items, and an optional options group inserted at the top. It ends by clearing the search
        /// text.
        /// </summary>
        async Task ReloadPeriodItems()
        {
            List<ListGroup> groupedItems = new List<ListGroup>();

            if (IsPeriodMode)
            {
                AppStats settings = AppStats;
                // For non-premium users a static icon percentage is set for every search cell: -1
                // in lock video mode, otherwise the current sale value.
                if (!settings.IsPremium)
                {
                    int nipct = 0;
                    if (StaticSettings.LockVideoMode)
                    {
                        nipct = -1;
                    }
                    else
                    {
                        nipct = StoreInfo.Instance.CurrentSale();
                    }
                    FoodItemSearchCell.IconPct = nipct;
                }

                IMealRepository mealRepository = IOCContainer.Resolve<IMealRepository>();
                List<SearchResult> recentItems = await mealRepository.GetRecentFoodItems(_period);

                List<SearchResult> commonFoodItems = Storage.GetCommonFoodItems(_period).ToList();

                var t = await mealRepository.GetAllRecipes();
         
                IEnumerable<SearchResult> rs = t.Select(r => new SearchResult(r.Text,
                    SearchSource.Recipes,
                    r.Image,
                    r.Picture,
                    QualityRating.none,
                    0.0f,
                    () => { return r; },
                    null));
                List<SearchResult> common_recips = rs.ToList();


                // Common items that also appear in the recent list are dropped, so the recent
                // group keeps the only copy.
                foreach (var recentItem in recentItems)
                {
                    commonFoodItems.RemoveAll(i => string.Equals(i.Text, recentItem.Text, StringComparison.CurrentCultureIgnoreCase));
                }

                RemoveExistingItems(recentItems);
                RemoveExistingItems(common_recips);
                RemoveExistingItems(commonFoodItems);

                // The group title is looked up by a key built from the period, for example
                // MyRecentItems_ followed by the period name.
                string title = LocalizationUtils.GetLocalizedText(string.Format("MyRecentItems_{0}", _period), "search");
                groupedItems.Add(new ListGroup(title, recentItems.Select(i => new SelectableFoodItemModel(i, SelectableFoodItemModel.OperationType.Food))));
                // The Recipes group is added only when recipes remain after removing those already
                // in the meal.
                if (common_recips.Count() > 0)
                {
                    title = AppResources.Recipes;
                    groupedItems.Add(new ListGroup( title, new List<SelectableFoodItemModel>( common_recips.Take(MaxCommonRecipeCount).Select(i => new SelectableFoodItemModel(i, SelectableFoodItemModel.OperationType.Food))).ToList()));
                }
                title = LocalizationUtils.GetLocalizedText(string.Format("CommonItems_{0}", _period), "search");
                groupedItems.Add(new ListGroup(title, commonFoodItems.Select(i => new SelectableFoodItemModel(i, SelectableFoodItemModel.OperationType.Food))));

                // The Note row appears only while the meal has no note, and the vision row only
                // where vision search is supported. If both appear, the title is the more-options
                // text; if only the note appears, it is the note text; if neither, the group is
                // omitted.
                List<SelectableFoodItemModel> selectableFoodItemModels = new List<SelectableFoodItemModel>();
                string moreOptionsTitle = null;
                if (Storage.GetPeriodNote(_date, _period) == null)
                {
                    moreOptionsTitle = AppResources.Note;
                    selectableFoodItemModels.Add(new SelectableFoodItemAddNoteModel());
                }

                if (VisionDatabaseService.Supported)
                {
                    moreOptionsTitle = AppResources.MoreOptions2;
                    selectableFoodItemModels.Add(new SelectableFoodItemVisionModel());
                }

                if (moreOptionsTitle != null)
                {
                    groupedItems.Insert(0, new ListGroup(moreOptionsTitle, selectableFoodItemModels));
                }
            }
            else
            {
                List<SearchResult> commonFoodItems = Storage.GetCommonFoodItems(_period).ToList();

                RemoveExistingItems(commonFoodItems);

                groupedItems.Add(new ListGroup(AppResources.CommonItems, commonFoodItems.Select(i => new SelectableFoodItemModel(i, SelectableFoodItemModel.OperationType.Food))));
            }

            // The groups are assigned as one new list, so the view refreshes once.
            GroupedItems = groupedItems;

            // If text had been typed, this clears it and runs an empty search, which leaves search
            // mode and clears SearchItems.
            SearchText = "";
        }

        /// <summary>
        /// Order matters: the previous token is cancelled and the more-foods query stopped before a
        /// new token is made. The token passed to Task.Run only prevents a start that has not yet
        /// begun.
        /// </summary>
        void ExecuteSearchFoodsCommand(string searchString)
        {
            if (runningsearchtokensource != null)
            {
                runningsearchtokensource.Cancel();
            }
            MoreFoodService.Cancel();
            runningsearchtokensource = new CancellationTokenSource();
            CancellationToken token = runningsearchtokensource.Token;
            Task.Run(() =>
            {
                SearchFoodsTask(searchString, token);
            }, token);
        }

        /// <summary>
        /// Waits 250 ms before doing any work. Typing "a", "ap", "app" in quick succession cancels
        /// the first two during their delay, so only "app" is searched. Cancellation is checked
        /// again between steps and for each stored result.
        /// </summary>
        async void SearchFoodsTask(string searchString, CancellationToken token)
        {
            try
            {
                await Task.Delay(250);

                if (token.IsCancellationRequested)
                    return;

                Session.RecordTrace("Search.SearchFoods", $"Term: {searchString}");
                // Empty text leaves newSearchItems null, so the final step sets SearchItems to
                // null.
                IsSearchMode = !string.IsNullOrEmpty(searchString);

                List<SearchResult> searchResults = new List<SearchResult>();

                if (token.IsCancellationRequested)
                    return;

                List<SelectableFoodItemModel> newSearchItems = null;

                if (IsSearchMode)
                {
                    // The first row offers a new food named after the trimmed text plus a suffix;
                    // choosing it builds a FoodItem from the trimmed text.
                    string text = string.Format("{0} {1}", searchString.Trim(), AppResources.NewItemSuffix);
                    searchResults.Add(new SearchResult(text, SearchSource.System, null, null, QualityRating.none, 0.0f, () => { return new FoodItem(searchString.Trim()); }, null, true, true));
                    if (IsPeriodMode)
                    {
                        // A new-recipe row is offered only in meal mode and only when no stored
                        // recipe matches the text.
                        if (Storage.FindRecipe(searchString) == null)
                        {
                            text = string.Format("{0} {1}", searchString.Trim(), AppResources.NewRecipeSuffix);
                            searchResults.Add(new SearchResult(text, SearchSource.System, null, null, QualityRating.none, 0.0f, () => { return new Recipe(searchString.Trim()); }, null, true, true));
                        }
                    }

                    // These rows are marked NewItem. Positions in newSearchItems must match
                    // positions in searchResults, because later inserts use one index for both
                    // lists.
                    newSearchItems = new List<SelectableFoodItemModel>(searchResults.Select(i => new SelectableFoodItemModel(i, SelectableFoodItemModel.OperationType.NewItem)));

                    if (MoreFoodService.IsSupported)
                    {
                        // A placeholder result is added to searchResults only to keep it the same
                        // length as newSearchItems, which gets the more-options row.
                        var moreOptions1 = new SearchResult(AppResources.MoreOptions2, SearchSource.System, null, null, QualityRating.none, 0.0f, () => { return null; }, null, true, true);
                        searchResults.Add(moreOptions1);
                        newSearchItems.Add(new SelectableFoodItemMoreOptionsModel());
                    }

                    // Holds lowercased texts to skip: items already in the meal or recipe, plus
                    // each result as it is inserted, so a text appears only once.
                    var ignoreText = new HashSet<string>();
                    if (IsPeriodMode)
                    {
                        foreach (Entry entry in Storage.GetPeriodEntries(_date, _period))
                        {
                            ignoreText.Add(entry.Text.ToLower());
                        }
                    }
                    else
                    {
                        foreach (Entry entry in _ingredients)
                        {
                            ignoreText.Add(entry.Text.ToLower());
                        }
                    }

                    SearchTerms terms = Storage.GetSearchTerms(searchString);
                    var comparer = new SearchResultComparer(terms);
                    var searchel = Storage.SearchFoodItems(terms);
                    foreach (var result in searchel)
                    {
                        if (token.IsCancellationRequested)
                        {
                            Session.RecordTrace("Search.Query.Cancelled");
                            return;
                        }
                        string lowerText = result.Text.ToLower();
                        if (!ignoreText.Contains(lowerText))
                        {
                            // A negative index means no row compares equal; its complement is the
                            // insert point, so -3 gives position 2. A result that compares equal
                            // to an existing row is skipped.
                            int insertIdx = searchResults.BinarySearch(result, comparer);
                            if (insertIdx < 0)
                            {
                                ignoreText.Add(lowerText);
                                insertIdx = ~insertIdx;
                                searchResults.Insert(insertIdx, result);
                                newSearchItems.Insert(insertIdx, new SelectableFoodItemModel(result, SelectableFoodItemModel.OperationType.Food));
                                // On reaching 20 rows a snapshot is shown, so the user sees
                                // results before the stored search finishes.
                                if (newSearchItems.Count == InitialSearchResultCount)
                                {
                                    if (token.IsCancellationRequested)
                                    {
                                        Session.RecordTrace("Search.Query.Cancelled");
                                        return;
                                    }
                                    Session.RecordTrace("Search.Query.Full");

                                    // Display early or update display
                                    if (newSearchItems == null)
                                    {
                                        SearchItems = null;
                                    }
                                    else
                                    {
                                        SearchItems = new ObservableCollection<SelectableFoodItemModel>(newSearchItems);
                                    }
                                }
                            }
                        }
                    }
                }

                // A search cancelled at this point publishes nothing and leaves the newer search
                // to update the view.
                if (token.IsCancellationRequested)
                {
                    Session.RecordTrace("Search.Query.Cancelled");
                    return;
                }
                else
                {
                    Session.RecordTrace("Search.Query.Done");
                }

                // The final publish replaces any early snapshot with the complete list.
                if (newSearchItems == null)
                {
                    SearchItems = null;
                }
                else
                {
                    SearchItems = new ObservableCollection<SelectableFoodItemModel>(newSearchItems);
                }
            }
            catch (Exception e)
            {
                // Any error is logged as a warning, and the rows already shown stay in place.
                Logger.Warning(e, "SearchFoodsTask");
            }
        }

        /// <summary>
        /// Called for each food returned by a more-foods query. Results for a query other than the
        /// current text are dropped. The insert runs on the main thread, before the first Food row;
        /// if there is none, it goes at the end. Earlier more-food rows are not Food rows, so later
        /// arrivals land after them and arrival order is kept.
        /// </summary>
        void AddMoreFood(string Query, MoreFoodItem morefooditem)
        {
            if (Query != lastSearchString)
                return ;

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    int idx = 0;
                    for (; idx < SearchItems.Count; idx++)
                    {
                        if (SearchItems[idx].Operation == SelectableFoodItemModel.OperationType.Food)
                        {
                            break;
                        }
                    }

                    SearchResult sr = new SearchResult(morefooditem.Name,
                        SearchSource.MoreFood,
                        morefooditem.Image,
                        null,
                        morefooditem.QualityRating,
                        0.0f,
                        () => { return MoreFoodService.MakeFoodItem(morefooditem); },
                        "0",
                        true,
                        false);

                    // Marked MoreOption. Its food item is built only when requested, through
                    // MakeFoodItem.
                    SelectableFoodItemModel item = new SelectableFoodItemModel(sr, SelectableFoodItemModel.OperationType.MoreOption);
                    SearchItems.Insert(idx, item);
                }
                catch (Exception excp)
                {
                    Logger.Warning(excp, "AddMoreFood");
                }
            });
        }

        /// <summary>
        /// Passed to QueryMoreFoods as the completion callback together with AddMoreFood, and
        /// returns early for an outdated query.
        /// </summary>
        void MoreFoodSearchCompleted(string Query, int page)
        {
            if (Query != lastSearchString)
                return;

        }

        /// <summary>
        /// Any running more-foods query is stopped first. Models that are not food rows are
        /// ignored. Checks run in order: note, more options, vision, payment lock, interstitial,
        /// then new versus existing item.
        /// </summary>
        async Task ExecuteItemSelectedCommand(SelectableItemModel model)
        {
            MoreFoodService.Cancel();

            if (!(model is SelectableFoodItemModel))
            {
                return;
            }

            SelectableFoodItemModel selectableItem = model as SelectableFoodItemModel;

            if (model is SelectableFoodItemAddNoteModel)
            {
                Session.RecordEvent("Search.ItemSelected", "Note", new Dictionary<string, string>() { { "Type", "Note" } });

                // The note popup starts empty. Dismissing it with no text does nothing; non-empty
                // text is stored as the period note, a change message is sent, and the page pops
                // with an empty string.
                EditorPopupPageModel pageModel = new EditorPopupPageModel(AppResources.Input_Notes)
                {
                    EditorText = ""
                };

                pageModel.DialogDismissed += (a, text) =>
                {
                    if (!string.IsNullOrEmpty(text))
                    {
                        Storage.SetPeriodNote(_date, _period, text);
                        PeriodMessage.SendContentsChanged(_date, _period, "Note_Added");

                        SafePopPageModel("");
                    }
                };
                CoreMethods.ShowPopup<EditorPopup>(this, pageModel);
                return;
            }

            // Every more-options button row is removed, using an array copy so the collection can
            // change during the loop. A query then starts for the current text and the model's
            // SetID, and its rows arrive through AddMoreFood.
            if (model is SelectableFoodItemMoreOptionsModel)
            {
                Session.RecordEvent("Search.ItemSelected", "More Options", new Dictionary<string, string>() { { "Type", "More Options" } });

                SelectableFoodItemMoreOptionsModel moreoptionsmodel = model as SelectableFoodItemMoreOptionsModel;
                foreach(var model1 in SearchItems.ToArray())
                {
                    if (model1.Operation == SelectableFoodItemModel.OperationType.MoreOptionButton)
                    {
                        SearchItems.Remove(model1);
                    }
                }
                LongActionCoordinator.QueryMoreFoods(this, lastSearchString , moreoptionsmodel.SetID, AddMoreFood, MoreFoodSearchCompleted);
                return;
            }


            if (model is SelectableFoodItemVisionModel)
            {
                Session.RecordEvent("Search.ItemSelected", "Vision", new Dictionary<string, string>() { { "Type", "Vision" } });

                // With the vision database present, the vision page opens only after camera
                // permissions are granted. Otherwise the user sees a notice, then a download
                // prompt; after a download the same permission check runs before the page opens.
                if (VisionDatabaseService.IsDownloaded)
                {
                    if (await PictureService.RequestPermissions(true, RequestPermissionsFromSetting))
                    {
                        this.SafePushPageModel<VisionSearchPageModel>(new DatePeriod(_date, _period));
                    }
                }
                else
                {
                    await this.CoreMethods.DisplayAlert(AppResources.Alert_ExperimentalFeature, AppResources.Alert_ExperimentalFeatureMessage, AppResources.Ok);

                    bool DownloadDBNow = await this.CoreMethods.DisplayAlert(AppResources.Alert_DownloadVisionDatabaseTitle, AppResources.Alert_DownloadVisionDatabaseMessage, AppResources.Yes, AppResources.No);
                    Session.RecordMilestoneEvent("Search.DownloadDbNow", DownloadDBNow.ToString(), "");

                    if (DownloadDBNow)
                    {
                        await LongActionCoordinator.DownloadVisionDB(this, false, async () => {
                            if (await PictureService.RequestPermissions(true, RequestPermissionsFromSetting))
                            {
                                this.SafePushPageModel<VisionSearchPageModel>(new DatePeriod(_date, _period));
                            }
                        });
                    }
                }
                return;
            }

            // A locked row shows the payment popup. Food rows use the context "Search", and other
            // rows use "Search" plus the operation name. On unlock, the ad timer restarts, the row
            // is unlocked and the selection runs again without awaiting.
            if (selectableItem.IsLocked)
            {
                Session.RecordTrace("Search.ItemSelected", "Locked");

                if (selectableItem.Operation == SelectableFoodItemModel.OperationType.Food)
                {
                    PaymentPopup.ShowLockActionResponse(this, "Search", () =>
                    {
                        LastEntryInterstitial = DateTime.Now;
                        selectableItem.IsLocked = false;
                        ExecuteItemSelectedCommand(selectableItem);
                    });
                }
                else
                {
                    PaymentPopup.ShowLockActionResponse(this, "Search" + selectableItem.Operation, () =>
                    {
                        LastEntryInterstitial = DateTime.Now;
                        selectableItem.IsLocked = false;
                        ExecuteItemSelectedCommand(selectableItem);
                    });
                }
                return;
            }

            // An interstitial is shown only at level 2, and only when more than two hours have
            // passed since the last ad or unlock.
            if (AppStats.CurrentInterstitialLevel == 2
               && DateTime.Now > LastEntryInterstitial.AddHours(EntryInterstitialTimeoutHours))
            {
                Session.RecordTrace("Search.ItemSelected", "Show interstitial");
                InterstitialAdsService.Instance.ShowInterstitial(false);
                LastEntryInterstitial = DateTime.Now;
            }


            // A new recipe opens the recipe page flagged as new. A new food opens the food item
            // page with an unsaved Entry carrying this page's SpeechTag.
            if (selectableItem.IsNewItem)
            {
                FoodItem fooditem = selectableItem.GetFoodItem();

                if (fooditem is Recipe)
                {
                    Session.RecordEvent("Search.ItemSelected", "New Recipe", new Dictionary<string, string>() { { "Type", "Recipe" }, { "IsNew", "true" } });

                    this.SafePushPageModel<RecipePageModel>(new Tuple<Recipe, bool>(fooditem as Recipe, true));
                }
                else
                {
                    Session.RecordEvent("Search.ItemSelected", "New Food", new Dictionary<string, string>() { { "Type", "Food" }, { "IsNew", "true" } });

                    this.SafePushPageModel<FoodItemPageModel>(new TransportEntryModel(new Entry(_date, _period, fooditem) { SpeechTag = SpeechTag }, true, IsPeriodMode), true);
                }
            }
            else
            {
                if (selectableItem.GetFoodItem() is Recipe)
                {
                    Session.RecordEvent("Search.ItemSelected", "Existing Recipe", new Dictionary<string, string>() { { "Type", "Recipe" }, { "IsNew", "false" } });
                }
                else
                {
                    Session.RecordEvent("Search.ItemSelected", "Existing Food", new Dictionary<string, string>() { { "Type", "Food" }, { "IsNew", "false" } });
                }

                // The entry takes the selected row's picture and the SpeechTag last received in
                // ReverseInit.
                Entry entry = new Entry(_date, _period, selectableItem.GetFoodItem()) { Picture = selectableItem.Picture, SpeechTag = SpeechTag };
                // A meal entry is saved before the page closes and the change message is sent, so
                // listeners reloading on that message find it; an ingredient only goes back.
                if (IsPeriodMode)
                    await IOCContainer.Resolve<IMealRepository>().AddEntry(entry);
                SafePopPageModel(entry);
                PeriodMessage.SendContentsChanged(_date, _period, "New_Entry");
            }
        }
    }
}
