/*
 * Polls fan readings from a native hardware library each time a key other than Q is pressed, and
 * prints them to the console. Each pass reads the minimum speed of two fan kits, then per-fan
 * speeds for every module, then one fan speed per selectable panel.
 */
namespace VALVINOR.Raldaren
{

    using System;
    using System.Runtime.InteropServices;
    using Interop;

    class Fans
    {

        private static void Main()
        {
            Console.WriteLine("Press return to read the fan speeds - quit with 'q'...");

            // ReadKey(true) hides the pressed key, and pressing Q ends the program before another
            // pass starts.
            while (Console.ReadKey(true).Key != ConsoleKey.Q)
            {
                byte minSpeed = default(byte);

                if (NativeMethods.RaldarenGetFanValue(FanValue.MinSpeed, ref minSpeed))
                {
                    Console.WriteLine($"Minimum speed of the fan kit: {minSpeed}%");
                }
                else
                {
                    // The code reported here comes from the native call that just failed, so it
                    // must be read before any other interop call.
                    Console.WriteLine($"ERROR: Can't get minimum speed of the fan kit (error {Marshal.GetLastWin32Error()})");
                }

                if (NativeMethods.RaldarenGetFanValue(FanValue.MinSpeed1, ref minSpeed))
                {
                    Console.WriteLine($"Minimum speed of the second fan kit: {minSpeed}%");
                }
                else
                {
                    Console.WriteLine($"ERROR: Can't get minimum speed of the second fan kit (error {Marshal.GetLastWin32Error()})");
                }

                // This one buffer serves every module and fan read, and it is printed only after a
                // successful call.
                short speed = default(short);
                byte fan;

                // Every declared ModuleNumber is tried with fans 0 to 3, so four attempts per
                // module; failed reads print nothing.
                foreach (ModuleNumber module in Enum.GetValues(typeof(ModuleNumber)))
                {
                    for (fan = 0; fan < 4; fan++)
                    {
                        if (NativeMethods.RaldarenGetModuleFanValue(ModuleFanValue.Speed, module, fan, ref speed))
                        {
                            Console.WriteLine($"Module {(byte)module} fan {fan} speed: {speed} rpm");
                        }
                    }
                }

                // Panels 0 to 15 are probed in turn.
                for (byte panel = 0; panel < 16; panel++)
                {
                    // Selecting a panel makes it the target of the following RaldarenGetHardwareValue
                    // call, so the read must come after a successful select; unselectable panel
                    // numbers are skipped silently.
                    if (NativeMethods.RaldarenSelectPanel(panel))
                    {
                        short value = default(short);

                        if (NativeMethods.RaldarenGetHardwareValue(HardwareValue.FanSpeed, ref value))
                        {
                            Console.WriteLine($"Panel {panel} fan speed: {value} rpm");
                        }
                    }
                }

            }
        }
    }

}
