/*
 * Runs an interactive console test of a panel's LED matrix through native calls. It reads a panel
 * number, selects that panel and queries its LED count, exiting early on bad input or zero LEDs.
 * Each key press then advances a fill pattern, reads the active key layer and writes a 32-byte
 * matrix to it. It reads the matrix back and prints it in hex. Failed native calls print the last
 * Win32 error code.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using VALVINOR.Raldaren.Interop;

namespace VALVINOR.Raldaren
{
    class Leds
    {
        private static int Main()
        {
            Console.WriteLine("Enter panel number (0 to 15): ");

            byte panelIndex;
            // TryParse rejects non-numbers and anything above 255; the range check then narrows
            // the value to 0–15, otherwise exit code 1.
            if (!byte.TryParse(Console.ReadLine(), out panelIndex) || panelIndex < 0 || panelIndex > 15)
            {
                Console.WriteLine("ERROR: Invalid value");
                return 1;
            }

            // Select Panel
            if (!NativeMethods.RaldarenSelectPanel(panelIndex))
            {
                Console.WriteLine("ERROR: Can't select panel {0} (error {1})",
                    panelIndex, Marshal.GetLastWin32Error());
                return 1;
            }

            // Get LED count
            byte ledCount = 0;
            if (!NativeMethods.RaldarenGetLedCount(ref ledCount))
            {
                Console.WriteLine("ERROR: Can't get LED count of panel {0} (error {1})",
                    panelIndex, Marshal.GetLastWin32Error());
            }
            else
            {
                Console.WriteLine("LED count of panel {0}: {1}", panelIndex, ledCount);
            }
            // A failed count query leaves ledCount at 0, so the program also exits with code 0
            // then, skipping the loop.
            if (ledCount == 0) return 0;

            byte matrixValue = 0;
            Console.WriteLine("Press return to toggle the LED matrix - quit with 'q'...\n");

            byte layerIndex = 0;
            // The key is read without echo; any key other than Q, in either case, runs one more
            // round.
            while (Console.ReadKey(true).Key != ConsoleKey.Q)
            {
                // get next LED matrix to set
                if (matrixValue == 0)
                {
                    // Patterns cycle 0x00 → 0x55 → 0xAA → 0xFF → 0x00, so the first press writes
                    // 0x55.
                    matrixValue = 0x55;
                }
                else if (matrixValue == 0x55)
                {
                    matrixValue = 0xAA;
                }
                else if (matrixValue == 0xAA)
                {
                    matrixValue = 0xFF;
                }
                else
                {
                    matrixValue = 0;
                }
                byte[] ledMatrix = Enumerable.Repeat(matrixValue, 32).ToArray();

                // Get selected layer
                if (!NativeMethods.RaldarenGetKeyLayer(out layerIndex))
                {
                    // On failure layerIndex keeps its previous value, 0 on the first round, and
                    // the write still goes ahead.
                    Console.WriteLine("ERROR: Can't get LED layer of panel {0} (error {1})",
                        panelIndex, Marshal.GetLastWin32Error());
                }

                // Set LED matrix
                if (!NativeMethods.RaldarenSetLedMatrix(layerIndex, ledMatrix))
                {
                    Console.WriteLine("ERROR: Can't set LED matrix of panel {0} (error {1})",
                        panelIndex, Marshal.GetLastWin32Error());
                }

                // Get LED matrix
                if (!NativeMethods.RaldarenGetLedMatrix(layerIndex, ledMatrix))
                {
                    Console.WriteLine("ERROR: Can't get LED matrix of panel {0} (error {1})",
                        panelIndex, Marshal.GetLastWin32Error());
                }
                else
                {
                    Console.WriteLine("LED Matrix of panel {0}:", panelIndex);
                    for (int i = 0; i < ledMatrix.Length; i++)
                    {
                        Console.Write("{0:X2}", ledMatrix[i]);
                        // Every four bytes a space is printed, so 32 bytes give eight 8-digit
                        // groups such as "55555555 55555555 ...".
                        if (i % 4 == 3)
                        {
                            Console.Write(" ");
                        }
                    }
                    Console.WriteLine();
                }
            }
            return 0;
        }
    }
}
