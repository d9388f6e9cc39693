using System.Collections.Generic;
using FenleRix.Models.Device.Features;
using FenleRix.Views;

namespace FenleRix.Controls
{
    /// <summary>
    /// A slider over a device parameter. The list gives name (the parameter it writes, "cur" when
    /// absent), value or cur, min, max, step and def.
    /// </summary>
    public class ParamOptionSlider : OptionRow
    {
        readonly string _paramName;

        public ParamOptionSlider(IDeviceUI ui, ushort featureId, string label, List<Parameter> parameters) : base(ui, featureId, label)
        {
            _paramName = Find(parameters, "name") ?? "cur";
            string value = Find(parameters, "value") ?? Find(parameters, "cur") ?? Find(parameters, "def");
            AddSlider(int.Parse(Find(parameters, "min")), int.Parse(Find(parameters, "max")), int.Parse(Find(parameters, "step") ?? "1"), int.Parse(value), true);
        }

        /// <summary>
        /// From the page (fromUI false) this only moves the slider, without saving or sending.
        /// </summary>
        public void UpdateValue(int value, bool fromUI)
        {
            MoveSlider(value, fromUI);
        }

        protected override ushort Write(int value)
        {
            HandlerHelper.Feature(_ui, FeatureId).Parameters.Find(p => p.Name == _paramName).Value = value.ToString();
            return (ushort)value;
        }

        static string Find(List<Parameter> parameters, string name)
        {
            Parameter parameter = parameters.Find(p => p.Name == name);
            return null == parameter ? null : parameter.Value;
        }
    }
}
