// Replacement for the PS.FritzBox.API package (served by no registry here): the WANPPPConnection
// and WANIPConnection services.
using System;
using System.Threading.Tasks;

namespace PS.FritzBox.API.WANDevice.WANConnectionDevice
{
    public enum ConnectionStatus
    {
        Unconfigured,
        Connecting,
        Authenticating,
        Connected,
        PendingDisconnect,
        Disconnecting,
        Disconnected,
    }

    public class ConnectionStatusInfo
    {
        public ConnectionStatus ConnectionStatus { get; set; }
    }

    public class LinkLayerMaxBitRates
    {
        // Both in bit/s.
        public uint UpstreamMaxBitRate { get; set; }
        public uint DownstreamMaxBitRate { get; set; }
    }

    /// <summary>
    /// The actions that the PPP and the IP connection services share.
    /// </summary>
    public abstract class WANConnectionClient : SoapClient
    {
        protected WANConnectionClient(ConnectionSettings settings, string serviceType, string controlUrl)
            : base(settings, serviceType, controlUrl)
        {
        }

        public async Task<string> GetExternalIPAddressAsync()
        {
            return (await InvokeAsync("GetExternalIPAddress").ConfigureAwait(false))["NewExternalIPAddress"];
        }

        public async Task<ConnectionStatusInfo> GetStatusInfoAsync()
        {
            var values = await InvokeAsync("GetStatusInfo").ConfigureAwait(false);
            return new ConnectionStatusInfo
            {
                ConnectionStatus = (ConnectionStatus)Enum.Parse(typeof(ConnectionStatus), values["NewConnectionStatus"]),
            };
        }

        public Task ForceTerminationAsync()
        {
            return InvokeAsync("ForceTermination");
        }
    }

    public class WANPPPConnectionClient : WANConnectionClient
    {
        public WANPPPConnectionClient(ConnectionSettings settings)
            : base(settings, "urn:dslforum-org:service:WANPPPConnection:1", "/upnp/control/wanpppconn1")
        {
        }

        public async Task<LinkLayerMaxBitRates> GetLinkLayerMaxBitRatesAsync()
        {
            var values = await InvokeAsync("GetLinkLayerMaxBitRates").ConfigureAwait(false);
            return new LinkLayerMaxBitRates
            {
                UpstreamMaxBitRate = uint.Parse(values["NewUpstreamMaxBitRate"]),
                DownstreamMaxBitRate = uint.Parse(values["NewDownstreamMaxBitRate"]),
            };
        }
    }

    public class WANIPConnectionClient : WANConnectionClient
    {
        public WANIPConnectionClient(ConnectionSettings settings)
            : base(settings, "urn:dslforum-org:service:WANIPConnection:1", "/upnp/control/wanipconnection1")
        {
        }
    }
}
