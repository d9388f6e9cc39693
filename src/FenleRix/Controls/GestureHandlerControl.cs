/*
 * Adds a custom gestures switch and one task list for each gesture sharing the button's control id
 * to the button's task choice. The base constructor finds the button first, and when that fails
 * nothing here is built. Gestures are read from the device model on each load, and every pick
 * saves the whole device and notifies the manager. Turning the switch off resets the button's
 * gesture tasks to 0, then the switch state goes to the page.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FenleRix.Models;
using FenleRix.Models.Device.Features;
using FenleRix.Models.Device.Gestures;
using FenleRix.Views;

namespace FenleRix.Controls
{
    /// <summary>
    /// The key handler of a button with gestures: each pick is saved at once, and its custom gestures
    /// switch shows one task choice for each gesture of the button.
    /// </summary>
    public class GestureHandlerControl : KeyHandlerOptionsControl
    {
        readonly ushort _gestureFeatureId;
        readonly CustomGestureInfo _info;
        readonly CheckBox _customSwitch;
        readonly StackPanel _gestures = new StackPanel();

        public GestureHandlerControl(IDeviceUI ui, FrameworkElement element, ushort reprogFeatureId, ushort gestureFeatureId)
            : this(ui, element, reprogFeatureId, gestureFeatureId, null)
        {
        }

        /// <summary>
        /// The switch starts from the info when given, else on when any gesture of the button has a task.
        /// </summary>
        public GestureHandlerControl(IDeviceUI ui, FrameworkElement element, ushort reprogFeatureId, ushort gestureFeatureId, CustomGestureInfo info)
            : base(ui, element, reprogFeatureId)
        {
            // This is set after the base constructor has run, so from then on later picks and
            // keystrokes in the base list save at once.
            _savesAtOnce = true;
            _gestureFeatureId = gestureFeatureId;
            // With no feature or control id, the control stays empty and _info, the switch and the
            // gesture panel stay null.
            if (IsError)
            {
                return;
            }
            _info = info ?? new CustomGestureInfo { IsCustom = ButtonGestures().Exists(g => 0 != g.Task) };
            _customSwitch = new CheckBox { Content = HandlerHelper.Text(ui, "Handler:CustomGestures"), IsChecked = _info.IsCustom, Margin = new Thickness(0, 8, 0, 0) };
            _customSwitch.Click += CustomSwitch_Click;
            _panel.Children.Add(_customSwitch);
            _panel.Children.Add(_gestures);
            LoadGestures();
        }

        /// <summary>
        /// Gestures are matched by Cid against this button's control id; a missing gesture feature
        /// gives an empty list, so nothing is shown or reset.
        /// </summary>
        List<Gesture> ButtonGestures()
        {
            Feature feature = HandlerHelper.Feature(_ui, _gestureFeatureId);
            return null == feature ? new List<Gesture>() : feature.Gestures.FindAll(g => g.Cid == _cid);
        }

        /// <summary>
        /// The list is rebuilt from scratch on each call; while the switch is off the panel is
        /// still filled, only hidden.
        /// </summary>
        void LoadGestures()
        {
            _gestures.Children.Clear();
            _gestures.Visibility = _info.IsCustom ? Visibility.Visible : Visibility.Collapsed;
            foreach (Gesture gesture in ButtonGestures())
            {
                ComboBox choice = new ComboBox { Tag = gesture };
                HandlerHelper.FillTasks(_ui, choice, gesture.Tasks, gesture.Task);
                // The handler is attached after FillTasks, so setting the current selection saves
                // nothing.
                choice.SelectionChanged += GestureChoice_SelectionChanged;
                _gestures.Children.Add(new TextBlock { Text = HandlerHelper.Text(_ui, "Gesture:" + gesture.Id) });
                _gestures.Children.Add(choice);
            }
        }

        void SaveGesture(Gesture gesture)
        {
            // Writes the whole device file and sends the gesture's id as the changed value.
            HandlerHelper.Save(_ui, _gestureFeatureId, (ushort)gesture.Id);
        }

        /// <summary>
        /// Off clears the button's gestures; either way the page keeps the switch.
        /// </summary>
        private void CustomSwitch_Click(object sender, RoutedEventArgs e)
        {
            _info.IsCustom = true == _customSwitch.IsChecked;
            if (!_info.IsCustom)
            {
                // Each reset gesture saves the file and sends its own message.
                foreach (Gesture gesture in ButtonGestures())
                {
                    gesture.Task = 0;
                    SaveGesture(gesture);
                }
            }
            // Reloading shows the reset tasks; the page gets the control id plus 10000 as key,
            // e.g. cid 0x00C3 gives 10195.
            LoadGestures();
            ((ICustomGestureUpdates)_ui).UpdateCustomGestureInfo(_cid + 10000, _info);
        }

        private void GestureChoice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox choice = (ComboBox)sender;
            Gesture gesture = (Gesture)choice.Tag;
            // The picked item's Tag is stored in the Gesture object held by the device model, then
            // saved.
            gesture.Task = HandlerHelper.SelectedTask(choice);
            SaveGesture(gesture);
        }
    }
}
