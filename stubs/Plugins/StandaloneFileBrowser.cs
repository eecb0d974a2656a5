// Stand-in for the StandaloneFileBrowser plug-in (SFB, a native file dialog). Its OpenFilePanel is modal: it would
// have to wait for the player's `pick` inside one call, which the frame loop cannot do. Nothing in the app calls it
// (FileImporter.BrowseImage has no caller): it is reported and answers that no file was chosen.
using UnityEngine;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;
        public ExtensionFilter(string filterName, params string[] filterExtensions) { Name = filterName; Extensions = filterExtensions; }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>
        /// Ignores directory, filters and multiselect, which real SFB applies.
        /// </summary>
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            Engine.Report("file dialog: " + title);
            return new string[0];
        }
    }
}
