/*
 * Exposes the About screen's subscription status, store prices and support actions for binding.
 * Most status flags are computed from AppStats and StoreInfo on every read instead of being
 * stored, so OnPremiumChanged raises change notifications for them and calls BindPrices again.
 * BindPrices runs once at construction and after each premium change, and fills the backing fields
 * that the price labels and the iOS pricing terms read. Each command records an analytics event
 * before it shows a popup, sends an email, opens a survey or closes the page.
 */
using System;
using System.Linq;
using System.Windows.Input;
using FoodJournal.BL.Store;
using FoodJournal.Controls;
using FoodJournal.Extensions;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Helpers;
using FoodJournal.Interfaces;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Resources;
using Xamarin.Forms;

namespace FoodJournal.PageModels
{
	public class AboutPageModel : BasePageModel
	{
		#region variables


		bool showBuyNow;
		string subscriptionPrice;
		string subscriptionFrequency;
		string productPrice;
		string storeText_PricingTerms;
		string daysFree;

		#endregion

		#region properties

		/// <summary>
		/// True for a user who is not premium, and also for a premium user whose access has an
		/// expiry date but is not marked as paid, so that user is still offered the permanent
		/// purchase.
		/// </summary>
		public bool IsNotPaid
		{
			get
			{
				return !AppStats.IsPremium || (!AppStats.IsPaid && AppStats.SubscriptionExpiresUTC.HasValue);
			}
		}

		/// <summary>
		/// Offered only to a premium user with no expiry date whose last product is empty or does
		/// not contain "premium"; for example, LastProduct "premium_forever" hides the option.
		/// </summary>
		public bool CanManageSubscription
		{
			get
			{
				return AppStats.IsPremium && (string.IsNullOrEmpty(AppStats.LastProduct) || !AppStats.LastProduct.Contains("premium")) && !AppStats.SubscriptionExpiresUTC.HasValue;
			}
		}

		public bool ShowStatusMessage
		{
			get
			{
				return StatusMessage != null;
			}
		}

		/// <summary>
		/// Computed again on every read, so a binding only sees a change when OnPremiumChanged
		/// raises it.
		/// </summary>
		public string StatusMessage
		{
			get
			{
				return GetStatusMessage();
			}
		}

		public bool ShowBuyNow
		{
			get
			{
				return showBuyNow;
			}
			set
			{
				if (showBuyNow == value)
					return;
				showBuyNow = value;
				RaisePropertyChanged(nameof(ShowBuyNow));
			}
		}

		public string SubscriptionPrice
		{
			get
			{
				return subscriptionPrice;
			}
			set
			{
				if (string.Equals(subscriptionPrice, value, StringComparison.Ordinal))
					return; // Short-circuit wasted events when value doesn't change
				subscriptionPrice = value;
				RaisePropertyChanged(nameof(SubscriptionPrice));
			}
		}

		public string SubscriptionFrequency
		{
			get
			{
				return subscriptionFrequency;
			}
			set
			{
				if (string.Equals(subscriptionFrequency, value, StringComparison.Ordinal))
					return; // Short-circuit wasted events when value doesn't change
				subscriptionFrequency = value;
				RaisePropertyChanged(nameof(SubscriptionFrequency));
			}
		}

		public string ProductPrice
		{
			get
			{
				return productPrice;
			}
			set
			{
				if (string.Equals(productPrice, value, StringComparison.Ordinal))
					return; // Short-circuit wasted events when value doesn't change
				productPrice = value;
				RaisePropertyChanged(nameof(ProductPrice));
			}
		}

		/// <summary>
		/// Pricing terms are shown only on iOS and only to users who are not premium.
		/// </summary>
		public bool ShowPricing
		{
			get
			{
				return Device.RuntimePlatform == Device.iOS && !AppStats.IsPremium;
			}
		}

		public string StoreText_PricingTerms
		{
			get
			{
				return storeText_PricingTerms;
			}
			set
			{
				if (string.Equals(storeText_PricingTerms, value, StringComparison.Ordinal))
					return; // Short-circuit wasted events when value doesn't change
				storeText_PricingTerms = value;
				RaisePropertyChanged(nameof(StoreText_PricingTerms));
			}
		}

		public string DaysFree
		{
			get
			{
				return daysFree;
			}
			set
			{
				if (string.Equals(daysFree, value, StringComparison.Ordinal))
					return; // Short-circuit wasted events when value doesn't change
				daysFree = value;
				RaisePropertyChanged(nameof(DaysFree));
			}
		}

		static ISurveyService SurveyService => IOCContainer.Resolve<ISurveyService>();

