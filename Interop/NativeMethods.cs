/*
 * Declares the platform-invoke entry points of the device's native driver library, and the integer
 * codes that they take and fill. A caller passes a selector enum value, plus a module number and
 * index for module calls or a panel number for panel-module calls. The result comes back through a
 * ref or out argument, and the bool return reports success. Many entry points have overloads that
 * differ only in the type of that result argument, so one native function fills a bool, short,
 * int, uint, float, string or enum. The caller must pick the overload whose width matches what the
 * driver writes for the chosen selector.
 */
using System;
using System.Runtime.InteropServices;

namespace VALVINOR.Raldaren.Interop
{
    /// <summary>
    /// Progress report of a file transfer with the device; percent runs up to 100.
    /// </summary>
    public delegate int TransferCallback(int percent, IntPtr lParam);

    /// <summary>
    /// Calls into the device's native driver library. Every call returns false on failure, with
    /// the driver's error code in Marshal.GetLastWin32Error().
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// A bare library name with no extension; the runtime applies the platform's file-naming
        /// conventions when it probes for the native file, and every import below binds to this one
        /// library.
        /// </summary>
        private const string Library = "Raldaren";

        /// <summary>
        /// SetLastError = true makes the runtime save the driver's error code right after the call
        /// returns, so Marshal.GetLastWin32Error() still holds it even if other interop runs before
        /// it is read. The bool return is marshaled as a four-byte Win32 BOOL, where any nonzero
        /// value becomes true.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenSelectPanel(byte panel);

        /// <summary>
        /// A ref bool is marshaled as a four-byte BOOL, not a one-byte C# bool. ref also sends the
        /// caller's current value in, so the variable must be assigned before the call.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetHardwareValue(HardwareValue id, ref bool value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetHardwareValue(HardwareValue id, ref int value);

        /// <summary>
        /// A short gives the driver a two-byte slot and an int a four-byte one, so the overload has
        /// to match the width the driver writes for that id.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetHardwareValue(HardwareValue id, ref short value);

        /// <summary>
        /// UpsStatus and CmosBatteryState are int-based, so these overloads hand the driver a
        /// pointer to a four-byte integer, which is read back as the enum.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetHardwareValue(HardwareValue id, ref UpsStatus value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetHardwareValue(HardwareValue id, ref CmosBatteryState value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenSetHardwareValue(HardwareValue id, bool value);

        /// <summary>
        /// Module calls address a sub-unit by module number and by an index within that module; the
        /// index is a byte, so it ranges from 0 to 255.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetModuleHardwareValue(ModuleHardwareValue id, ModuleNumber module, byte index, ref bool value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenSetModuleHardwareValue(ModuleHardwareValue id, ModuleNumber module, byte index, bool value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenShutdownUps(int delay);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetPanelLockTime(ref int time);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenSetPanelLockTime(int time);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenIsPanelLocked(ref bool locked);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenLockPanel(bool locked, PanelLockMode mode);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenAreKeysEnabled(ref bool enabled);

        /// <summary>
        /// ref string sends the current string to the driver and takes back the one it returns, as
        /// a new managed string. No CharSet is set, so the text crosses as ANSI.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetFirmwareValue(FirmwareValue id, ref string value);

        /// <summary>
        /// out string sends no initial value; only the string the driver hands back reaches the
        /// caller.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetModuleFirmwareValue(ModuleFirmwareValue id, ModuleNumber module, byte index, out string value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetPanelModuleFirmwareValue(ModuleFirmwareValue id, byte panel, PanelModuleNumber module, byte index, ref string value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetDisplayBrightness(ref byte brightness);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenSetDisplayBrightness(byte brightness);

        /// <summary>
        /// The auto flag and the value are read together in one call, and the setter below takes
        /// the same pair.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetDisplayEqualizer(ref bool auto, ref byte value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenSetDisplayEqualizer(bool auto, byte value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetFanValue(FanValue id, ref byte value);

        /// <summary>
        /// The short, float and uint overloads provide two, four and four bytes, so each id must be
        /// read through the type the driver writes for it.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetModuleFanValue(ModuleFanValue id, ModuleNumber module, byte fan, ref short value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetModuleFanValue(ModuleFanValue id, ModuleNumber module, byte fan, out float value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetModuleFanValue(ModuleFanValue id, ModuleNumber module, byte fan, out uint value);

