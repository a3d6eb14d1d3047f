/*
 * Reads a module number from the console, then asks the native interop layer for that module's
 * factory identifiers and its firmware version, printing each result on its own line. Each query
 * stands alone: a failure prints an error with the last Win32 error code, and the program goes on
 * to the next value. Numeric IDs print in both hexadecimal and decimal, and text values print as
 * returned.
 */
using VALVINOR.Raldaren.Interop;
using System;
using System.Runtime.InteropServices;

namespace VALVINOR.Raldaren
{
	class PcInfo
	{
		/// <summary>
		/// Returns 1 only when the module number cannot be parsed. Once parsing succeeds it returns
		/// 0, whether or not any query succeeds.
		/// </summary>
		static int Main()
		{
            Console.WriteLine("Enter module number(0 to 15): ");
            byte inputModNum;
            // Byte.TryParse accepts only integer text from 0 to 255, so input such as "-1", "256"
            // or an empty line leads straight to the error exit before any native call is made.
            if (!Byte.TryParse(Console.ReadLine(), out inputModNum))
            {
                Console.WriteLine("ERROR: Invalid value");
                return (1);
            }

            // The declared type of each out variable picks which overload of
            // RaldarenGetModuleFactoryValue is called, so the uint, ushort and string results must
            // keep these types.
            uint deviceId;
            if (NativeMethods.RaldarenGetModuleFactoryValue(ModuleFactoryValue.DeviceId,
                (ModuleNumber)inputModNum, 0, out deviceId))
            {
                // X8 pads to eight hex digits, so a device ID of 4660 prints as "00001234h
                // (4660)".
                Console.WriteLine(String.Format("Device ID: {0:X8}h ({1})", deviceId, deviceId));
            }
            else
            {
                // GetLastWin32Error is evaluated as a format argument before any further native
                // call, so the printed code belongs to the failed query.
                Console.WriteLine(String.Format("ERROR: Can't get device ID (error {0})", Marshal.GetLastWin32Error()));
            }

            ushort compatId;
            if (NativeMethods.RaldarenGetModuleFactoryValue(ModuleFactoryValue.CompatibilityId,
                (ModuleNumber)inputModNum, 0, out compatId))
            {
                // X4 matches the 16-bit value, so a compatibility ID of 255 prints as "00FFh
                // (255)".
                Console.WriteLine(String.Format("Compat.ID: {0:X4}h ({1})", compatId, compatId));
            }
            else
            {
                Console.WriteLine(String.Format("ERROR: Can't get compatibility ID (error {0})", Marshal.GetLastWin32Error()));
            }

            uint vendId;
            if (NativeMethods.RaldarenGetModuleFactoryValue(ModuleFactoryValue.VendorId,
                (ModuleNumber)inputModNum, 0, out vendId))
            {
                Console.WriteLine(String.Format("Vendor ID: {0:X8}h ({1})", vendId, vendId));
            }
            else
            {
                Console.WriteLine(String.Format("ERROR: Can't get vendor ID (error {0})", Marshal.GetLastWin32Error()));
            }

            // String values come back through the same factory call and print without any
            // formatting.
            string hwrev;
            if (NativeMethods.RaldarenGetModuleFactoryValue(ModuleFactoryValue.HWRevision,
                (ModuleNumber)inputModNum, 0, out hwrev))
            {
                Console.WriteLine(String.Format("HW revision: {0}", hwrev));
            }
            else
            {
                Console.WriteLine(String.Format("ERROR: Can't get hardware revision (error {0})", Marshal.GetLastWin32Error()));
            }

            string serNum;
            if (NativeMethods.RaldarenGetModuleFactoryValue(ModuleFactoryValue.SerialNumber,
                (ModuleNumber)inputModNum, 0, out serNum))
            {
                Console.WriteLine(String.Format("Serial number: {0}", serNum));
            }
            else
            {
                Console.WriteLine(String.Format("ERROR: Can't get serial number (error {0})", Marshal.GetLastWin32Error()));
            }

            string modelNumber;
            if (NativeMethods.RaldarenGetModuleFactoryValue(ModuleFactoryValue.ModelNumber,
                (ModuleNumber)inputModNum, 0, out modelNumber))
            {
                Console.WriteLine(String.Format("Model number: {0}", modelNumber));
            }
            else
            {
                Console.WriteLine(String.Format("ERROR: Can't get model number (error {0})", Marshal.GetLastWin32Error()));
            }

            uint parDevId;
            if (NativeMethods.RaldarenGetModuleFactoryValue(ModuleFactoryValue.ParentDeviceId,
                (ModuleNumber)inputModNum, 0, out parDevId))
            {
                Console.WriteLine(String.Format("Parent Device ID: {0:X8}h ({1})", parDevId, parDevId));
            }
            else
            {
                Console.WriteLine(String.Format("ERROR: Can't get parent device ID (error {0})", Marshal.GetLastWin32Error()));
            }

            ushort parCompatId;
            if (NativeMethods.RaldarenGetModuleFactoryValue(ModuleFactoryValue.ParentCompatId,
                (ModuleNumber)inputModNum, 0, out parCompatId))
            {
                Console.WriteLine(String.Format("Parent compat.ID: {0:X4}h ({1})", parCompatId, parCompatId));
            }
            else
            {
                Console.WriteLine(String.Format("ERROR: Can't get parent compatibility ID (error {0})", Marshal.GetLastWin32Error()));
            }

            string firmVer;
            // The firmware version comes from RaldarenGetModuleFirmwareValue, not from the factory
            // value call used above.
            if (NativeMethods.RaldarenGetModuleFirmwareValue(ModuleFirmwareValue.Firmware,
                (ModuleNumber)inputModNum, 0, out firmVer))
            {
                Console.WriteLine(String.Format("Firmware version: {0}", firmVer));
            }
            else
            {
                Console.WriteLine(String.Format("ERROR: Can't get firmware version (error {0})", Marshal.GetLastWin32Error()));
            }

			// Exit code 0 means only that the input parsed; failed queries show up only in the
			// printed error lines.
			return (0);
		}
	}
}
