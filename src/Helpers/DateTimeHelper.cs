using System;

namespace SELTEVIA.RemoteManager.Core.Helpers
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC, as the station counts them, in the phone's local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(int seconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
        }
    }
}
