using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
using FenleRix.Util;
using FenleRix.Views;

namespace FenleRix.Controls
{
    /// <summary>
    /// What the handlers and option rows of the device page share.
    /// </summary>
    static class HandlerHelper
    {
        public static string Text(IDeviceUI ui, string key)
        {
            return ui.CoreWindow.Actual.TryFindResource(key) as string;
        }

        public static Feature Feature(IDeviceUI ui, ushort featureId)
        {
            return ui.DeviceModel.Device.Features.Find(f => f.FeatureId == featureId);
        }

        /// <summary>
        /// Saves the device and tells the manager which setting of the feature changed.
        /// </summary>
        public static void Save(IDeviceUI ui, ushort featureId, ushort value)
        {
            DeviceFactory.SerializeDevice(ui.DeviceModel.Device);
            PostToMgr.SendFeatureSettingsChange(ui.DeviceId, featureId, value);
        }

        /// <summary>
        /// Lists the tasks by their labels, each item's Tag its task id, with the current one chosen.
        /// </summary>
        public static void FillTasks(IDeviceUI ui, ComboBox box, List<Task> tasks, int current)
        {
            box.Items.Clear();
            foreach (Task task in tasks)
            {
                box.Items.Add(new ComboBoxItem { Content = Text(ui, "Task:" + task.TaskId), Tag = task.TaskId });
                if (current == task.TaskId)
                {
                    box.SelectedIndex = box.Items.Count - 1;
                }
            }
        }

        public static int SelectedTask(ComboBox box)
        {
            return (int)((FrameworkElement)box.SelectedItem).Tag;
        }

        /// <summary>
        /// Frames the content and places it under the hotspot, in the hotspot's own panel.
        /// </summary>
        public static void PlaceUnder(UserControl control, UIElement content, FrameworkElement hotspot)
        {
            control.Content = new Border
            {
                Background = Brushes.White,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(10),
                Child = content
            };
            Point at = hotspot.TranslatePoint(new Point(0, hotspot.ActualHeight), (UIElement)hotspot.Parent);
            control.HorizontalAlignment = HorizontalAlignment.Left;
            control.VerticalAlignment = VerticalAlignment.Top;
            control.Margin = new Thickness(at.X, at.Y, 0, 0);
        }
    }
}
