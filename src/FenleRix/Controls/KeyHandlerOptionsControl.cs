using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FenleRix.Models;
using FenleRix.Models.Device.Features;
using FenleRix.Util;
using FenleRix.Views;

namespace FenleRix.Controls
{
    /// <summary>
    /// The task choice of one button, under its hotspot; the button's control id is the hotspot's hex Tag.
    /// The choice is saved by Save().
    /// </summary>
    public class KeyHandlerOptionsControl : UserControl, ITaskHostInfoUpdate
    {
        public const int KeystrokeTaskId = 20;
        public const int PointerSpeedTaskId = 30;

        protected readonly IDeviceUI _ui;
        protected readonly ushort _cid;
        protected readonly StackPanel _panel = new StackPanel { Width = 220 };
        /// <summary>
        /// Whether each pick is saved at once rather than by Save().
        /// </summary>
        protected bool _savesAtOnce;
        readonly ushort _featureId;
        readonly ComboBox _tasks = new ComboBox();
        readonly TextBox _keystrokeBox = new TextBox { IsReadOnly = true };
        readonly TextBlock _pointerSpeedLine = new TextBlock();
        ControlId _control;

        public KeyHandlerOptionsControl(IDeviceUI ui, FrameworkElement element, ushort featureId)
        {
            _ui = ui;
            _featureId = featureId;
            _cid = (ushort)Extensions.TryParseHexStringToInt32(element.Tag as string);
            TaskHostInfoUpdate();
            if (IsError)
            {
                return;
            }
            _panel.Children.Add(_tasks);
            _panel.Children.Add(_keystrokeBox);
            _panel.Children.Add(_pointerSpeedLine);
            HandlerHelper.PlaceUnder(this, _panel, element);
        }

        /// <summary>
        /// The feature or the control id is missing from the device.
        /// </summary>
        public bool IsError
        {
            get { return null == _control; }
        }

        public bool IsKeystrokeBoxFocused
        {
            get { return _keystrokeBox.IsKeyboardFocused; }
        }

        /// <summary>
        /// Reloads the list from the device model.
        /// </summary>
        public void TaskHostInfoUpdate()
        {
            Feature feature = HandlerHelper.Feature(_ui, _featureId);
            _control = null == feature ? null : feature.ControlIds.Find(c => c.Id == _cid);
            if (IsError)
            {
                return;
            }
            _tasks.SelectionChanged -= Tasks_SelectionChanged;
            HandlerHelper.FillTasks(_ui, _tasks, _control.Tasks, _control.Task.TaskId);
            _tasks.SelectionChanged += Tasks_SelectionChanged;
            _keystrokeBox.Text = _control.Task.Keystroke;
            ShowTaskLines();
        }

        /// <summary>
        /// Fills the keystroke box while it has the focus, e.g. "Ctrl+Shift+C".
        /// </summary>
        public void ExternalKeyFeeder(int vkCode, bool shift, bool control, bool alt, bool win)
        {
            if (!IsKeystrokeBoxFocused)
            {
                return;
            }
            _keystrokeBox.Text = (control ? "Ctrl+" : "") + (shift ? "Shift+" : "") + (alt ? "Alt+" : "") + (win ? "Win+" : "") + KeyInterop.KeyFromVirtualKey(vkCode);
            if (_savesAtOnce)
            {
                Save();
            }
        }

        /// <summary>
        /// Shows the pointer speed that the DPI task sets, as the manager last reported it.
        /// </summary>
        public void UpdateSelectedDpiChannel()
        {
            DpiShiftTracking trk;
            _pointerSpeedLine.Text = _ui.CoreWindow.Actual.DpiShiftDict.TryGetValue(_ui.DeviceId, out trk)
                ? string.Format(HandlerHelper.Text(_ui, "Handler:PointerSpeed"), trk.Value) : string.Empty;
        }

        public void Save()
        {
            int taskId = HandlerHelper.SelectedTask(_tasks);
            _control.Task = new Task { TaskId = taskId, Keystroke = KeystrokeTaskId == taskId ? _keystrokeBox.Text : null };
            HandlerHelper.Save(_ui, _featureId, _control.Id);
        }

        public void Kill()
        {
            _ui.TaskSelectKilled();
        }

        void ShowTaskLines()
        {
            int taskId = HandlerHelper.SelectedTask(_tasks);
            _keystrokeBox.Visibility = KeystrokeTaskId == taskId ? Visibility.Visible : Visibility.Collapsed;
            _pointerSpeedLine.Visibility = PointerSpeedTaskId == taskId ? Visibility.Visible : Visibility.Collapsed;
            UpdateSelectedDpiChannel();
        }

        private void Tasks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowTaskLines();
            if (_savesAtOnce)
            {
                Save();
            }
        }
    }
}
