using System.IO;

namespace PrireNia.Common.Helpers
{
    public static class CommonFn
    {
        /// <summary>
        /// The device a path is on: its root, or \\server\share for a UNC path; null for an empty
        /// path.
        /// </summary>
        public static string GetStorageDeviceName(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            if (!path.StartsWith(@"\\"))
                return Path.GetPathRoot(path);

            var parts = path.Substring(2).Split('\\');
            return parts.Length > 1 ? @"\\" + parts[0] + "\\" + parts[1] : path;
        }
    }
}
