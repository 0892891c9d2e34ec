/*
 * Requests platform notifications, schedules reminders by id and first time, and cancels every
 * reminder.
 */
using System;

using FoodJournal.Framework.Logging;

namespace FoodJournal.Framework.Interfaces
{
	public interface INotificationService
	{
		void RequestPlatformNotifications();
		void AddReminder(DateTime firstTime, int id, string title, string message);
		void CancelAll();
	}
}
