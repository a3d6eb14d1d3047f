/*
 * Reads the relay states of modules IF1 and IF2 through native calls and prints them, exiting with
 * code 1 if neither read succeeds. Then each key press other than Q inverts both relays, reads
 * each back and prints it, and Q ends with code 0. Any failed native call prints
 * Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;
using VALVINOR.Raldaren.Interop;

namespace VALVINOR.Raldaren
{
    internal class ReadyRelayState
    {
        private static int Main()
        {
            var relayRead = 0;

            // Stays false if the read below fails, so the first toggle then sets this relay to
            // true.
            var if1RelayValue = default(bool);
            if (NativeMethods.RaldarenGetModuleHardwareValue(ModuleHardwareValue.Relais, ModuleNumber.If1, 0, ref if1RelayValue)) {
                Console.WriteLine("Relay state IF1: " + (if1RelayValue ? "True" : "False"));
                // relayRead is set on a successful read; it stays 0 only when both reads fail.
                relayRead = 1;
            } else {
                Console.WriteLine("ERROR: can't get IF1 relay state (error {0})", Marshal.GetLastWin32Error());
            }

            var if2RelayValue = default(bool);
            if (NativeMethods.RaldarenGetModuleHardwareValue(ModuleHardwareValue.Relais, ModuleNumber.If2, 0, ref if2RelayValue)) {
                Console.WriteLine("Relay state IF2: " + (if2RelayValue ? "True" : "False"));
                relayRead = 1;
            } else {
                Console.WriteLine("ERROR: can't get IF2 relay state (error {0})", Marshal.GetLastWin32Error());
            }

            // If only one read failed, the loop still runs and toggles both relays.
            if (relayRead == 0) {
                return 1;
            }

            // Now toggle the relays as long as the user wants...
            Console.WriteLine("Press return to toggle the relay - quit with 'q'...");
            // ReadKey(true) hides the pressed key, and any key except Q toggles.
            while (Console.ReadKey(true).Key != ConsoleKey.Q) {
                if1RelayValue = !if1RelayValue;
                if (!NativeMethods.RaldarenSetModuleHardwareValue(ModuleHardwareValue.Relais, ModuleNumber.If1, 0, if1RelayValue)) {
                    Console.WriteLine("ERROR: can't set IF1 relay state (error {0})", Marshal.GetLastWin32Error());
                }
                // Reading back replaces the local value with the reported state, so the next
                // toggle starts from it; if this read fails, the inverted value is kept.
                if (NativeMethods.RaldarenGetModuleHardwareValue(ModuleHardwareValue.Relais, ModuleNumber.If1, 0, ref if1RelayValue)) {
                    Console.WriteLine("Relay state IF1: " + (if1RelayValue ? "True" : "False"));
                }

                if2RelayValue = !if2RelayValue;
                if (!NativeMethods.RaldarenSetModuleHardwareValue(ModuleHardwareValue.Relais, ModuleNumber.If2, 0, if2RelayValue)) {
                    Console.WriteLine("ERROR: can't set IF2 relay state (error {0})", Marshal.GetLastWin32Error());
                }
                if (NativeMethods.RaldarenGetModuleHardwareValue(ModuleHardwareValue.Relais, ModuleNumber.If2, 0, ref if2RelayValue)) {
                    Console.WriteLine("Relay state IF2: " + (if2RelayValue ? "True" : "False"));
                }
            }

            return 0;
        }
    }
}
