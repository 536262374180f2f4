// Stand-in for HockeyApp's metrics (HockeySDK): a tracked event goes to standard error.
using System;

namespace HockeyApp
{
    public static class MetricsManager
    {
        public static void TrackEvent(string eventName) => Console.Error.WriteLine($"metrics: {eventName}");
    }
}
