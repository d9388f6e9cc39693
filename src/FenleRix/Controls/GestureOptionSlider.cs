using FenleRix.Models.Device.Gestures;
using FenleRix.Views;

namespace FenleRix.Controls
{
    /// <summary>
    /// What a gesture slider edits. Direction: the gesture's Value within Min..Max.
    /// </summary>
    public enum GestureSliderDataSource
    {
        Direction
    }

    /// <summary>
    /// A slider over a gesture's value, labelled by the resource Gesture:&lt;id&gt;.
    /// </summary>
    public class GestureOptionSlider : OptionRow
    {
        readonly Gesture _gesture;

        public GestureOptionSlider(IDeviceUI ui, Gesture gesture, GestureSliderDataSource source, bool isShowingHints)
            : base(ui, 0x6501, HandlerHelper.Text(ui, "Gesture:" + gesture.Id))
        {
            _gesture = gesture;
            AddSlider(gesture.Min, gesture.Max, 1, gesture.Value, isShowingHints);
        }

        protected override ushort Write(int value)
        {
            _gesture.Value = value;
            return (ushort)_gesture.Id;
        }
    }
}
