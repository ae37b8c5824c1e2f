using System;
using System.Net.NetworkInformation;

namespace SharedClasses.Network
{
    /// <summary>
    /// Whether the device has a network to reach the game's services with.
    /// </summary>
    public static class Reachability
    {
        /// <summary>
        /// True when a network interface other than loopback is up, or when the service endpoint
        /// (the TKARA_SERVICE_URL setting) is on this machine. It does not ask the service itself,
        /// so a call may still fail when online.
        /// </summary>
        public static bool IsOnline()
        {
            try
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                    return true;

                Uri endPoint;
                return Uri.TryCreate(Environment.GetEnvironmentVariable("TKARA_SERVICE_URL"), UriKind.Absolute, out endPoint) && endPoint.IsLoopback;
            }
            catch
            {
                return false;
            }
        }
    }
}
