// Stand-in for Plugin.Share on the desktop host: keeps the last message handed over for sharing.
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string Url { get; set; }
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static ShareImplementation Current { get; } = new ShareImplementation();

        public static ShareMessage LastMessage { get; internal set; }
    }

    public class ShareImplementation
    {
        public void Share(ShareMessage message)
        {
            CrossShare.LastMessage = message;
        }
    }
}
