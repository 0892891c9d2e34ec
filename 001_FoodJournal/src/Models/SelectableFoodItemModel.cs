/*
 * Turns a search result into a selectable list entry. The constructor copies the caption, the
 * lock, new and quality flags, both image strings and a deferred loader, and the operation type
 * records what kind of entry it is. The subclasses build fixed system entries for add note, more
 * options, vision and speech, each from a SearchSource.System result with resource text and its
 * own operation type.
 */
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.BL.Pictures;
using FoodJournal.Helpers;
using FoodJournal.MvvmHelpers;
using Xamarin.Forms;
using FoodJournal.Resources;
using FoodJournal.Framework.Enums;
using System.Linq;
using System;

namespace FoodJournal.Models
{
    public class SelectableFoodItemModel : SelectableItemModel
    {
		public SelectableFoodItemModel.OperationType Operation;
        /// <summary>
        /// Deferred loader taken from the search result; nothing is loaded until GetFoodItem runs.
        /// </summary>
        public System.Func<FoodItem> GetItem;
        public string Image;
        public readonly string Picture;
        private bool _IsLocked;
        private bool _IsNewItem;
        private bool _IsHighQuality;

        /// <summary>
        /// Operation defaults to Food; the system subclasses pass their own type.
        /// </summary>
        public SelectableFoodItemModel(SearchResult searchresult, SelectableFoodItemModel.OperationType Operation = SelectableFoodItemModel.OperationType.Food)
            : base(null, searchresult.Text, false)
        {
			this.Operation = Operation;
            IsHighQuality = searchresult.QualityRating.IsHighQualityRating();
            GetItem = searchresult.Load;
            // Example: a LockID of "k12" locks the item only if LockedIDs contains 'k'; a null or
            // empty LockID never locks.
            IsLocked = !string.IsNullOrEmpty(searchresult.LockID) && StaticSettings.LockedIDs.Contains(searchresult.LockID[0]);
            IsNewItem = searchresult.IsNew;
            Image = searchresult.Image;
            Picture = searchresult.Picture;
        }

        public bool IsLocked {
            get => _IsLocked;
            set {
                if (_IsLocked == value) return;
                _IsLocked = value;
                OnPropertyChanged(nameof(IsLocked));
            }
        }
        public bool IsNewItem {
            get => _IsNewItem;
            set {
                if (_IsNewItem == value) return;
                _IsNewItem = value;
                OnPropertyChanged(nameof(IsNewItem));
            }
        }
        public bool IsHighQuality {
            get => _IsHighQuality;
            set {
                if (_IsHighQuality == value) return;
                _IsHighQuality = value;
                OnPropertyChanged(nameof(IsHighQuality));
            }
        }
        /// <summary>
        /// When the loader returns null, a fresh FoodItem named after the caption stands in its
        /// place.
        /// </summary>
        public FoodItem GetFoodItem() => GetItem() ?? new FoodItem(Caption);
        /// <summary>
        /// Recomputed on every read from the Image and Picture strings; no change notice is raised
        /// for it.
        /// </summary>
        public ImageSource Thumbnail => PictureService.GetItemThumbnail(Image, Picture);

		#region === OperationType ===

		/// <summary>
		/// Kind of entry: ordinary search results default to Food, and the system entries below use
		/// Note, MoreOptionButton, Vision and Speech.
		/// </summary>
		public enum OperationType
		{
			Food,
			NewItem,
			Note,
            MoreOptionButton,
            MoreOption,
            Vision,
            Speech
		}
        #endregion
    }

    /// <summary>
    /// Fixed note entry built from a system search result; it stores nothing beyond its base.
    /// </summary>
    public class SelectableFoodItemAddNoteModel : SelectableFoodItemModel
    {
        public SelectableFoodItemAddNoteModel()
            : base(
                new SearchResult(AppResources.Add_Note,
                                 SearchSource.System,
                                 "note"),
                Operation: OperationType.Note)
        {}
    }

    public class SelectableFoodItemMoreOptionsModel : SelectableFoodItemModel
    {
        public int SetID;

        /// <summary>
        /// SetID defaults to 0 and is only stored here.
        /// </summary>
        public SelectableFoodItemMoreOptionsModel(int SetID = 0)
            : base(
                new SearchResult(AppResources.MoreOptions2,
                                 SearchSource.System,
                                 "moreoptions"),
                Operation: OperationType.MoreOptionButton)
        {
            this.SetID = SetID;
        }
    }

    public class SelectableFoodItemVisionModel : SelectableFoodItemModel
    {
        public int SetID;

        public SelectableFoodItemVisionModel(int SetID = 0)
            : base(
                new SearchResult(AppResources.SearchResult_Vision,
                                 SearchSource.System,
                                 "vision"),
                Operation: OperationType.Vision)
        {
            this.SetID = SetID;
        }
    }

    public class SelectableFoodItemSpeechModel : SelectableFoodItemModel
    {
        /// <summary>
        /// Listening picks which resource text the caption shows; the entry is otherwise fixed.
        /// </summary>
        public SelectableFoodItemSpeechModel(bool Listening)
            : base(
                new SearchResult(Listening ? AppResources.SearchResult_Listening : AppResources.SearchResult_Speech,
                                 SearchSource.System,
                                 "microphone"),
                Operation: OperationType.Speech)
        {}
    }
}
