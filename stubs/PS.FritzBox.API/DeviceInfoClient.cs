// Replacement for the PS.FritzBox.API package (served by no registry here): the DeviceInfo service.
using System;
using System.Threading.Tasks;

namespace PS.FritzBox.API
{
    public class DeviceInfo
    {
        public string ModelName { get; set; }
        public string SoftwareVersion { get; set; }
        /// <summary>Seconds since the router started.</summary>
        public uint UpTime { get; set; }
        public DateTime StartTime { get; set; }
    }

    public class DeviceInfoClient : SoapClient
    {
        public DeviceInfoClient(ConnectionSettings settings)
            : base(settings, "urn:dslforum-org:service:DeviceInfo:1", "/upnp/control/deviceinfo")
        {
        }

        public async Task<DeviceInfo> GetDeviceInfoAsync()
        {
            var values = await InvokeAsync("GetInfo").ConfigureAwait(false);
            uint upTime = uint.Parse(values["NewUpTime"]);
            return new DeviceInfo
            {
                ModelName = values["NewModelName"],
                SoftwareVersion = values["NewSoftwareVersion"],
                UpTime = upTime,
                StartTime = DateTime.Now.AddSeconds(-upTime),
            };
        }
    }
}
