/*
 * Schedules daily reminders as repeating AlarmManager broadcasts, each identified by its reminder
 * id. When an alarm fires, ReminderReceiver reads the id, title and message extras and posts a
 * notification that opens MainActivity. CancelAll finds alarms again by rebuilding their pending
 * intents with the same ids.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using FoodJournal.Framework.Interfaces;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(FoodJournal.Droid.Services.NotificationService))]
namespace FoodJournal.Droid.Services
{
    /// <summary>
    /// Daily reminders: one repeating alarm per reminder, which ReminderReceiver turns into a notification.
    /// </summary>
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// The application context works with no activity in front, as alarms and receivers
        /// require.
        /// </summary>
        static Context context => Android.App.Application.Context;

        static AlarmManager Alarms => (AlarmManager)context.GetSystemService(Context.AlarmService);

        /// <summary>
        /// From Android 13 the user must allow notifications; earlier versions need no request.
        /// </summary>
        public void RequestPlatformNotifications()
        {
            // Tiramisu is API 33; the request uses code 0.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                CrossCurrentActivity.Current.Activity.RequestPermissions(new[] { Manifest.Permission.PostNotifications }, 0);
        }

        public void AddReminder(DateTime firstTime, int id, string title, string message)
        {
            var intent = new Intent(context, typeof(ReminderReceiver));
            intent.PutExtra("id", id);
            intent.PutExtra("title", title);
            intent.PutExtra("message", message);
            // The reminder id is the request code, so each id gets its own alarm. Adding the same
            // id again replaces the earlier extras through UpdateCurrent.
            var pending = PendingIntent.GetBroadcast(context, id, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            // DateTimeOffset reads a Local or Unspecified time as local time. The alarm is inexact
            // and repeats daily, so delivery may drift, and RtcWakeup wakes the device.
            Alarms.SetInexactRepeating(AlarmType.RtcWakeup, new DateTimeOffset(firstTime).ToUnixTimeMilliseconds(), AlarmManager.IntervalDay, pending);
        }

        /// <summary>
        /// The reminders are numbered 0, 1, 2 and so on, so the first number with no alarm ends the list.
        /// </summary>
        public void CancelAll()
        {
            for (var id = 0; ; id++)
            {
                // NoCreate returns null instead of making a new intent, and extras play no part in
                // matching, so a bare intent finds the reminder's alarm.
                var pending = PendingIntent.GetBroadcast(context, id, new Intent(context, typeof(ReminderReceiver)), PendingIntentFlags.NoCreate | PendingIntentFlags.Immutable);
                if (pending == null)
                    break;
                Alarms.Cancel(pending);
                // Cancelling the PendingIntent too makes later NoCreate lookups for this id return
                // null.
                pending.Cancel();
            }
        }
    }

    /// <summary>
    /// Shows a reminder's notification; tapping it opens the app.
    /// </summary>
    [BroadcastReceiver(Exported = false)]
    public class ReminderReceiver : BroadcastReceiver
    {
        const string Channel = "reminders";

        public override void OnReceive(Context context, Intent intent)
        {
            var title = intent.GetStringExtra("title");
            var manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            // Channels are needed from Android 8. The channel is named with the current reminder's
            // title.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                manager.CreateNotificationChannel(new NotificationChannel(Channel, title, NotificationImportance.Default));

            var open = PendingIntent.GetActivity(context, 0, new Intent(context, typeof(MainActivity)), PendingIntentFlags.Immutable);
            var notification = new AndroidX.Core.App.NotificationCompat.Builder(context, Channel)
                .SetSmallIcon(Android.Resource.Drawable.IcPopupReminder)
                .SetContentTitle(title)
                .SetContentText(intent.GetStringExtra("message"))
                .SetContentIntent(open)
                .SetAutoCancel(true)
                .Build();
            // The reminder id is the notification id, so a reminder's newer notification replaces
            // its older one; a missing extra gives 0.
            manager.Notify(intent.GetIntExtra("id", 0), notification);
        }
    }
}
