/*
 * Tests the device model against the packed support files. They check what a fresh load contains,
 * then a save and read-back round trip that edits a parameter, a control task and gestures.
 * Another test saves while a second thread reads the saved device. The rest check ModelFactory's
 * folder order, the image data tables and hex parsing. Tests that touch the saved folder delete it
 * before and after themselves.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FenleRix.Models;
using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
using FenleRix.Models.Device.ImgData;
using FenleRix.Util;
using Xunit;
using static FenleRix.Tests.TestData;

namespace FenleRix.Tests
{
    /// <summary>
    /// Shares the collection with PostToMgrTests, so no two tests write or delete the saved device
    /// at once.
    /// </summary>
    [Collection("SavedDevice")]
    public class ModelTests
    {
        [Fact]
        public void PackedDeviceLoadsWithItsFeatures()
        {
            // With no saved copy left by an earlier test, the values checked below are those of
            // the packed device.
            RemoveSavedDevice();
            DeviceViewModel model = new DeviceViewModel(DeviceId);

            Assert.Equal(DeviceId, model.Device.Id);
            Assert.Equal("Wireless Mouse 6B012", model.DeviceName);
            Parameter sensor = Feature(model.Device, 0x2201).Parameters.Single(p => p.Name == "sensor");
            Assert.Equal("200", sensor.OptionalAttributes.Single(a => a.Name == "minDPI").Value);
            List<ControlId> controls = Feature(model.Device, 0x1B04).ControlIds;
            // The order matters, because Assert.Equal compares the sequences element by element.
            Assert.Equal(new ushort[] { 0x0052, 0x0053, 0x0056, 0x00C3, 0x00C4 }, controls.Select(c => c.Id));
            Assert.Equal(new[] { 10, 11, 12, 13, 157 }, controls.Select(c => c.Task.TaskId));
            // controls[3] is 0x00C3: its current task is 13, and its list of choices also offers
            // task 20.
            Assert.Contains(controls[3].Tasks, t => t.TaskId == 20);
            Assert.Equal(3, Feature(model.Device, 0x6501).Gestures.Single(g => g.Id == 45).Task);
        }

        [Fact]
        public void SavedDeviceIsReadBackWhileDefaultDeviceStaysPacked()
        {
            RemoveSavedDevice();
            try
            {
                DeviceViewModel model = new DeviceViewModel(DeviceId);
                // One edit of each kind follows: a parameter value, a control's task and
                // keystroke, a gesture's invert flag, its value and its task.
                Feature(model.Device, 0x2201).Parameters.Single(p => p.Name == "sensor").Value = "2400";
                Feature(model.Device, 0x1B04).ControlIds.Single(c => c.Id == 0x0053).Task = new Task { TaskId = 20, Keystroke = "Ctrl+C" };
                Feature(model.Device, 0x6501).Gestures.Single(g => g.Id == 45).Invert = true;
                Feature(model.Device, 0x6501).Gestures.Single(g => g.Id == 46).Value = 8;
                Feature(model.Device, 0x6501).Gestures.First(g => g.Cid == 0x00C3).Task = 14;
                DeviceFactory.SerializeDevice(model.Device);

                DeviceViewModel reloaded = new DeviceViewModel(DeviceId);
                Assert.Equal("2400", Feature(reloaded.Device, 0x2201).Parameters.Single(p => p.Name == "sensor").Value);
                Assert.Equal("Ctrl+C", Feature(reloaded.Device, 0x1B04).ControlIds.Single(c => c.Id == 0x0053).Task.Keystroke);
                Assert.True(Feature(reloaded.Device, 0x6501).Gestures.Single(g => g.Id == 45).Invert);
                Assert.Equal(8, Feature(reloaded.Device, 0x6501).Gestures.Single(g => g.Id == 46).Value);
                Assert.Equal(14, Feature(reloaded.Device, 0x6501).Gestures.First(g => g.Cid == 0x00C3).Task);
                // maxDPI was not edited, yet it must survive the round trip through the saved
                // copy.
                Assert.Equal("4000", Feature(reloaded.Device, 0x2201).Parameters.Single().OptionalAttributes.Single(a => a.Name == "maxDPI").Value);

                // Restore defaults assigns DefaultDevice to Device: it must be the packed values, in a new instance.
                Device defaults = reloaded.DefaultDevice;
                // Each read of DefaultDevice builds a new instance, so editing the device it was
                // assigned to cannot change later defaults.
                Assert.NotSame(defaults, reloaded.DefaultDevice);
                // The default is 1000, although the saved copy holds 2400.
                Assert.Equal("1000", Feature(defaults, 0x2201).Parameters.Single(p => p.Name == "sensor").Value);
                reloaded.Device = defaults;
                DeviceFactory.SerializeDevice(reloaded.Device);
                Assert.Equal("1000", Feature(new DeviceViewModel(DeviceId).Device, 0x2201).Parameters.Single().Value);
                // Even after Device has been replaced by a defaults instance and saved,
                // DefaultDevice still gives 1000.
                Assert.Equal("1000", Feature(reloaded.DefaultDevice, 0x2201).Parameters.Single().Value);
            }
            finally
            {
                // This runs in finally, so a failing assert leaves no saved device behind for the
                // next test.
                RemoveSavedDevice();
            }
        }

        /// <summary>
        /// The manager reads the saved device on each change, while the program may save the next one
        /// (a slider moved by the arrow keys saves each step).
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task SavingWhileTheManagerReadsTheSavedDeviceFailsNeitherSide()
        {
            RemoveSavedDevice();
            try
            {
                Device device = new DeviceViewModel(DeviceId).Device;
                // Saving once first means the reader thread finds a file from its very first read.
                DeviceFactory.SerializeDevice(device);
                int reads = 0;
                using (ManualResetEventSlim saved = new ManualResetEventSlim())
                {
                    System.Threading.Tasks.Task manager = System.Threading.Tasks.Task.Run(() =>
                    {
                        // Counts reads until the writer sets saved. Any exception in a read, such
                        // as a half-written file, faults this task.
                        for (; !saved.IsSet; Interlocked.Increment(ref reads))
                        {
                            Assert.Equal(device.Features.Count, new DeviceViewModel(DeviceId).Device.Features.Count);
                        }
                    });
                    try
                    {
                        // The loop stops after 300 reads or when the reader has ended. A reader
                        // that fails early therefore stops the writer instead of leaving it
                        // looping.
                        while (Volatile.Read(ref reads) < 300 && !manager.IsCompleted)
                        {
                            DeviceFactory.SerializeDevice(device);
                        }
                    }
                    finally
                    {
                        // Set in finally, so the reader loop ends even if SerializeDevice throws.
                        saved.Set();
                    }
                    // Rethrows any assertion or read error from the reader thread.
                    await manager;
                }
            }
            finally
            {
                RemoveSavedDevice();
            }
        }

        [Fact]
        public void ModelFactoryTakesTheFirstFolderThatHasTheFile()
        {
            // A random name under temp gives a folder that exists but holds no device.xml.
            string empty = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(empty);
            try
            {
                // The empty folder lacks the file, so the packed folder supplies it.
                Assert.Equal("Wireless Mouse 6B012", ModelFactory<Device>.CreateModel("device", new[] { empty, PackedFolder }).Name);
                // When no listed folder has the file, the result is null.
                Assert.Null(ModelFactory<Device>.CreateModel("device", new[] { empty }));
                File.WriteAllText(Path.Combine(empty, "device.xml"), "<Device Id=\"1\"><Name>First</Name></Device>");
                // Once the first folder has the file, it wins even though the packed folder comes
                // later.
                Assert.Equal("First", ModelFactory<Device>.CreateModel("device", new[] { empty, PackedFolder }).Name);
            }
            finally
            {
                Directory.Delete(empty, true);
            }
        }

        [Fact]
        public void ImgDataLoadsScalesAndImageRefs()
        {
            ImgData data = ModelFactory<ImgData>.CreateModel("imgdata", new[] { PackedFolder });

            Assert.Equal(1.0, data.ImgScale);
            Assert.Equal(0.75, data.ImgScale3);
            Assert.Equal(0.5, data.ImgScale7);
            // 12 is 4 keys times 3 regions, and the loops below check each pair.
            Assert.Equal(12, data.ImageRefs.Count);
            foreach (string region in new[] { "China", "Japan", "Other" })
            {
                foreach (string key in new[] { "6b012Mouse", "6b012SideView", "6b012MouseShadow", "6b012SideViewShadow" })
                {
                    ImageRef iRef = data.ImageRefs.Single(r => r.Key == key + region);
                    // Filenames are relative to the packed folder.
                    Assert.True(File.Exists(Path.Combine(PackedFolder, iRef.Filename)), iRef.Filename);
                }
            }
        }

        [Fact]
        public void HexTagsParseAndTextThatIsNotHexGivesMinusOne()
        {
            // "00C3" is 0xC3, which is 195.
            Assert.Equal(195, Extensions.TryParseHexStringToInt32("00C3"));
            Assert.Equal(-1, Extensions.TryParseHexStringToInt32("mouse"));
        }
    }
}
