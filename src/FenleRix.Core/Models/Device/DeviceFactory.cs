using System.IO;
using System.Xml.Serialization;
using Calbelia;

namespace FenleRix.Models.Device
{
    public static class DeviceFactory
    {
        /// <summary>
        /// Writes the device to &lt;LocalDataCommon&gt;/&lt;id:x4&gt;/device.xml, where DeviceViewModel looks first.
        /// The file is written beside it and then put in its place, so the manager, which reads it on each
        /// change, never meets it open or half written.
        /// </summary>
        public static void SerializeDevice(Device device)
        {
            string folder = Path.Combine(SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.LocalDataCommon), device.Id.ToString("x4"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "device.xml");
            string written = file + ".new";
            using (FileStream stream = File.Create(written))
            {
                new XmlSerializer(typeof(Device)).Serialize(stream, device);
            }
            if (File.Exists(file))
            {
                File.Replace(written, file, null);
            }
            else
            {
                File.Move(written, file);
            }
        }
    }
}