		public bool ShowImproveTranslations
		{
			get
			{
				// Compares the lower-cased first two letters of the UI culture with the
				// comma-joined list. For example, "it-IT" gives "it", which is not in the list, so
				// the option is shown; "de-DE" gives "de", so it is hidden. A null culture falls
				// back to "", which any string contains, so the option is hidden.
				return !"en,th,pl,ja,sv,fi,es,fr,ro,de,pt,ru,nl,hr,hu".Contains(AppStats.UICulture?.Substring(0, 2).ToLower() ?? "");
			}
		}

		/// <summary>
		/// Chooses among three outcomes: premium with no expiry gives the premium text, premium
		/// with an expiry gives the renewal date shown as a long local date, and non-premium with
		/// an expiry gives the expired text. Every other case returns null, which makes
		/// ShowStatusMessage false.
		/// </summary>
		string GetStatusMessage()
		{
			var appStats = AppStats;
			var IsPremium = appStats.IsPremium;
			var hasSubscriptionExpires = appStats.SubscriptionExpiresUTC.HasValue;
			if (IsPremium)
			{
				if (!hasSubscriptionExpires)
				{
					return AppResources.About_PremiumVersionText;
				}
				DateTime expires = appStats.SubscriptionExpiresUTC.Value.ConfirmUTCToLocalTime();
				string renewDateText = expires.ToLongDateString();
				string message = string.Format(AppResources.subscription_expires0, renewDateText);
				return message;
			}
			else
			{
				if (hasSubscriptionExpires)
				{
					return AppResources.subscription_expired;
				}
			}
			return null;
		}

		#endregion


		#region commands

		/// <summary>
		/// Every read of a command property creates a new SafeCommand, so the command holds no
		/// state between bindings.
		/// </summary>
		public ICommand SubscribeCommand
		{
			get
			{
				return new SafeCommand(() =>
				{
					Session.RecordEvent("About.Subscribe");
					PaymentPopup.ShowPaymentPopup(this, true, "About", false);
				});
			}
		}
		public ICommand BuyNowCommand
		{
			get
			{
				return new SafeCommand(() =>
				{
					Session.RecordEvent("About.BuyNow");
					PaymentPopup.BuyPermanent();
				});
			}
		}

		public ICommand ManageSubscriptionCommand
		{
			get
			{
				return new SafeCommand(() =>
				{
					Session.RecordEvent("About.ManageSubscription");
					StoreInfo.Instance.StartManageSubscription();
				});
			}
		}


		public ICommand SendEmailCommand
		{
			get
			{
				return new SafeCommand(() =>
				{
					Session.RecordEvent("About.SendEmail");
					PhoneActions.SendEmail("About", this, null);
				});
			}
		}

		public ICommand RateCommand
		{
			get
			{
				return new SafeCommand(ExecuteRateCommand);
			}
		}


		public ICommand ShareCommand
		{
			get
			{
				return new SafeCommand(() =>
				{
					Session.RecordEvent("About.Share");
					PhoneActions.Share();
				});
			}
		}

		public ICommand TermsCommand
		{
			get
			{
				return new SafeCommand(ExecuteTermsCommand);
			}
		}

		public ICommand PrivacyCommand
		{
			get
			{
				return new SafeCommand(ExecutePrivacyCommand);
			}
		}



		public ICommand OkCommand
		{
			get
			{
				return new SafeCommand(() =>
				{
					Session.RecordEvent("About.Ok");
					CoreMethods.ClosePopup();
				});
			}
		}

		public ICommand ImproveTranslationsCommand
		{
			get { return new SafeCommand(ExecuteImproveTranslationsCommand); }
		}
		#endregion

		#region ctor
		public AboutPageModel()
		{
			BindPrices();
		}
		#endregion

		/// <summary>
		/// The three price fields are written only when the store has a permanent product. If it
		/// has none, the values already set are kept, because BindPrices also runs after
		/// construction. The subscription price is read for SingleProductID(0).
		/// </summary>
		public void BindPrices()
		{
			StoreInfo storeInfo = StoreInfo.Instance;

			ShowBuyNow = IsNotPaid && storeInfo.HasProductPermanent;
			if (storeInfo.HasProductPermanent)
			{
				var subscriptionProductId = storeInfo.SingleProductID(0);
				var subscriptionPrice = storeInfo.ProductLocalPrice(subscriptionProductId);
				SubscriptionPrice = subscriptionPrice;
				SubscriptionFrequency = PaidFoodItemPopupPageModel.ProductTitle(storeInfo.Product1Class, "").Trim();
				ProductPrice = storeInfo.ProductLocalPrice(storeInfo.ProductPermanent);
			}

			if (ShowPricing)
			{
				StoreText_PricingTerms = GetIOSPricingTerms(storeInfo);
			}
		}


