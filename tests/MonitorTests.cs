using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using FritzBoxStandIn;
using PS.FritzBox.API.WANDevice.WANConnectionDevice;
using Xunit;

namespace PS.FritzBox.NetworkMonitor.Tests
{
    /// <summary>
    /// Each test joins the view model as MainWindow.OnActivated does, against the router stand-in.
    /// </summary>
    public class MonitorTests : IDisposable
    {
        /// <summary>
        /// Keys prefixed wanpppconn1/ or wanipconnection1/ match the ends of the PPP and IP control
        /// URLs, so the two services report different external addresses and a test can tell which
        /// one the model used.
        /// </summary>
        const string Router = "UserName=admin\nPassword=secret\nNewModelName=Box 1\nNewSoftwareVersion=7.5\n" +
            "wanpppconn1/NewExternalIPAddress=192.0.2.1\nwanipconnection1/NewExternalIPAddress=192.0.2.2\n" +
            "NewUpstreamMaxBitRate=40000000\nNewDownstreamMaxBitRate=100000000\n" +
            "Newus_current_bps=128,256,512\nNewds_current_bps=1024,2048,4096\n";
        private readonly string _file = Path.GetTempFileName();
        private readonly StandIn _router;

        public MonitorTests()
        {
            File.WriteAllText(_file, Router);
            _router = new StandIn("http://127.0.0.1:49123/", _file);
        }

        public void Dispose()
        {
            _router.Dispose();
            File.Delete(_file);
        }

        static FritzViewModel Start()
        {
            var model = new FritzViewModel();
            model.BeginWork();
            return model;
        }

        /// <summary>
        /// Waits at most about 20 seconds for done; the final assert turns a timeout into a failure
        /// instead of a hang.
        /// </summary>
        static void Pump(Func<bool> done)
        {
            var until = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < until)
            {
                // Each pass runs a nested dispatcher frame for 50 ms, so queued dispatcher work
                // keeps running while the test thread waits, and then checks done again.
                var frame = new DispatcherFrame();
                var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
                timer.Tick += (s, e) => { timer.Stop(); frame.Continue = false; };
                timer.Start();
                Dispatcher.PushFrame(frame);
            }
            Assert.True(done());
        }

        [Fact]
        public void DeviceInfo()
        {
            var model = Start();
            Pump(() => model.DeviceModel != null);
            Assert.Equal("7.5", model.SoftwareVersion);
            // ParseExact throws, and so fails the test, unless StartTime has exactly this form.
            DateTime.ParseExact(model.StartTime, "dd.MM.yyyy HH:mm:ss", null);
            Assert.InRange(model.RunTime.Value, TimeSpan.Zero, TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void PPPConnection()
        {
            var model = Start();
            Pump(() => model.MaxUpstream != 0);
            Assert.Equal("192.0.2.1", model.ExternalIP);
            Assert.Equal(ConnectionStatus.Connected, model.State);
            Assert.Equal(100000u, model.MaxDownstream);
            Assert.Equal(40000u, model.MaxUpstream);
        }

        // Runs in a domain of its own: Mono's ConfigurationManager keeps appSettings once read, despite RefreshSection.
        public class IPConnectionRun : MarshalByRefObject
        {
            /// <summary>
            /// Runs inside the other domain, and the string array comes back to the caller by
            /// value.
            /// </summary>
            public string[] Run()
            {
                var model = Start();
                Pump(() => model.State == ConnectionStatus.Connected);
                // Values are captured before the forced disconnect changes State. MaxDownstream is
                // expected to stay 0 because only the PPP client offers
                // GetLinkLayerMaxBitRatesAsync.
                var result = new[] { model.ExternalIP, model.State.ToString(), model.MaxDownstream.ToString() };
                new FritzBoxClient().ForceDisconnect().Wait();
                Pump(() => model.State == ConnectionStatus.Disconnected);
                return result;
            }
        }

        [Fact]
        public void IPConnection()
        {
            string config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            // Gives the PPP control URL a different password, so PPP requests with the model's
            // credentials should fail, as in the 401 test, and only the IP service can yield the
            // expected values.
            File.AppendAllText(_file, "wanpppconn1/Password=other\n");
            string ipConfig = _file + ".config";
            // Adds UseWANIPConnection=1 to a copy of the test config; this needs a literal
            // <appSettings> tag in that file.
            File.WriteAllText(ipConfig, File.ReadAllText(config).Replace("<appSettings>", "<appSettings><add key=\"UseWANIPConnection\" value=\"1\" />"));
            var domain = AppDomain.CreateDomain("IP", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(config), ConfigurationFile = ipConfig });
            var run = (IPConnectionRun)domain.CreateInstanceAndUnwrap(typeof(IPConnectionRun).Assembly.FullName, typeof(IPConnectionRun).FullName);
            Assert.Equal(new[] { "192.0.2.2", "Connected", "0" }, run.Run());
            AppDomain.Unload(domain);
            File.Delete(ipConfig);
        }

        [Fact]
        public void Traffic()
        {
            var model = Start();
            Pump(() => model.DownloadList.Any());
            // Expected values are the samples in reverse order, each divided by 128: upstream 512,
            // 256 and 128 give 4, 2 and 1, and downstream 4096 gives 32.
            Assert.Equal(new uint[] { 4, 2, 1 }, model.UploadList.Select(k => k.Value));
            Assert.Equal(new uint[] { 32, 16, 8 }, model.DownloadList.Select(k => k.Value));
        }

        [Fact]
        public void ErrorsShowAndClear()
        {
            File.WriteAllText(_file, Router.Replace("secret", "other"));
            var model = Start();
            Pump(() => model.Error);
            Assert.Contains("401", model.ErrorText);
            // Restoring the file without restarting the model expects it to keep polling and clear
            // the error by itself.
            File.WriteAllText(_file, Router);
            Pump(() => !model.Error);
            Assert.Equal("Box 1", model.DeviceModel);
        }

        [Fact]
        public void Reconnect()
        {
            var model = Start();
            Pump(() => model.State == ConnectionStatus.Connected);
            var disconnect = new FritzBoxClient().ForceDisconnect();
            // Waits both for the ForceDisconnect task to finish and for the model to report
            // Disconnected.
            Pump(() => disconnect.IsCompleted && model.State == ConnectionStatus.Disconnected);
        }
    }
}
