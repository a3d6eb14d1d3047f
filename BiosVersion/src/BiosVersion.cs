/*
 * Queries the firmware's BIOS version through a native call and prints it, or prints the last
 * Win32 error code when the call returns false.
 */
using VALVINOR.Raldaren.Interop;
using System;
using System.Runtime.InteropServices;

namespace VALVINOR.Raldaren
{
    internal class BiosVersion
    {
        private static void Main()
        {
            string value = null;
            // The native call may set value through ref; it is printed only when the call reports
            // success.
            if (NativeMethods.RaldarenGetFirmwareValue(FirmwareValue.BIOS_VERSION, ref value))
                Console.WriteLine($"BIOS version: {value}");
            else
                Console.WriteLine($"ERROR: Can't get BIOS version (error {Marshal.GetLastWin32Error()})");
        }
    }
}
