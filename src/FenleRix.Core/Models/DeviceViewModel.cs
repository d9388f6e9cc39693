using System.IO;
using Calbelia;

namespace FenleRix.Models
{
    public class DeviceViewModel
    {
        const string DeviceFile = "device";
        readonly string _packedFolder;

        /// <summary>
        /// The saved device in the common data folder wins over the packed one.
        /// </summary>
        public DeviceViewModel(uint deviceId)
        {
            string folder = deviceId.ToString("x4");
            // The packed data sits five levels above the output folder, as the view finds it.
            string asmFolder = Path.GetDirectoryName(typeof(DeviceViewModel).Assembly.Location);
            _packedFolder = Path.Combine(asmFolder, "..", "..", "..", "..", "..", "Support_Files", "devices", folder);
            string localFolder = Path.Combine(SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.LocalDataCommon), folder);
            Device = ModelFactory<Device.Device>.CreateModel(DeviceFile, new string[] { localFolder, _packedFolder });
        }

        public Device.Device Device { get; set; }

        /// <summary>
        /// The packed device, read anew on every get, so it is never the instance held in Device.
        /// </summary>
        public Device.Device DefaultDevice
        {
            get { return ModelFactory<Device.Device>.CreateModel(DeviceFile, new string[] { _packedFolder }); }
        }

        public string DeviceName
        {
            get { return Device.Name; }
        }
    }
}
