/*
 * Sends and subscribes to navigation requests through the message service, naming each channel
 * after a Message value and carrying an optional Data object.
 */
using System;
using FoodJournal.BL;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Utils;

namespace FoodJournal.Messages
{
    public class NavigationMessage : BLService
    {
        public enum Message { NavigateHome, AppResumed, SelectMenuItem, OpenMenu, NavigateToAbout }
        /// <summary>
        /// This private field, not the inherited MessageService property, is what the methods here
        /// use.
        /// </summary>
        private static IMessageService MessageService = IOCContainer.Resolve<IMessageService>();
        private static DoubleEventSupressor suppressDoubleMessages = new DoubleEventSupressor(500);

        public object Data;
        public NavigationMessage(object Data)
        {
            this.Data = Data;
        }
        public static void Send(Message Message, object Data = null)
        {
            // When Proceed returns false the message is dropped without notice; the one suppressor
            // is shared across all Message kinds, not kept per kind.
            if (suppressDoubleMessages.Proceed())
            {
                MessageService.SendOnUIThread(new NavigationMessage(Data), Message.ToString(), true);
            }
        }

        public static void Subscribe(object subscriber, Message message, Action<NavigationMessage> action)
        {
            MessageService.Subscribe(subscriber, message.ToString(), action, null);
        }
        public static void Unsubscribe(object subscriber, Message message) => MessageService.Unsubscribe<NavigationMessage>(subscriber, message.ToString());

        /// <summary>
        /// Returns null when Data is null.
        /// </summary>
        public override string ToString() => Data?.ToString();
    }
}