        /// <summary>
        /// out byte limits the count to the range 0 to 255.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetKeyCount(out byte count);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetKeyCfgValue(KeyCfgValue id, out bool value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetKeyLayer(out byte layer);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenSetKeyLayer(byte layer);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetKeyLayerMode(out KeyLayerMode mode);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetKeySwitches(out byte switches);

        /// <summary>
        /// The byte array is passed as a pinned pointer to its first element with no length. The
        /// caller must therefore size it for everything the driver writes, and the driver fills the
        /// managed array in place.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetKeyMatrix(byte[] matrix);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetKey(byte key, out bool pressed);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetLedCount(ref byte count);

        /// <summary>
        /// layer selects the LED layer that is read. The matrix buffer follows the same no-length
        /// sizing rule as RaldarenGetKeyMatrix.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetLedMatrix(byte layer, byte[] matrix);

        /// <summary>
        /// The caller's array is passed as input for the given layer, again without a length.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenSetLedMatrix(byte layer, byte[] matrix);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetFactoryValue(FactoryValue id, out uint value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetFactoryValue(FactoryValue id, out string value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetFactoryValue(FactoryValue id, out ushort value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetModuleFactoryValue(ModuleFactoryValue id, ModuleNumber module, byte index, out uint value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetModuleFactoryValue(ModuleFactoryValue id, ModuleNumber module, byte index, out ushort value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetModuleFactoryValue(ModuleFactoryValue id, ModuleNumber module, byte index, out string value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetPanelModuleFactoryValue(ModuleFactoryValue id, byte panel, PanelModuleNumber module, byte index, out uint value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetPanelModuleFactoryValue(ModuleFactoryValue id, byte panel, PanelModuleNumber module, byte index, out string value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetPanelModuleFactoryValue(ModuleFactoryValue id, byte panel, PanelModuleNumber module, byte index, out ushort value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetModuleName(ModuleNumber module, out string name);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetPanelModuleName(byte panel, PanelModuleNumber module, out string name);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetModuleStatisticsValue(ModuleStatisticsValue id, ModuleNumber module, byte index, out float value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetModuleStatisticsValue(ModuleStatisticsValue id, ModuleNumber module, byte index, out uint value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetPanelModuleStatisticsValue(ModuleStatisticsValue id, byte panel, PanelModuleNumber module, byte index, out float value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetPanelModuleStatisticsValue(ModuleStatisticsValue id, byte panel, PanelModuleNumber module, byte index, out uint value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetStatisticsValue(StatisticsValue id, out uint value);

        /// <summary>
        /// Board temperatures come back as a signed byte, limited to -128 through 127, while the
        /// module and panel-module sensors below report a float.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetTemperature(TemperatureValue id, out sbyte value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetModuleTemperatureValue(ModuleTemperatureValue id, ModuleNumber module, byte sensor, out float value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetPanelModuleTemperatureValue(ModuleTemperatureValue id, byte panel, PanelModuleNumber module, byte sensor, out float value);

        /// <summary>
        /// callback is marshaled to a native function pointer that stays valid only while the
        /// delegate object is reachable. A caller must keep a reference to it for as long as the
        /// driver can invoke it. file crosses as an ANSI string.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenUploadFile(string file, DeviceDataType type, TransferCallback callback, IntPtr lParam);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenDownloadFile(string file, DeviceDataType type, TransferCallback callback, IntPtr lParam);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetUserSerialId(ref int id);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenSetUserSerialId(int id);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetVoltage(VoltageValue id, out int value);

        /// <summary>
        /// The same WatchdogValue id selects the minimum or the maximum for both the getter and the
        /// setter.
        /// </summary>
        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenGetWatchdogValue(WatchdogValue id, ref int value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenSetWatchdogValue(WatchdogValue id, int value);

        [DllImport(Library, SetLastError = true)]
        public static extern bool RaldarenToggleWatchdog();
    }

    /// <summary>
    /// Enum values cross the boundary as 32-bit integers, so these numbers are the codes the driver
    /// sees, and renumbering a member changes which value is requested.
    /// </summary>
    public enum HardwareValue
    {
        IsUpsPresent = 0,
        IsUpsConnected = 1,
        StatusFlags = 2,
        BatteryVoltage = 3,
        BatteryCurrent = 4,
        CmosBatteryState = 5,
        Present = 6,
        Linked = 7,
        FanSpeed = 8,
        // USB1 to USB4 follow as Usb0 + 1 to Usb0 + 4.
        Usb0 = 10,
    }

