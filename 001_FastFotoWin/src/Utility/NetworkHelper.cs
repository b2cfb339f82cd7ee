using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace FastFotoWin.Utility
{
    public static class NetworkHelper
    {
        /// <summary>
        /// Words of the messages that the web and socket classes give when there is no connection.
        /// </summary>
        private static readonly string[] _noConnectionMessages =
        {
            "The remote name could not be resolved",
            "Unable to connect to the remote server",
            "No such host is known",
            "A connection attempt failed",
            "The operation has timed out",
            "Network is unreachable"
        };

        /// <summary>
        /// True while a network interface other than loopback or a tunnel is up.
        /// </summary>
        public static bool IsConnectedToTheInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable() && NetworkInterface.GetAllNetworkInterfaces().Any(adapter =>
                adapter.OperationalStatus == OperationalStatus.Up
                && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
        }

        public static bool IsExceptionMessageAboutInternetConnection(string message)
        {
            return message != null && _noConnectionMessages.Any(text => message.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
