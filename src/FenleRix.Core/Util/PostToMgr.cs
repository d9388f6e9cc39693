using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using FenleRix.IPC.Message;

namespace FenleRix.Util
{
    /// <summary>
    /// The client of the device manager service. One message a line over the pipe FenleRixMgr, words split
    /// by one space: device and feature ids in hex, other numbers decimal, enum values by name.
    /// </summary>
    public static class PostToMgr
    {
        public const string PipeName = "FenleRixMgr";

        static Thread _reader;
        static StreamWriter _writer;

        /// <summary>
        /// Raised on the reader thread, once for each message of the manager.
        /// </summary>
        public static event Action<EventArgs> MessageReceived;

        /// <summary>
        /// Ids of the devices that arrived and have not departed. Each change puts a new list here, so
        /// a list once read may be enumerated while messages come in.
        /// </summary>
        public static List<uint> Devices { get; private set; } = new List<uint>();

        /// <summary>
        /// Starts the one reader thread, which waits until the manager is there.
        /// </summary>
        public static void Connect()
        {
            if (null != _reader)
            {
                return;
            }
            _reader = new Thread(Read);
            _reader.IsBackground = true;
            _reader.Start();
        }

        public static void SendFeatureSettingsChange(uint devId, ushort featureId, ushort value)
        {
            Send(string.Format("FeatureSettingsChange {0:x4} {1:x4} {2}", devId, featureId, value));
        }

        public static void SendRestoreDefaults(uint devId)
        {
            Send(string.Format("RestoreDefaults {0:x4}", devId));
        }

        public static void SendInstallPendingUpdates()
        {
            Send("InstallPendingUpdates");
        }

        public static void SendDeviceFirmwareVersionQuery(uint devId)
        {
            Send(string.Format("DeviceFirmwareVersionQuery {0:x4}", devId));
        }

        public static void SendSoftwareUpdate(SoftwareUpdateId id, uint param)
        {
            Send("SoftwareUpdate " + id + " " + param);
        }

        public static void SendGlobalButtonSwap(GlobalButtonSwapState state)
        {
            Send("GlobalButtonSwap " + state);
        }

        /// <summary>
        /// A message sent while there is no connection is dropped.
        /// </summary>
        static void Send(string line)
        {
            StreamWriter writer = _writer;
            if (null != writer)
            {
                lock (writer)
                {
                    writer.WriteLine(line);
                }
            }
        }

        static void Read()
        {
            // Asynchronous, so that a write is not held up by the read waiting on the same pipe.
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                pipe.Connect();
                StreamReader reader = new StreamReader(pipe);
                _writer = new StreamWriter(pipe) { AutoFlush = true };
                string line;
                while (null != (line = reader.ReadLine()))
                {
                    EventArgs e = Parse(line.Split(' '));
                    if (null != e && null != MessageReceived)
                    {
                        MessageReceived(e);
                    }
                }
                _writer = null;
            }
        }

        static EventArgs Parse(string[] words)
        {
            switch (words[0])
            {
                case "EnumerateDeviceBegin":
                    return new EnumerateDeviceBeginEventArgs();
                case "EnumerateDeviceEnd":
                    return new EnumerateDeviceEndEventArgs();
                case "DeviceArrived":
                    List<uint> arrived = new List<uint>(Devices);
                    if (!arrived.Contains(Hex(words[1])))
                    {
                        arrived.Add(Hex(words[1]));
                    }
                    Devices = arrived;
                    return new DeviceArrivedEventArgs(Hex(words[1]));
                case "DeviceDeparted":
                    List<uint> left = new List<uint>(Devices);
                    left.Remove(Hex(words[1]));
                    Devices = left;
                    return new DeviceDepartedEventArgs(Hex(words[1]));
                case "ConnectivityStatusChanged":
                    return new ConnectivityStatusChangedEventArgs(Hex(words[1]), "1" == words[2]);
                case "BatteryStatusChanged":
                    return new BatteryStatusChangedEventArgs(Hex(words[1]), int.Parse(words[2], CultureInfo.InvariantCulture));
                case "FirmwareVersionChanged":
                    return new FirmwareVersionChangedEventArgs(Hex(words[1]), string.Join(" ", words, 2, words.Length - 2));
                case "SoftwareUpdateResults":
                    return new SoftwareUpdateResultsEventArgs((SoftwareUpdateId)Enum.Parse(typeof(SoftwareUpdateId), words[1]),
                        uint.Parse(words[2], CultureInfo.InvariantCulture), (SoftwareUpdateResult)Enum.Parse(typeof(SoftwareUpdateResult), words[3]));
                case "ButtonSwapState":
                    return new ButtonSwapStateEventArgs((GlobalButtonSwapState)Enum.Parse(typeof(GlobalButtonSwapState), words[1]));
                case "DpiShiftUpdated":
                    return new DpiShiftUpdatedEventArgs(Hex(words[1]), (ushort)Hex(words[2]), int.Parse(words[3], CultureInfo.InvariantCulture));
                case "DeviceHostInfo":
                    return new DeviceHostInfoEventArgs(Hex(words[1]));
                default:
                    return null;
            }
        }

        static uint Hex(string word)
        {
            return uint.Parse(word, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }
    }
}
