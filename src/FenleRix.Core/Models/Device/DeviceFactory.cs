using System.IO;
using System.Xml.Serialization;
using Calbelia;

namespace FenleRix.Models.Device
{
    public static class DeviceFactory
    {
        /// <summary>
        /// Writes the device to &lt;LocalDataCommon&gt;/&lt;id:x4&gt;/device.xml, where DeviceViewModel looks first.
        /// </summary>
        public static void SerializeDevice(Device device)
        {
            string folder = Path.Combine(SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.LocalDataCommon), device.Id.ToString("x4"));
            Directory.CreateDirectory(folder);
            using (FileStream stream = File.Create(Path.Combine(folder, "device.xml")))
            {
                new XmlSerializer(typeof(Device)).Serialize(stream, device);
            }
        }
    }
}
