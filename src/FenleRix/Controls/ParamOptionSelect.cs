/*
 * A choice row over one device parameter. The constructor selects the label whose paired value
 * equals the parameter's current value. When the base row reports a pick, Write stores that value
 * string in the parameter and returns it parsed as a ushort for saving.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FenleRix.Models.Device.Features;
using FenleRix.Views;

namespace FenleRix.Controls
{
    /// <summary>
    /// A choice of a device parameter's values; labels and values pair by index.
    /// </summary>
    public class ParamOptionSelect : OptionRow
    {
        readonly Parameter _parameter;
        readonly List<string> _values;
        readonly TextBlock _hint = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = Brushes.Gray };

        public ParamOptionSelect(IDeviceUI ui, ushort featureId, Parameter parameter, string label, List<string> labels, List<string> values)
            : base(ui, featureId, label)
        {
            _parameter = parameter;
            _values = values;
            // IndexOf gives -1 when the current value is not in the list, which leaves the
            // ComboBox with nothing selected.
            AddSelect(labels, values.IndexOf(parameter.Value));
            _panel.Children.Add(_hint);
        }

        public string ParamName
        {
            get { return _parameter.Name; }
        }

        /// <summary>
        /// The line under the choice.
        /// </summary>
        public string TextHint
        {
            get { return _hint.Text; }
            set { _hint.Text = value; }
        }

        protected override ushort Write(int index)
        {
            _parameter.Value = _values[index];
            // ushort.Parse throws unless the value string is a whole number from 0 to 65535.
            return ushort.Parse(_values[index]);
        }
    }
}
