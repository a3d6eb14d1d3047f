/*
 * Reads the CMOS battery state through a native call right away and again after each key press,
 * printing the state or the last Win32 error, until Q is pressed.
 */
using System;
using VALVINOR.Raldaren.Interop;
using System.Runtime.InteropServices;

namespace VALVINOR.Raldaren
{
    class BatteryState
    {
        static int Main()
        {
            Console.WriteLine("Press return to read the CMOS battery state - quit with 'q'...");
            CmosBatteryState state = default(CmosBatteryState);
            ConsoleKeyInfo consoleKey;

            do
            {
                // The native call fills state by reference and returns false when the read fails.
                if (!NativeMethods.RaldarenGetHardwareValue(HardwareValue.CmosBatteryState, ref state))
                {
                    Console.WriteLine(String.Format("ERROR: can't get CMOS battery state (error {0})",
                                                     Marshal.GetLastWin32Error()));
                }
                else
                {
                    Console.WriteLine("CMOS battery state: " + state.ToString().ToLower());
                }

                // Passing true keeps the pressed key from echoing to the console.
                consoleKey = Console.ReadKey(true);
            } while (consoleKey.Key != ConsoleKey.Q);

            return 0;
        }
    }
}
