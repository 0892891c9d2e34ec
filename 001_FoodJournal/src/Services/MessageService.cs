/*
 * Puts Xamarin.Forms MessagingCenter behind IMessageService and makes each send run on the UI
 * thread. Both send overloads record a trace with the sender's type name and the message. They
 * then send at once when the session reports the caller is already on the UI thread, or queue the
 * send on the main thread otherwise, in which case the call returns before subscribers run.
 * Subscribe and Unsubscribe pass straight through.
 */
using System;
using FoodJournal.Framework.Interfaces;
using Xamarin.Forms;

namespace FoodJournal.Services
{
    public class MessageService : IMessageService
    {
        ISessionService session;
        public MessageService(ISessionService session)
        {
            this.session = session;
        }
        public void SendOnUIThread<TSender>(TSender Sender, string Message, bool trace) where TSender : class
        {
            // Sender.GetType() throws for a null Sender, so in that case nothing is sent.
            session.RecordTrace("MessageService.SendOnUIThread", string.Format("{0},{1}", Sender.GetType().Name, Message), false);

            if (session.IsUIThread)
            {
                MessagingCenter.Send<TSender>(Sender, Message);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<TSender>(Sender, Message);});
            }
        }

        public void SendOnUIThread<TSender, TArgs>(TSender Sender, string Message, bool trace, TArgs args) where TSender : class
        {
            session.RecordTrace("MessageService.SendOnUIThread", string.Format("{0},{1}", Sender.GetType().Name, Message), false);

            if (session.IsUIThread)
            {
                MessagingCenter.Send<TSender, TArgs>(Sender, Message, args);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<TSender, TArgs>(Sender, Message,args);});
            }
        }

        public void Subscribe<TSender, TArgs>(
            object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null)
            where TSender : class
        {
            // A non-null source limits the callback to messages from that sender; null accepts any
            // sender.
            MessagingCenter.Subscribe<TSender, TArgs>(subscriber, message, callback, source);
        }

        public void Subscribe<TSender>(
          object subscriber, string message, Action<TSender> callback, TSender source = null)
          where TSender : class
        {
            MessagingCenter.Subscribe<TSender>(subscriber, message, callback, source);
        }
        /// <summary>
        /// The type arguments and message must match those used when subscribing, or the
        /// subscription stays in place.
        /// </summary>
        public void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            MessagingCenter.Unsubscribe<TSender, TArgs>(subscriber, message);
        }
        public void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            MessagingCenter.Unsubscribe<TSender>(subscriber, message);
        }
    }
}
