/*
 * Reads the router address, credentials and connection type from app config and builds four API
 * clients that share one settings object. The view model makes all its router calls through this
 * class. The WAN queries go to either the PPP or the IP connection client, chosen by a flag that
 * is read once in the constructor, so callers never need to know the connection type.
 */
using System;
using System.Configuration;
using System.Threading.Tasks;
using PS.FritzBox.API;
using PS.FritzBox.API.WANDevice;
using PS.FritzBox.API.WANDevice.WANConnectionDevice;

namespace PS.FritzBox.NetworkMonitor
{
  public class FritzBoxClient
    {
        DeviceInfoClient _deviceInfoClient;
        WANIPConnectionClient _wanIPClient;
        WANPPPConnectionClient _wanPPPClient;
        WANCommonInterfaceConfigClient _cifClient;
        private bool _ipConnection = false;

      public FritzBoxClient()
        {
                        // The values are read once here, so changing the config afterwards only
                        // takes effect in a new instance.
                        var settings = new ConnectionSettings
            {
                BaseUrl = ConfigurationManager.AppSettings["BaseUrl"],
                UserName = ConfigurationManager.AppSettings["UserName"],
                Password = ConfigurationManager.AppSettings["Password"],
                Timeout = 10_000, // Timeout in milliseconds
            };

            // Only the exact value "1" selects the IP client. A missing key or any other value
            // leaves every WAN call on the PPP client.
            _ipConnection = ConfigurationManager.AppSettings["UseWANIPConnection"] == "1";

            _deviceInfoClient = new DeviceInfoClient(settings);
            _wanPPPClient = new WANPPPConnectionClient(settings);
            _cifClient = new WANCommonInterfaceConfigClient(settings);
            _wanIPClient = new WANIPConnectionClient(settings);

        }

        public async Task<DeviceInfo> GetDeviceInfoAsync()
        {
            return await _deviceInfoClient.GetDeviceInfoAsync();
        }

        public async Task<string> GetExternalIPAddress()
        {
            if (!_ipConnection)
                return await _wanPPPClient.GetExternalIPAddressAsync();

            return await _wanIPClient.GetExternalIPAddressAsync();
        }

        public async Task<ConnectionStatusInfo> GetStatusInfo()
        {
            if (!_ipConnection)
                return await _wanPPPClient.GetStatusInfoAsync();

            return await _wanIPClient.GetStatusInfoAsync();
        }

        /// <summary>
        /// Only the PPP client is queried for bit rates.
        /// </summary>
        public async Task<LinkLayerMaxBitRates> GetLinkLayerMaxBitRates()
        {
            if (!_ipConnection)
                return await _wanPPPClient.GetLinkLayerMaxBitRatesAsync();

            // With an IP connection the device is not asked. A newly constructed
            // LinkLayerMaxBitRates is returned, and the view model converts its values the same
            // way as real ones.
            return new LinkLayerMaxBitRates();
        }

        public async Task<OnlineMonitorInfo> GetOnlineMonitorAsync()
        {
            return await _cifClient.GetOnlineMonitorAsync(0);
        }

        /// <summary>
        /// Sends the termination request to whichever connection client the flag selected.
        /// </summary>
        public async Task ForceDisconnect()
        {
            if (!_ipConnection)
                await _wanPPPClient.ForceTerminationAsync();
            else
                await _wanIPClient.ForceTerminationAsync();
        }
    }
}
