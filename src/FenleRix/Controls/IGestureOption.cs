namespace FenleRix.Controls
{
    /// <summary>
    /// An option row of the Point &amp; Scroll tab.
    /// </summary>
    public interface IGestureOption
    {
        /// <summary>
        /// Detaches the row's handlers before it is dropped.
        /// </summary>
        void CleanUp();
    }
}
