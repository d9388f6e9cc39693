// Stand-in for the device manager service: the host program that drives the mouse hardware. It is not
// that service. It serves the pipe FenleRixMgr to one program at a time, reports its one stand-in device
// (6b012), answers the program's messages and prints every line it gets, with the saved settings it would
// send to the hardware. Console lines stand in for what a person does to the hardware:
// battery <percent>, dpi <value>, depart [<device>], arrive [<device>], hostinfo. Depart and arrive act on
// 6b012 unless a hex device id is given; another id lets a second device arrive, for "Your devices".
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using FenleRix.Models;
using FenleRix.Models.Device.Features;
using FenleRix.Models.Device.Gestures;
using FenleRix.Util;

namespace FenleRixMgr
{
    public class Manager
    {
        const string Device = "6b012";
        const string FirmwareVersion = "12.01 B0009";

        readonly TextWriter _out;
        readonly object _lock = new object();
        StreamWriter _program;
        int _battery = 80;
        bool _holdsUpdate = true;
        string _swapState = "NormalState";

        public Manager(TextWriter output)
        {
            _out = output;
        }

        public static void Main()
        {
            Manager manager = new Manager(Console.Out);
            Thread console = new Thread(() =>
            {
                string line;
                while (null != (line = Console.ReadLine()))
                {
                    manager.Command(line);
                }
            });
            console.IsBackground = true;
            console.Start();
            Console.WriteLine("FenleRixMgr stand-in: serving the pipe " + PostToMgr.PipeName);
            manager.Serve();
        }

        /// <summary>
        /// Serves one program after the other, forever.
        /// </summary>
        public void Serve()
        {
            while (true)
            {
                using (NamedPipeServerStream pipe = new NamedPipeServerStream(PostToMgr.PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    pipe.WaitForConnection();
                    StreamReader reader = new StreamReader(pipe);
                    lock (_lock)
                    {
                        _program = new StreamWriter(pipe) { AutoFlush = true };
                    }
                    Send("EnumerateDeviceBegin");
                    Send("DeviceArrived " + Device);
                    Send("ConnectivityStatusChanged " + Device + " 1");
                    Send("BatteryStatusChanged " + Device + " " + _battery);
                    Send("EnumerateDeviceEnd");
                    Send("ButtonSwapState " + _swapState);
                    string line;
                    while (null != (line = reader.ReadLine()))
                    {
                        _out.WriteLine(line);
                        Answer(line.Split(' '));
                    }
                    lock (_lock)
                    {
                        _program = null;
                    }
                }
            }
        }

        /// <summary>
        /// A console line: what a person does to the hardware.
        /// </summary>
        public void Command(string line)
        {
            string[] words = line.Split(' ');
            switch (words[0])
            {
                case "battery":
                    _battery = int.Parse(words[1]);
                    Send("BatteryStatusChanged " + Device + " " + _battery);
                    break;
                case "dpi":
                    Send("DpiShiftUpdated " + Device + " 2201 " + int.Parse(words[1]));
                    break;
                case "depart":
                    Send("DeviceDeparted " + (words.Length > 1 ? words[1] : Device));
                    break;
                case "arrive":
                    Send("DeviceArrived " + (words.Length > 1 ? words[1] : Device));
                    break;
                case "hostinfo":
                    Send("DeviceHostInfo " + Device);
                    break;
            }
        }

        void Answer(string[] words)
        {
            switch (words[0])
            {
                case "FeatureSettingsChange":
                    PrintFeatures(words[1], words[2]);
                    break;
                case "RestoreDefaults":
                    PrintFeatures(words[1], null);
                    break;
                case "DeviceFirmwareVersionQuery":
                    Send("FirmwareVersionChanged " + Device + " " + FirmwareVersion);
                    break;
                case "SoftwareUpdate":
                    if ("Rescan" == words[1])
                    {
                        Send("SoftwareUpdateResults Rescan 0 " + (_holdsUpdate ? "Updates_Exist" : "Complete"));
                    }
                    break;
                case "InstallPendingUpdates":
                    _holdsUpdate = false;
                    Send("SoftwareUpdateResults Install 0 InstallSuccess");
                    break;
                case "GlobalButtonSwap":
                    _swapState = words[1];
                    Send("ButtonSwapState " + _swapState);
                    break;
            }
        }

        /// <summary>
        /// Prints what it would send to the hardware: the saved values of one feature, or of all when
        /// featureId is null.
        /// </summary>
        void PrintFeatures(string deviceId, string featureId)
        {
            DeviceViewModel model = new DeviceViewModel(Convert.ToUInt32(deviceId, 16));
            foreach (Feature feature in model.Device.Features.Where(f => null == featureId || f.FeatureId == Convert.ToUInt16(featureId, 16)))
            {
                foreach (Parameter parameter in feature.Parameters)
                {
                    _out.WriteLine("  to hardware: {0} {1}={2}", feature.FeatureIdHex, parameter.Name, parameter.Value);
                }
                foreach (ControlId control in feature.ControlIds)
                {
                    _out.WriteLine("  to hardware: {0} control {1} task {2} {3}", feature.FeatureIdHex, control.IdHex, control.Task.TaskId, control.Task.Keystroke);
                }
                foreach (Gesture gesture in feature.Gestures)
                {
                    _out.WriteLine("  to hardware: {0} gesture {1} task {2} invert {3} value {4}", feature.FeatureIdHex, gesture.Id, gesture.Task, gesture.Invert, gesture.Value);
                }
            }
        }

        void Send(string line)
        {
            lock (_lock)
            {
                if (null != _program)
                {
                    _program.WriteLine(line);
                }
            }
        }
    }
}
