using FoodJournal.BL;
using FoodJournal.Controls;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.PageModels;
using FoodJournal.Resources;
using Plugin.Messaging;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using FreshMvvm;
using FoodJournal.PageModels.Base;
using FoodJournal.Extensions;

namespace FoodJournal.Helpers
{
	/// <summary>
	/// Utility functions which turn around and call into physical phone functions, like
	/// email, phone, etc.
	/// </summary>
	public class PhoneActions : BLService
	{
		/// <summary>
		/// Sends the email.   We need to deal with the following cases:
		/// 1) Email program installed and configured  -> open up a draft program, it's fine
		/// 2) No email program installed (iOS) - RDIcule - just has a button that says "send email" on about->what's new
		/// 3) Email not configured (Android) - RDIcule.  It should ask me which email program to use always - but defaults
		///     to the last one configured.  Person has no options to set it up until Default is set to no email.
		/// </summary>
		public static void SendEmail(string Source, BasePageModel pagemodel, string subject = null)
		{
			try
			{
				string[] m_recipient = { "feedback@journal-app.example" };

				if (subject == null)
					subject = AppResources.FeedbackSubject;

				try
				{
					var platform = IOCContainer.Resolve<IPlatform>();
					// Tags the subject with the platform id and the first six characters of the
					// instance id. Any failure there appends "(*)" instead, so the mail is still
					// offered.
					subject += " (" + platform.EmailIdentifier + "-" + AppStats.AppInstanceID.ToString().Substring(0, 6) + ")";
				}
				catch
				{
					subject += "(*)";
				}

				var isSupported = CrossMessaging.IsSupported;
				var canSend = isSupported && CrossMessaging.Current.EmailMessenger.CanSendEmail;

				if (isSupported == false)
				{
					// When messaging is unsupported, canSend is false, so only the milestone is
					// recorded and no mail is opened.
					subject += " (not supported)";
				}
				else if (canSend == false)
				{
					// When mail can't be sent, feedback is collected in a popup. Its text is
					// recorded as a milestone, and thanks are shown only when the text isn't
					// empty.
					EditorPopupPageModel popup = new EditorPopupPageModel(AppResources.feedback_ImproveWhat,
						AppResources.feedback_PleaseDescribe);
					popup.DialogDismissed += (a, text) =>
					{
						Session.RecordMilestoneEvent("NoEmailFeedback", Source, text);
						if (!string.IsNullOrEmpty(text))
						{
							pagemodel.CoreMethods.DisplayAlert(null, AppResources.feedback_Thanks, AppResources.Ok);
						}
					};
					pagemodel.CoreMethods.ShowPopup<EditorPopup>(pagemodel, popup);
					return;
				}

				Session.RecordMilestoneEvent("PhoneActions", "E-mail:" + Source, subject);

				if (canSend)
					CrossMessaging.Current.EmailMessenger.SendEmail(m_recipient[0], subject, null);
			}
			catch (Exception ex)
			{
				Logger.Warning(ex, "SendEmail");
			}
		}

		public static void Share()
		{
			try
			{
				// Recorded before sharing, so it is logged even if sharing fails.
				Session.RecordMilestoneEvent("PhoneActions", ("Share"), "");
				var shareMsg = new ShareMessage()
				{
					Title = AppResources.AppTitle,
					Text = AppResources.ShareMessage,
					Url = "http://www.journal-app.example"
				};
				CrossShare.Current.Share(shareMsg);
			}
			catch (Exception ex)
			{
				Logger.Warning(ex, "Share");
			}
		}
	}
}
