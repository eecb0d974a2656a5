// Stand-in for the SimpleFileBrowser plug-in (a file dialog): WaitForLoadDialog waits until the user answers with the
// player's `pick <path>` (Success, Result) or `pick cancel`. Filters and quick links only shape the dialog.
using UnityEngine;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public enum PickMode { Files = 0, Folders = 1, FilesAndFolders = 2 }

        public class Filter
        {
            public readonly string name;
            public readonly string[] extensions;
            public Filter(string name, params string[] extensions) { this.name = name; this.extensions = extensions; }
        }

        public static bool Success { get; private set; }
        public static string[] Result { get; private set; }
        static bool waiting;

        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters) { }
        /// <summary>
        /// Always true in this stub; the plug-in gives false for a filter it lacks.
        /// </summary>
        public static bool SetDefaultFilter(string defaultFilter) { return true; }
        public static void SetExcludedExtensions(params string[] excludedExtensions) { }
        public static bool AddQuickLink(string name, string path, Sprite icon = null) { return true; }

        public static CustomYieldInstruction WaitForLoadDialog(PickMode pickMode = PickMode.Files, bool allowMultiSelection = false, string initialPath = null, string initialFilename = null, string title = "Load", string loadButtonText = "Select")
        {
            waiting = true;
            Success = false;
            Result = null;
            Engine.PendingPick = ("file: " + title, path =>
            {
                waiting = false;
                Success = path != null;
                // Result holds at most one path, whatever allowMultiSelection says.
                Result = path == null ? null : new[] { path };
            });
            return new WaitWhile(() => waiting);
        }
    }
}
