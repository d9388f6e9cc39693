namespace FenleRix.Models
{
    /// <summary>
    /// The last DPI shift the manager reported for a device.
    /// </summary>
    public class DpiShiftTracking
    {
        public ushort FeatureId { get; set; }
        public int Value { get; set; }
    }
}
