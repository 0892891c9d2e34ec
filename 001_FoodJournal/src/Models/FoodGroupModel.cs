/*
 * Groups food search results into titled, observable sections and wraps each search result as a
 * selectable, lockable list item. FoodGroup copies the given items into itself and keeps a title
 * that is upper-cased on iOS. FoodItemSearchModel reads its quality flag, new flag, image and lock
 * ID from a SearchResult once, when it is constructed. It keeps the result's Load delegate so the
 * FoodItem is built only when asked for, and it asks MonetizationService on each read whether it
 * is locked. FoodItemSearchSpecialModel builds such an item from a caption, image and lock ID
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Framework.Extensions;
using FoodJournal.Framework.Enums;
using FoodJournal.BL.Services;
using FoodJournal.BL.Pictures;
using FoodJournal.Framework.Interfaces;
using FoodJournal.BL.Monetization;
using Xamarin.Forms;

namespace FoodJournal.Models
{
	#region FoodGroup
	public class FoodGroup : ObservableCollection<SelectableItemModel>
	{
		public FoodGroup(string title, IEnumerable<SelectableItemModel> items)
		{
			// On iOS the title is stored upper-cased; a null title stays null because of the
			// null-conditional call.
			FoodGroupTitle = (Device.RuntimePlatform == Device.iOS)? title?.ToUpper() : title;

			if (items.HasAny ()) 
			{
				foreach (var s in items) 
				{
					Items.Add (s);
				}
			}
		}

		private string _FoodGroupTitle;
		public string FoodGroupTitle 
		{
			get {
				return _FoodGroupTitle;
			}
			private set 
			{
				// Ordinal comparison means a change in letter case alone still counts as a change
				// and raises the event.
				if (string.Equals(_FoodGroupTitle, value, StringComparison.Ordinal)) {
					return;
				}
				_FoodGroupTitle = value;
				OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("FoodGroupTitle"));
			}
		}
	}
	#endregion

	public class FoodItemSearchModel : SelectableItemModel, ILockable
	{
		public System.Func<FoodItem> GetItem;
		string Image;
		string LockID;

		public FoodItemSearchModel(SearchResult searchresult) : base (null, searchresult.Text, false)
		{
			IsHighQuality = searchresult.QualityRating.IsHighQualityRating ();
			GetItem = searchresult.Load;
			LockID = searchresult.LockID;
			IsNewItem = searchresult.IsNew;
			Image = searchresult.Image;
		}

		#region Lock
		public LockType LockType
		{
			get
			{
				return LockType.Food;			
			}
		}

		public string GetLockID()
		{
			return LockID;
		}

		public bool IsLocked
		{
			get
			{
				return MonetizationService.IsItemLocked (this);
			}
		}
		#endregion

		private bool _IsNewItem;
		public bool IsNewItem    
		{
			get
			{
				return _IsNewItem;
			}
			set
			{
				if (_IsNewItem == value)
					return;

				_IsNewItem = value;
				OnPropertyChanged("IsNewItem");
			}
		}

		private bool _IsHighQuality;
		public bool IsHighQuality    
		{
			get
			{
				return _IsHighQuality;
			}
			set
			{
				if (_IsHighQuality == value)
					return;

				_IsHighQuality = value;
				OnPropertyChanged("IsHighQuality");
			}
		}

		public FoodItem GetFoodItem ()
		{
			// If the loader returns null, a new FoodItem named after the caption is returned
			// instead.
			return GetItem ()?? new FoodItem (Caption);
		}

		public ImageSource Thumbnail
		{
			get 
			{
				// Not cached: each read asks PictureService again.
				return PictureService.GetItemThumbnail (Image, Caption);
			}
		}
	}

	public class FoodItemSearchSpecialModel : FoodItemSearchModel
	{
		public FoodItemSearchSpecialModel(string Caption, string Image, string LockID) : base(new SearchResult(Caption, Image, QualityRating.none, null, LockID, false, false))
		{
		}
	}
}
