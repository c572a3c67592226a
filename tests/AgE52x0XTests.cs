/*
 * Tests the matrix-style configuration family through the shared ConfigurationManager. The tests
 * cover mock-ups of each model, the order in which saved layout files are read, a simulated GPIB
 * query that reads the unit list, refusal of a frame from another family, and the subordinate
 * managers each model runs. Resources turns the matrix configuration's resource list into strings,
 * which most assertions compare. Every test owns a Sandbox, so files and simulated instruments
 * start empty.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Functions;
using Agilent.B1500.Instrumentation.Models.AgE5270B.Intrinsics.XxLfq;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Xunit;

namespace Agilent.B1500.Instrumentation.Configuration.Tests
{
	public class AgE52x0XTests
	{
		/// <summary>
		/// Each resource prints as kind, module and slot, e.g. "SMU E5281B (slot 1)", with the
		/// ground unit last as slot 0.
		/// </summary>
		private static string[] Resources()
		{
			return MatrixConfigurationManager.Configuration.Resources.ToArray().Select(d => d.ToString()).ToArray();
		}

		[Fact]
		public void MockUpMergesTheFirstLayoutFileFoundAndOffersTheFunctions()
		{
			using (var sandbox = new Sandbox())
			{
				foreach (var model in new[] { SpaModel.E5260A, SpaModel.E5262A, SpaModel.E5263A })
				{
					ConfigurationManager.MockUp(model.ToString());
					Assert.Equal(model, ConfigurationManager.Configuration.QuerySpaModel());
				}

				// These are the candidate files in the order they are consulted: user offline,
				// common offline, then the common saved layout. Each holds a distinct last slot so
				// the test can tell which one was read.
				string[] files =
				{
					sandbox.Offline("user", "UnitConfigOfflineE5270B.xml"),
					sandbox.Offline("common", "UnitConfigOfflineE5270B.xml"),
					sandbox.Offline("common", "UnitConfigE5270B.xml")
				};
				for (int i = 0; i < files.Length; ++i)
					sandbox.Write(files[i], "<UnitConfiguration><Model>E5260A</Model><Slots><string>E5281B,0</string><string>0,0</string>"
						+ "<string>E5280B," + i + "</string></Slots><UseNullSmus>false</UseNullSmus></UnitConfiguration>");

				// Deleting the file just read exposes the next one: pass 0 reads the user file,
				// pass 1 the common offline one, pass 2 the saved layout. The empty "0,0" entry at
				// slot 2 gives no resource, so the modules land in slots 1 and 3.
				for (int i = 0; i < files.Length; ++i)
				{
					ConfigurationManager.MockUp("E5270B");
					var config = (AgE52x0XConfiguration)ConfigurationManager.Configuration;
					Assert.Equal(SpaModel.E5270B, config.QuerySpaModel());
					Assert.Equal(new[] { "E5281B,0", "0,0", "E5280B," + i }, config.UnitConfigurationIO.Slots);
					Assert.Equal(new[] { "SMU E5281B (slot 1)", "SMU E5280B (slot 3)", "GNDU GNDU (slot 0)" }, Resources());
					File.Delete(files[i]);
				}

				// With every file gone, the built-in layout gives four SMUs and the ground unit.
				// The functions share single instances of calibration, zero-cancel and control
				// unit I/O.
				ConfigurationManager.MockUp("E5270B");
				var mockUp = (AgE52x0XConfiguration)ConfigurationManager.Configuration;
				Assert.Equal(new[] { "SMU", "SMU", "SMU", "SMU", "GNDU" }, Resources().Select(r => r.Split(' ')[0]));
				Assert.Same(mockUp.Calibration, mockUp.StandbyChannelControl.Calibration);
				Assert.Same(mockUp.SmuZeroCancel, mockUp.UnitDiagnosis.SmuZeroCancel);
				Assert.Same(mockUp.SmuZeroCancel, mockUp.Calibration.SmuZeroCancel);
				Assert.Same(mockUp.Cuio, mockUp.MainFrameDiagnosis.Cuio);
				Assert.All(new object[] { mockUp.PortControl, mockUp.AsuMounting, mockUp.SelectorSwitching }, Assert.NotNull);
			}
		}

		[Fact]
		public void ConfigureGpibReadsTheUnitAndRecordsIt()
		{
			using (var sandbox = new Sandbox())
			{
				// The UNT? reply is split on semicolons into the slot list in order. The empty
				// third entry gives no resource, so the resources sit in slots 1, 2 and 4.
				sandbox.Instruments("[GPIB0,19]", "*IDN?=Agilent Technologies,E5270B,0,B.01.10",
					"UNT?=E5287A,0;E5281B,0;0,0;E5280B,0", "LFR?=60");
				ConfigurationManager.ConfigureGpib("GPIB0::19", "E5270B");
				Sandbox.WaitWhileQuerying();

				var config = (AgE52x0XConfiguration)ConfigurationManager.Configuration;
				Assert.Equal(SpaModel.E5270B, config.QuerySpaModel());
				Assert.Equal(Frequencies.Hz60, config.LineFrequencyIO);
				Assert.Equal(new[] { "E5287A,0", "E5281B,0", "0,0", "E5280B,0" }, config.UnitConfigurationIO.Slots);
				Assert.Equal(new[] { "SMU E5287A (slot 1)", "SMU E5281B (slot 2)", "SMU E5280B (slot 4)", "GNDU GNDU (slot 0)" }, Resources());
				Assert.Contains("<string>E5280B,0</string>", File.ReadAllText(sandbox.Offline("common", "UnitConfigE5270B.xml")));
				Assert.Equal("E5270B B.01.10", File.ReadAllText(sandbox.Common("mainframe.txt")));
				Assert.Equal("GPIB0::19::INSTR", File.ReadAllText(sandbox.Common("visa.txt")));
				Assert.Contains("<LineFrequencyIO>Hz60</LineFrequencyIO>",
					File.ReadAllText(sandbox.Common(typeof(AgE52x0XConfiguration).FullName + ".xml")));
				// The completion message key appears in the log once the query has finished.
				Assert.Contains(QueryCompletion.NlsMessage.Key, sandbox.Log);

				// Recalled, it diagnoses the main frame at the saved address.
				ConfigurationManager.Reset();
				var recalled = (AgE52x0XConfiguration)ConfigurationManager.Configuration;
				Assert.Equal("GPIB0,19", ((SpaControlUnitIO)recalled.MainFrameDiagnosis.Cuio).IO.Address);

				// Mocked up, then configured, it reads the instrument through the creator given.
				using (var direct = new AgE52x0XConfiguration())
				{
					// The slot list after Configure is the instrument's four entries, not the
					// mock-up's, so Configure replaces the mocked-up layout.
					direct.MockUpE5270B();
					direct.Configure(new AgE52x0XControlUnitIOCreator("GPIB0::19"));
					Assert.Equal(SpaModel.E5270B, direct.QuerySpaModel());
					Assert.Equal(new[] { "E5287A,0", "E5281B,0", "0,0", "E5280B,0" }, direct.UnitConfigurationIO.Slots);
				}
			}
		}

		[Fact]
		public void AB1500AAtTheAddressIsRefusedAtOnce()
		{
			using (var sandbox = new Sandbox())
			{
				// The Sandbox notes that the query retries bus failures every 2 s. Finishing
				// within 2 s therefore shows that a wrong identity ends the query without a retry.
				sandbox.Instruments("[GPIB0,17]", "*IDN?=Agilent Technologies,B1500A,0,A.05.50", "UNT?=B1511B,0", "LFR?=50");
				var watch = Stopwatch.StartNew();
				ConfigurationManager.ConfigureGpib("GPIB0::17", "E5270B");
				Sandbox.WaitWhileQuerying();
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(2), "retried");

				var e = Assert.Throws<InvalidB1500IdnException>(() => ConfigurationManager.Configuration);
				// The message ends with the model found, the address in bracketed form and the
				// model asked for.
				Assert.EndsWith(": B1500A, GPIB0,17, E5270B", e.Message);
				Assert.False(File.Exists(sandbox.Common("mainframe.txt")));
			}
		}

		[Fact]
		public void SubordinatesFollowTheModel()
		{
			using (var sandbox = new Sandbox())
			{
				// Only E5270B adds the ASU preset manager. Terminate, Reset and Sync each run
				// across all managers of the model, in that order, and Restore adds nothing to the
				// log.
				foreach (var model in new[] { "E5260A", "E5262A", "E5263A", "E5270B" })
				{
					ConfigurationManager.MockUp(model);
					// Deleting the log drops lines written during the mock-up, so only the calls
					// below are compared.
					File.Delete(sandbox.Common("log.txt"));
					ConfigurationManager.TerminateSubordinates();
					ConfigurationManager.ResetSubordinates();
					ConfigurationManager.SyncSubordinates();
					ConfigurationManager.RestoreSubordinates();

					var managers = model == "E5270B" ? new[] { "AsuPresetManager.", "StandbyChannelManager." } : new[] { "StandbyChannelManager." };
					var expected = new[] { "Terminate", "Reset", "Sync" }.SelectMany(o => managers.Select(m => "Agilent.B1500.Instrumentation.Models.AgE5270B.Functions." + m + o));
					Assert.Equal(expected, sandbox.Log.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Substring(24)));
				}
			}
		}
	}
}
