/*
 * Reads the UPS user settings from the device, lets the user enter a new low-battery shutdown time
 * on the console, and writes the changed record back. Main first checks that a UPS is present,
 * then calls GetUpsUserSettings, validates the input and calls SetUpsUserSettings. Both helpers
 * pass data through the same temporary file, UpsUset.bin, in the working directory and delete it
 * after the transfer. The record is eight bytes: two single bytes followed by three 16-bit values,
 * read and written in the same field order.
 */
using System;
using System.Runtime.InteropServices;
using VALVINOR.Raldaren.Interop;
using System.IO;

namespace VALVINOR.Raldaren
{
    class UpsUset
    {
        /// <summary>
        /// The field order matches the byte order used by the reader and the writer, so changing
        /// one without the other would shift every later field.
        /// </summary>
        struct BrUsetApcIfUps
        {
            public byte ok;
            public byte special;
            public UInt16 counter;
            public UInt16 lowBatShutdownTime;
            public UInt16 reserve;
        }

        static bool GetUpsUserSettings(out BrUsetApcIfUps settings)
        {
            settings = new BrUsetApcIfUps();

            if (!NativeMethods.RaldarenUploadFile("UpsUset.bin", DeviceDataType.RaldarenDataTpUserSettings, TransferCallback, IntPtr.Zero))
            {
                // If the upload fails with last error 13 or 23, the method returns true with
                // defaults: ok is 1, the shutdown time is 180 seconds, and the other fields are
                // zero. Any other error code makes it return false.
                if (Marshal.GetLastWin32Error() != 13 && Marshal.GetLastWin32Error() != 23)
                {
                    Console.WriteLine(string.Format("ERROR: Can't upload UPS user settings (error {0})", Marshal.GetLastWin32Error()));
                    return false;
                }
                else
                {
                    settings.ok = 1;
                    settings.lowBatShutdownTime = 180;
                    settings.counter = 0;
                    settings.reserve = 0;
                    settings.special = 0;
                    return true;
                }
            }
            try
            {
                using BinaryReader reader = new BinaryReader(new FileStream("UpsUset.bin", FileMode.Open));
                settings.ok = reader.ReadByte();
                settings.special = reader.ReadByte();
                settings.counter = reader.ReadUInt16();
                settings.lowBatShutdownTime = reader.ReadUInt16();
                settings.reserve = reader.ReadUInt16();
                reader.Close();
            }
            catch (Exception e)
            {
                // A read failure is reported and the method returns false, so that no partly read
                // settings are written back.
                Console.WriteLine(string.Format("ERROR: Can't read file. {0}", e.Message));
                File.Delete("UpsUset.bin");
                return false;
            }
            // The temporary file is deleted both here and on the read-failure path.
            File.Delete("UpsUset.bin");
            return true;
        }

        static bool SetUpsUserSettings(BrUsetApcIfUps settings)
        {
            try
            {
                using BinaryWriter writer = new BinaryWriter(new FileStream("UpsUset.bin", FileMode.Create));
                writer.Write(settings.ok);
                writer.Write(settings.special);
                writer.Write(settings.counter);
                writer.Write(settings.lowBatShutdownTime);
                writer.Write(settings.reserve);
                writer.Close();
            }
            catch (IOException e)
            {
                Console.WriteLine(string.Format("ERROR: Can't read file. {0}", e.Message));
                return false;
            }

            bool result = NativeMethods.RaldarenDownloadFile("UpsUset.bin", DeviceDataType.RaldarenDataTpUserSettings, TransferCallback, IntPtr.Zero);
            if (!result)
            {
                Console.WriteLine(string.Format("ERROR: Can't download UPS user settings (error {0})", Marshal.GetLastWin32Error()));
            }
            // The file is deleted whether or not the download succeeded.
            File.Delete("UpsUset.bin");

            return result;
        }

        /// <summary>
        /// Both transfers use this progress callback. It prints each reported percentage and always
        /// returns 1.
        /// </summary>
        private static int TransferCallback(int percent, IntPtr lParam)
        {
            Console.WriteLine(string.Format("Percent: {0}", percent));

            return 1;
        }

        static int Main(string[] args)
        {
            // A failed hardware query and a false presence result both end with exit code 1.
            bool upsPresent = false;

            // Check if UPS is present before doing anything
            if (!NativeMethods.RaldarenGetHardwareValue(HardwareValue.IsUpsPresent, ref upsPresent) || !upsPresent)
            {
                Console.WriteLine("UPS does not exist");
                return 1;
            }

            Console.WriteLine("Get user settings...");
            BrUsetApcIfUps userSettings;
            if (!GetUpsUserSettings(out userSettings))
            {
                Console.WriteLine("ERROR: Can't get UPS correction values");
                return 1;
            }
            Console.WriteLine(string.Format("Low battery shutdown time: {0} sec", userSettings.lowBatShutdownTime));

            Console.WriteLine("Enter low battery time in seconds (10 to 1200): ");

            UInt16 newUpsTimer;
            // For example, "600" is accepted. "5" parses but fails the range check. "70000" fails
            // parsing because it exceeds UInt16.MaxValue (65535).
            if (!UInt16.TryParse(Console.ReadLine(), out newUpsTimer) || newUpsTimer < 10 || newUpsTimer > 1200)
            {
                Console.WriteLine("ERROR: Invalid value");
                return 1;
            }

            Console.WriteLine("Set user settings...");
            // Only the shutdown time changes. The other fields, read from the device or taken from
            // the defaults, are written back unchanged.
            userSettings.lowBatShutdownTime = newUpsTimer;

            if (!SetUpsUserSettings(userSettings))
            {
                Console.WriteLine("ERROR: Can't set UPS user settings");
                return 1;
            }

            return 0;
        }
    }
}
