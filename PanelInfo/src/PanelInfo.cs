/*
 * Reads a panel number from the console, selects that panel through native calls, then prints the
 * factory data of the panel and of each of its modules. The panel must be selected first: if
 * selection fails, the program stops before any query is made. Panel-level values are printed only
 * when the panel's device ID can be read. Every value in the module enum is then tried in turn,
 * and modules whose device ID can't be read are skipped. The same output variables are reused for
 * the panel and for every module.
 */
using System;
using System.Runtime.InteropServices;
using VALVINOR.Raldaren.Interop;

namespace VALVINOR.Raldaren
{
	class PanelInfo
	{
		static int Main()
		{
			Console.WriteLine(string.Format("Enter panel number(0 to {0}): ", 0xF));
			byte panel;
			// TryParse rejects text that is not a number or is above 255, and the upper check
			// narrows the range to 0–15, so "16" parses but is still refused with exit code 1.
			if (!byte.TryParse(Console.ReadLine(), out panel) || panel < 0 || panel >= 0x10)
			{
				Console.WriteLine("ERROR: invalid value");
				return 1;
			}

			if (!NativeMethods.RaldarenSelectPanel(panel))
			{
				// The last error is read straight after the failed call, before any other native
				// call can replace it.
				Console.WriteLine(string.Format("ERROR: can't select panel {0} (error {1})", panel, Marshal.GetLastWin32Error()));
				return 1;
			}

			uint deviceId;
			string modelNumber;
			string hwRevision;
			string serialNumber;
			uint vendorId = 0;
			ushort compatId = 0;

			// The other panel values are each optional and are skipped without a message when they
			// can't be read.
			if (NativeMethods.RaldarenGetFactoryValue(FactoryValue.DeviceId, out deviceId))
			{
				if (NativeMethods.RaldarenGetFactoryValue(FactoryValue.ModelNumber, out modelNumber))
					Console.WriteLine("Model number: " + modelNumber);

				if (NativeMethods.RaldarenGetFactoryValue(FactoryValue.HWRevision, out hwRevision))
					Console.WriteLine("HW revision: " + hwRevision);

				if (NativeMethods.RaldarenGetFactoryValue(FactoryValue.SerialNumber, out serialNumber))
					Console.WriteLine("Serial number: " + serialNumber);

				if (NativeMethods.RaldarenGetFactoryValue(FactoryValue.VendorId, out vendorId))
					Console.WriteLine(string.Format("Vendor ID: {0:X8}h ({1})", vendorId, vendorId));

				Console.WriteLine(string.Format("Device ID: {0:X8}h ({1})", deviceId, deviceId));

				if (NativeMethods.RaldarenGetFactoryValue(FactoryValue.CompatibilityId, out compatId))
					Console.WriteLine(string.Format("Compat.ID: {0:X4}h ({1})", compatId, compatId));
			}

			// A module whose device ID can't be read is treated as absent and skipped silently,
			// while failures on its other values are reported with the last error code.
			foreach (PanelModuleNumber module in Enum.GetValues(typeof(PanelModuleNumber)))
			{
				if (!NativeMethods.RaldarenGetPanelModuleFactoryValue(
					ModuleFactoryValue.DeviceId, panel, module, 0, out deviceId))
				{					
					continue;
				}

				string name;
				// With no name, the module's byte value is printed instead, so module value 3
				// shows as "3".
				if (!NativeMethods.RaldarenGetPanelModuleName(panel, module, out name))
					name = ((byte)module).ToString();

				Console.WriteLine("Module name: " + name);

				if (NativeMethods.RaldarenGetPanelModuleFactoryValue(
					ModuleFactoryValue.ModelNumber, panel, module, 0, out modelNumber))
				{
					Console.WriteLine("Model number: " + modelNumber);
				}
				else
				{
					Console.WriteLine(string.Format("ERROR: can't get model number (error {0})", Marshal.GetLastWin32Error()));
				}

				if (NativeMethods.RaldarenGetPanelModuleFactoryValue(
					ModuleFactoryValue.HWRevision, panel, module, 0, out hwRevision))
				{
					Console.WriteLine("HW revision: " + hwRevision);
				}
				else
				{
					Console.WriteLine(string.Format("ERROR: can't get hardware revision (error {0})", Marshal.GetLastWin32Error()));
				}

				if (NativeMethods.RaldarenGetPanelModuleFactoryValue(
					ModuleFactoryValue.SerialNumber, panel, module, 0, out serialNumber))
				{
					Console.WriteLine("Serial number: " + serialNumber);
				}
				else
				{
					Console.WriteLine(string.Format("ERROR: can't get serial number (error {0})", Marshal.GetLastWin32Error()));
				}

				if (NativeMethods.RaldarenGetPanelModuleFactoryValue(
					ModuleFactoryValue.VendorId, panel, module, 0, out vendorId))
				{
					Console.WriteLine(string.Format("Vendor ID: {0:X8}h ({1})", vendorId, vendorId));
				}
				else
				{
					Console.WriteLine(string.Format("ERROR: can't get vendor ID (error {0})", Marshal.GetLastWin32Error()));
				}

				Console.WriteLine(string.Format("Device ID: {0:X8}h ({1})", deviceId, deviceId));

				if (NativeMethods.RaldarenGetPanelModuleFactoryValue(
					ModuleFactoryValue.CompatibilityId, panel, module, 0, out compatId))
				{
					Console.WriteLine(string.Format("Compat.ID: {0:X4}h ({1})", compatId, compatId));
				}
				else
				{
					Console.WriteLine(string.Format("ERROR: can't get compatibility ID (error {0})", Marshal.GetLastWin32Error()));
				}
			}

			// Exit code 0 is returned even if some module values could not be read.
			return 0;
		}
	}
}
