/*
 * Supplies the navigation menu's two item lists and its header: app title, premium suffix, profile
 * picture and signed-in user. Refresh splits AppNavigation.AllMenuItems by placement, and each
 * command sends a NavigationMessage instead of navigating directly. Subscribe and Unsubscribe
 * register and remove a pair of handlers for profile-picture and login messages, which raise
 * change notifications for the computed header properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using FoodJournal.BL.Pictures;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Resources;
using Xamarin.Forms;

namespace FoodJournal.PageModels
{
	public class MenuPageModel : BasePageModel
	{
		#region variables
		ObservableCollection<MenuItemModel> topMenuItems;
		ObservableCollection<MenuItemModel> bottomMenuItems;

		#endregion

		#region properties

		public bool IsPremium
		{
			get
			{
				return AppStats.IsPremium;
			}
		}


		public bool ShowProfilePicture => PictureService.ShowProfilePicture;
		public bool HasProfilePicture => PictureService.HasProfilePicture;

		public ImageSource ProfilePicture => PictureService.GetProfileImage();

		/// <summary>
		/// Shows the logged-in email, or the "not signed in" text when the email is null or empty.
		/// </summary>
		public string SignedInUser => !string.IsNullOrEmpty(AppStats.LoggedInEmail) ? AppStats.LoggedInEmail : AppResources.SignIn_NotSignedIn;

		public string AppTitle => AppResources.AppTitle;

		/// <summary>
		/// Returns "" for non-premium users, so the title suffix stays empty rather than hidden.
		/// </summary>
		public string apptitle_premium
		{
			get
			{
				if (!IsPremium)
					return "";
				return AppResources.apptitle_premium;
			}
		}


		public ObservableCollection<MenuItemModel> TopMenuItems
		{
			get
			{
				return topMenuItems;
			}
			set
			{
				if (Equals(topMenuItems, value))
					return;
				topMenuItems = value;
				RaisePropertyChanged(nameof(TopMenuItems));
			}
		}

		public ObservableCollection<MenuItemModel> BottomMenuItems
		{
			get
			{
				return bottomMenuItems;
			}
			set
			{
				if (Equals(bottomMenuItems, value))
					return;
				bottomMenuItems = value;
				RaisePropertyChanged(nameof(BottomMenuItems));
			}
		}

		#endregion

		#region commands
		/// <summary>
		/// Tapping the header sends a menu-selection message for the settings entry, so it opens
		/// settings the same way a menu item would.
		/// </summary>
		public ICommand HeaderTappedCommand
		{
			get
			{
				return new SafeCommand(
						() =>
						{
							Session.RecordEvent("Menu.HeaderTapped");
							NavigationMessage.Send(NavigationMessage.Message.SelectMenuItem, AppNavigation.SettingsMenu);
						});
			}
		}
		public ICommand OpenDetailPageCommand
		{
			get
			{
				return new SafeCommand<MenuItemModel>(
						(item) =>
						{
							Session.RecordEvent("Menu.OpenDetail");
							NavigationMessage.Send(NavigationMessage.Message.SelectMenuItem, item);
						});
			}
		}

		#endregion


		#region ctor
		public MenuPageModel()
		{
			Refresh();
		}
		#endregion

		/// <summary>
		/// Each item goes into exactly one list, depending on IsBottomPlacedIn. Both lists are
		/// replaced by new collections, so setting them always raises a change.
		/// </summary>
		public void Refresh()
		{
			TopMenuItems = new ObservableCollection<MenuItemModel>(AppNavigation.AllMenuItems.Where(m => !m.IsBottomPlacedIn));
			BottomMenuItems = new ObservableCollection<MenuItemModel>(AppNavigation.AllMenuItems.Where(m => m.IsBottomPlacedIn));
		}

		#region base override
		protected override void Subscribe()
		{
			base.Subscribe();
			MessagingCenter.Subscribe<PictureService>(this, "ProfilePictureChanged", ProfilePictureChanged);

			DataMessage.Subscribe(this, DataMessage.Message.LoggedInUserChanged, LoggedInUserChanged);
		}

		/// <summary>
		/// Removes the same two handlers that Subscribe adds, so the page model receives no
		/// messages once it is unsubscribed.
		/// </summary>
		protected override void Unsubscribe()
		{
			base.Unsubscribe();
			MessagingCenter.Unsubscribe<PictureService>(this, "ProfilePictureChanged");
			DataMessage.Unsubscribe(this, DataMessage.Message.LoggedInUserChanged);
		}

		protected override void OnPremiumChanged(bool IsPremium)
		{
			base.OnPremiumChanged(IsPremium);
			RaisePropertyChanged(nameof(IsPremium));
			RaisePropertyChanged(nameof(apptitle_premium));
		}

		#endregion

		/// <summary>
		/// The picture properties are read from PictureService on each access, so raising their
		/// names is enough to update the header.
		/// </summary>
		void ProfilePictureChanged(PictureService PictureService)
		{
			Session.RecordTrace("Menu.ProfilePictureChanged");
            RaisePropertyChanged(nameof(ProfilePicture));
            RaisePropertyChanged(nameof(ShowProfilePicture));
            RaisePropertyChanged(nameof(HasProfilePicture));
		}

		void LoggedInUserChanged(DataMessage message)
		{
			Session.RecordTrace("Menu.LoggedInUserChanged");
			RaisePropertyChanged(nameof(SignedInUser));
		}
	}
}
