/*
 * Console program that reads the watchdog's min. and max. times through native calls and prints
 * them, then asks for new min. and max. values and writes them. It then toggles the watchdog on
 * each key press until 'q' is pressed, and finally writes 0 to both values before returning 0.
 * Each native call returns a bool. On false, the program prints the value of
 * Marshal.GetLastWin32Error and carries on. Only a non-numeric input ends it early, with exit code
 * 1.
 */
using System;
using VALVINOR.Raldaren.Interop;
using System.Runtime.InteropServices;


namespace VALVINOR.Raldaren
{
	/// <summary>
	/// Demo using the watchdog functions
	/// </summary>
	class Watchdog
	{
		static int Main()
		{
			int iTime = 0;

			// iTime is passed by ref so the native call can fill it in. Its value is printed only
			// when the call returns true.
			if (NativeMethods.RaldarenGetWatchdogValue(WatchdogValue.WATCHDOG_MIN, ref iTime))
			{
				Console.WriteLine(string.Format("Watchdog time: min. {0} ms", iTime));
			}
			else
			{
				Console.WriteLine(string.Format("ERROR: Can't get watchdog min. time (error {0})",
					Marshal.GetLastWin32Error()));
			}

			int iMaxTime = 0;
			if (NativeMethods.RaldarenGetWatchdogValue(WatchdogValue.WATCHDOG_MAX, ref iMaxTime))
			{
				Console.WriteLine(string.Format("Watchdog time: max. {0} ms", iMaxTime));
			}
			else
			{
				Console.WriteLine(string.Format("ERROR: Can't get watchdog max. time (error {0})",
					Marshal.GetLastWin32Error()));
			}


			Console.WriteLine("Enter new min. time (0 to 65535): ");
			// TryParse overwrites iTime, which held the value read above. A non-numeric entry
			// returns 1 before any value is written.
			if (Int32.TryParse(Console.ReadLine(), out iTime) == false)
			{
				Console.WriteLine("ERROR: Invalid value");
				return 1;
			}

			if (NativeMethods.RaldarenSetWatchdogValue(WatchdogValue.WATCHDOG_MIN, iTime))
			{
				Console.WriteLine(string.Format("Watchdog time set to min. {0} ms", iTime));
			}
			else
			{
				Console.WriteLine(string.Format("ERROR: Can't set watchdog time (error {0})",
					Marshal.GetLastWin32Error()));
			}

			Console.WriteLine("Enter new max. time (0 to 65535): ");
			// A non-numeric entry here returns 1 after the min. time has already been written, so
			// the reset to 0 at the end does not run.
			if (Int32.TryParse(Console.ReadLine(), out iMaxTime) == false)
			{
				Console.WriteLine("ERROR: Invalid value");
				return 1;
			}

			if (NativeMethods.RaldarenSetWatchdogValue(WatchdogValue.WATCHDOG_MAX, iMaxTime))
			{
				Console.WriteLine(string.Format("Watchdog time set to max. {0} ms", iMaxTime));
			}
			else
			{
				Console.WriteLine(string.Format("ERROR: Can't set watchdog time (error {0})",
					Marshal.GetLastWin32Error()));
			}


			Console.WriteLine("Press return to toggle the watchdog - quit with 'q'...");
			// ReadKey(true) does not echo the key. Any key other than Q, not only return, triggers
			// one toggle.
			while (Console.ReadKey(true).Key != ConsoleKey.Q) 
			{
				Console.Write(".");
				if (NativeMethods.RaldarenToggleWatchdog() == false)
				{
					Console.WriteLine(string.Format("ERROR: Can't toggle watchdog (error {0})",
						Marshal.GetLastWin32Error()));
				}
			}

			// Both times are written back to 0 after 'q', whether or not the earlier set calls
			// succeeded.
			iTime = 0;
			iMaxTime = 0;
			if (NativeMethods.RaldarenSetWatchdogValue(WatchdogValue.WATCHDOG_MIN, iTime) == false)
			{
				Console.WriteLine(string.Format("ERROR: Can't set watchdog min. time (error {0})",
					Marshal.GetLastWin32Error()));
			}

			if (NativeMethods.RaldarenSetWatchdogValue(WatchdogValue.WATCHDOG_MAX, iMaxTime) == false)
			{
				Console.WriteLine(string.Format("ERROR: Can't set watchdog max. time (error {0})",
					Marshal.GetLastWin32Error()));
			}

			return 0;
		}
	}
}
