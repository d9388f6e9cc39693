using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace FenleRix.Controls
{
    public static class ToggleButtonExtensions
    {
        /// <summary>
        /// Takes the keyboard focus off the button.
        /// </summary>
        public static void ForceBlur(this ToggleButton button)
        {
            if (button.IsKeyboardFocusWithin)
            {
                Keyboard.ClearFocus();
            }
        }
    }
}
