using System.Windows;
using System.Windows.Controls;
using FenleRix.Models.Device.Features;
using FenleRix.Models.Device.Gestures;
using FenleRix.Views;

namespace FenleRix.Controls
{
    /// <summary>
    /// The task choice of the thumb wheel (gesture 45), each pick saved at once. Without the global
    /// inversion of the Point &amp; Scroll tab it also shows the wheel's Invert box.
    /// </summary>
    public class ThumbwheelHandlerControl : UserControl
    {
        internal const int ThumbWheelGestureId = 45;

        readonly IDeviceUI _ui;
        readonly ushort _featureId;
        readonly Gesture _gesture;
        readonly ComboBox _tasks = new ComboBox();
        readonly CheckBox _invert;

        public ThumbwheelHandlerControl(IDeviceUI ui, FrameworkElement element, ushort gestureFeatureId, bool hasGlobalThumbInversion)
        {
            _ui = ui;
            _featureId = gestureFeatureId;
            Feature feature = HandlerHelper.Feature(ui, gestureFeatureId);
            _gesture = null == feature ? null : feature.Gestures.Find(g => ThumbWheelGestureId == g.Id);
            if (IsError)
            {
                return;
            }
            StackPanel panel = new StackPanel { Width = 220 };
            HandlerHelper.FillTasks(ui, _tasks, _gesture.Tasks, _gesture.Task);
            _tasks.SelectionChanged += Tasks_SelectionChanged;
            panel.Children.Add(_tasks);
            if (!hasGlobalThumbInversion)
            {
                _invert = new CheckBox { Content = HandlerHelper.Text(ui, "Handler:Invert"), IsChecked = _gesture.Invert };
                _invert.Click += Invert_Click;
                panel.Children.Add(_invert);
            }
            HandlerHelper.PlaceUnder(this, panel, element);
        }

        /// <summary>
        /// The feature or its thumb wheel gesture is missing from the device.
        /// </summary>
        public bool IsError
        {
            get { return null == _gesture; }
        }

        /// <summary>
        /// The thumb wheel takes no keystroke: keys go nowhere.
        /// </summary>
        public void ExternalKeyFeeder(int vkCode, bool shift, bool control, bool alt, bool win)
        {
        }

        public void Kill()
        {
            _ui.TaskSelectKilled();
        }

        private void Tasks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _gesture.Task = HandlerHelper.SelectedTask(_tasks);
            HandlerHelper.Save(_ui, _featureId, (ushort)_gesture.Id);
        }

        private void Invert_Click(object sender, RoutedEventArgs e)
        {
            _gesture.Invert = true == _invert.IsChecked;
            HandlerHelper.Save(_ui, _featureId, (ushort)_gesture.Id);
        }
    }
}
