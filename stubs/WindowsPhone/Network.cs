// Stand-in of the Windows Phone 7 platform's network and device members that elleRia calls.
// The phone's network buffered whole responses: WebRequestCreator.ClientHttp is what the host
// registers for http, so that WebClient results are seekable and have a Length.
using System.Collections.Generic;
using System.Net;

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url) => WebUtility.UrlEncode(url);
    }
}

namespace System.Net.Browser
{
    public static class WebRequestCreator
    {
        public static IWebRequestCreate ClientHttp { get; } = new BufferingCreator();

        /// <summary>.NET's HttpWebRequest, reading the whole response before it is handed on.</summary>
        private sealed class BufferingCreator : IWebRequestCreate
        {
#pragma warning disable SYSLIB0014
            public WebRequest Create(Uri uri)
            {
                HttpWebRequest request = WebRequest.CreateHttp(uri);
                request.AllowReadStreamBuffering = true;
                return request;
            }
#pragma warning restore SYSLIB0014
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType { None, Ethernet = 6, Wireless80211, MobileBroadbandGsm = 243, MobileBroadbandCdma = 244 }

    public static class DeviceNetworkInformation
    {
        public static bool IsNetworkAvailable => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
    }

    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType =>
            System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? NetworkInterfaceType.Ethernet : NetworkInterfaceType.None;
    }
}

namespace Microsoft.Phone.Info
{
    /// <summary>The device's properties, as a phone without a SIM reports them.</summary>
    public static class DeviceExtendedProperties
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>
        {
            ["DeviceManufacturer"] = "PhoneHost",
            ["DeviceName"] = "PhoneHost",
            ["DeviceFirmwareVersion"] = "7.0",
            ["DeviceHardwareVersion"] = "1.0",
            ["DeviceUniqueId"] = new byte[20],
        };
        public static object GetValue(string propertyName) => values[propertyName];
    }

    /// <summary>The signed-in user's properties: there is no signed-in user.</summary>
    public static class UserExtendedProperties
    {
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            propertyValue = null;
            return false;
        }
    }
}
