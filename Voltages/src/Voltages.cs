/*
 * Queries the battery, power-supply and CPU voltages and the CMOS battery state through native
 * calls, printing each value or the last Win32 error code; a failed query does not stop later
 * ones.
 */
using VALVINOR.Raldaren.Interop;
using System;
using System.Runtime.InteropServices;

namespace VALVINOR.Raldaren
{
    class Voltages
    {
        static void Main()
        {
            // Shared by all three voltage queries; each out call overwrites it, so it is printed
            // only after its own call succeeds.
            Int32 dVoltage;

            if (NativeMethods.RaldarenGetVoltage(VoltageValue.Battery, out dVoltage))
                Console.WriteLine(String.Format("Vbat: {0} mV", dVoltage));
            else
                Console.WriteLine(String.Format("ERROR: Can't get battery voltage (error {0})",
                                                Marshal.GetLastWin32Error()));

            // A ref argument must be assigned before the call, hence the default value.
            CmosBatteryState batState = default(CmosBatteryState);
            // The value passed by ref prints as its CmosBatteryState enum name.
            if (NativeMethods.RaldarenGetHardwareValue(HardwareValue.CmosBatteryState, ref batState))
                Console.WriteLine(String.Format("Battery state: {0}", batState));
            else
                Console.WriteLine("ERROR: {0} can't get battery state", Marshal.GetLastWin32Error());

            if (NativeMethods.RaldarenGetVoltage(VoltageValue.PowerSupply, out dVoltage))
                Console.WriteLine(String.Format("Vin: {0} mV", dVoltage));
            else
                Console.WriteLine(String.Format("ERROR: Can't get input voltage (error {0})",
                                                Marshal.GetLastWin32Error()));

            // The error code is read right after the failing call, before another call can replace
            // it.
            if (NativeMethods.RaldarenGetVoltage(VoltageValue.Cpu, out dVoltage))
                Console.WriteLine(String.Format("Wcpu: {0} mV", dVoltage));
            else
                Console.WriteLine(String.Format("ERROR: Can't get Cpu power (error {0})",
                                                Marshal.GetLastWin32Error()));
        }
    }
}
