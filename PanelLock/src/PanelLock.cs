/*
 * Reads the panel lock timeout and toggles it between 0 and 2000 ms, then asks for a panel number,
 * selects that panel, reads its lock state and sets the opposite state in Button mode. A failed
 * read leaves its default (0 or false), and the toggle then works from that value.
 */
using VALVINOR.Raldaren.Interop;
using System;
using System.Runtime.InteropServices;

namespace VALVINOR.Raldaren
{
    class PanelLock
    {
        static int Main()
        {
            // Get current lock timeout
            int currentLockTimeout = 0;
            if (NativeMethods.RaldarenGetPanelLockTime(ref currentLockTimeout))
                Console.WriteLine($"Lock time is {currentLockTimeout} ms");
            else
                Console.WriteLine($"ERROR: can't get panel lock time (error {Marshal.GetLastWin32Error()})");

            // Toggle lock timeout
            if (currentLockTimeout == 0)
                currentLockTimeout = 2000;
            else
                currentLockTimeout = 0;

            // If the read above failed, currentLockTimeout is still 0, so the toggle sets 2000 ms.
            if (NativeMethods.RaldarenSetPanelLockTime(currentLockTimeout))
                Console.WriteLine($"Lock time is set to {currentLockTimeout} ms");
            else
                Console.WriteLine($"ERROR: can't set lock time (error {Marshal.GetLastWin32Error()})");

            // Get panel number
            Console.WriteLine("Enter panel number(0 to 15): ");
            byte panel;
            // byte.TryParse already rejects negative input and anything over 255, so only the
            // upper bound matters here; for example, "16" parses but is refused.
            if (!byte.TryParse(Console.ReadLine(), out panel) || panel < 0 || panel >= 16)
            {
                Console.WriteLine("ERROR: invalid value");
                return 1;
            }

            // Select panel
            if (!NativeMethods.RaldarenSelectPanel(panel))
            {
                Console.WriteLine($"ERROR: can't select panel {panel} (error {Marshal.GetLastWin32Error()})");
                return 1;
            }

            // Get current lock state
            bool currentLockState = false;
            if (NativeMethods.RaldarenIsPanelLocked(ref currentLockState))
                Console.WriteLine($"Panel is {(currentLockState ? "locked" : "unlocked")}");
            else
                Console.WriteLine($"ERROR: can't get lock state (error {Marshal.GetLastWin32Error()})");

            // Toggle lock state
            currentLockState = !currentLockState;
            // If the state read failed, currentLockState was false and is now true, so this call
            // locks the panel.
            if (NativeMethods.RaldarenLockPanel(currentLockState, PanelLockMode.Button))
                Console.WriteLine($"Panel {(currentLockState ? "locked" : "unlocked")}");
            else
                Console.WriteLine($"ERROR: can't {(currentLockState ? "lock" : "unlock")} panel (error {Marshal.GetLastWin32Error()})");

            // Failed timeout or lock calls still end here with 0; only invalid input or a failed
            // selection returns 1.
            return 0;
        }
    }
}
