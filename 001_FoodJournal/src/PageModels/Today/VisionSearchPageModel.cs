/*
 * Runs a live camera food search. While enabled, a once-a-second loop bumps RequestNr, and each
 * bump re-announces ReportFrameCommand so that frames can come back through ProcessFrame. Each
 * frame goes to VisionDatabase.Predict, whose callback turns named predictions into rows, drops
 * foods already logged for the same date and period, may add a speech row at the top, and then
 * fills or merges SearchResults. Choosing a row either starts one-shot speech recognition and pops
 * the page with the spoken text, or builds an Entry for the food and opens it, with a payment
 * popup first when the row is locked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using System.Windows.Input;
using FreshMvvm;
using FoodJournal.Pages;
using FoodJournal.Models;
using FoodJournal.PageModels.Base;
using FoodJournal.MvvmHelpers;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Enums;
using FoodJournal.BL.Pictures;
using FoodJournal.Helpers;
using FoodJournal.Resources;
using FoodJournal.Services;
using System.Threading.Tasks;
using FoodJournal.Database.Vision;
using FoodJournal.Database;
using static FoodJournal.Resources.AppResources;
using FoodJournal.BL;
using Plugin.Messaging;
using Plugin.Share;
using Plugin.Share.Abstractions;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Performance;
using Entry = FoodJournal.Framework.Models.Entry;

namespace FoodJournal.PageModels.Today
{
    public class VisionSearchPageModel : BasePageModel
    {
        /// <summary>
        /// Meal date and period set by Init; they scope RemoveExistingItems and the Entry built on
        /// selection, and keep their default values if Init gets no DatePeriod.
        /// </summary>
        public Period _period;
        public DateTime _date;
        /// <summary>
        /// One speech service per page model, used to check device support on appearing and to
        /// request permission and recognise one phrase when the speech row is chosen.
        /// </summary>
        private readonly SpeechService speechService = new SpeechService();        
        public string PageTitle => "";
        private bool _foodAvailable;
        /// <summary>
        /// Recomputed after each fill or merge from whether SearchResults has any row, and the
        /// speech row counts as a row.
        /// </summary>
        public bool HasSearchResults
        {
            get => _foodAvailable;
            set
            {
                if (_foodAvailable == value) { return; }
                _foodAvailable = value;
                RaisePropertyChanged(nameof(HasSearchResults));
            }
        }

        private ObservableCollection<SelectableFoodItemModel> _searchResults;

        public ObservableCollection<SelectableFoodItemModel> SearchResults
        {
            get => _searchResults;
            set
            {
                if (Equals(_searchResults, value)) { return; }
                _searchResults = value;
                RaisePropertyChanged(nameof(SearchResults));
            }
        }

        /// <summary>
        /// A new SafeCommand is built on each read; the handler ignores anything that is not a
        /// SelectableFoodItemModel.
        /// </summary>
        public ICommand SearchItemSelectedCommand => new SafeCommand<SelectableFoodItemModel>(item => ExecuteItemSelectedCommand(item));

        readonly DateTime LastEntryInterstitial = System.DateTime.MinValue;

        int _Request = 0;
        /// <summary>
        /// Tick counter that Run increments once a second; apart from trace logs, its only effect
        /// is to raise the change notifications below.
        /// </summary>
        public int RequestNr
        {
            get => _Request;
            set
            {
                if (_Request == value) { return; }
                _Request = value;
                // Announcing ReportFrameCommand as changed makes bindings read it again, and each
                // read returns a new Command bound to ProcessFrame, so bound views get a fresh
                // command on every tick.
                RaisePropertyChanged(nameof(ReportFrameCommand));
                RaisePropertyChanged(nameof(RequestNr));
            }
        }

        public ICommand ReportFrameCommand => new Command<byte[]>(ProcessFrame);

        private bool _microphoneVisible;
        public bool MicrophoneVisible
        {
            get => _microphoneVisible;
            set
            {
                if (_microphoneVisible == value) { return; }
                _microphoneVisible = value;
                RaisePropertyChanged(nameof(MicrophoneVisible));
            }
        }

        private bool _ShowAlert_VisionNotDetecting;
        /// <summary>
        /// Set from UseVisionAlert when the speech row appears, so it is only raised on the first
        /// vision search, and cleared once the speech row is chosen.
        /// </summary>
        public bool ShowAlert_VisionNotDetecting
        {
            get => _ShowAlert_VisionNotDetecting;
            set
            {
                if (_ShowAlert_VisionNotDetecting == value) { return; }
                _ShowAlert_VisionNotDetecting = value;
                RaisePropertyChanged(nameof(ShowAlert_VisionNotDetecting));
            }
        }

        public override void Init(object initData)
        {
            Session.RecordTrace("VisionSearch.Init");
            // Only a DatePeriod argument is used; any other value leaves _date and _period
            // unchanged.
            if (initData is DatePeriod p)
            {
                _date = p.Date;
                _period = p.Period;
            }

        }

        /// <summary>
        /// Triggered when returning from child page model
        /// </summary>
        /// <param name="returnedData">Returned data</param>
        public override void ReverseInit(object returnedData)
        {
            // Coming back from a child page also closes this page, passing the child's returned
            // data on to the page below.
            SafePopPageModel(returnedData, animate: true);
        }

        /// <summary>
        /// startTimer marks when the page appeared; saveTimer is the earliest time the next frame
        /// may be saved as a photo.
        /// </summary>
        DateTime startTimer, saveTimer;
        /// <summary>
        /// Delay before the speech row is offered: 5000 ms on the first vision search, 2000 ms on
        /// later ones.
        /// </summary>
        const int SpeechAvailableFirstMS = 5000, SpeechAvailableNextMS = 2000;
        DateTime speechAvailableAfter;
        /// <summary>
        /// UseVisionAlert is true only when no vision search had been counted before this
        /// appearance; IsListening is passed to every new speech row so it can show that
        /// recognition is running.
        /// </summary>
        bool UseVisionAlert;
        bool IsListening;

        /// <summary>
        /// Triggered after the view appears
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        protected override void ViewIsAppearing(object sender, System.EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            Session.RecordEvent("VisionSearch.Appearing");
            // The setter starts the Run loop, but only on a change from false to true.
            IsEnabled = true;
            startTimer = DateTime.Now;
            // Read before the counter is incremented below, so a first visit sees 0 and gets the
            // longer speech delay.
            UseVisionAlert = AppStats.VisionSearchCount == 0;
            speechAvailableAfter = DateTime.Now.AddMilliseconds(UseVisionAlert ? SpeechAvailableFirstMS : SpeechAvailableNextMS);
            // The first photo may be saved 2 s after the page appears.
            saveTimer = startTimer.AddMilliseconds(2000);
            if (!speechService.DeviceSupportsSpeech)
            {
                Session.RecordEvent("SpeechNotSupported");
                // MaxValue keeps the time check in ProcessFrame false, so no speech row is added
                // on devices without speech.
                speechAvailableAfter = DateTime.MaxValue;
            }

            AppStats.VisionSearchCount++;
            Storage.SaveAppStats();
        }

        bool hasitemselected = false;
        byte[] lastframe;
        protected override void ViewIsDisappearing(object sender, System.EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            VisionDatabase.Instance.Clear();            
            // If the user leaves without choosing a food, the last frame is kept as an unlabelled
            // vision photo and the search is logged as cancelled.
            if (!hasitemselected && lastframe != null)
            {
                PictureService.SavePhotoWithoutResize("unknown", PhotoClass.Vision, lastframe);
                Session.RecordMilestoneEvent("VisionSearch.Cancelled", "", "");
            }
            // Cleared so that a later disappearance cannot save this frame again.
            lastframe = null;
        }

        /// <summary>
        /// Removes, in place, each result whose text matches an entry already logged for _date and
        /// _period, comparing with the current culture and ignoring case; for example an entry
        /// "Apple" removes a result "apple".
        /// </summary>
        private void RemoveExistingItems(List<SearchResult> list)
        {
            foreach (var entry in Storage.GetPeriodEntries(_date, _period))
            {
                list.RemoveAll(i => string.Equals(i.Text, entry.Text, StringComparison.CurrentCultureIgnoreCase));
            }
        }

        bool isenabled;
        public bool IsEnabled
        {
            get => isenabled;
            set
            {
                if (isenabled == value) { return; }
                isenabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
                if (value)
                {
                    _ = Run();
                }
            }
        }

        /// <summary>
        /// The task is started without being awaited and loops while isenabled stays true,
        /// incrementing RequestNr about once per second.
        /// </summary>
        private async Task Run()
        {
            while (isenabled)
            {
                RequestNr++;
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Handles one camera frame: it keeps the frame as lastframe for later saving, then asks
        /// VisionDatabase for predictions, and all remaining work happens in the callback.
        /// </summary>
        void ProcessFrame(byte[] frame)
        {
            lastframe = frame;
            Logger.Trace($"{RequestNr} ProcessFrame");
            VisionDatabase vdb = VisionDatabase.Instance;
            vdb.Predict(frame, (IEnumerable<VisionRecord> prediction) =>
            {
                // A copy of RequestNr at callback time, used only in the closing trace.
                int request = RequestNr;
                List<VisionRecord> list = prediction.ToList();
                List<SearchResult> searchResults = new List<SearchResult>();
                foreach (VisionRecord result in list)
                {
                    // Predictions without a name are skipped; each one kept becomes a
                    // machine-learning result with the record's image and rating, a lock ID from
                    // DataRepository, and a deferred lookup that turns the record into a food item
                    // only when called.
                    if (!string.IsNullOrEmpty(result.Name))
                    {
                        searchResults.Add(new SearchResult(
                                    result.Name,
                                    SearchSource.MachineLearning,
                                    result.Image,
                                    null,
                                    result.Rating,
                                    0,
                                    () => vdb.ItemFromVisionRecord(result),
                                    DataRepository.GetLockID(result.Name, result.LockID),
                                    true));
                    }
                }

                // Filtering happens before the speech row is inserted, so that row is never
                // matched against logged entries.
                RemoveExistingItems(searchResults);
                List<SelectableFoodItemModel> searchItems;
                searchItems = searchResults.Select(searchresult => new SelectableFoodItemModel(searchresult, SelectableFoodItemModel.OperationType.Food)).ToList();
                // Once the delay set on appearing has passed, every result list starts with a
                // speech row, and on the first vision search this also raises the not-detecting
                // alert.
                if (DateTime.Now > speechAvailableAfter)
                {
                    // Add Speak extry line
                    searchItems.Insert(0, new SelectableFoodItemSpeechModel(IsListening));
                    ShowAlert_VisionNotDetecting = UseVisionAlert;
                }

                // Save input for Improving Algorithm
                if (DateTime.Now > saveTimer)
                {
                    // Saves at most one frame per 5 s after the first 2 s; if the page appears at
                    // 0 s and frames keep arriving, frames are saved at about 2 s, 7 s and 12 s.
                    PictureService.SavePhotoWithoutResize("unknown", PhotoClass.Vision, frame);
                    saveTimer = DateTime.Now.AddSeconds(5);
                }

                // First fill
                if (SearchResults == null || Device.RuntimePlatform == Device.iOS)
                {
                    // Elapsed time is rounded to the nearest 500 ms: 1730 ms gives 1730/500 =
                    // 3.46, rounded to 3 and logged as "1500"; Math.Round sends halves to the even
                    // number, so 1250 ms gives 2.5, then 2, and "1000".
                    Session.RecordEvent("VisionSearch.FirstResults", null, new Dictionary<string, string> { { "MS", (Math.Round(DateTime.Now.Subtract(startTimer).TotalMilliseconds / 500) * 500).ToString("0") }, { "Count", searchResults.Count.ToString() } });
                    // On iOS every callback replaces the whole collection; on other platforms this
                    // happens only the first time, and later results are merged below.
                    SearchResults = new ObservableCollection<SelectableFoodItemModel>(searchItems);
                    HasSearchResults = SearchResults?.Any() == true;
                }
                else
                {
                    // The merge edits the bound collection, so it runs on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            Session.RecordTrace("VisionSearch.MoreResults", $"MS={DateTime.Now.Subtract(startTimer).TotalMilliseconds.ToString()},Count={searchResults.Count.ToString()}");
                            // Rows are compared by position and replaced only when caption or
                            // image differ, so unchanged rows stay put; shown [A, B, C] with new
                            // [A, D] keeps A, replaces B with D, and the trim below then removes
                            // C.
                            for (int i = 0; i < searchItems.Count; i++)
                            {
                                var si = searchItems[i];

                                if (SearchResults.Count > i)
                                {
                                    SelectableFoodItemModel rs = SearchResults[i];
                                    if (rs.Caption != si.Caption || rs.Image != si.Image)
                                    {
                                        SearchResults.RemoveAt(i);
                                        SearchResults.Insert(i, si);
                                    }
                                }
                                else
                                {
                                    SearchResults.Add(si);
                                }
                            }

                            while (SearchResults.Count > searchItems.Count) { SearchResults.RemoveAt(searchItems.Count); }
                            HasSearchResults = SearchResults?.Any() == true;
                        }
                        catch (Exception e)
                        {
                            // A failure during the merge is logged, and the list stays as it was
                            // at that point.
                            Logger.Warning(e, "ProcessFrame");
                        }
                    });
                }

                Logger.Trace($"{request} Returning Search Results");
                return;
            });
        }

        async Task ExecuteItemSelectedCommand(SelectableItemModel model)
        {
            // The speech row is also a SelectableFoodItemModel, since it is put into the same
            // list, so it passes this check and is handled first below.
            if (!(model is SelectableFoodItemModel)) { return; }
            var selectedItemModel = model as SelectableFoodItemModel;

            // Speech
            if (model is SelectableFoodItemSpeechModel)
            {
                UseVisionAlert = false;
                // The microphone indicator is shown only on iOS.
                MicrophoneVisible = Device.RuntimePlatform == Device.iOS;
                ShowAlert_VisionNotDetecting = false;
                Session.RecordEvent("VisionSearch.ItemSelected", "Speech", new Dictionary<string, string> { { "Type", "StartSpeech" } });
                // If permission is refused, the method returns, and only the alert and flag
                // changes above remain.
                var permission = await speechService.RequestSpeechPermissions();
                if (permission)
                {
                    IsListening = true;
                    selectedItemModel.Caption = SearchResult_Listening;
                    bool resultProcessed = false;
                    // The frame at the moment listening starts is captured, so later frames cannot
                    // replace the picture that is saved with the spoken text.
                    var capturedimage = lastframe;
                    speechService.RecognizeOne((string result) =>
                    {
                        // Only the first callback acts, even if the recogniser reports more than
                        // once.
                        if (!resultProcessed)
                        {
                            resultProcessed = true;
                            MicrophoneVisible = false;
                            IsListening = false;
                            Session.RecordEvent("VisionSearch.SpeechEntered", "Speech", new Dictionary<string, string> { { "NotNull", (result != null).ToString() }, { "Text", result ?? "unknown" } });
                            // The captured frame is saved under the spoken text, or under
                            // "unknown" when nothing was recognised; only a non-null result closes
                            // the page and returns the text.
                            PictureService.SavePhotoWithoutResize(result ?? "unknown", PhotoClass.Speech, capturedimage);
                            if (result != null)
                            {
                                SafePopPageModel(result, animate: true);
                            }
                        }
                    });
                }
                return;
            }

            FoodItem item = selectedItemModel.GetFoodItem();
            // A null item ends the selection, with nothing recorded or saved.
            if (item == null)
            {
                return;
            }

            // Marks the search as completed so that disappearing does not save the frame as
            // unknown, even when the item turns out to be locked.
            hasitemselected = true;
            Entry newEntry = new Entry(_date, _period, item);
            if (lastframe != null)
            {
                // The current frame is stored as a vision photo labelled with the entry's text.
                PictureService.SavePhotoWithoutResize(newEntry.Text, PhotoClass.Vision, lastframe);
            }
            Session.RecordEvent("VisionSearch.ItemSelected", "New Entry", new Dictionary<string, string> { { "Type", "Food" }, { "IsLocked", selectedItemModel.IsLocked.ToString() } });

            // Task: Lockable Basic Items
            if (selectedItemModel.IsLocked)
            {
                Session.RecordEvent("VisionSearch.ItemSelected", "Locked");
                // The popup is keyed "VisionSearch" for food rows and "VisionSearch" plus the
                // operation name for other rows; its callback unlocks the row and runs this
                // selection again, which then reaches the push below.
                if (selectedItemModel.Operation == SelectableFoodItemModel.OperationType.Food)
                {
                    PaymentPopup.ShowLockActionResponse(this, "VisionSearch", () =>
                    {
                        selectedItemModel.IsLocked = false;
                        ExecuteItemSelectedCommand(selectedItemModel);
                    });
                }
                else
                {
                    PaymentPopup.ShowLockActionResponse(this, $"VisionSearch{selectedItemModel.Operation}", () =>
                    {
                        selectedItemModel.IsLocked = false;
                        ExecuteItemSelectedCommand(selectedItemModel);
                    });
                }

                // A locked row opens nothing here; only the popup's unlock callback can carry the
                // selection further.
                return;
            }
            // Opens the new, unsaved meal entry in edit mode; Done there adds it to the meal.
            SafePushPageModel<FoodItemPageModel>(new TransportEntryModel(newEntry, true, true), animate: true);
        }
    }
}
