// Stand-in for Plugin.Messaging on the desktop host: messaging is there, but no mail client is set up to send e-mail.
using System;
using Plugin.Messaging.Abstractions;

namespace Plugin.Messaging.Abstractions
{
    public class EmailMessenger
    {
        public bool CanSendEmail => false;

        public void SendEmail(string to, string subject, string message)
        {
            throw new NotSupportedException("No mail client on this machine");
        }
    }

    public class MessagingImplementation
    {
        public EmailMessenger EmailMessenger { get; } = new EmailMessenger();
    }
}

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        public static bool IsSupported => true;

        public static MessagingImplementation Current { get; } = new MessagingImplementation();
    }
}
