/*
 * Bindable photo thumbnail: the image is fetched from the picture service at thumbnail size on
 * each read, keyed by the filename.
 */
using System;
using FoodJournal.BL.Pictures;
using FoodJournal.Framework.Enums;
using Xamarin.Forms;

namespace FoodJournal.Models
{
    public class PhotoButtonModel : BaseModel
    {
		private string _Filename;
		private bool _IsSelected;

		public string Filename {
			get => _Filename;
			set {
                if (String.Equals(_Filename, value, StringComparison.Ordinal))
                    return;
				_Filename = value;
				// Image derives from Filename, so its notice must go out whenever the filename
				// changes.
				OnPropertyChanged(nameof(Image));
				OnPropertyChanged(nameof(Filename));
			}
		}
		public ImageSource Image => PictureService.Picture(Filename, PhotoSize.Thumbnail);
		public bool IsSelected {
			get => _IsSelected;
			set {
                if (_IsSelected == value) return;
				_IsSelected = value;
				OnPropertyChanged(nameof(IsSelected));
			}
		}

        /// <summary>
        /// Assigning through the setters means construction raises the same notices as later edits.
        /// </summary>
        public PhotoButtonModel(string Filename, bool IsSelected)
        {
            this.Filename = Filename;
            this.IsSelected = IsSelected;
        }
    }
}
