/*
 * Hosts the one device page built for a fixed device id and routes the page's bubbling button
 * events to it. It also relays every manager message to the page. Messages from the manager are
 * queued onto the window's dispatcher, so all handling runs on the UI thread. Connection, battery
 * and DPI shift reports are kept per device id, whatever device they concern, and the status icon
 * getters read that stored state. Modals are shown synchronously, and each one ends by telling the
 * page which button was chosen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FenleRix.Controls;
using FenleRix.IPC.Message;
using FenleRix.Models;
using FenleRix.Util;
using FenleRix.Views;

namespace FenleRix
{
    /// <summary>
    /// The program's window: it hosts the device page, keeps what the manager reports and hands each
    /// manager message to the page on the UI thread.
    /// </summary>
    public partial class MainWindow : Window, ICoreUI
    {
        public delegate void LoadDeviceModelDelegate(MainWindow parent, uint devId);
        /// <summary>
        /// Has the same signature as LoadDeviceModelCompleted below.
        /// </summary>
        public delegate void LoadDeviceModelCompletedDelegate(DeviceViewModel model, uint devId);
        public delegate void SimpleBooleanDelegate(bool value);

        readonly Device6b012View _view;
        /// <summary>
        /// A device id with no entry counts as disconnected.
        /// </summary>
        readonly Dictionary<uint, bool> _connected = new Dictionary<uint, bool>();
        /// <summary>
        /// Whether an id has an entry decides battery icon visibility. The value is the last
        /// reported level.
        /// </summary>
        readonly Dictionary<uint, int> _batteryLevels = new Dictionary<uint, int>();

        public MainWindow()
        {
            InitializeComponent();
            // The handler is attached before Connect, so a message raised while connecting already
            // has a subscriber.
            PostToMgr.MessageReceived += PostToMgr_MessageReceived;
            PostToMgr.Connect();
            _view = new Device6b012View(this, Device6b012View.DEVICE_ID);
            // These handlers catch the routed events raised by controls inside the page.
            _view.AddHandler(AddYourDevicesButton.YourDevicesEvent, new RoutedEventHandler(_view.YourDevicesButton_Click));
            _view.AddHandler(AddYourDevicesButton.AddDeviceEvent, new RoutedEventHandler(_view.AddDevice_Click));
            _view.AddHandler(MoreSettingsControl.OpenedEvent, new RoutedEventHandler(MoreSettings_Opened));
            _view.AddHandler(MoreSettingsControl.CheckForUpdatesEvent, new RoutedEventHandler(MoreSettings_CheckForUpdates));
            DeviceHost.Children.Add(_view);
            // False here, but true when the page is reopened from the device list.
            _view.AddedToView(false);
        }

        public MainWindow Actual
        {
            get { return this; }
        }

        /// <summary>
        /// Holds the modal's type only while the message box is open. It is None at all other
        /// times.
        /// </summary>
        public ModalTypes CurrentModalType { get; private set; }

        /// <summary>
        /// Stays false until the manager sends a ButtonSwapStateEventArgs.
        /// </summary>
        public bool IsGlobalButtonSwapEnabled { get; private set; }

        /// <summary>
        /// The last DPI shift of each device.
        /// </summary>
        public Dictionary<uint, DpiShiftTracking> DpiShiftDict { get; } = new Dictionary<uint, DpiShiftTracking>();

        public void LoadDeviceModelCompleted(DeviceViewModel model, uint devId)
        {
            // Models for any other device are ignored.
            if (_view.DeviceId == devId)
            {
                _view.SetDeviceModel(model);
            }
        }

        #region Status icons
        bool IsConnected(uint devId)
        {
            bool connected;
            // An id missing from the dictionary gives false.
            return _connected.TryGetValue(devId, out connected) && connected;
        }

        public Brush GetConnectivityIconBrush(uint devId)
        {
            return IsConnected(devId) ? TryFindResource("TealHighlightBrush") as Brush : Brushes.Gray;
        }

        public string GetConnectivityIconTooltip(uint devId)
        {
            return TryFindResource(IsConnected(devId) ? "Status:Connected" : "Status:Disconnected") as string;
        }

        /// <summary>
        /// The battery shows once the manager has reported its level.
        /// </summary>
        public Visibility GetBatteryIconVisibility(uint devId)
        {
            return _batteryLevels.ContainsKey(devId) ? Visibility.Visible : Visibility.Collapsed;
        }

        public Brush GetBatteryIconBrush(uint devId)
        {
            int level;
            // A missing entry leaves level at 0. For example, 10 gives the red brush and 11 gives
            // teal.
            _batteryLevels.TryGetValue(devId, out level);
            return level <= 10 ? Brushes.Firebrick : TryFindResource("TealHighlightBrush") as Brush;
        }

        public string GetBatteryIconTooltip(uint devId)
        {
            int level;
            _batteryLevels.TryGetValue(devId, out level);
            return string.Format(TryFindResource("Status:Battery") as string, level);
        }
        #endregion

        /// <summary>
        /// Asks the manager for the state opposite to the one it last reported.
        /// </summary>
        public void ToggleGlobalButtonSwapState()
        {
            // If the last report was SwapState, this asks for NormalState. The property itself
            // changes only when the manager answers.
            PostToMgr.SendGlobalButtonSwap(IsGlobalButtonSwapEnabled ? GlobalButtonSwapState.NormalState : GlobalButtonSwapState.SwapState);
        }

        public void OpenGenericHelpPage(string topic)
        {
            // Looks up the resource keyed "Help:" plus the topic. A missing resource gives a null
            // message.
            ShowModal(ModalTypes.Help, TryFindResource("Help:" + topic) as string);
        }

        #region ICoreUI
        /// <summary>
        /// Prompts ask Yes or No; Yes is Option2. The page hears the answer through ReturnFromModal.
        /// </summary>
        public void ShowModal(ModalTypes type, string message)
        {
            // Only these three types get Yes and No. Every other type gets OK alone, so it can
            // never return Yes.
            bool isPrompt = ModalTypes.RestoreDefaultsPrompt == type || ModalTypes.SoftwareUpdateComplete == type || ModalTypes.PromptRestartUI == type;
            CurrentModalType = type;
            // MessageBox.Show blocks until the box is closed, so CurrentModalType is set only for
            // that span.
            MessageBoxResult result = MessageBox.Show(this, message, TryFindResource("App:Title") as string, isPrompt ? MessageBoxButton.YesNo : MessageBoxButton.OK);
            CurrentModalType = ModalTypes.None;
            bool isYes = MessageBoxResult.Yes == result;
            if (isYes && ModalTypes.RestoreDefaultsPrompt == type)
            {
                _view.RestoreDefaults();
            }
            else if (isYes && ModalTypes.PromptRestartUI == type)
            {
                // Starts a new copy of the running executable, then shuts this application down.
                Process.Start(Assembly.GetEntryAssembly().Location);
                Application.Current.Shutdown();
            }
            // Every modal ends here. Yes maps to Option2, and No or OK maps to Option1.
            _view.ReturnFromModal(type, isYes ? ButtonTypes.Option2 : ButtonTypes.Option1);
        }

        public void DisableAreas()
        {
            Header.IsEnabled = false;
        }

        public void EnableAreas()
        {
            Header.IsEnabled = true;
        }

        public void ShowDeviceListView()
        {
            // The list is rebuilt before it is shown, so it matches PostToMgr.Devices at this
            // moment.
            RefreshDeviceList();
            DeviceList.Visibility = Visibility.Visible;
        }

        public void ShowAddDeviceModal()
        {
            ShowModal(ModalTypes.AddDevice, TryFindResource("Modal:AddDevice") as string);
        }

        public void HideDeviceView()
        {
            DeviceHost.Visibility = Visibility.Collapsed;
            // The page is told it has left view after it is hidden.
            _view.RemovedFromView();
        }

        public void DeviceFullLoadComplete(uint deviceId)
        {
            LoadingText.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Device list
        /// <summary>
        /// One button for each device the manager reports; only this program's device has a page.
        /// </summary>
        void RefreshDeviceList()
        {
            DeviceListPanel.Children.Clear();
            foreach (uint devId in PostToMgr.Devices)
            {
                // Only the page's device gets its name and an enabled button. Other ids show as
                // four hex digits, so 0x1a becomes "001a".
                Button device = new Button { Content = _view.DeviceId == devId ? _view.DeviceName : devId.ToString("x4"), IsEnabled = _view.DeviceId == devId, Margin = new Thickness(0, 4, 0, 4), Padding = new Thickness(20, 6, 20, 6) };
                device.Click += DeviceListButton_Click;
                DeviceListPanel.Children.Add(device);
            }
        }

        private void DeviceListButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceList.Visibility = Visibility.Collapsed;
            DeviceHost.Visibility = Visibility.Visible;
            // True marks a return through the device list. The constructor passes false.
            _view.AddedToView(true);
        }
        #endregion

        private void MoreSettings_Opened(object sender, RoutedEventArgs e)
        {
            // The answer comes back as a FirmwareVersionChangedEventArgs and is passed on in
            // OnManagerMessage.
            PostToMgr.SendDeviceFirmwareVersionQuery(_view.DeviceId);
        }

        private void MoreSettings_CheckForUpdates(object sender, RoutedEventArgs e)
        {
            _view.ManualUpdateStarted();
            // The page is told first, so it knows the coming SoftwareUpdateResultsEventArgs
            // answers a manual check.
            PostToMgr.SendSoftwareUpdate(SoftwareUpdateId.Rescan, 0);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey.
            Key key = Key.System == e.Key ? e.SystemKey : e.Key;
            ModifierKeys modifiers = Keyboard.Modifiers;
            // Converts the key to a Win32 virtual-key code. Each modifier is tested by masking
            // Keyboard.Modifiers with its flag.
            _view.ExternalKeyFeeder(KeyInterop.VirtualKeyFromKey(key), ModifierKeys.Shift == (modifiers & ModifierKeys.Shift),
                ModifierKeys.Control == (modifiers & ModifierKeys.Control), ModifierKeys.Alt == (modifiers & ModifierKeys.Alt),
                ModifierKeys.Windows == (modifiers & ModifierKeys.Windows));
            _view.ExternalKeyDown(e);
        }

        #region Manager messages
        private void PostToMgr_MessageReceived(EventArgs e)
        {
            // BeginInvoke queues the call and returns at once, so the raising thread never waits
            // on the UI.
            Dispatcher.BeginInvoke(new Action<EventArgs>(OnManagerMessage), e);
        }

        /// <summary>
        /// Keeps the window's own state first, then calls the page's member for the message. Messages
        /// about another device reach the page only where they change the device list.
        /// </summary>
        void OnManagerMessage(EventArgs e)
        {
            DeviceEventArgs deviceArgs = e as DeviceEventArgs;
            // False for messages that carry no device id, such as enumeration or update results.
            bool isViewDevice = null != deviceArgs && _view.DeviceId == deviceArgs.DeviceId;
            // Only the first branch whose type test and condition hold runs.
            if (e is EnumerateDeviceBeginEventArgs begin)
            {
                _view.EnumerateDeviceBegin(begin);
            }
            else if (e is EnumerateDeviceEndEventArgs end)
            {
                _view.EnumerateDeviceEnd(end);
            }
            else if (e is DeviceArrivedEventArgs arrived)
            {
                RefreshDeviceList();
                _view.DeviceArrived(arrived);
            }
            else if (e is DeviceDepartedEventArgs departed)
            {
                RefreshDeviceList();
                _view.DeviceDeparted(departed);
                // The page is faded and the list shown only when the departing device is the
                // page's own and the page is on screen. If the list is already showing, only the
                // list is refreshed.
                if (isViewDevice && Visibility.Visible == DeviceHost.Visibility)
                {
                    _view.FadeAway();
                    ShowDeviceListView();
                }
            }
            else if (e is ConnectivityStatusChangedEventArgs connectivity)
            {
                // Stored for any device, so its icon state is right whenever it is asked for.
                _connected[connectivity.DeviceId] = connectivity.IsConnected;
                if (isViewDevice)
                {
                    _view.ConnectivityChanged(connectivity);
                }
            }
            else if (e is BatteryStatusChangedEventArgs battery)
            {
                _batteryLevels[battery.DeviceId] = battery.Level;
                if (isViewDevice)
                {
                    _view.BatteryChanged(battery);
                }
            }
            else if (e is FirmwareVersionChangedEventArgs firmware && isViewDevice)
            {
                _view.FirmwareChanged(firmware);
            }
            else if (e is SoftwareUpdateResultsEventArgs update)
            {
                _view.SoftwareUpdates(update);
            }
            else if (e is ButtonSwapStateEventArgs swap)
            {
                // Button swap is global, not per device. The property is set before the page is
                // called, so the page reads the new state.
                IsGlobalButtonSwapEnabled = GlobalButtonSwapState.SwapState == swap.State;
                _view.ButtonSwapState(swap);
            }
            else if (e is DpiShiftUpdatedEventArgs dpi)
            {
                // Only the latest shift per device is kept, and each report replaces the last one.
                DpiShiftDict[dpi.DeviceId] = new DpiShiftTracking { FeatureId = dpi.FeatureId, Value = dpi.Value };
                if (isViewDevice)
                {
                    _view.DpiShiftUpdated(dpi);
                }
            }
            else if (e is DeviceHostInfoEventArgs && isViewDevice)
            {
                _view.DeviceHostInfoUpdate();
            }
        }
        #endregion
    }
}
