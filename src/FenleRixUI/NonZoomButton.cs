using System.Windows.Controls.Primitives;

namespace FenleRix.Controls
{
    /// <summary>
    /// A hotspot over the device picture that stays checked while its handler is open.
    /// </summary>
    public class NonZoomButton : ToggleButton
    {
        public NonZoomButton()
        {
            // A hotspot has no content that would give it a size.
            Width = 24;
            Height = 24;
        }
    }
}
