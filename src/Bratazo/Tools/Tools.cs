/*
 * Static helpers for the executable's folder, the temp folder and MAC address text; both folder
 * paths end in a backslash.
 */
using System;

namespace Bratazo.Tools
{
    class Tools
    {
        public static string GetExePath(object obj)
        {
            string codebase = new System.Uri(obj.GetType().Assembly.CodeBase).LocalPath;
            int index = codebase.LastIndexOf('\\');
            return(codebase.Substring(0, index + 1));
        }

        public static string GetTempPath()
        {
            return Environment.GetEnvironmentVariable("TEMP") + "\\";
        }

        public static string MacToString(byte[] macAddress)
        {
            string res = macAddress[0].ToString("x2");

            // Exactly six bytes are formatted, so {0x00,0x1A,0x2B,0x3C,0x4D,0x5E} gives
            // 00-1a-2b-3c-4d-5e. A shorter array throws.
            for (int index = 1; index < 6; index++)
            {
                res += "-" + macAddress[index].ToString("x2");
            }

            return(res);
        }
    }
}
