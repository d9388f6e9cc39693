namespace FenleRix.Models.Device.VideoInfo
{
    /// <summary>
    /// The device's help video; the page keeps one but shows no video yet.
    /// </summary>
    public class VideoInfo
    {
    }
}
