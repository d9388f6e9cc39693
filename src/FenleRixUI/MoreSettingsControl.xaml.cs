/*
 * Implements a panel over the device page that opens and closes by switching its own Visibility,
 * so IsMoreSettingsOpen simply reads that state back. The host fills in the title, the firmware
 * line and the update line and colour through the setters. The panel reports to its ancestors
 * through two bubbling routed events: Opened when Open runs, and CheckForUpdates when its update
 * button is clicked. Reset returns it to a closed, blank state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FenleRix.IPC.Types;

namespace FenleRix.Controls
{
    /// <summary>
    /// The More Settings panel over the device page: firmware version and software update.
    /// </summary>
    public partial class MoreSettingsControl : UserControl
    {
        /// <summary>
        /// Raised by Open and nowhere else, so a handler on any enclosing element hears each
        /// opening.
        /// </summary>
        public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent("Opened", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(MoreSettingsControl));
        /// <summary>
        /// The control does no update checking itself; the work is left to whichever ancestor
        /// handles this event.
        /// </summary>
        public static readonly RoutedEvent CheckForUpdatesEvent = EventManager.RegisterRoutedEvent("CheckForUpdates", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(MoreSettingsControl));

        public MoreSettingsControl()
        {
            InitializeComponent();
        }

        public bool IsMoreSettingsOpen
        {
            // Hidden and Collapsed both count as closed.
            get { return Visibility.Visible == Visibility; }
        }

        public string FirmwareVersion
        {
            get { return FirmwareText.Text; }
            set { FirmwareText.Text = value; }
        }

        public void SetDeviceType(DeviceType type)
        {
            // The key is built from the type's ToString, and because this is a resource reference,
            // the title follows the resource if the dictionary changes.
            TitleText.SetResourceReference(TextBlock.TextProperty, "More:Title:" + type);
        }

        public void SetSoftwareUpdateText(string text)
        {
            SoftwareUpdateText.Text = text;
        }

        public void SetSoftwareUpdateBrush(Brush brush)
        {
            SoftwareUpdateText.Foreground = brush;
        }

        public void Open()
        {
            Visibility = Visibility.Visible;
            // Raised after the panel is made visible, so handlers already see IsMoreSettingsOpen
            // as true.
            RaiseEvent(new RoutedEventArgs(OpenedEvent));
        }

        public void Close()
        {
            // Collapsed takes no layout space; closing raises no event.
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Closes the panel and clears the firmware and update lines.
        /// </summary>
        public void Reset()
        {
            Close();
            FirmwareVersion = string.Empty;
            // The update text's brush is left as it was.
            SetSoftwareUpdateText(string.Empty);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CheckForUpdatesButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CheckForUpdatesEvent));
        }
    }
}