		/// <summary>
		/// These properties have no backing fields, so a premium change must be raised for them by
		/// hand before the prices are bound again.
		/// </summary>
		protected override void OnPremiumChanged(bool IsPremium)
		{
			base.OnPremiumChanged(IsPremium);
			RaisePropertyChanged(nameof(IsNotPaid));
			RaisePropertyChanged(nameof(CanManageSubscription));
			RaisePropertyChanged(nameof(ShowStatusMessage));
			RaisePropertyChanged(nameof(StatusMessage));
			RaisePropertyChanged(nameof(ShowPricing));

			BindPrices();
		}

		/// <summary>
		/// Builds the pricing text from fixed resource paragraphs around a bulleted list of
		/// products. The permanent product comes first if it exists, followed by the subscription
		/// line. With DaysFree 7, that line combines the formatted free-trial text with the
		/// subscription title, and DaysFree is set as a side effect.
		/// </summary>
		string GetIOSPricingTerms(StoreInfo store)
		{
			if (!ShowPricing)
				return null;

			var PricingTermsB = store.HasProductPermanent ? AppResources.StoreText_PricingTermsB2 : AppResources.StoreText_PricingTermsB1;
			var sublist = "";
			// If building a product line throws, the error is logged and the text is still
			// returned, holding only the bullets built before the failure.
			try
			{
				if (store.HasProductPermanent)
				{
					var product0Title = BuyNowPageModel.PermanentProductTitle(store.ProductLocalPrice(store.ProductPermanent));
					sublist += string.Format("* {0}\n", product0Title);
				}
				if (store.DaysFree > 0)
				{
					var daysFree = string.Format(AppResources.subscription_xdayfree, store.DaysFree);
					var subscriptionDesc = BuyNowPageModel.ProductTitle(store.Product1Class, store.ProductLocalPrice(store.Product1));
					var product1Title = string.Format(AppResources.subscription_firstxtheny, daysFree, subscriptionDesc);
					sublist += string.Format("* {0}\n", product1Title);
					DaysFree = daysFree;
				}
				else
				{
					var product1Title = BuyNowPageModel.ProductTitle(store.Product1Class, store.ProductLocalPrice(store.Product1));
					sublist += string.Format("* {0}\n", product1Title);
				}
			}
			catch (Exception ex)
			{
				Session.RecordMilestoneEvent("AboutPageModel", "MessageFailed", "");
				Logger.Warning(ex, "GetIOSPricingTerms");
			}

			var joined = string.Format("{0}\n", AppResources.StoreText_PricingTermsA)

				+ string.Format("{0}\n", PricingTermsB)

				+ "\n" + string.Format("{0}", sublist)
				+ "\n" + string.Format("{0}\n\n", AppResources.StoreText_PricingTermsC)
				+ string.Format("{0}\n\n", AppResources.StoreText_PricingTermsF)
				+ string.Format("{0}\n\n", AppResources.StoreText_PricingTermsD)
				+ string.Format("{0}\n", AppResources.StoreText_PricingTermsE)
				;
			return joined;
		}


		void ExecuteRateCommand()
		{
			Session.RecordEvent("About.Rate");

			SurveyService.ShowStandardSurvey(
				this
				, StandardSurvey.Rating
				, response =>
				{
					// The feedback response is recorded for every answer. The thank-you alert
					// appears only when the response's actions include Redirect, so a null
					// response or null actions skip it.
					new FoodJournal.BL.UserInteraction.FeedbackService().RecordResponse(FeedbackRequestType.Rate, response);
					if (response?.Actions?.Contains(SurveyAction.Redirect) == true)
					{
						this.CoreMethods.DisplayAlert(null, AppResources.feedback_Thanks, AppResources.Ok);
					}
				});

		}

		void ExecutePrivacyCommand()
		{
			Session.RecordMilestoneEvent("AboutAction", "Privacy", "");
			// A failure to open the privacy page is logged and not rethrown, so the command does
			// not fail.
			try
			{
				Device.OpenUri(new Uri("https://www.iubenda.com/privacy-policy/PRIVACY_POLICY_ID"));
			}
			catch (Exception ex)
			{
				Logger.Warning(ex, "ExecutePrivacyCommand");
			}
		}

		void ExecuteTermsCommand()
		{
			Session.RecordMilestoneEvent("AboutAction", "Terms", "");
			CoreMethods.ShowPopup<TermsPopup>(this, null);
		}
		void ExecuteImproveTranslationsCommand()
		{
			Session.RecordEvent("About.ImproveTranslations");

			PhoneActions.SendEmail("ImproveTranslations", this, "How can I help improve translations to my language?");
		}
	}
}
