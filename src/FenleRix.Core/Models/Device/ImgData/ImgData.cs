/*
 * Image data of a device: five scale factors and a list of image files, each named by a key.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FenleRix.Models.Device.ImgData
{
    public class ImgData
    {
        public double ImgScale { get; set; }
        public double ImgScale2 { get; set; }
        public double ImgScale3 { get; set; }
        public double ImgScale4 { get; set; }
        public double ImgScale7 { get; set; }

        public List<ImageRef> ImageRefs { get; set; } = new List<ImageRef>();
    }

    /// <summary>
    /// One image entry; both values are serialized as XML attributes.
    /// </summary>
    public class ImageRef
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Filename { get; set; }
    }
}
