/*
 * Console tool that checks once for a UPS and then, on each key press, prints its connection
 * state, status flags, battery voltage, current and temperature until 'q' is pressed. It reads
 * every value through the native hardware and temperature queries, each of which returns success
 * as a bool and fills a ref or out argument. A failed query prints the last Win32 error code.
 */
using VALVINOR.Raldaren.Interop;
using System;
using System.Runtime.InteropServices;


namespace VALVINOR.Raldaren
{
    class UpsState
    {
        /// <summary>
        /// Returns 1 when the presence query fails or reports no UPS. Otherwise it returns 0 once
        /// the loop ends, whether by 'q' or by a failed flag read.
        /// </summary>
        private static int Main()
        {
            bool upsPresent = false;
            // Because of the short-circuit, upsPresent is only checked when the call succeeds, so
            // a failed query and a false answer both count as no UPS.
            if (!NativeMethods.RaldarenGetHardwareValue(HardwareValue.IsUpsPresent, ref upsPresent) || !upsPresent)
            {
                Console.WriteLine("UPS does not exist");
                return 1;
            }

            Console.WriteLine("Press return to read the UPS status & values - quit with 'q'...\n");
            // ReadKey(true) does not echo the key. Any key other than Q starts one read pass, not
            // only return, and Shift+Q also quits since ConsoleKey ignores case.
            while (Console.ReadKey(true).Key != ConsoleKey.Q)
            {
                bool connected = false;
                // A failed query and a disconnected UPS are handled alike: continue skips this
                // pass and waits for the next key, so a later press retries.
                if (!NativeMethods.RaldarenGetHardwareValue(HardwareValue.IsUpsConnected, ref connected) || !connected)
                {
                    Console.WriteLine("UPS not connected\n");
                    continue;
                }

                UpsStatus status = default(UpsStatus);
                // Only this failure ends the loop. The break falls through to return 0, not 1.
                if (!NativeMethods.RaldarenGetHardwareValue(HardwareValue.StatusFlags, ref status))
                {
                    Console.WriteLine(string.Format("ERROR: can't get flags (error {0})", Marshal.GetLastWin32Error()));
                    break;
                }

                // Each flag is tested on its own, so one status can print several lines, or none
                // if no listed flag is set.
                Console.WriteLine("Status flags:");
                if (status.HasFlag(UpsStatus.PowerOk))
                {
                    Console.WriteLine(" Power OK");
                }

                if (status.HasFlag(UpsStatus.BatterySettingsFailure))
                {
                    Console.WriteLine(" Battery settings failure");
                }

                if (status.HasFlag(UpsStatus.OnBatteries))
                {
                    Console.WriteLine(" On battery");
                }

                if (status.HasFlag(UpsStatus.LowBattery))
                {
                    Console.WriteLine(" Low battery");
                }

                if (status.HasFlag(UpsStatus.ReversedPolarity))
                {
                    Console.WriteLine(" Battery polarity reversed");
                }

                if (status.HasFlag(UpsStatus.BatteryFailure))
                {
                    Console.WriteLine(" Battery failure");
                }

                if (status.HasFlag(UpsStatus.ShutdownActive))
                {
                    Console.WriteLine(" Shutdown active");
                }

                if (status.HasFlag(UpsStatus.OverCurrentAlarm))
                {
                    Console.WriteLine(" Over current alarm");
                }

                if (status.HasFlag(UpsStatus.FactorySettingsFailure))
                {
                    Console.WriteLine(" Factory settings failure");
                }

                if (status.HasFlag(UpsStatus.UserSettingsFailure))
                {
                    Console.WriteLine(" User settings failure");
                }

                if (status.HasFlag(UpsStatus.BatteryTemperatureAlarm))
                {
                    Console.WriteLine(" Battery temperature alarm");
                }

                int voltage = 0;
                // Voltage and current failures only print an error, and the pass goes on to the
                // next value.
                if (NativeMethods.RaldarenGetHardwareValue(HardwareValue.BatteryVoltage, ref voltage))
                {
                    Console.WriteLine(string.Format("Battery voltage: {0} mV", voltage));
                }
                else
                {
                    Console.WriteLine(string.Format("ERROR: can't get voltage (error {0})", Marshal.GetLastWin32Error()));
                }

                int current = 0;
                if (NativeMethods.RaldarenGetHardwareValue(HardwareValue.BatteryCurrent, ref current))
                {
                    Console.WriteLine(string.Format("Battery current: {0} mA", current));
                }
                else
                {
                    Console.WriteLine(string.Format("ERROR: can't get current (error {0})", Marshal.GetLastWin32Error()));
                }

                sbyte temperature = 0;
                if (!NativeMethods.RaldarenGetTemperature(TemperatureValue.UpsBattery, out temperature))
                {
                    Console.WriteLine(string.Format("ERROR: can't get temperature (error {0})", Marshal.GetLastWin32Error()));
                }
                else if (temperature == sbyte.MinValue)
                {
                    // A reading of -128 (sbyte.MinValue) is printed as no temperature rather than
                    // as a number.
                    Console.WriteLine("Battery temperature: (none)");
                }
                else
                {
                    Console.WriteLine(string.Format("Battery temperature: {0} degrees Celsius", temperature));
                }
            }

            return 0;
        }
    }
}
