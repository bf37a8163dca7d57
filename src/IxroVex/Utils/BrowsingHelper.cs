/*
 * Opens a Wikipedia or Google search for an artist name in the default browser. Both public
 * methods pass a fixed search URL prefix to openSearch, which escapes the name and starts the URL
 * through the shell.
 */
using System;
using System.Diagnostics;

namespace IxroVex.Utils
{
    /// <summary>
    /// Opens a web search for an artist in the default browser.
    /// </summary>
    public static class BrowsingHelper
    {
        public static void SearchOnWikipediaForArtist(string artistName)
        {
            openSearch("https://en.wikipedia.org/w/index.php?search=", artistName);
        }

        public static void SearchOnGoogleForArtist(string artistName)
        {
            openSearch("https://www.google.com/search?q=", artistName);
        }

        private static void openSearch(string searchUrl, string artistName)
        {
            // A null or empty name opens nothing.
            if (string.IsNullOrEmpty(artistName))
                return;

            // EscapeDataString makes the name safe inside the query. For example, "AC/DC" becomes
            // "AC%2FDC", so the slash cannot change the URL's path.
            Process.Start(searchUrl + Uri.EscapeDataString(artistName));
        }
    }
}
