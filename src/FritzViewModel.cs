/*
 * Polls the router on a DispatcherTimer and shows the results to WPF bindings through
 * change-notifying properties. BeginWork reads the interval, runs one tick right away and then
 * starts the timer. Each tick stops the timer, awaits Refresh and restarts the timer, so the
 * interval is measured from the end of that tick's refresh. Refresh fetches device info, then
 * connection state and bit rates, then online-monitor traffic. On each tick a failure sets Error
 * and ErrorText instead of propagating. Keyvalue holds one point of the upload or download series.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PS.FritzBox.API;
using PS.FritzBox.API.WANDevice;
using PS.FritzBox.API.WANDevice.WANConnectionDevice;
using Prism.Commands;
using Prism.Mvvm;

namespace PS.FritzBox.NetworkMonitor
{
  public class FritzViewModel : BindableBase
    {
        FritzBoxClient _client = new FritzBoxClient();
        private string _deviceModel;
        private string _softwareVersion;
        private string _startTime;
        private bool _loading;
        private TimeSpan? _runTime;
        private ConnectionStatus _state;
        private string _externalIP;
        private uint _maxUpstream;
        private uint _maxDownstream;
        List<Keyvalue> _UploadList = new List<Keyvalue>();
        List<Keyvalue> _DownloadList = new List<Keyvalue>();
        private bool _error;
        private string _errorText;

        public FritzViewModel()
        {
        }

        public void BeginWork()
        {
            int intervalSeconds = 1;
            int result;

            // A missing or non-numeric setting falls back to 1 second. For example, "5" gives a
            // 5-second interval and "abc" gives 1.
            intervalSeconds = Int32.TryParse(ConfigurationManager.AppSettings["RefreshInterval"], out result ) ? result: 1;

            DispatcherTimer dispatcherTimer = new DispatcherTimer();

            //Fire immediately first time
            dispatcherTimer_Tick(dispatcherTimer, EventArgs.Empty);

            // The handler is attached only after the direct call above, so that first refresh is
            // not counted as a timer tick.
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, intervalSeconds);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// The sender is always the DispatcherTimer, both for the direct call from BeginWork and
        /// for timer ticks. As an async void handler, nothing awaits it, so exceptions from Refresh
        /// are handled only by the catch below.
        /// </summary>
        private async void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            try
            {
                await Refresh();
                // A successful refresh clears a previous error, so the error display lasts only
                // until the next tick works.
                this.Error = false;
            }
            catch (Exception exception)
            {
                this.Error = true;
                // Stores the full exception text, including its stack trace, not just the message.
                this.ErrorText = exception.ToString();
                this.Loading = false;
            }

            (sender as DispatcherTimer).Start();
        }

        public string DeviceModel
        {
            get { return _deviceModel; }
            set { SetProperty(ref _deviceModel, value); }
        }

        public string SoftwareVersion
        {
            get { return _softwareVersion; }
            set { SetProperty(ref _softwareVersion, value); }
        }

        public string StartTime
        {
            get { return _startTime; }
            set { SetProperty(ref _startTime, value); }
        }

        public bool Loading
        {
            get { return _loading; }
            set { SetProperty(ref _loading, value); }
        }

        public TimeSpan? RunTime
        {
            get { return _runTime; }
            set { SetProperty(ref _runTime, value); }
        }

        public ConnectionStatus State
        {
            get { return _state; }
            set { SetProperty(ref _state, value); }
        }

        public string ExternalIP
        {
            get { return _externalIP; }
            set { SetProperty(ref _externalIP, value); }
        }

        public uint MaxUpstream
        {
            get { return _maxUpstream; }
            set { SetProperty(ref _maxUpstream, value); }
        }

        public uint MaxDownstream
        {
            get { return _maxDownstream; }
            set { SetProperty(ref _maxDownstream, value); }
        }

         public bool Error
        {
            get { return _error; }
            set { SetProperty(ref _error, value); }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set { SetProperty(ref _errorText, value); }
        }

        public List<Keyvalue> UploadList
        {
            get { return _UploadList; }
            set { SetProperty(ref _UploadList, value); }
        }

        public List<Keyvalue> DownloadList
        {
            get { return _DownloadList; }
            set { SetProperty(ref _DownloadList, value); }
        }

        /// <summary>
        /// Each read of this property creates a new command. The command has no CanExecute
        /// condition, so reconnecting is always enabled.
        /// </summary>
        public DelegateCommand ReconnectCommand => new DelegateCommand(() => ReconnectClick());

        /// <summary>
        /// The steps run one after another, and an exception skips the rest; the tick's catch then
        /// clears Loading.
        /// </summary>
        private async Task Refresh()
        {
            Loading = true;
            await RefreshByDeviceInfo();
            await RefreshByWANIPConnectionInfo();
            await RefreshOnlineMonitor();
            Loading = false;
        }

        private async Task RefreshByDeviceInfo()
        {
            var info = await _client.GetDeviceInfoAsync();
            DeviceModel = info.ModelName;
            StartTime = info.StartTime.ToString("dd.MM.yyyy HH:mm:ss");
            SoftwareVersion = info.SoftwareVersion;
            // UpTime is treated as seconds. For example, 3661 becomes 1 hour, 1 minute and 1
            // second.
            RunTime = TimeSpan.FromSeconds(info.UpTime);
        }

        private async Task RefreshByWANIPConnectionInfo()
        {
            ExternalIP = await _client.GetExternalIPAddress();

            var info = await _client.GetStatusInfo();

            State = info.ConnectionStatus;

            var values = await _client.GetLinkLayerMaxBitRates();

            // The bit rates are divided by 1000 and cast to uint. For example, 100_000_000 becomes
            // 100_000.
            MaxDownstream = (uint)(values.DownstreamMaxBitRate / 1_000);
            MaxUpstream = (uint)(values.UpstreamMaxBitRate / 1_000);
        }

        private async Task RefreshOnlineMonitor()
        {
            var onlineMonitor = await _client.GetOnlineMonitorAsync();
            
            var tempUp = new List<Keyvalue>();
            // The source is reversed, so Key 0 is the last entry of the monitor series. Each Key
            // is the list count before the add, giving 0, 1, 2 and so on.
            foreach (var entry in onlineMonitor.UpStream.Reverse())
            {
                tempUp.Add(new Keyvalue()
                {
                    Key = tempUp.Count,
                    Value = (entry * 8) / 1024
                } );
            }

            // A new list is assigned rather than filling the old one, because List<T> raises no
            // change events itself. Only a new reference makes SetProperty notify the bindings.
            UploadList = tempUp;

            var tempDown = new List<Keyvalue>();
            foreach (var entry in onlineMonitor.DownStream.Reverse())
            {
                tempDown.Add(new Keyvalue()
                {
                    Key = tempDown.Count,
                    Value = (entry * 8) / 1024
                } );
            }

            DownloadList = tempDown;
        }

        /// <summary>
        /// A failed disconnect is shown in a message box instead of the Error property, and polling
        /// continues. The new connection state appears on a later tick.
        /// </summary>
        public async void ReconnectClick()
        {
            try
            {
                await _client.ForceDisconnect();
            }
            catch (Exception exception)
            {
                MessageBox.Show($"Disconnect failed.{Environment.NewLine}{exception.ToString()}");
            }
        }
    }

    /// <summary>
    /// One chart point with a position index and a converted traffic value, each property raising
    /// its own change notification.
    /// </summary>
    public class Keyvalue : BindableBase
    {
        private int _Key;
        private uint _Value;

        public int Key { get => _Key ; set { SetProperty(ref _Key , value); } }
        public uint Value { get => _Value ; set { SetProperty(ref _Value , value); } }
    }
}
