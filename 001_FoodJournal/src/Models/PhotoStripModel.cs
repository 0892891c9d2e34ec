/*
 * Bindable strip of photo buttons with a caption and one shared tap command. Every setter skips
 * unchanged values before it notifies.
 */
using System;
using System.Windows.Input;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework;
using FoodJournal.Messages;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels;
using FreshMvvm;

namespace FoodJournal.Models
{
    public class PhotoStripModel : BaseModel
    {
		private string _Caption;
		private ObservableList<PhotoButtonModel> _Photos;
		private ICommand _PhotoTappedCommand;

		public string Caption
		{
			get => _Caption;
			set {
                if (String.Equals(_Caption, value, StringComparison.Ordinal))
                    return;
				_Caption = value;
				OnPropertyChanged(nameof(Caption));
			}
		}
		/// <summary>
		/// A null list gives null &gt; 0, which is false, so HasPhotos is false for both a null and
		/// an empty list.
		/// </summary>
		public bool HasPhotos => Photos?.Count > 0;
		public ObservableList<PhotoButtonModel> Photos {
			get => _Photos;
			set {
                if (Equals(_Photos, value)) return;
				_Photos = value;
				// HasPhotos is raised only here, when the list instance is replaced; adding to the
				// same list does not refresh it from this class.
				OnPropertyChanged(nameof(HasPhotos));
				OnPropertyChanged(nameof(Photos));
			}
		}
        public ICommand PhotoTappedCommand {
			get => _PhotoTappedCommand;
			set {
                if (Equals(_PhotoTappedCommand, value)) return;
				_PhotoTappedCommand = value;
				OnPropertyChanged(nameof(PhotoTappedCommand));
			}
		}

        public PhotoStripModel(string Caption, ObservableList<PhotoButtonModel> Photos, ICommand PhotoTappedCommand)
        {
            this.Caption = Caption;
            this.Photos = Photos;
            this.PhotoTappedCommand = PhotoTappedCommand;
        }
    }
}
