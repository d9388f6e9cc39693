/*
 * Event arguments that PostToMgr.Parse builds from the manager's lines and raises through
 * MessageReceived; a handler tells the messages apart by type. Messages about one device derive
 * from DeviceEventArgs, so DeviceId can be read from any of them.
 */
using System;
using FenleRix.IPC.Message;

namespace FenleRix.Util
{
    // The messages of the device manager, one class a message (see PostToMgr).

    public class EnumerateDeviceBeginEventArgs : EventArgs
    {
    }

    public class EnumerateDeviceEndEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A message about one device.
    /// </summary>
    public class DeviceEventArgs : EventArgs
    {
        /// <summary>
        /// The id is parsed from the message's second word as hex, e.g. "00c3" gives 195.
        /// </summary>
        public DeviceEventArgs(uint deviceId)
        {
            DeviceId = deviceId;
        }

        public uint DeviceId { get; }
    }

    /// <summary>
    /// By the time a handler sees this, PostToMgr.Devices already holds the id; a repeated arrival
    /// adds no duplicate but still raises the event.
    /// </summary>
    public class DeviceArrivedEventArgs : DeviceEventArgs
    {
        public DeviceArrivedEventArgs(uint deviceId) : base(deviceId)
        {
        }
    }

    /// <summary>
    /// By the time a handler sees this, the id is gone from PostToMgr.Devices; an unlisted id
    /// changes nothing.
    /// </summary>
    public class DeviceDepartedEventArgs : DeviceEventArgs
    {
        public DeviceDepartedEventArgs(uint deviceId) : base(deviceId)
        {
        }
    }

    public class DeviceHostInfoEventArgs : DeviceEventArgs
    {
        public DeviceHostInfoEventArgs(uint deviceId) : base(deviceId)
        {
        }
    }

    public class ConnectivityStatusChangedEventArgs : DeviceEventArgs
    {
        /// <summary>
        /// isConnected is true only when the third word is exactly "1"; any other word means
        /// disconnected.
        /// </summary>
        public ConnectivityStatusChangedEventArgs(uint deviceId, bool isConnected) : base(deviceId)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; }
    }

    public class BatteryStatusChangedEventArgs : DeviceEventArgs
    {
        public BatteryStatusChangedEventArgs(uint deviceId, int level) : base(deviceId)
        {
            Level = level;
        }

        /// <summary>
        /// Percent.
        /// </summary>
        public int Level { get; }
    }

    public class FirmwareVersionChangedEventArgs : DeviceEventArgs
    {
        /// <summary>
        /// version is every word after the id joined by single spaces, so it may contain spaces.
        /// </summary>
        public FirmwareVersionChangedEventArgs(uint deviceId, string version) : base(deviceId)
        {
            Version = version;
        }

        public string Version { get; }
    }

    public class DpiShiftUpdatedEventArgs : DeviceEventArgs
    {
        /// <summary>
        /// featureId is parsed as hex and cast to ushort, so only its low 16 bits are kept; value
        /// is decimal.
        /// </summary>
        public DpiShiftUpdatedEventArgs(uint deviceId, ushort featureId, int value) : base(deviceId)
        {
            FeatureId = featureId;
            Value = value;
        }

        public ushort FeatureId { get; }
        public int Value { get; }
    }

    public class SoftwareUpdateResultsEventArgs : EventArgs
    {
        /// <summary>
        /// swId and result come from words 1 and 3 by enum name, swIdParameter from word 2 in
        /// decimal.
        /// </summary>
        public SoftwareUpdateResultsEventArgs(SoftwareUpdateId swId, uint swIdParameter, SoftwareUpdateResult result)
        {
            SwId = swId;
            SwIdParameter = swIdParameter;
            Result = result;
        }

        public SoftwareUpdateId SwId { get; }
        public uint SwIdParameter { get; }
        public SoftwareUpdateResult Result { get; }
    }

    public class ButtonSwapStateEventArgs : EventArgs
    {
        public ButtonSwapStateEventArgs(GlobalButtonSwapState state)
        {
            State = state;
        }

        public GlobalButtonSwapState State { get; }
    }
}
