using System.Net.NetworkInformation;

namespace SharedClasses.Network
{
    /// <summary>
    /// Whether the device has a network to reach the game's services with.
    /// </summary>
    public static class Reachability
    {
        /// <summary>
        /// True when a network interface other than loopback is up. It does not ask the service
        /// itself, so a call may still fail when online.
        /// </summary>
        public static bool IsOnline()
        {
            try
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch
            {
                return false;
            }
        }
    }
}
