using System;
using System.Text;

namespace SELTEVIA.RemoteManager.Core.Helpers
{
    /// <summary>
    /// Text and byte conversions for the packets exchanged with a station.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The text before the first stopAt, or empty when stopAt is absent: "3,4}" gives "3,4".
        /// </summary>
        public static string GetUntilOrEmpty(this string text, string stopAt)
        {
            int index = text.IndexOf(stopAt, StringComparison.Ordinal);
            return index >= 0 ? text.Substring(0, index) : string.Empty;
        }

        /// <summary>
        /// The text after the first stopAt, or empty when stopAt is absent: "{J1}{J2}" gives "{J2}".
        /// </summary>
        public static string GetAfterOrEmpty(this string text, string stopAt)
        {
            int index = text.IndexOf(stopAt, StringComparison.Ordinal);
            return index >= 0 ? text.Substring(index + stopAt.Length) : string.Empty;
        }

        public static byte[] StrToByteArray(this string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        public static string BytesToStringConverted(this byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
