using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FenleRix.Models;
using FenleRix.Util;

namespace FenleRix.Views
{
    /// <summary>
    /// A device page, as the main window and the page's handlers and option rows use it.
    /// </summary>
    public interface IDeviceUI : INotifyPropertyChanged
    {
        uint DeviceId { get; }
        UserControl Actual { get; }
        ICoreUI CoreWindow { get; }
        DeviceViewModel DeviceModel { get; }
        void SetDeviceModel(DeviceViewModel model);
        void AddedToView(bool fromDevSel);
        void RemovedFromView();
        void ReturnFromModal(ModalTypes type, ButtonTypes button);
        void RestoreDefaults();
        void ExternalKeyFeeder(int vkCode, bool shift, bool control, bool alt, bool win);
        KeyEventArgs ExternalKeyDown(KeyEventArgs e);
        void ManualUpdateStarted();
        void YourDevicesButton_Click(object sender, RoutedEventArgs e);
        void AddDevice_Click(object sender, RoutedEventArgs e);
        void FadeAway();
        void TaskSelectKilled();
        void OptionChanged();
        void ConnectivityChanged(ConnectivityStatusChangedEventArgs e);
        void BatteryChanged(BatteryStatusChangedEventArgs e);
        void FirmwareChanged(FirmwareVersionChangedEventArgs e);
    }

    /// <summary>
    /// The manager's messages that a mouse page follows.
    /// </summary>
    public interface IMouseUI
    {
        void DeviceArrived(DeviceArrivedEventArgs e);
        void DeviceDeparted(DeviceDepartedEventArgs e);
        void EnumerateDeviceBegin(EnumerateDeviceBeginEventArgs e);
        void EnumerateDeviceEnd(EnumerateDeviceEndEventArgs e);
        void SoftwareUpdates(SoftwareUpdateResultsEventArgs e);
        void ButtonSwapState(ButtonSwapStateEventArgs e);
        void DpiShiftUpdated(DpiShiftUpdatedEventArgs e);
    }

    /// <summary>
    /// Keeps a gesture handler's custom switch while the page lives, keyed by control id + 10000.
    /// </summary>
    public interface ICustomGestureUpdates
    {
        void UpdateCustomGestureInfo(int gestureId, CustomGestureInfo info);
    }

    public interface IDeviceHostInfoUpdate
    {
        void DeviceHostInfoUpdate();
    }

    public interface ITaskHostInfoUpdate
    {
        void TaskHostInfoUpdate();
    }

    /// <summary>
    /// The main window, as a device page uses it.
    /// </summary>
    public interface ICoreUI
    {
        MainWindow Actual { get; }
        void ShowModal(ModalTypes type, string message);
        void DisableAreas();
        void EnableAreas();
        void ShowDeviceListView();
        void ShowAddDeviceModal();
        void HideDeviceView();
        void DeviceFullLoadComplete(uint deviceId);
    }
}
