/*
 * One device feature as stored in device.xml, keyed by a hex id and holding its parameters,
 * buttons and gestures; the page looks it up by FeatureId.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FenleRix.Models.Device.Features
{
    public class Feature
    {
        [XmlIgnore]
        public ushort FeatureId { get; set; }

        [XmlAttribute("FeatureId")]
        public string FeatureIdHex
        {
            // Uppercase, e.g. 195 gives "00C3"; on set, text above FFFF overflows a ushort.
            get { return FeatureId.ToString("X4"); }
            set { FeatureId = Convert.ToUInt16(value, 16); }
        }

        public List<Parameter> Parameters { get; set; } = new List<Parameter>();

        public List<ControlId> ControlIds { get; set; } = new List<ControlId>();

        public List<Gestures.Gesture> Gestures { get; set; } = new List<Gestures.Gesture>();
    }
}
