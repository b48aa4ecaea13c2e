// Replacement for the PS.FritzBox.API package (served by no registry here): the WANCommonInterfaceConfig service.
using System.Linq;
using System.Threading.Tasks;

namespace PS.FritzBox.API.WANDevice
{
    public class OnlineMonitorInfo
    {
        /// <summary>Upstream samples in byte/s.</summary>
        public uint[] UpStream { get; set; }
        /// <summary>Downstream samples in byte/s.</summary>
        public uint[] DownStream { get; set; }
    }

    public class WANCommonInterfaceConfigClient : SoapClient
    {
        public WANCommonInterfaceConfigClient(ConnectionSettings settings)
            : base(settings, "urn:dslforum-org:service:WANCommonInterfaceConfig:1", "/upnp/control/wancommonifconfig1")
        {
        }

        public async Task<OnlineMonitorInfo> GetOnlineMonitorAsync(int syncGroupIndex)
        {
            var values = await InvokeAsync("X_AVM-DE_GetOnlineMonitor", "NewSyncGroupIndex", syncGroupIndex.ToString()).ConfigureAwait(false);
            return new OnlineMonitorInfo
            {
                UpStream = Samples(values["Newus_current_bps"]),
                DownStream = Samples(values["Newds_current_bps"]),
            };
        }

        private static uint[] Samples(string list)
        {
            return list.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToArray();
        }
    }
}
