/*
 * Console loop that, on each key press other than q, prints current sensor temperatures. It reads
 * sensors 0 to 3 for every ModuleNumber value, then tries to select each of 16 panels in turn and
 * prints that panel's local temperature and its modules' sensors. The panel-local read takes no
 * panel number, so it depends on the RaldarenSelectPanel call just before it. Any native call that
 * returns false is skipped silently.
 */
using System;
using VALVINOR.Raldaren.Interop;

namespace VALVINOR.Raldaren {
    internal class Temperatures {
        private static int Main() {
            Console.WriteLine("Press return to read the temperatures - quit with 'q'...\n");

            string moduleName;
            float temperature;
            string panelModuleName;

            // ReadKey(true) blocks without echoing the key; ConsoleKey.Q matches the key with or
            // without Shift.
            while (Console.ReadKey(true).Key != ConsoleKey.Q) {
                foreach (ModuleNumber modNo in Enum.GetValues(typeof(ModuleNumber))) {
                    // When the name lookup fails, a numbered label is used instead, e.g. "Module
                    // 3".
                    if (!NativeMethods.RaldarenGetModuleName(modNo, out moduleName))
                        moduleName = String.Format("Module {0}", (byte)modNo);
                    for (byte sNo = 0; sNo < 4; sNo++)
                        if (NativeMethods.RaldarenGetModuleTemperatureValue(ModuleTemperatureValue.Current, modNo, sNo,
                                                                       out temperature))
                            Console.WriteLine(String.Format("{0} sensor {1} temperature: {2:0.00} degrees Celsius",
                                                            moduleName, sNo, temperature));
                }

                const Int32 panelCount = 16;
                for (byte panNo = 0; panNo < panelCount; panNo++) {
                    // A panel that cannot be selected is skipped entirely, including its modules.
                    if (NativeMethods.RaldarenSelectPanel(panNo)) {
                        sbyte panelTemperature;
                        // The panel value is an sbyte, so it prints as a whole number without the
                        // two-decimal format.
                        if (NativeMethods.RaldarenGetTemperature(TemperatureValue.PanelLocal, out panelTemperature))
                            Console.WriteLine(String.Format("Panel {0} temperature: {1} degrees Celsius", panNo,
                                                            panelTemperature));
                        foreach (PanelModuleNumber modNo in Enum.GetValues(typeof(PanelModuleNumber))) {
                            if (!NativeMethods.RaldarenGetPanelModuleName(panNo, modNo, out panelModuleName))
                                panelModuleName = String.Format("Panel {0} module {1}", panNo, (byte)modNo);
                            for (byte sNo = 0;
                                 sNo < 4;
                                 sNo++)
                                if (NativeMethods.RaldarenGetPanelModuleTemperatureValue(ModuleTemperatureValue.Current,
                                                                                    panNo, modNo, sNo,
                                                                                    out temperature))
                                    Console.WriteLine(String.Format("{0} sensor {1} temperature: {2:0.00} degrees Celsius",
                                                                    panelModuleName, sNo, temperature));
                        }
                    }
                }
            }

            // Reached only after q is pressed.
            return 0;
        }
    }
}
