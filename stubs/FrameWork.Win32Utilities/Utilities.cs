// Stand-in for the product's debug log (outside code that can't be had): writes each message with
// its tag to the debug output and appends it to the file that the environment variable
// FRONTEND_DEBUG_LOG names, or to standard error when it is unset.
using System;
using System.Diagnostics;
using System.IO;

namespace FrameWork.Win32Utilities
{
    public static class Utilities
    {
        public const string LOG_FILE_VARIABLE = "FRONTEND_DEBUG_LOG";
        private static readonly object m_Lock = new object();

        public static void FrameworkDebugOutput(string message, string tag)
        {
            string line = "[" + tag + "] " + message;
            Debugger.Log(0, tag, line);
            string file = Environment.GetEnvironmentVariable(LOG_FILE_VARIABLE);
            lock (m_Lock)
            {
                if (string.IsNullOrEmpty(file))
                {
                    Console.Error.Write(line);
                }
                else
                {
                    File.AppendAllText(file, line);
                }
            }
        }
    }
}
