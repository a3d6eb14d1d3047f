/*
 * Probes panel addresses 0 through 15 and prints, for each panel that can be selected, its
 * presence, link, lock and key-enable state. Each native read reports success as a bool and fills
 * its flag by reference; on failure the last Win32 error is printed instead. The reads pass no
 * address and run after the selection.
 */
using VALVINOR.Raldaren.Interop;
using System;
using System.Runtime.InteropServices;

namespace VALVINOR.Raldaren
{
    class PanelState
    {
        private static int Main()
        {
            // Addresses whose selection fails are skipped without any output.
            for (byte address = 0; address < 16; ++address) {
                if (NativeMethods.RaldarenSelectPanel(address)) {
                    // The flags are initialized because C# requires ref arguments to be definitely
                    // assigned.
                    bool present = false, linked = false, locked = false, keysEnabled = false;
                    if (NativeMethods.RaldarenGetHardwareValue(HardwareValue.Present, ref present)) {
                        // Write keeps the line open, so a healthy panel prints as e.g. "Panel 3:
                        // detected linked locked".
                        Console.Write("Panel {0}: {1}detected ", address, present ? "" : "NOT ");
                    } else {
                        // The error code is read straight after the failing call, before another
                        // interop call can replace it.
                        Console.WriteLine("ERROR: can't detect panel {0} (error {1})", address, Marshal.GetLastWin32Error());
                    }
                    if (NativeMethods.RaldarenGetHardwareValue(HardwareValue.Linked, ref linked)) {
                        Console.Write("{0} ", linked ? "linked" : "");
                    } else {
                        Console.WriteLine("ERROR: can't read linked state (error {0})", Marshal.GetLastWin32Error());
                    }
                    if (NativeMethods.RaldarenIsPanelLocked(ref locked)) {
                        // WriteLine ends the line even when unlocked, so the keys report always
                        // starts a new line.
                        Console.WriteLine(locked ? "locked" : "");
                    } else {
                        Console.WriteLine("ERROR: can't read lock state (error {0})", Marshal.GetLastWin32Error());
                    }
                    if (NativeMethods.RaldarenAreKeysEnabled(ref keysEnabled)) {
                        Console.WriteLine(" keys are {0}", keysEnabled ? "enabled" : "disabled");
                    } else {
                        Console.WriteLine("ERROR: can't read keys enable state (error {0})", Marshal.GetLastWin32Error());
                    }
                }
            }
            // Returns 0 whatever errors were printed.
            return 0;
        }
    }
}
