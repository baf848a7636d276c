/*
 * Appends timestamped lines to one text file per day in a Logs folder under the base directory,
 * through one shared static instance. Log opens, writes and closes the file on each call, and
 * Clean deletes all but the three newest files. Failures inside both methods are caught and
 * dropped, so logging does not stop the service.
 */
using System;
using System.IO;
using System.Globalization;

namespace LanbeLia.Tools
{
    class LogTool
    {
        // Singleton Pattern
        public static LogTool instance = new LogTool();

        // path for log file
        private readonly string path = AppDomain.CurrentDomain.BaseDirectory + "\\Logs";
        
        // Constructor
        private LogTool() {}

        //================================================================
        // Write log to log file
        //================================================================
        public void Log(string str)
        {
            try
            {
                // Recreates the folder on each call in case it was removed while the service runs.
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                // The file name carries the current day, so entries roll over to a new file at
                // midnight. Invariant culture keeps the digits and separators the same whatever
                // the system locale.
                using (StreamWriter writer = new StreamWriter(path + "\\Log_" + DateTime.Now.ToString("yyyy_MM_dd", DateTimeFormatInfo.InvariantInfo) + ".txt", true))
                {
                    writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:ffff", DateTimeFormatInfo.InvariantInfo) + "\t" + str);
                }
            }
            catch (Exception e)
            {
            }
        }


        //================================================================
        // Delete old files
        //================================================================
        internal void Clean()
        {
            try
            {
                if (Directory.Exists(path))
                {
                    string[] files = Directory.GetFiles(path);
                    // The dated names sort oldest first; GetFiles gives no order.
                    Array.Sort(files);
                    // Keeps the three newest files. With five files, the loop deletes the first
                    // two after sorting.
                    if (files.Length > 3)
                    {
                        for (int i = 0; i < files.Length - 3; i++)
                        {
                            // If a delete fails, the catch ends the loop, so the remaining old
                            // files stay until the next start.
                            File.Delete(files[i]);
                        }
                    }
                }
            }
            catch (Exception me)
            {
            }
        }
    }
}
