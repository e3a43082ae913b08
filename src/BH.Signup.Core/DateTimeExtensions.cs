/*
 * Converts DateTimes to whole Unix seconds; ToUniversalTime treats Local and Unspecified values as
 * local time.
 */
using System;

namespace BH.Signup.Core
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ToUnixTime(this DateTime dateTime)
        {
            return (long)(dateTime.ToUniversalTime() - DateTime.UnixEpoch).TotalSeconds;
        }
    }
}
