// Stand-in for App Center's crash reports (Microsoft.AppCenter.Crashes): a tracked error goes to standard error.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            Console.Error.WriteLine($"crash: {exception.GetType().Name}: {exception.Message}");
    }
}
