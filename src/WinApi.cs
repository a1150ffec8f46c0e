using System;
using System.Runtime.InteropServices;

namespace Agilent.TMFramework.Connectivity
{
    /// <summary>
    /// Thin kernel32 wrappers for loading a native library at run time and looking up its exported
    /// functions; module handles and procedure addresses are pointer-sized.
    /// </summary>
    internal class WinApi 
    {
        [DllImport("kernel32", EntryPoint="LoadLibrary", SetLastError=true)] 
        public static extern IntPtr LoadLibrary(string lpLibFileName); 
        
        [DllImport("kernel32", EntryPoint="FreeLibrary")] 
        public static extern bool FreeLibrary(IntPtr hLibModule); 
        
        /// <summary>
        /// Procedure names are marshalled as ANSI strings, matching the narrow-character form of
        /// the export lookup.
        /// </summary>
        [DllImport("kernel32", CharSet=CharSet.Ansi, EntryPoint="GetProcAddress", SetLastError=true)] 
        public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName); 
        
        /// <summary>
        /// The error that the runtime saved after the last LoadLibrary or GetProcAddress call.
        /// </summary>
        public static int GetLastError() 
        { 
            return Marshal.GetLastWin32Error(); 
        } 
    }
}
