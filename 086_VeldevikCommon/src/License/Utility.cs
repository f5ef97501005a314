/*
 * Clock and network facts the licence checks use.
 */
using System;
using System.Net.NetworkInformation;

namespace Veldevik.Common.License
{
    internal static class Utility
    {
        public static DateTime LocalNow => DateTime.Now;

        public static bool IsDaylightTimeSavings() => TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now);

        /// <summary>
        /// Whether a network connection is up (no host is contacted).
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch (NetworkInformationException)
            {
                return false;
            }
        }
    }
}
