using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FenleRix.Models.Device.Features
{
    /// <summary>
    /// A button of the device, with the task assigned to it and the tasks it may take.
    /// </summary>
    public class ControlId
    {
        [XmlIgnore]
        public ushort Id { get; set; }

        [XmlAttribute("Id")]
        public string IdHex
        {
            get { return Id.ToString("X4"); }
            set { Id = Convert.ToUInt16(value, 16); }
        }

        public Task Task { get; set; }

        public List<Task> Tasks { get; set; } = new List<Task>();
    }
}
