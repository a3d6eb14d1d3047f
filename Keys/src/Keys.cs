// Keys.cs
//
// Demo for BR.Raldaren library

using System;
using System.Runtime.InteropServices;
using VALVINOR.Raldaren.Interop;

namespace Keys
{
    /// <summary>
    /// Console demo that drives one panel through the Raldaren native interop layer: it reads a
    /// panel number, selects that panel, then queries and changes its key state in a fixed order.
    /// Selection must succeed first, since no later call takes a panel argument and so each acts on
    /// whichever panel was selected. Most failures print the last Win32 error and move on; only bad
    /// input or a failed selection ends the program with exit code 1. Layer queries run only when
    /// the key configuration reports valid, and everything after them needs a nonzero key count.
    /// </summary>
    class Keys
    {
        /// <summary>
        /// Returns 0 on normal completion, including when the panel has no keys, and 1 for rejected
        /// input or a failed panel selection.
        /// </summary>
        static int Main()
        {
            //
            // get and select panel
            //

            Console.Write("Enter panel number (0 to 15): ");

            byte panelNo;
            // TryParse rejects text that is not a whole number from 0 to 255, such as "abc" or
            // "300"; the range check then rejects parsed values above 15, such as "20".
            if (!Byte.TryParse(Console.ReadLine(), out panelNo) || panelNo < 0 || panelNo > 15)
            {
                Console.WriteLine("ERROR: Invalid value");
                return 1;
            }

            // Later calls carry no panel number, so they depend on this selection having
            // succeeded.
            if (!NativeMethods.RaldarenSelectPanel(panelNo))
            {
                Console.WriteLine("ERROR: Can't select panel {0} (error {1})",
                    panelNo, Marshal.GetLastWin32Error());
                return 1;
            }

            //
            // key count
            //

            byte keyCount;
            if (NativeMethods.RaldarenGetKeyCount(out keyCount))
            {
                Console.WriteLine("Key count of panel {0}: {1}", panelNo, keyCount);
            }
            else
            {
                Console.WriteLine("ERROR: Can't get key count of panel {0} (error {1})",
                    panelNo, Marshal.GetLastWin32Error());
            }

            //
            // configuration state
            //

            bool valid;
            // The valid flag read here gates the layer and layer-mode block below.
            if (NativeMethods.RaldarenGetKeyCfgValue(KeyCfgValue.Integrity, out valid))
            {
                Console.WriteLine("Key configuration state: {0}", valid ? "valid" : "invalid");
            }

            // Starts false and is passed by ref, so it holds a defined value going into the
            // lock-state query.
            bool locked = false;
            byte keySwitches, layerNo;
            KeyLayerMode keyLayerMode;

            if (valid)
            {
                //
                // key layer
                //

                if (NativeMethods.RaldarenGetKeyLayer(out layerNo))
                {
                    Console.WriteLine("Key layer: {0}", layerNo);
                }
                else
                {
                    Console.WriteLine("ERROR: Can't get key layer of panel {0} (error {1})",
                        panelNo, Marshal.GetLastWin32Error());
                }

                // Forces layer 0 regardless of the layer just read, so the value printed above is
                // the state before this change.
                if (NativeMethods.RaldarenSetKeyLayer(0x00))
                {
                    Console.WriteLine("Key layer 0 set");
                }
                else
                {
                    Console.WriteLine("ERROR: Can't set key layer 0 of panel {0} (error {1})",
                        panelNo, Marshal.GetLastWin32Error());
                }


                //
                // key layer mode

                if (NativeMethods.RaldarenGetKeyLayerMode(out keyLayerMode))
                {
                    Console.WriteLine("Key layer mode: {0}", keyLayerMode.ToString());
                }
                else
                {
                    Console.WriteLine("ERROR: Can't get key layer mode (error {0})",
                       Marshal.GetLastWin32Error());
                }
            }

            // Reached after the layer steps, so a keyless panel still has its layer set to 0
            // before the program exits with 0.
            if (keyCount == 0)
            {
                //
                // no keys - nothing to do
                //

                return 0;
            }

            //
            // lock state
            //

            if (NativeMethods.RaldarenIsPanelLocked(ref locked))
            {
                Console.WriteLine("Panel {0} {1}", panelNo, locked ? "locked" : "unlocked");
            }
            else
            {
                Console.WriteLine("ERROR: Can't get lock state of panel {0} (error {1})",
                    panelNo, Marshal.GetLastWin32Error());
            }

            // Locks the panel whether or not the query above reported it as already locked.
            if (NativeMethods.RaldarenLockPanel(true, PanelLockMode.LatchKeepDriversLocked))
            {
                Console.WriteLine("Panel {0} locked", panelNo);
            }
            else
            {
                Console.WriteLine("ERROR: Can't set lock state of panel {0} (error {1})",
                    panelNo, Marshal.GetLastWin32Error());
            }

            //
            // key switches
            //

            if (NativeMethods.RaldarenGetKeySwitches(out keySwitches))
            {
                // Shown as two hex digits with an h suffix, so a value of 5 prints as 05h.
                Console.WriteLine("Key switches of panel {0}: {1:X2}h", panelNo, keySwitches);
            }
            else
            {
                Console.WriteLine("ERROR: Can't get key switches of panel {0} (error {1})",
                    panelNo, Marshal.GetLastWin32Error());
            }

            //
            // key matrix
            //

            Console.WriteLine("Press return to read the key matrix - quit with 'q'...");
            // ReadKey(true) does not echo the key; any key other than Q, in either case, triggers
            // one read of the matrix.
            while (Console.ReadKey(true).Key != ConsoleKey.Q)
            {
                // A fresh 16-byte buffer is filled by the native call on each pass.
                byte[] keyMatrix = new byte[16];
                if (!NativeMethods.RaldarenGetKeyMatrix(keyMatrix))
                {
                    Console.WriteLine("ERROR: Can't get key matrix of panel {0} (error {1})",
                        panelNo, Marshal.GetLastWin32Error());
                    // A failed read skips the dump and the key scan and waits for the next
                    // keypress.
                    continue;
                }

                Console.WriteLine("Key matrix of panel {0}:", panelNo);
                for (int i = 0; i < keyMatrix.Length; i++)
                {
                    Console.Write("{0:X2} ", keyMatrix[i]);
                }
                Console.WriteLine();

                bool pressed;
                // Scans key indices 0 to 127 and reports only the lowest pressed one; if none is
                // pressed, nothing is printed.
                for (byte k = 0; k < 128; k++)
                {
                    if (!NativeMethods.RaldarenGetKey(k, out pressed))
                    {
                        Console.WriteLine("ERROR: Can't get key state of panel {0} (error {1})",
                            panelNo, Marshal.GetLastWin32Error());
                        // One failed key query ends the scan for this keypress instead of
                        // repeating the error for every remaining index.
                        break;
                    }

                    if (pressed)
                    {
                        Console.WriteLine("First key: {0}", k);
                        break;
                    }
                }
            }

            return 0;
        }
    }
}
