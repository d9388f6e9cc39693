using System.Xml;
using System.Xml.Serialization;

namespace FenleRix.Models.Device.Features
{
    public class Parameter
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        /// <summary>
        /// Every other attribute, e.g. minDPI and maxDPI of the sensor.
        /// </summary>
        [XmlAnyAttribute]
        public XmlAttribute[] OptionalAttributes { get; set; }
    }
}
