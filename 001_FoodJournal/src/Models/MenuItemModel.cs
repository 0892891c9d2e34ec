/*
 * Bindable entry for a menu list: each setter skips unchanged values and raises a notice only for
 * its own property, so a view sees one event per real change. Strings are compared ordinally, so
 * an edit that only changes case still counts as a change. The two Type fields are plain public
 * fields and raise no notice when reassigned.
 */
using System;
using System.Windows.Input;

namespace FoodJournal.Models
{
    public class MenuItemModel : BaseModel
    {
		private string _Caption;
		private string _FontIcon;
		private string _IconSource;
		private string _UnselectedIconSource;
		private bool _IsSelected;
		private bool _IsBottomPlacedIn;
		/// <summary>
		/// Public fields rather than properties: assigning them after binding raises no change
		/// notice, so set them before the item is bound.
		/// </summary>
		public Type PageModelType;
		public Type MasterPageType;
		private ICommand _Command;

        #region === Properties ===

        public string Caption
		{
			get => _Caption;
			set
            {
                // Ordinal String.Equals treats two nulls as equal, so clearing an already-null
                // caption raises nothing.
                if (String.Equals(_Caption, value, StringComparison.Ordinal)) return;
                _Caption = value;
                OnPropertyChanged(nameof(Caption));
            }
		}
		public string FontIcon
		{
			get => _FontIcon;
			set {
                if (String.Equals(_FontIcon, value, StringComparison.Ordinal)) return;
                _FontIcon = value;
                OnPropertyChanged(nameof(FontIcon));
            }
		}
		public string IconSource
		{
			get => _IconSource;
			set
            {
                if (String.Equals(_IconSource, value, StringComparison.Ordinal)) return;
                _IconSource = value;
                OnPropertyChanged(nameof(IconSource));
            }
		}
		public string UnselectedIconSource
		{
			get => _UnselectedIconSource;
			set
            {
                if (String.Equals(_UnselectedIconSource, value, StringComparison.Ordinal)) return;
                _UnselectedIconSource = value;
                OnPropertyChanged(nameof(UnselectedIconSource));
            }
		}
		public bool IsSelected
		{
			get => _IsSelected;
			set
            {
                if (_IsSelected == value) return;
                _IsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
		}
        public bool IsBottomPlacedIn
        {
            get => _IsBottomPlacedIn;
            set
            {
                if (_IsBottomPlacedIn == value) return;
                _IsBottomPlacedIn = value;
                OnPropertyChanged(nameof(IsBottomPlacedIn));
            }
        }
		public ICommand Command
		{
			get => _Command;
			set
            {
                // object.Equals defers to the command type's own Equals; with default reference
                // equality, each new command instance notifies.
                if (Equals(_Command, value)) return;
                _Command = value;
                OnPropertyChanged(nameof(Command));
            }
		}

        #endregion
    }
}