    public enum ModuleHardwareValue
    {
        Relais = 0,
    }

    /// <summary>
    /// Module numbering starts at 1, so 0 names no module here, unlike PanelModuleNumber, which
    /// starts at 0.
    /// </summary>
    public enum ModuleNumber
    {
        If1 = 1,
        If2 = 2,
    }

    public enum PanelModuleNumber
    {
        Module0 = 0,
        Module1 = 1,
    }

    /// <summary>
    /// Each member is its own bit, so one status can hold several at once. For example, 0x044 reads
    /// as OnBatteries | ShutdownActive, and a single condition is tested with (status &amp;
    /// UpsStatus.LowBattery) != 0.
    /// </summary>
    [Flags]
    public enum UpsStatus
    {
        /// <summary>
        /// PowerOk is bit 0x001 rather than 0, so a status of 0 means that no flag is set at all,
        /// not that power is good.
        /// </summary>
        PowerOk = 0x001,
        BatterySettingsFailure = 0x002,
        OnBatteries = 0x004,
        LowBattery = 0x008,
        ReversedPolarity = 0x010,
        BatteryFailure = 0x020,
        ShutdownActive = 0x040,
        OverCurrentAlarm = 0x080,
        FactorySettingsFailure = 0x100,
        UserSettingsFailure = 0x200,
        BatteryTemperatureAlarm = 0x400,
    }

    /// <summary>
    /// Unknown is 0, the default of an unassigned field, so a variable that was never filled reads
    /// as Unknown.
    /// </summary>
    public enum CmosBatteryState
    {
        Unknown = 0,
        Good = 1,
        Bad = 2,
    }

    public enum KeyLayerMode
    {
        Normal = 0,
        Toggle = 1,
    }

    public enum PanelLockMode
    {
        Button = 0,
        LatchKeepDriversLocked = 1,
    }

    public enum FirmwareValue
    {
        BIOS_VERSION = 0,
        CarrierFpgaVersion = 1,
    }

    public enum ModuleFirmwareValue
    {
        Firmware = 0,
        FPGA_VERSION = 1,
    }

    public enum FactoryValue
    {
        DeviceId = 0,
        CompatibilityId = 1,
        VendorId = 2,
        HWRevision = 3,
        SerialNumber = 4,
        ModelNumber = 5,
    }

    /// <summary>
    /// The first six codes repeat FactoryValue with the same numbers, so the module calls ask for
    /// the same kind of data; the two parent ids are added at 6 and 7.
    /// </summary>
    public enum ModuleFactoryValue
    {
        DeviceId = 0,
        CompatibilityId = 1,
        VendorId = 2,
        HWRevision = 3,
        SerialNumber = 4,
        ModelNumber = 5,
        ParentDeviceId = 6,
        ParentCompatId = 7,
    }

    public enum FanValue
    {
        MinSpeed = 0,
        MinSpeed1 = 1,
    }

    public enum ModuleFanValue
    {
        Speed = 0,
        Reset = 1,
        Event = 2,
    }

    public enum KeyCfgValue
    {
        Integrity = 0,
    }

    public enum ModuleStatisticsValue
    {
        Reset = 0,
        Event = 1,
    }

    /// <summary>
    /// These ids are read as uint through RaldarenGetStatisticsValue.
    /// </summary>
    public enum StatisticsValue
    {
        PanelOnTime = 0,
        PanelOnEvents = 1,
        BacklightOnTime = 2,
        BacklightOnEvents = 3,
    }

    public enum TemperatureValue
    {
        UpsBattery = 0,
        PanelLocal = 1,
    }

    public enum ModuleTemperatureValue
    {
        Current = 0,
    }

    /// <summary>
    /// This is the only transfer type named here, and both the upload and download calls take it.
    /// </summary>
    public enum DeviceDataType
    {
        RaldarenDataTpUserSettings = 0,
    }

    public enum VoltageValue
    {
        Battery = 0,
        PowerSupply = 1,
        Cpu = 2,
    }

    public enum WatchdogValue
    {
        WATCHDOG_MIN = 0,
        WATCHDOG_MAX = 1,
    }
}
