using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

namespace Agilent.TMFramework.Connectivity.NamedPipes
{
    /// <summary>
    /// kernel32's event functions, for the event that is shared with processes in other sessions.
    /// Event handles are carried as int.
    /// </summary>
    public class GlobalObjectsNative
    {
        [DllImport("kernel32", CharSet=CharSet.Ansi)]
        public static extern int CreateEvent(IntPtr lpEventAttributes, int bManualReset, int bInitialState, string lpName);

        [DllImport("kernel32")]
        public static extern bool SetEvent(int hEvent);

        [DllImport("kernel32")]
        public static extern bool ResetEvent(int hEvent);
    }

    /// <summary>
    /// A SECURITY_ATTRIBUTES whose descriptor gives everyone full access, so that processes in
    /// other sessions can open the objects created with it. It is built once and kept.
    /// </summary>
    public class FullAccessSecurityDescriptor
    {
        [StructLayout(LayoutKind.Sequential)]
        struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public int bInheritHandle;
        }

        static IntPtr secAttr = IntPtr.Zero;

        public static IntPtr SecAttr
        {
            get
            {
                if (secAttr == IntPtr.Zero)
                {
                    // Discretionary ACL with one entry: generic all for Everyone (WD).
                    RawSecurityDescriptor descriptor = new RawSecurityDescriptor("D:(A;;GA;;;WD)");
                    byte[] bytes = new byte[descriptor.BinaryLength];
                    descriptor.GetBinaryForm(bytes, 0);

                    SECURITY_ATTRIBUTES attributes = new SECURITY_ATTRIBUTES();
                    attributes.nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES));
                    attributes.lpSecurityDescriptor = Marshal.AllocHGlobal(bytes.Length);
                    Marshal.Copy(bytes, 0, attributes.lpSecurityDescriptor, bytes.Length);
                    attributes.bInheritHandle = 0;

                    secAttr = Marshal.AllocHGlobal(attributes.nLength);
                    Marshal.StructureToPtr(attributes, secAttr, false);
                }
                return secAttr;
            }
        }
    }
}
