namespace FenleRix.Models
{
    /// <summary>
    /// The state of a gesture handler's "custom gestures" switch.
    /// </summary>
    public class CustomGestureInfo
    {
        public bool IsCustom { get; set; }
    }
}
