/*
 * Tests the 4155/4156 family configuration through ConfigurationManager: built-in and file-based
 * mock-ups, GPIB configuration from scripted instrument replies, refusal of old firmware, and the
 * log lines of the subordinate managers. Each test runs inside a Sandbox that is disposed at its
 * end and supplies the replies, folders and log. Smus reads the matrix resources through the
 * IConfiguration interface.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Ag415xC.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Xunit;

namespace Agilent.B1500.Instrumentation.Configuration.Tests
{
	public class Ag415xCTests
	{
		/// <summary>
		/// A scripted *IDN? reply; each test appends the firmware as the fourth comma-separated
		/// field.
		/// </summary>
		private const string Idn = "*IDN?=HEWLETT-PACKARD,4156C,0,";

		/// <summary>
		/// Builds a layout file's XML; each slot is "model,revision", and "0,0" marks an empty
		/// slot.
		/// </summary>
		private static string Layout(string model, params string[] slots)
		{
			return "<UnitConfiguration><Model>" + model + "</Model><Slots>"
				+ string.Concat(slots.Select(s => "<string>" + s + "</string>"))
				+ "</Slots><UseNullSmus>false</UseNullSmus></UnitConfiguration>";
		}

		/// <summary>
		/// Each descriptor reads "Kind Model (slot N)", with slots counted from 1.
		/// </summary>
		private static string[] Smus(Ag415xCConfiguration config)
		{
			return ((IConfiguration)config).MatrixConfiguration.Resources.ToArray().Select(d => d.ToString()).ToArray();
		}

		[Fact]
		public void MockUpGivesTheModelAndTakesTheUserLayoutElseTheCommonOne()
		{
			using (var sandbox = new Sandbox())
			{
				var models = new[] { "4155B", "4156B", "4155C", "4156C" };
				var spaModels = new[] { SpaModel.Ag4155B, SpaModel.Ag4156B, SpaModel.Ag4155C, SpaModel.Ag4156C };
				for (int i = 0; i < models.Length; ++i)
				{
					ConfigurationManager.MockUp(models[i].ToLowerInvariant());
					var mocked = (Ag415xCConfiguration)ConfigurationManager.Configuration;
					Assert.Equal(spaModels[i], mocked.QuerySpaModel());
					Assert.Equal(models[i], mocked.QuerySpaModelName());
				}

				// After the loop this is the 4156C mock-up with no layout file yet, so its
				// built-in layout gives four SMUs.
				var config = (Ag415xCConfiguration)ConfigurationManager.Configuration;
				Assert.Equal(4, Smus(config).Length);
				Assert.IsType<NullExternalResourceControl>(config.GetExternalResourceControl());
				Assert.IsType<NullThermometerControl>(config.GetThermometerControl());
				// The family ignores the request: the flag stays false.
				config.EnableNullSmus(true);
				Assert.False(config.UnitConfigurationIO.UseNullSmus);

				sandbox.Write(sandbox.Offline("common", "UnitConfigAg4156C.xml"), Layout("4155B", "HRSMU,0", "0,0", "MPSMU,0"));
				ConfigurationManager.MockUp("4156C");
				config = (Ag415xCConfiguration)ConfigurationManager.Configuration;
				Assert.Equal(SpaModel.Ag4156C, config.QuerySpaModel());
				Assert.Equal(new[] { "SMU HRSMU (slot 1)", "SMU MPSMU (slot 3)" }, Smus(config));

				// A user file takes precedence over the common one for the same model.
				sandbox.Write(sandbox.Offline("user", "UnitConfigAg4156C.xml"), Layout("4156C", "HPSMU,0"));
				ConfigurationManager.MockUp("4156C");
				config = (Ag415xCConfiguration)ConfigurationManager.Configuration;
				Assert.Equal("4156C", config.MainFrame.Model);
				Assert.Equal(new[] { "SMU HPSMU (slot 1)" }, Smus(config));
			}
		}

		[Fact]
		public void ConfigureGpibReadsTheUnitAndWritesTheCommonFiles()
		{
			using (var sandbox = new Sandbox())
			{
				// The unit at GPIB0 address 17 reports host firmware 03.08, SMU firmware 04.08,
				// three slots (the last empty) and 60 Hz.
				sandbox.Instruments("[GPIB0,17]", Idn + "03.08:04.08:01.00", "UNT?=HRSMU,0;MPSMU,0;0,0", "LFR?=60");
				ConfigurationManager.ConfigureGpib("GPIB0::17", "4156C");
				Sandbox.WaitWhileQuerying();

				var config = (Ag415xCConfiguration)ConfigurationManager.Configuration;
				Assert.Equal(SpaModel.Ag4156C, config.QuerySpaModel());
				// Slots are kept as reported, including the empty "0,0".
				Assert.Equal(new[] { "HRSMU,0", "MPSMU,0", "0,0" }, config.UnitConfigurationIO.Slots);
				Assert.Equal(SystLfr.Frequencies.FreqAC60Hz, config.LineFrequencyIO);
				// Only the first two firmware parts are written; the trailing ":01.00" is dropped.
				Assert.Equal("4156C 03.08:04.08", File.ReadAllText(sandbox.Common("mainframe.txt")));
				// The resource string is saved with "::INSTR" appended.
				Assert.Equal("GPIB0::17::INSTR", File.ReadAllText(sandbox.Common("visa.txt")));
				Assert.True(File.Exists(sandbox.Common(typeof(Ag415xCConfiguration).FullName + ".xml")));

				// The saved layout is what a later mock-up of the same model shows.
				ConfigurationManager.MockUp("4156C");
				config = (Ag415xCConfiguration)ConfigurationManager.Configuration;
				// The empty third slot is dropped, so the saved layout gives slots 1 and 2.
				Assert.Equal(new[] { "SMU HRSMU (slot 1)", "SMU MPSMU (slot 2)" }, Smus(config));
				Assert.Equal(SystLfr.Frequencies.FreqAC60Hz, config.LineFrequencyIO);

				// Configured again, it gives the zero cancel of the new setup, in the new calibration.
				using (var direct = new Ag415xCConfiguration())
				{
					var creator = new Ag415xCControlUnitIOCreator("GPIB0::17");
					// Configuring twice with the same creator checks that the calibration follows
					// the second zero cancel rather than keeping the first.
					direct.Configure_Ag4156C(creator);
					Assert.NotNull(direct.SmuZeroCancel);
					direct.Configure_Ag4156C(creator);
					Assert.Same(direct.SmuZeroCancel, direct.Calibration.SmuZeroCancel);
					Assert.Same(Setup.GlobalContext, direct.SmuZeroCancel.Context);
				}
			}
		}

		[Fact]
		public void OldHostOrSmuFirmwareIsRefusedAtOnce()
		{
			// Each string falls below 03.08:04.08 in exactly one part: the host in the first, the
			// SMU in the second.
			foreach (var firmware in new[] { "03.07:04.08:01.00", "03.08:04.07:01.00" })
			{
				using (var sandbox = new Sandbox())
				{
					sandbox.Instruments("[GPIB0,17]", Idn + firmware, "UNT?=HRSMU,0;0,0", "LFR?=50");
					var watch = Stopwatch.StartNew();
					ConfigurationManager.ConfigureGpib("GPIB0::17", "4156C");
					Sandbox.WaitWhileQuerying();
					var e = Assert.Throws<Incompatible415xFwException>(() => ConfigurationManager.Configuration);
					// The refusal has to come within 1.5 seconds.
					Assert.True(watch.Elapsed < TimeSpan.FromSeconds(1.5));
					// The first 11 characters are the host and SMU parts, for example
					// "03.07:04.08".
					Assert.Contains(firmware.Substring(0, 11), e.Message);
					Assert.Contains("03.08:04.08", e.Message);
					// A refused unit leaves no mainframe file behind.
					Assert.False(File.Exists(sandbox.Common("mainframe.txt")));
				}
			}
		}

		[Fact]
		public void SubordinatesAreTheTwo415xManagers()
		{
			using (var sandbox = new Sandbox())
			{
				ConfigurationManager.MockUp("4155C");
				// Only lines logged after this point are compared.
				int start = sandbox.Log.Length;
				ConfigurationManager.TerminateSubordinates();
				ConfigurationManager.ResetSubordinates();
				ConfigurationManager.SyncSubordinates();
				ConfigurationManager.RestoreSubordinates();

				const string ns = "Agilent.B1500.Instrumentation.Models.Ag415xC.Functions.";
				// Restore is expected to log nothing. Each of the other operations logs
				// SelectorPresetManager first and then StandbyChannelManager.
				var expected = new[] { "Terminate", "Reset", "Sync" }.SelectMany(op => new[]
					{ ns + "SelectorPresetManager." + op, ns + "StandbyChannelManager." + op });
				var lines = sandbox.Log.Substring(start).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
				// Drops the 24-character time stamp: "yyyy-MM-dd HH:mm:ss.fff" plus its trailing
				// space (10 + 1 + 12 + 1).
				Assert.Equal(expected, lines.Select(l => l.Substring(24)));
			}
		}
	}
}
