/*
 * Runs the Manager's Serve loop on a background thread in this process and connects PostToMgr to
 * it once for the class. The messages received on connect are recorded. Tests send through
 * PostToMgr and wait for the reply with Answer, or poll the manager's printed lines, or inject
 * hardware events with Manager.Command. Manager state carries over between tests: after the
 * install in the rescan test, later rescans answer Complete.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenleRix.IPC.Message;
using FenleRix.Models;
using FenleRix.Models.Device;
using FenleRix.Util;
using FenleRixMgr;
using Xunit;
using static FenleRix.Tests.TestData;

namespace FenleRix.Tests
{
    /// <summary>
    /// The stand-in manager in this process, and the program's one connection to it.
    /// </summary>
    public class ManagerFixture
    {
        /// <summary>
        /// Wrapped with TextWriter.Synchronized, because the manager writes from its Serve thread
        /// while tests call ToString.
        /// </summary>
        public readonly StringWriter Printed = new StringWriter();
        public readonly Manager Manager;
        /// <summary>
        /// Holds the connect messages in arrival order for
        /// OnConnectTheDeviceArrivesConnectedWithItsBattery.
        /// </summary>
        public readonly ConcurrentQueue<EventArgs> OnConnect = new ConcurrentQueue<EventArgs>();

        public ManagerFixture()
        {
            Manager = new Manager(TextWriter.Synchronized(Printed));
            new Thread(Manager.Serve) { IsBackground = true }.Start();
            // Subscribing before Connect means no early message is missed.
            PostToMgr.MessageReceived += OnConnect.Enqueue;
            PostToMgr.Connect();
            // ButtonSwapState is the last message on connect.
            Assert.True(SpinWait.SpinUntil(() => OnConnect.Any(e => e is ButtonSwapStateEventArgs), 10000));
            // Later messages stay out of the queue, so it holds only those up to the first
            // ButtonSwapState.
            PostToMgr.MessageReceived -= OnConnect.Enqueue;
        }
    }

    [Collection("SavedDevice")]
    public class PostToMgrTests : IClassFixture<ManagerFixture>
    {
        readonly ManagerFixture _mgr;

        public PostToMgrTests(ManagerFixture mgr)
        {
            _mgr = mgr;
        }

        /// <summary>
        /// Sends and waits for the first message of type T that matches.
        /// </summary>
        static T Answer<T>(Action send, Func<T, bool> match = null) where T : EventArgs
        {
            TaskCompletionSource<T> got = new TaskCompletionSource<T>();
            Action<EventArgs> handler = e =>
            {
                if (e is T t && (null == match || match(t)))
                {
                    // TrySetResult keeps the first match and ignores any later ones.
                    got.TrySetResult(t);
                }
            };
            // Subscribing before send ensures a fast reply cannot arrive unheard.
            PostToMgr.MessageReceived += handler;
            try
            {
                send();
                Assert.True(got.Task.Wait(5000), "no " + typeof(T).Name);
                return got.Task.Result;
            }
            finally
            {
                // Unsubscribing in finally keeps a failed wait from leaving handlers on the static
                // event.
                PostToMgr.MessageReceived -= handler;
            }
        }

        void AssertPrinted(string text)
        {
            // Polls, because the manager prints each line on its own thread after reading it.
            Assert.True(SpinWait.SpinUntil(() => _mgr.Printed.ToString().Contains(text), 5000), "not printed: " + text + "\n" + _mgr.Printed);
        }

        [Fact]
        public void OnConnectTheDeviceArrivesConnectedWithItsBattery()
        {
            EventArgs[] messages = _mgr.OnConnect.ToArray();

            // The order is exactly the one Serve sends right after a connection.
            Assert.IsType<EnumerateDeviceBeginEventArgs>(messages[0]);
            Assert.Equal(DeviceId, Assert.IsType<DeviceArrivedEventArgs>(messages[1]).DeviceId);
            Assert.True(Assert.IsType<ConnectivityStatusChangedEventArgs>(messages[2]).IsConnected);
            // 80 is the manager's starting level; the battery 15 command in a later test cannot
            // affect it, since these messages were recorded in the fixture.
            Assert.Equal(80, Assert.IsType<BatteryStatusChangedEventArgs>(messages[3]).Level);
            Assert.IsType<EnumerateDeviceEndEventArgs>(messages[4]);
            Assert.Equal(GlobalButtonSwapState.NormalState, Assert.IsType<ButtonSwapStateEventArgs>(messages[5]).State);
            Assert.Contains(DeviceId, PostToMgr.Devices);
        }

        [Fact]
        public void FirmwareQueryIsAnsweredWithTheDeviceVersion()
        {
            FirmwareVersionChangedEventArgs e = Answer<FirmwareVersionChangedEventArgs>(() => PostToMgr.SendDeviceFirmwareVersionQuery(DeviceId));

            Assert.Equal(DeviceId, e.DeviceId);
            Assert.Equal("12.01 B0009", e.Version);
        }

        [Fact]
        public void RescanFindsTheUpdateUntilItIsInstalled()
        {
            SoftwareUpdateResultsEventArgs e = Answer<SoftwareUpdateResultsEventArgs>(() => PostToMgr.SendSoftwareUpdate(SoftwareUpdateId.Rescan, 0));
            Assert.Equal(SoftwareUpdateId.Rescan, e.SwId);
            Assert.Equal(0u, e.SwIdParameter);
            Assert.Equal(SoftwareUpdateResult.Updates_Exist, e.Result);

            // No match is passed, so the first SoftwareUpdateResults message after the install is
            // taken.
            e = Answer<SoftwareUpdateResultsEventArgs>(PostToMgr.SendInstallPendingUpdates);
            Assert.Equal(SoftwareUpdateId.Install, e.SwId);
            Assert.Equal(SoftwareUpdateResult.InstallSuccess, e.Result);

            e = Answer<SoftwareUpdateResultsEventArgs>(() => PostToMgr.SendSoftwareUpdate(SoftwareUpdateId.Rescan, 0));
            Assert.Equal(SoftwareUpdateResult.Complete, e.Result);
        }

        [Fact]
        public void GlobalButtonSwapComesBackAsTheState()
        {
            Assert.Equal(GlobalButtonSwapState.SwapState, Answer<ButtonSwapStateEventArgs>(() => PostToMgr.SendGlobalButtonSwap(GlobalButtonSwapState.SwapState)).State);
            // Swapping back leaves the manager in NormalState for later tests.
            Assert.Equal(GlobalButtonSwapState.NormalState, Answer<ButtonSwapStateEventArgs>(() => PostToMgr.SendGlobalButtonSwap(GlobalButtonSwapState.NormalState)).State);
        }

        [Fact]
        public void SavedSettingsReachTheManager()
        {
            RemoveSavedDevice();
            try
            {
                DeviceViewModel model = new DeviceViewModel(DeviceId);
                Feature(model.Device, 0x2201).Parameters.Single().Value = "2400";
                // Saved before sending, because the manager reads the saved device when the
                // message arrives.
                DeviceFactory.SerializeDevice(model.Device);
                PostToMgr.SendFeatureSettingsChange(DeviceId, 0x2201, 2400);
                // The manager echoes each received line: a hex feature id, then the value.
                AssertPrinted("FeatureSettingsChange 6b012 2201 2400");
                AssertPrinted("to hardware: 2201 sensor=2400");

                // Mirrors restore defaults: a fresh defaults instance is assigned and saved.
                model.Device = model.DefaultDevice;
                DeviceFactory.SerializeDevice(model.Device);
                PostToMgr.SendRestoreDefaults(DeviceId);
                AssertPrinted("RestoreDefaults 6b012");
                AssertPrinted("to hardware: 2201 sensor=1000");
                // Default task 157 for control 00C4 matches the packed values checked in
                // ModelTests.
                AssertPrinted("to hardware: 1B04 control 00C4 task 157");
            }
            finally
            {
                RemoveSavedDevice();
            }
        }

        [Fact]
        public void HardwareEventsReachTheProgram()
        {
            Assert.Equal(15, Answer<BatteryStatusChangedEventArgs>(() => _mgr.Manager.Command("battery 15")).Level);
            DpiShiftUpdatedEventArgs dpi = Answer<DpiShiftUpdatedEventArgs>(() => _mgr.Manager.Command("dpi 1600"));
            Assert.Equal(0x2201, dpi.FeatureId);
            Assert.Equal(1600, dpi.Value);
            Assert.Equal(DeviceId, Answer<DeviceHostInfoEventArgs>(() => _mgr.Manager.Command("hostinfo")).DeviceId);

            // With no id given, the command departs 6b012.
            Answer<DeviceDepartedEventArgs>(() => _mgr.Manager.Command("depart"));
            Assert.DoesNotContain(DeviceId, PostToMgr.Devices);
            Answer<DeviceArrivedEventArgs>(() => _mgr.Manager.Command("arrive"));
            Answer<DeviceArrivedEventArgs>(() => _mgr.Manager.Command("arrive"));
            // Arriving twice leaves a single entry, so Devices holds no duplicates.
            Assert.Equal(new[] { DeviceId }, PostToMgr.Devices);
        }
    }
}
