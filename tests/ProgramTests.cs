/*
 * Builds fake USB device keys under HKLM in a Mono registry folder, runs the built WelteZo.exe as
 * a child process, and checks both the device lines it prints and the three DWORD values left on
 * each device. All tests share the one folder set in the static constructor, so each test's
 * constructor first wipes the USB tree. Run expects WelteZo.exe in the test's base directory and
 * starts it through mono.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace WelteZo.Tests
{
	// Runs the built WelteZo.exe with mono on a Mono registry folder made for the tests
	public class ProgramTests
	{
		private const string USB = @"SYSTEM\CurrentControlSet\Enum\USB";
		private static readonly string[] ValueNames = { "SelectiveSuspendOn", "SelectiveSuspendEnabled", "EnhancedPowerManagementEnabled" };

		static ProgramTests()
		{
			// Mono reads MONO_REGISTRY_PATH once a process, so the tests share this folder and empty it one by one
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
		}

		/// <summary>
		/// False means no error when the tree is absent, as before the first test runs.
		/// </summary>
		public ProgramTests()
		{
			Registry.LocalMachine.DeleteSubKeyTree(USB, false);
		}

		private static string ParametersKey(string PID, string SerialNumber)
		{
			// For example, PID "0011" and serial "a1" give
			// SYSTEM\CurrentControlSet\Enum\USB\VID_0801&PID_0011\a1\Device Parameters.
			return USB + @"\VID_0801&PID_" + PID + @"\" + SerialNumber + @"\Device Parameters";
		}

		private static void AddDevice(string PID, string SerialNumber, int value)
		{
			using (RegistryKey parameters = Registry.LocalMachine.CreateSubKey(ParametersKey(PID, SerialNumber)))
			{
				foreach (string name in ValueNames)
				{
					parameters.SetValue(name, value, RegistryValueKind.DWord);
				}
			}
		}

		private static int[] Values(string PID, string SerialNumber)
		{
			using (RegistryKey parameters = Registry.LocalMachine.OpenSubKey(ParametersKey(PID, SerialNumber)))
			{
				// The cast throws if a value is missing or not a DWord, so the test then fails
				// instead of comparing.
				return ValueNames.Select(name => (int)parameters.GetValue(name)).ToArray();
			}
		}

		// Runs the program and returns the lines it printed for devices
		private static string[] Run(string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "WelteZo.exe " + arguments)
			{
				WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			using (Process program = Process.Start(start))
			{
				// Reading all output before WaitForExit keeps the child from blocking on a full
				// pipe.
				string output = program.StandardOutput.ReadToEnd();
				program.WaitForExit();
				Assert.Contains("This window will close in 4 seconds...", output);
				// Trims a trailing \r so Windows line ends compare equal, and keeps only device
				// lines.
				return output.Split('\n').Select(line => line.TrimEnd('\r')).Where(line => line.StartsWith("VID_0801")).ToArray();
			}
		}

		[Fact]
		public void NoArgumentReconfiguresTheDevicesOfTheBuiltInList()
		{
			AddDevice("0011", "a1", 1);
			AddDevice("2250", "b2", 1);
			AddDevice("0099", "c3", 1);

			string[] lines = Run("");

			Assert.Equal(new[] { @"VID_0801&PID_0011\a1 has been properly reconfigured", @"VID_0801&PID_2250\b2 has been properly reconfigured" }, lines);
			Assert.Equal(new[] { 0, 0, 0 }, Values("0011", "a1"));
			Assert.Equal(new[] { 0, 0, 0 }, Values("2250", "b2"));
			// PID 0099 is expected to be left at 1, so it must lie outside the built-in list.
			Assert.Equal(new[] { 1, 1, 1 }, Values("0099", "c3"));
		}

		[Fact]
		public void ArgumentReconfiguresOnlyTheNamedPIDs()
		{
			AddDevice("0011", "a1", 1);
			AddDevice("2250", "b2", 0);
			AddDevice("0013", "c3", 1);
			// This serial key has no Device Parameters subkey, and the expected output has no line
			// for it.
			Registry.LocalMachine.CreateSubKey(USB + @"\VID_0801&PID_0011\a0").Close();

			string[] lines = Run("\"0011|2250|3004\"");

			// b2 already held zeros, so it is reported as already configured, while PID 3004 has
			// no devices and prints nothing.
			Assert.Equal(new[] { @"VID_0801&PID_0011\a1 has been properly reconfigured", @"VID_0801&PID_2250\b2 was already properly configured" }, lines);
			Assert.Equal(new[] { 0, 0, 0 }, Values("0011", "a1"));
			Assert.Equal(new[] { 0, 0, 0 }, Values("2250", "b2"));
			Assert.Equal(new[] { 1, 1, 1 }, Values("0013", "c3"));
		}
	}
}
