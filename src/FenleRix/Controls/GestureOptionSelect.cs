/*
 * A select row that maps each label to a task and inversion pair of one gesture; a pick writes
 * both into the gesture and returns its id.
 */
using System.Collections.Generic;
using FenleRix.Models.Device.Gestures;
using FenleRix.Views;

namespace FenleRix.Controls
{
    /// <summary>
    /// A choice of a gesture's task and inversion; tasks, labels and inverts pair by index.
    /// </summary>
    public class GestureOptionSelect : OptionRow
    {
        readonly Gesture _gesture;
        readonly List<int> _tasks;
        readonly List<bool> _inverts;

        public GestureOptionSelect(IDeviceUI ui, Gesture gesture, string label, List<int> tasks, List<string> labels, List<bool> inverts)
            : base(ui, 0x6501, label)
        {
            _gesture = gesture;
            _tasks = tasks;
            _inverts = inverts;
            // inverts must be at least as long as tasks. The last index matching both task and
            // inversion wins; with no match, -1 goes to AddSelect.
            int selected = -1;
            for (int i = 0; i < tasks.Count; i++)
            {
                if (tasks[i] == gesture.Task && inverts[i] == gesture.Invert)
                {
                    selected = i;
                }
            }
            AddSelect(labels, selected);
        }

        protected override ushort Write(int index)
        {
            // index must be valid in both lists; both values go into the Gesture object held by
            // the device model.
            _gesture.Task = _tasks[index];
            _gesture.Invert = _inverts[index];
            return (ushort)_gesture.Id;
        }
    }
}
