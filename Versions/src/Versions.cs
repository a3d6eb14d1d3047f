/*
 * Prints an FPGA version line for each top-level module and each module on panels 0 to 15, as
 * reported by the native Raldaren interop calls. Each panel is selected before its queries run.
 * Names fall back to numeric labels, and versions that can't be read are skipped without output.
 */
using System;

using VALVINOR.Raldaren.Interop;

namespace VALVINOR.Raldaren
{
    class Versions
    {
        static int Main(string[] args)
        {
            // Names come back through out; the panel calls take the version by ref, so it is
            // pre-filled with NUL characters to give a buffer of fixed length 5.
            string name;
            var fpgaVersion = new string('\0', 5);

            var moduleNumbers = Enum.GetValues(typeof(ModuleNumber));
            foreach(ModuleNumber moduleNumber in moduleNumbers)
            {
                if (!NativeMethods.RaldarenGetModuleName(moduleNumber, out name))
                {
                    // The library gave no name, so the enum's byte value labels the line; a module
                    // with value 3 prints as "Module 3".
                    name = string.Format("Module {0}", (byte)moduleNumber);
                }

                if(NativeMethods.RaldarenGetModuleFirmwareValue(ModuleFirmwareValue.FPGA_VERSION, moduleNumber, 0, out fpgaVersion))
                {
                    Console.WriteLine("{0} FPGA version: {1}", name, fpgaVersion);
                }
            }

            var panelModuleNumbers = Enum.GetValues(typeof(PanelModuleNumber));
            for (byte panelNumber = 0; panelNumber < 16; ++panelNumber)
            {
                // Only a panel that selects successfully gets its carrier and module queries; a
                // panel that fails to select prints nothing.
                if (NativeMethods.RaldarenSelectPanel(panelNumber))
                {
                    if(NativeMethods.RaldarenGetFirmwareValue(FirmwareValue.CarrierFpgaVersion, ref fpgaVersion))
                    {
                        Console.WriteLine("Panel {0} FPGA version: {1}", panelNumber, fpgaVersion);
                    }

                    foreach (PanelModuleNumber moduleNumber in panelModuleNumbers)
                    {
                        if (!NativeMethods.RaldarenGetPanelModuleName(panelNumber, moduleNumber, out name))
                        {
                            // With panel 2 and module value 1, this gives "Panel 2 module 1".
                            name = string.Format("Panel {0} module {1}", panelNumber, (byte)moduleNumber);
                        }

                        if (NativeMethods.RaldarenGetPanelModuleFirmwareValue(ModuleFirmwareValue.FPGA_VERSION, panelNumber, moduleNumber, 0, ref fpgaVersion))
                        {
                            Console.WriteLine("{0} FPGA version: {1}", name, fpgaVersion);
                        }
                    }
                }
            }

            // Returns 0 even if every query failed.
            return 0;
        }
    }
}
