using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using FenleRix.Models.Device.Features;
using FenleRix.Util;
using FenleRix.Views;

namespace FenleRix.Controls
{
    public enum PointerType
    {
        /// <summary>
        /// A button: the task of the control id in the hotspot's Tag.
        /// </summary>
        Button,
        /// <summary>
        /// The thumb wheel: the task of gesture 45.
        /// </summary>
        Hiresvscroll
    }

    /// <summary>
    /// A callout under a hovered hotspot with the label of its current task. It fades in and takes no
    /// mouse input, so it does not take the hover from the hotspot.
    /// </summary>
    public class KeyFunctionPointerControl : UserControl
    {
        public KeyFunctionPointerControl(IDeviceUI ui, FrameworkElement element, ushort featureId, PointerType type = PointerType.Button)
        {
            IsHitTestVisible = false;
            Feature feature = HandlerHelper.Feature(ui, featureId);
            int taskId = PointerType.Hiresvscroll == type
                ? feature.Gestures.Find(g => ThumbwheelHandlerControl.ThumbWheelGestureId == g.Id).Task
                : feature.ControlIds.Find(c => c.Id == Extensions.TryParseHexStringToInt32(element.Tag as string)).Task.TaskId;
            HandlerHelper.PlaceUnder(this, new TextBlock { Text = HandlerHelper.Text(ui, "Task:" + taskId) }, element);
            BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));
        }

        /// <summary>
        /// Stops the fade.
        /// </summary>
        public void CleanUp()
        {
            BeginAnimation(OpacityProperty, null);
        }
    }
}
