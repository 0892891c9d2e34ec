// Stand-in for Microsoft.AppCenter.Crashes (not served by the registry): no crash reporter here, so no crash in a last session; tracked errors are kept in memory.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static readonly List<Exception> TrackedErrors = new List<Exception>();

        public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(false);

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (TrackedErrors)
                TrackedErrors.Add(exception);
        }
    }
}
