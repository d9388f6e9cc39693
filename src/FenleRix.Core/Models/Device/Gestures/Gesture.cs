/*
 * A gesture as stored in device.xml: the task assigned to it, its inversion, its value within
 * Min..Max, the tasks it may take and the control it belongs to.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FenleRix.Models.Device.Gestures
{
    public class Gesture
    {
        [XmlAttribute]
        public int Id { get; set; }

        /// <summary>
        /// The control the gesture belongs to; 0 for wheel gestures.
        /// </summary>
        [XmlIgnore]
        public ushort Cid { get; set; }

        [XmlAttribute("Cid")]
        public string CidHex
        {
            get { return Cid.ToString("X4"); }
            set { Cid = Convert.ToUInt16(value, 16); }
        }

        /// <summary>
        /// Task id set by the gesture rows; 0 is what switching custom gestures off writes.
        /// </summary>
        [XmlAttribute]
        public int Task { get; set; }

        [XmlAttribute]
        public bool Invert { get; set; }

        /// <summary>
        /// GestureOptionSlider edits this from Min to Max in steps of 1.
        /// </summary>
        [XmlAttribute]
        public int Value { get; set; }

        [XmlAttribute]
        public int Min { get; set; }

        [XmlAttribute]
        public int Max { get; set; }

        public List<Features.Task> Tasks { get; set; } = new List<Features.Task>();
    }
}
