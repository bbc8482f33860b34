using System;
using System.Diagnostics;

namespace LanreVex.CommonLibrary.UI.Models
{
    /// <summary>
    /// Opens the site's links in the user's browser.
    /// </summary>
    internal static class Browser
    {
        internal static void Open(Uri uri)
        {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
    }
}
