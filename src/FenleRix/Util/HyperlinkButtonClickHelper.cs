/*
 * Opens the Tag of a clicked element as a URI. Other senders and a null Tag do nothing, and a Tag
 * whose text is not an absolute URI makes Uri throw.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace FenleRix.Util
{
    public static class HyperlinkButtonClickHelper
    {
        /// <summary>
        /// Opens the sender's Tag as a URI.
        /// </summary>
        public static void ProcessClick(object sender)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (null != element && null != element.Tag)
            {
                Process.Start(new Uri(element.Tag.ToString()).AbsoluteUri);
            }
        }
    }
}
