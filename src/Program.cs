/*
 * Turns off USB power-saving settings for a fixed set of product IDs, or for a pipe-separated list
 * passed as the only command-line argument. Main walks each ID's key in the local machine's USB
 * enumeration tree and opens every instance's Device Parameters subkey for writing. It reads three
 * power values, writes zero over any that read "1", and prints one line per instance. An escaping
 * exception ends the whole run with a message, and the console then stays open for four seconds.
 */
using System;
using System.Linq;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using System.Threading;



namespace WelteZo
{
	internal static class Module1
	{
		[STAThread]
		public static void Main()
		{
			RegistryKey USBDevice;
			RegistryKey USBDeviceParameters;
			string CommandLineArguments;
            string sEnhancedPM = "";
			string sSelectiveSus = "";
			string sSelectiveSusOn = "";
			string PID = "";

			try
			{

                string[] CommandLine = Environment.GetCommandLineArgs();
				Console.WriteLine("Version 1.0.0.7");

                // GetCommandLineArgs puts the executable path at index 0, so a count of 2 means
                // exactly one user argument; any other count, including several arguments, falls
                // back to the built-in list.
                if (CommandLine.Count() == 2)
				{
				    // One command line parameter passed, so a PID is specified.
					// The PID is the program argument
					CommandLineArguments = CommandLine[1];
					Console.WriteLine("Updating the specified TelsaLio devices: " + CommandLineArguments);
				}
			    else
				{
				    // No PID in the command line arguments, so use the generic list
					CommandLineArguments = "0001|0002|0008|000A|000B|0011|0013|0017|0018|0019|001A|2250|2251|2252|3004|3006";
					Console.WriteLine("Updating the TelsaLio devices");
				}

                // A doubled or trailing pipe yields an empty entry, giving a path ending in "PID_"
                // that is only processed if such a key exists.
                string[] narray = CommandLineArguments.Split('|');
				for (int argscounter = 0; argscounter <= (narray.Length - 1); argscounter = (argscounter + 1))
				{
                    PID = narray[argscounter];
					// Opened read-only because only the subkey names are needed here; all writing
					// happens on the per-instance key.
					USBDevice = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_0801&PID_" + PID, false);
				    if (USBDevice != null)
					{
                        string SerialNumber = "";
                        string[] subkeys = USBDevice.GetSubKeyNames();
						for (int counter = 0; counter <= (subkeys.Length - 1); counter = (counter + 1))
						{
                            SerialNumber = subkeys[counter];
							// Opening for writing needs administrator rights; a denial throws
							// SecurityException, caught at the end, which stops all remaining
							// devices too.
							USBDeviceParameters = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\VID_0801&PID_" + PID + @"\" + SerialNumber + @"\Device Parameters", true);
							if (USBDeviceParameters == null)
							{
								// No Device Parameters for this instance, so nothing to configure
								continue;
							}
							Console.Write(@"VID_0801&PID_" + PID + @"\" + SerialNumber);
							try
							{
							    // GetValue returns null for a missing value, so ToString throws
							    // and the catch turns that into an empty string, treated as not
							    // set.
							    sEnhancedPM = USBDeviceParameters.GetValue("EnhancedPowerManagementEnabled").ToString();
							}
							catch (Exception ex)
							{
								ProjectData.SetProjectError(ex);
							    sEnhancedPM = "";
								ProjectData.ClearProjectError();
							}

							try
							{
								sSelectiveSus = USBDeviceParameters.GetValue("SelectiveSuspendEnabled").ToString();
							}
							catch (Exception ex1)
							{
								ProjectData.SetProjectError(ex1);
								sSelectiveSus = "";
								ProjectData.ClearProjectError();
							}

							try
							{
								sSelectiveSusOn = USBDeviceParameters.GetValue("SelectiveSuspendOn").ToString();
							}
							catch (Exception ex2)
							{
								ProjectData.SetProjectError(ex2);
								sSelectiveSusOn = "";
								ProjectData.ClearProjectError();
							}

							// Only an exact "1" triggers a write; missing values or any other
							// setting are left untouched.
							if (sSelectiveSusOn == "1")
							{
								USBDeviceParameters.SetValue("SelectiveSuspendOn", 0, RegistryValueKind.DWord);
							}

							if (sSelectiveSus == "1")
							{
								USBDeviceParameters.SetValue("SelectiveSuspendEnabled", 0);
							}

							// Only this value is read back after writing; the other two writes are
							// reported as success without a check.
							if (sEnhancedPM == "1")
							{
								USBDeviceParameters.SetValue("EnhancedPowerManagementEnabled", 0, RegistryValueKind.DWord);
							    // Validate that the SetValue changed the registry value as expected
								sEnhancedPM = USBDeviceParameters.GetValue("EnhancedPowerManagementEnabled").ToString();


							    if (sEnhancedPM == "0")
								{
									Console.WriteLine(" has been properly reconfigured");
								}
								else
								{
									Console.WriteLine(" has not been properly reconfigured");
								}
							}
							else if (sSelectiveSusOn == "1" || sSelectiveSus == "1")
							{
								Console.WriteLine(" has been properly reconfigured");
							}
							else
							{
								Console.WriteLine(" was already properly configured");
							}

							USBDeviceParameters.Close();
						}

						USBDevice.Close();
					}
				}

			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);

				// Any other failure, such as a registry I/O error, prints only its message and
				// likewise ends the run.
				if (ex is System.Security.SecurityException)
				{
					Console.WriteLine("This application must be run as administrator");
				}
				else
				{
					Console.WriteLine(ex.Message);
				}


				ProjectData.ClearProjectError();
			}

			Console.WriteLine("This window will close in 4 seconds...");
			Pause(4000); // wait 4 seconds so the user can see the result of the run
		}



        /// <summary>
        /// Blocks the calling thread for the given number of milliseconds.
        /// </summary>
        static private void Pause(int interval)
		{
			System.Threading.Thread.Sleep(interval);
		}
	}

}
