/*
 * Checks through native calls that a UPS is present, reads a delay from the console and asks the
 * UPS to turn off after it; missing UPS or bad input exits with 1.
 */
using System;
using System.Runtime.InteropServices;
using VALVINOR.Raldaren.Interop;

namespace VALVINOR.Raldaren
{
    class UpsOff
    {
        static int Main()
        {
            bool upsPresent = false;
            // A failed query and a reported absent UPS both end here.
            if (!NativeMethods.RaldarenGetHardwareValue(HardwareValue.IsUpsPresent, ref upsPresent) || !upsPresent)
            {
                Console.WriteLine("UPS does not exist.");
                return 1;
            }

            Console.WriteLine("Enter delay time in seconds (10 to 1200): ");
            int Delay;
            string str = Console.ReadLine();
            // Bounds are inclusive, so 10 and 1200 pass while 5 or non-numeric text is rejected.
            if (!Int32.TryParse(str, out Delay) || Delay < 10 || Delay > 1200)
            {
                Console.WriteLine("ERROR: invalid value");
                return 1;
            }

            if (!NativeMethods.RaldarenShutdownUps(Delay))
                Console.WriteLine(String.Format("ERROR: can't shutdown UPS (error {0})", Marshal.GetLastWin32Error()));
            else
            {
                Console.WriteLine(String.Format("WARNING: UPS will be turned off in {0} seconds!", Delay));
            }
            // Reached after a failed shutdown request too, so exit code 0 doesn't confirm
            // shutdown.
            return 0;
        }
    }
}
