/*
 * Prints usage statistics from native calls to the console, first for each value of ModuleNumber
 * and then for panels 0 to 15 and each PanelModuleNumber on them. Each reading pairs a Reset
 * query, which gives on-time hours, with an Event query, which gives a cycle count. A line is
 * printed only when the queries succeed, so anything that is not reported is skipped without
 * error. The panel loop selects a panel before reading its statistics, because
 * RaldarenGetStatisticsValue takes no panel argument.
 */
using System;
using VALVINOR.Raldaren.Interop;

namespace VALVINOR.Raldaren
{
    class Statistics
    {
        /// <summary>
        /// Has no arguments or return value; all output goes to the console, and a failed native
        /// call only suppresses its line.
        /// </summary>
        static void Main()
        {
            // module statistics
            foreach (ModuleNumber mn in Enum.GetValues(typeof(ModuleNumber)))
            {
                string moduleName;
                // When the name lookup fails, a numeric label is built instead, so module byte 3
                // prints as "Module 3".
                if (!NativeMethods.RaldarenGetModuleName(mn, out moduleName))
                    moduleName = string.Format("Module {0}", (byte)mn);

                // Reused by the power-on, backlight and UPS queries; each is read only after its
                // own Reset call succeeds, so an earlier value is never printed.
                float value;

                // module power-on
                if (NativeMethods.RaldarenGetModuleStatisticsValue(ModuleStatisticsValue.Reset, mn, 0, out value))
                {
                    // power-on cycle count is only available on some modules
                    uint value2;
                    // The third argument picks the counter: 0 for power-on, 1 for backlight, 2 for
                    // UPS on battery. Only this case falls back to printing hours without a cycle
                    // count.
                    if (NativeMethods.RaldarenGetModuleStatisticsValue(ModuleStatisticsValue.Event, mn, 0, out value2))
                        Console.WriteLine(string.Format("{0} power-on: {1:0.00} hours, {2} cycles", moduleName, value, value2));
                    else
                        Console.WriteLine(string.Format("{0} power-on: {1:0.00} hours", moduleName, value));
                }

                // module backlight
                if (NativeMethods.RaldarenGetModuleStatisticsValue(ModuleStatisticsValue.Reset, mn, 1, out value))
                {
                    // Backlight needs both the hours and the cycle count, otherwise nothing is
                    // printed.
                    uint value2;
                    if (NativeMethods.RaldarenGetModuleStatisticsValue(ModuleStatisticsValue.Event, mn, 1, out value2))
                        Console.WriteLine(string.Format("{0} backlight on: {1:0.00} hours, {2} cycles", moduleName, value, value2));
                }

                // UPS module on-battery
                if (NativeMethods.RaldarenGetModuleStatisticsValue(ModuleStatisticsValue.Reset, mn, 2, out value))
                {
                    // Likewise, UPS on-battery output appears only when both queries succeed.
                    uint value2;
                    if (NativeMethods.RaldarenGetModuleStatisticsValue(ModuleStatisticsValue.Event, mn, 2, out value2))
                        Console.WriteLine(string.Format("{0} UPS on battery: {1:0.00} hours, {2} cycles", moduleName, value, value2));
                }

                // module fan statistics
                for (byte fan = 0; fan < 4; fan++)
                {
                    // Fan indexes 0 to 3 are probed for every module, and a fan whose query fails
                    // is skipped.
                    if (NativeMethods.RaldarenGetModuleFanValue(ModuleFanValue.Reset, mn, fan, out value))
                    {
                        // The fan line labels the module by number rather than by moduleName, for
                        // example "Module 2 fan 1 on".
                        uint value2;
                        if (NativeMethods.RaldarenGetModuleFanValue(ModuleFanValue.Event, mn, fan, out value2))
                            Console.WriteLine(string.Format("Module {0} fan {1} on: {2:0.00} hours, {3} cycles", (byte)mn, fan, value, value2));
                    }
                }
            }

            // per-panel statistics
            for (byte panel = 0; panel < 16; panel++)
            {
                // RaldarenSelectPanel sets which panel the later RaldarenGetStatisticsValue and panel calls
                // refer to, so it must come first; panels 0 to 15 are probed and a false return
                // skips that number.
                if (!NativeMethods.RaldarenSelectPanel(panel))
                {
                    // if the panel doesn't exist skip it
                    continue;
                }

                // panel statistics
                {
                    // Panel hours arrive as uint and print without decimals, unlike module hours,
                    // which are float formatted to two places.
                    uint value;
                    uint value2;

                    // panel power-on
                    if (NativeMethods.RaldarenGetStatisticsValue(StatisticsValue.PanelOnTime, out value))
                    {
                        // Both the time and the event count must succeed for the panel power-on
                        // line.
                        if (NativeMethods.RaldarenGetStatisticsValue(StatisticsValue.PanelOnEvents, out value2))
                            Console.WriteLine(string.Format("Panel {0} power-on: {1} hours, {2} cycles", panel, value, value2));
                    }

                    // panel backlight-on
                    if (NativeMethods.RaldarenGetStatisticsValue(StatisticsValue.BacklightOnTime, out value))
                    {
                        // Same pairing rule applies to panel backlight.
                        if (NativeMethods.RaldarenGetStatisticsValue(StatisticsValue.BacklightOnEvents, out value2))
                            Console.WriteLine(string.Format("Panel {0} backlight-on: {1} hours, {2} cycles", panel, value, value2));
                    }
                }

                // module statistics
                foreach (PanelModuleNumber mn in Enum.GetValues(typeof(PanelModuleNumber)))
                {
                    string moduleName;
                    // The fallback label includes the panel, so panel 4 module 1 becomes "Panel 4
                    // module 1".
                    if (!NativeMethods.RaldarenGetPanelModuleName(panel, mn, out moduleName))
                        moduleName = string.Format("Panel {0} module {1}", panel, (byte)mn);

                    // Here power-on has no hours-only fallback; without a cycle count nothing is
                    // printed for it.
                    float value;

                    // module power-on
                    if (NativeMethods.RaldarenGetPanelModuleStatisticsValue(ModuleStatisticsValue.Reset, panel, mn, 0, out value))
                    {
                        // power-on cycle count is only available on some modules
                        uint value2;
                        if (NativeMethods.RaldarenGetPanelModuleStatisticsValue(ModuleStatisticsValue.Event, panel, mn, 0, out value2))
                            Console.WriteLine(string.Format("{0} power-on: {1:0.00} hours, {2} cycles", moduleName, value, value2));
                    }

                    // module backlight
                    if (NativeMethods.RaldarenGetPanelModuleStatisticsValue(ModuleStatisticsValue.Reset, panel, mn, 1, out value))
                    {
                        uint value2;
                        // Index 1 selects the backlight counter, matching the top-level module
                        // loop.
                        if (NativeMethods.RaldarenGetPanelModuleStatisticsValue(ModuleStatisticsValue.Event, panel, mn, 1, out value2))
                            Console.WriteLine(string.Format("{0} backlight-on: {1:0.00} hours, {2} cycles", moduleName, value, value2));
                    }
                }
            }
        }
    }
}
