/*
 * Interactive console tool that selects one of 16 display panels through native Raldaren calls,
 * then shows and changes that panel's brightness and its equalizer mode and level. Selection comes
 * first, and the later get and set calls take no panel argument. Each prompt reads one line and
 * checks its range, exiting with code 1 on bad input. Native failures print the code from
 * Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;
using VALVINOR.Raldaren.Interop;

namespace VALVINOR.Raldaren
{
    class Display
    {
        static int Main()
        {
            Console.WriteLine(string.Format("Enter a panel number (0 to {0}): ", 15));
            byte panel;
            // byte.TryParse already rejects negatives and anything above 255, so the upper check
            // is what narrows the accepted panel to 0–15.
            if (!byte.TryParse(Console.ReadLine(), out panel) || panel < 0 || panel >= 16)
            {
                Console.WriteLine("ERROR: invalid value");
                return 1;
            }

            if (!NativeMethods.RaldarenSelectPanel(panel))
            {
                Console.WriteLine(string.Format("ERROR: can't select panel (error {0})", Marshal.GetLastWin32Error()));
                return 1;
            }

            // Initialised because C# requires a ref argument to be definitely assigned before the
            // call.
            byte BrightnessValue = 0;
            if (NativeMethods.RaldarenGetDisplayBrightness(ref BrightnessValue))
            {
                Console.WriteLine(string.Format("Brightness: {0}%", BrightnessValue));
            }
            else
            {
                // A failed brightness read is only reported, and the program still goes on to ask
                // for a new value.
                Console.WriteLine(string.Format("ERROR: can't get brightness (error {0})", Marshal.GetLastWin32Error()));
            }

            Console.WriteLine("Enter new brightness (0 to 100%): ");
            if (!byte.TryParse(Console.ReadLine(), out BrightnessValue) || BrightnessValue < 0 || BrightnessValue > 100)
            {
                Console.WriteLine("ERROR: invalid value");
                return 1;
            }

            if (!NativeMethods.RaldarenSetDisplayBrightness(BrightnessValue))
            {
                Console.WriteLine(string.Format("ERROR: can't set brightness (error {0})", Marshal.GetLastWin32Error()));
            }

            bool Auto = false;
            byte EqualizerValue = 0;
            if (!NativeMethods.RaldarenGetDisplayEqualizer(ref Auto, ref EqualizerValue))
            {
                Console.WriteLine(string.Format("ERROR: can't get display equalizer mode and value (error {0})", Marshal.GetLastWin32Error()));
                return 1;
            }
            Console.WriteLine(string.Format("{0}, equalizer value: {1}", Auto ? "Auto mode" : "User mode", EqualizerValue));

            Console.WriteLine("Enter new equalizer mode (1=auto or 0=user): ");
            byte n;
            if (!byte.TryParse(Console.ReadLine(), out n) || n < 0 || n > 1)
            {
                Console.WriteLine("ERROR: invalid value");
                return 1;
            }
            Auto = n != 0;

            // In auto mode no value is asked for, so the level returned by
            // RaldarenGetDisplayEqualizer above is passed back unchanged.
            if (!Auto)
            {
                Console.WriteLine("Enter new equalizer value (0=strong to 15=weak): ");
                if (!byte.TryParse(Console.ReadLine(), out EqualizerValue) || EqualizerValue < 0 || EqualizerValue > 15)
                {
                    Console.WriteLine("ERROR: invalid value");
                    return 1;
                }
            }

            if (!NativeMethods.RaldarenSetDisplayEqualizer(Auto, EqualizerValue))
            {
                Console.WriteLine(string.Format("ERROR: can't set equalizer mode and value (error {0})", Marshal.GetLastWin32Error()));
            }

            // The exit code is 0 even when either set call failed. Only bad input, a failed panel
            // selection or a failed equalizer read return 1.
            return 0;
        }
    }
}
