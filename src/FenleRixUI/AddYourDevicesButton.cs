using System.Windows;
using System.Windows.Controls;
using FenleRix.Util;

namespace FenleRix.Controls
{
    /// <summary>
    /// "Add devices", or "Your devices" while the manager reports more than one device. A click raises
    /// AddDeviceEvent or YourDevicesEvent by that state.
    /// </summary>
    public class AddYourDevicesButton : Button
    {
        public static readonly RoutedEvent AddDeviceEvent = EventManager.RegisterRoutedEvent("AddDevice", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(AddYourDevicesButton));
        public static readonly RoutedEvent YourDevicesEvent = EventManager.RegisterRoutedEvent("YourDevices", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(AddYourDevicesButton));

        bool _isYourDevices;

        public void CheckDeviceButtonState()
        {
            _isYourDevices = PostToMgr.Devices.Count > 1;
            SetResourceReference(ContentProperty, _isYourDevices ? "Devices:Yours" : "Devices:Add");
        }

        /// <summary>
        /// Works the state out on the first render only.
        /// </summary>
        public void SetButtonState(bool firstRender)
        {
            if (firstRender)
            {
                CheckDeviceButtonState();
            }
        }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RoutedEventArgs(_isYourDevices ? YourDevicesEvent : AddDeviceEvent));
        }
    }
}
