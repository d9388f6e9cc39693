/*
 * Shared fixtures: a collection that runs saved-device tests one at a time, and the device id,
 * saved and packed folder paths, and helpers that delete the saved folder or pick a feature by id.
 */
using System;
using System.IO;
using System.Linq;
using Calbelia;
using FenleRix.Models.Device;
using FenleRix.Models.Device.Features;
using Xunit;

namespace FenleRix.Tests
{
    /// <summary>
    /// Tests that write the saved device run in this collection, one at a time, and remove it.
    /// </summary>
    [CollectionDefinition("SavedDevice", DisableParallelization = true)]
    public class SavedDeviceCollection
    {
    }

    static class TestData
    {
        public const uint DeviceId = 0x6B012;

        /// <summary>
        /// The saved copy lives under the common local application data folder.
        /// </summary>
        public static readonly string SavedFolder = Path.Combine(SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.LocalDataCommon), "6b012");

        /// <summary>
        /// Walks five levels up from the test output folder to Support_Files.
        /// </summary>
        public static readonly string PackedFolder = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "Support_Files", "devices", "6b012");

        public static void RemoveSavedDevice()
        {
            if (Directory.Exists(SavedFolder))
            {
                // Recursive delete, so the folder goes even when it holds files.
                Directory.Delete(SavedFolder, true);
            }
        }

        public static Feature Feature(Device device, ushort featureId)
        {
            // Single throws when the feature is missing or appears twice.
            return device.Features.Single(f => f.FeatureId == featureId);
        }
    }
}
