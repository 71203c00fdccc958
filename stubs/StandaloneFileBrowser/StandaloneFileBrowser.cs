// Stand-in for the StandaloneFileBrowser library (namespace SFB): no dialog opens; the "user's" pick is the
// environment variable SFB_ANSWER, read when the dialog is asked for (several paths separated by the system's
// path separator; unset or empty is a cancelled dialog). The host example or a test sets it.
using System;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>Answers at once through the callback with the picked paths (none when cancelled; only the first without multiselect).</summary>
        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            string answer = Environment.GetEnvironmentVariable("SFB_ANSWER");
            string[] paths = string.IsNullOrEmpty(answer) ? new string[0] : answer.Split(System.IO.Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);
            if (!multiselect && paths.Length > 1)
                paths = new[] { paths[0] };
            cb(paths);
        }
    }
}
