/*
 * Reads string values from the INI file Config\Service.ini under the application's base directory,
 * through the Windows GetPrivateProfileString call. Callers parse the numbers themselves.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace LanbeLia.Tools
{
    class ConfigTool
    {
        // path for config file 
        public static readonly string path = AppDomain.CurrentDomain.BaseDirectory + "\\Config\\Service.ini";

        //================================================================
        // DLL methods for reading and writing config file
        //================================================================
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string name, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        //================================================================
        // Read Config File
        //================================================================
        public static string Read(string section, string key)
        {
            StringBuilder temp = new StringBuilder(255);
            // A missing file, section or key yields the empty default "". The 255-character buffer
            // includes the terminator, so longer values come back cut short.
            GetPrivateProfileString(section, key, "", temp, 255, path);
            return temp.ToString();
        }
    }
}
