/*
 * A device as read from and written to device.xml: its id, its name and its features.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FenleRix.Models.Device
{
    public class Device
    {
        [XmlIgnore]
        public uint Id { get; set; }

        [XmlAttribute("Id")]
        public string IdHex
        {
            // Four lowercase hex digits, e.g. 195 gives "00c3"; the setter parses hex back.
            get { return Id.ToString("x4"); }
            set { Id = Convert.ToUInt32(value, 16); }
        }

        public string Name { get; set; }

        public List<Features.Feature> Features { get; set; } = new List<Features.Feature>();
    }
}
