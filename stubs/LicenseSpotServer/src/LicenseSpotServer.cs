/*
 * Stand-in for the client of the LicenseSpot licence server (third-party service, not available).
 * Every call answers with the server's failure response, so no activation, heartbeat, check-out or
 * genuine check ever succeeds. No network connection is made.
 */
using System;
using System.Net;

namespace Veldevik.Common.License
{
    public class LicenseSpotServer
    {
        private const string Refusal =
            "<rsp stat=\"fail\"><err code=\"503\" msg=\"The license server is not available\" /></rsp>";

        public LicenseSpotServer(string apiUrl, IWebProxy proxy)
        {
        }

        public string Activate(string serialNumber, string hardwareId) => Refusal;

        public string Deactivate(string serialNumber, string hardwareId) => Refusal;

        public string LicenseGetContent(string serialNumber, string hardwareId) => Refusal;

        public string HeartBeat(string serialNumber, string hardwareId) => Refusal;

        public string CheckIn(string serialNumber, string hardwareId) => Refusal;

        public string CheckOut(string serialNumber, string hardwareId, DateTime checkoutDate) => Refusal;

        public string IsGenuine(string serialNumber, string hardwareId) => Refusal;

        public string IsSubscriptionActive(string serialNumber) => Refusal;
    }
}
