/*
 * Wraps data-file and logged-in-user notifications for the shared message service. Send and
 * SendLoggedInUserChanged post a DataMessage on the UI thread under the Message enum's name, and
 * Subscribe and Unsubscribe use that same name, so both sides must pick the same Message value.
 */
using System;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;

namespace FoodJournal.Messages
{
    public class DataMessage
    {
        public enum DataFile { Settings, Recipes, Weight, Workouts }
        public enum Message { DataFileChanged, LoggedInUserChanged }
        /// <summary>
        /// Resolved once when the type is first used, so the container must already hold an
        /// IMessageService by then.
        /// </summary>
        private static IMessageService MessageService = IOCContainer.Resolve<IMessageService>();

        public DataFile File;
        public bool FromSync;

        public override string ToString() => $"{File},{FromSync}";

        public DataMessage()
        {
        }

        public DataMessage(DataFile File, bool FromSync)
        {
            this.File = File;
            this.FromSync = FromSync;
        }

        public static void Send(Message message, DataFile File, bool FromSync)
        {
            MessageService.SendOnUIThread(new DataMessage(File, FromSync), message.ToString(), false);
        }

        public static void SendLoggedInUserChanged()
        {
            MessageService.SendOnUIThread(new DataMessage(), Message.LoggedInUserChanged.ToString(), true);
        }

        public static void Subscribe(object subscriber, Message message, Action<DataMessage> action)
        {
            MessageService.Subscribe(subscriber, message.ToString(), action, null);
        }

        public static void Unsubscribe(object subscriber, Message message) => MessageService.Unsubscribe<DataMessage>(subscriber, message.ToString());
    }
}
