/*
 * Publish and subscribe messaging keyed by a message string and the sender type, optionally with
 * an argument type. The send methods deliver on the UI thread and take a flag for recording a
 * trace. Subscribe can be limited to one source sender. Unsubscribe takes the same subscriber,
 * message and type arguments that were used to subscribe.
 */
using System;

using FoodJournal.Framework.Logging;

namespace FoodJournal.Framework.Interfaces
{
	public interface IMessageService
	{
		void SendOnUIThread<TSender, TArgs>(TSender sender, string message, bool trace, TArgs args) where TSender : class;
		void SendOnUIThread<TSender>(TSender sender, string message, bool trace) where TSender : class;

		void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class;
		void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class;

		void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class;
		void Unsubscribe<TSender>(object subscriber, string message) where TSender : class;
	}
}
