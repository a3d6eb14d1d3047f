/*
 * Reads the current user serial ID through a native call and prints it as eight hex digits, then
 * parses a new hex value from the console, writes it and reads it back to decide whether to ask
 * for a reboot.
 */
namespace VALVINOR.Raldaren
{
    using System;
    using System.Runtime.InteropServices;
    using VALVINOR.Raldaren.Interop;
    using System.Globalization;

    class UserSid
    {
        static int Main()
        {
            int usid = 0;

            if (NativeMethods.RaldarenGetUserSerialId(ref usid))
            {
                Console.WriteLine("User Serial ID: {0:X8}h", usid);
            }
            else
            {
                Console.WriteLine("ERROR: Can't get User Serial ID (error {0})", Marshal.GetLastWin32Error());
            }

            Console.WriteLine("Enter new User Serial ID: ");

            // HexNumber parsing turns input 1A2B into 0x1A2B, rejects a 0x prefix or sign, and
            // exits with 1.
            if (!Int32.TryParse(Console.ReadLine(), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out usid))
            {
                Console.WriteLine("ERROR: Invalid value");
                return 1;
            }

            if (!NativeMethods.RaldarenSetUserSerialId(usid))
            {
                Console.WriteLine("ERROR: Can't set User Serial ID (error {0})", Marshal.GetLastWin32Error());
            }
            else
            {
                int usid2 = 0;
                // A failed or differing read-back after a successful write prints the reboot
                // notice; a matching one prints nothing.
                if (!NativeMethods.RaldarenGetUserSerialId(ref usid2) || usid2 != usid)
                {
                    Console.WriteLine("Reboot system to activate new User Serial ID.");
                }
            }

            // Returns 0 even when the write fails; only unparsable input returns 1.
            return 0;
        }
    }
}
