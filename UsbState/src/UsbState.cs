/*
 * Asks for a panel number from 0 to 15, selects that panel through the native library, then reads
 * the on or off state of five USB ports into a local array and prints it. It then reads single
 * keys in a loop, flipping one port or all five in the array and writing each new value back,
 * until Q is pressed. All reads and writes happen after the panel is selected.
 */
using System;
using System.Runtime.InteropServices;
using VALVINOR.Raldaren.Interop;

namespace VALVINOR.Raldaren
{
    class UsbState
    {
        static int Main()
        {
            Console.WriteLine("Enter panel number(0 to 15): ");
            byte panelId;
            // TryParse fails on anything that is not a whole number from 0 to 255, and the range
            // check then keeps only 0 to 15.
            if (!Byte.TryParse(Console.ReadLine(), out panelId) || panelId < 0 || panelId > 15)
            {
                Console.WriteLine("ERROR: Invalid value");
                return (1);
            }
            else
            {
                // Select a panel
                if (!NativeMethods.RaldarenSelectPanel(panelId))
                {
                    // The reported code is the last Win32 error left by the failed native call.
                    Console.WriteLine(String.Format("ERROR: Can't select panel (error {0})", Marshal.GetLastWin32Error()));
                    return (1);
                }
            }

            // Holds the last known state of ports 0 to 4. It is read from the hardware once and
            // then only flipped locally before each write.
            bool[] usbState = new bool[5];
            ConsoleKey keyValue;

            // Display state of USB ports
            for (byte i = 0; i < 5; i++)
            {
                // Get state of USB ports
                if (NativeMethods.RaldarenGetHardwareValue(HardwareValue.Usb0 + i, ref usbState[i]))
                {
                    Console.WriteLine(String.Format("USB{0}: {1}", i, (usbState[i] == true ? "enabled" : "disabled")));
                }
                else
                {
                    Console.WriteLine(String.Format("ERROR: Can't get state of USB{0} (error {1})", i, Marshal.GetLastWin32Error()));
                    return (1);
                }
            }
            
            Console.WriteLine("Which USB port do you want to toggle? (0 to 4) -press 'a' for all - quit with 'q': ");
            byte selectedUsb;
            int usbIndex;

            // ReadKey(true) does not echo the key. Key ignores Shift, so either q or Q ends the
            // loop.
            while ((keyValue = Console.ReadKey(true).Key) != ConsoleKey.Q)
            {
                // Only the top-row digit keys count, ConsoleKey.D0 to D4. Numpad
                // digits have other codes and are rejected.
                if (keyValue != ConsoleKey.A && (keyValue < ConsoleKey.D0 || keyValue > ConsoleKey.D4))
                {
                    Console.WriteLine("ERROR: Invalid value");
                    continue;
                }

                if (keyValue == ConsoleKey.A)
                {
                    // Each port flips on its own, so mixed states stay mixed: enabled and disabled
                    // become disabled and enabled.
                    for (selectedUsb = 0; selectedUsb < 5; selectedUsb++)
                    {
                        // Reverse USB state
                        usbState[selectedUsb] = !usbState[selectedUsb];

                        // Set USB state
                        if (NativeMethods.RaldarenSetHardwareValue(HardwareValue.Usb0 + selectedUsb, usbState[selectedUsb]))
                        {
                            Console.WriteLine(String.Format("USB{0} {1}", selectedUsb, (usbState[selectedUsb] == true ? "enabled" : "disabled")));
                        }
                        else
                        {
                            // A failed write is reported, and the loop goes on to the next port.
                            Console.WriteLine(String.Format("ERROR: Can't set USB state (error {0})", Marshal.GetLastWin32Error()));
                        }
                    }
                    continue;
                }
                // The digit key less D0 gives the port, for example D3 gives index 3.
                usbIndex = keyValue - ConsoleKey.D0;

                // Reverse USB state
                usbState[usbIndex] = !usbState[usbIndex];

                // Set USB state
                if (NativeMethods.RaldarenSetHardwareValue(HardwareValue.Usb0 + usbIndex, usbState[usbIndex]))
                {
                    Console.WriteLine(String.Format("USB{0} {1}", usbIndex, (usbState[usbIndex] == true ? "enabled" : "disabled")));
                }
                else
                {
                    Console.WriteLine(String.Format("ERROR: Can't set USB state (error {0})", Marshal.GetLastWin32Error()));
                }
            }

            // Panel doesn't need to be unselected because of one process session

            return (0);
        }
    }
}
