using System.Windows.Controls;

namespace FenleRix.Controls
{
    /// <summary>
    /// A button of the device page's header.
    /// </summary>
    public class IconButton : Button
    {
    }
}
