// Stand-in for the product's settings store (outside code that can't be had): settings are read
// from a small file of "path=value" lines, found through the environment variable
// FRONTEND_SETTINGS_FILE.
using System;
using System.IO;

namespace FrameWork.Versions.CLR
{
    public static class Access
    {
        public const string SETTINGS_FILE_VARIABLE = "FRONTEND_SETTINGS_FILE";

        /// <summary>
        /// The value stored for the path, such as "/product/touch"; "" when there is none.
        /// </summary>
        public static string Setting(string path)
        {
            string file = Environment.GetEnvironmentVariable(SETTINGS_FILE_VARIABLE);
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return string.Empty;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                int separator = line.IndexOf('=');
                if (separator > 0 && line.Substring(0, separator).Trim() == path)
                {
                    return line.Substring(separator + 1).Trim();
                }
            }
            return string.Empty;
        }
    }
}
