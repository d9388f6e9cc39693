using System.Xml.Serialization;

namespace FenleRix.Models.Device.Features
{
    public class Task
    {
        [XmlAttribute]
        public int TaskId { get; set; }

        /// <summary>
        /// The keys sent by the keystroke task.
        /// </summary>
        [XmlAttribute]
        public string Keystroke { get; set; }
    }
}
