using System.Runtime.InteropServices;

namespace Agilent.TMFramework.Connectivity
{
    /// <summary>
    /// Thin kernel32 wrappers for loading a native library at run time and looking up its exported
    /// functions; module handles and procedure addresses are carried as int here.
    /// </summary>
    internal class WinApi 
    {
        [DllImport("kernel32", EntryPoint="LoadLibrary")] 
        public static extern int LoadLibrary(string lpLibFileName); 
        
        [DllImport("kernel32", EntryPoint="FreeLibrary")] 
        public static extern bool FreeLibrary(int hLibModule); 
        
        /// <summary>
        /// Procedure names are marshalled as ANSI strings, matching the narrow-character form of
        /// the export lookup.
        /// </summary>
        [DllImport("kernel32", CharSet=CharSet.Ansi, EntryPoint="GetProcAddress")] 
        public static extern int GetProcAddress(int hModule, string lpProcName); 
        
        [DllImport("kernel32", CharSet=CharSet.Ansi, EntryPoint="GetLastError")] 
        public static extern int GetLastError(); 
    }
}
