/*
 * Covers the offline side of the main configuration family. The tests mock up each model, override
 * the built-in slot layout with saved files in a fixed order, and check the functions a mock-up
 * exposes and the subordinate managers it drives. Layout builds the XML of a saved unit layout
 * from slot strings. MockUp mocks up a model list and asserts that the result is the Configuration
 * type. No simulated instrument is used, so nothing here waits on a query.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Instrumentation.Configuration.Tests
{
	public class B1500AOfflineTests
	{
		/// <summary>
		/// The Model element is fixed. A layout file written under a B1500A name is still read for
		/// B1500A, and the reported model name stays B1500A, so the file name decides which model
		/// reads it.
		/// </summary>
		private static string Layout(params string[] slots)
		{
			return "<UnitConfiguration><Model>B1507A</Model><Slots>"
				+ string.Concat(slots.Select(s => "<string>" + s + "</string>")) + "</Slots></UnitConfiguration>";
		}

		private static Configuration MockUp(string model)
		{
			ConfigurationManager.MockUp(model);
			return Assert.IsType<Configuration>(ConfigurationManager.Configuration);
		}

		[Fact]
		public void MockUpGivesEachModelOfTheFamilyAndAnUnknownOneKeepsTheLast()
		{
			using (new Sandbox())
			{
				// The first entry picks the model. The extra E5270B is kept in ModelNames but does
				// not change the reported model.
				var models = new[] { "B1500A", "B1505A", "B1506A-HC", "B1507A" };
				var spa = new[] { SpaModel.B1500, SpaModel.B1505, SpaModel.B1506, SpaModel.B1507 };
				for (int i = 0; i < models.Length; ++i)
				{
					var config = MockUp(models[i] + ",E5270B");
					Assert.Equal(spa[i], config.QuerySpaModel());
					Assert.Equal(models[i], config.QuerySpaModelName());
					Assert.Equal(new[] { models[i], "E5270B" }, ConfigurationManager.ModelNames);
				}

				// An unknown name still builds a new configuration, but that configuration reports
				// the last model mocked up, B1507A, while ModelNames holds only the unknown name.
				var before = ConfigurationManager.Configuration;
				var again = MockUp("XYZ");
				Assert.NotSame(before, again);
				Assert.Equal("B1507A", again.QuerySpaModelName());
				Assert.Equal(new[] { "XYZ" }, ConfigurationManager.ModelNames);
			}
		}

		[Fact]
		public void ASavedLayoutOverridesTheMockUpInCascadeOrderAndACorruptOneIsLogged()
		{
			using (var sandbox = new Sandbox())
			{
				string[] builtIn = MockUp("B1500A").UnitConfigurationIO.Slots;

				// Each file written outranks the ones before it: the common saved layout, then
				// common offline, then user offline.
				sandbox.Write(sandbox.Offline("common", "UnitConfigB1500A.xml"), Layout("B1517A,0"));
				Assert.Equal(new[] { "B1517A,0" }, MockUp("B1500A").UnitConfigurationIO.Slots);

				sandbox.Write(sandbox.Offline("common", "UnitConfigOfflineB1500A.xml"), Layout("B1520A,0"));
				Assert.Equal(new[] { "B1520A,0" }, MockUp("B1500A").UnitConfigurationIO.Slots);

				sandbox.Write(sandbox.Offline("user", "UnitConfigOfflineB1500A.xml"), Layout("B1525A,0", "0,0"));
				var config = MockUp("B1500A");
				Assert.Equal(new[] { "B1525A,0", "0,0" }, config.UnitConfigurationIO.Slots);
				Assert.Equal("B1500A", config.QuerySpaModelName());
				Assert.DoesNotContain("Failed in XML deserialization", sandbox.Log);

				// A truncated user file is skipped, and the deserialization failure is logged with
				// its path. The result falls back to the built-in layout, not to the two other
				// saved files still present.
				sandbox.Write(sandbox.Offline("user", "UnitConfigOfflineB1500A.xml"), "<UnitConfiguration><Slots>");
				Assert.Equal(builtIn, MockUp("B1500A").UnitConfigurationIO.Slots);
				Assert.Contains("Failed in XML deserialization from " + sandbox.Offline("user", "UnitConfigOfflineB1500A.xml"), sandbox.Log);
			}
		}

		[Fact]
		public void TheFunctionsOfAMockUpAreThereAndJoined()
		{
			using (var sandbox = new Sandbox())
			{
				// Slots out of kind order: the matrix still gets SMUs, CMU, SPGUs, then the GNDU.
				sandbox.Write(sandbox.Offline("user", "UnitConfigOfflineB1500A.xml"),
					Layout("B1525A,0", "B1520A,0", "0,0", "B1511B,0", "B1525A,0", "B1517A,0"));
				var config = MockUp("B1500A");

				// Port control, zero-cancel and calibration are shared instances across the
				// functions. Diagnosis results cannot be queried offline.
				Assert.Same(config.PortControl, config.GetPortControl());
				var zero = config.SmuZeroCancel;
				Assert.Same(zero, config.UnitDiagnosis.SmuZeroCancel);
				Assert.Same(zero, config.Calibration.SmuZeroCancel);
				Assert.Same(config.Calibration, config.StandbyChannelControl.Calibration);
				Assert.Throws<OfflineOperationException>(() => config.UnitDiagnosis.QueryLastResults());

				// The external resources are five preset controls in this order, without the
				// selector switching, and the thermometer control is the power fixture's.
				Assert.Equal(new object[] {
					AgN1258ASelectorSetPresetManager.Control,
					PowerFixturePresetManager.Control,
					HvcePresetManager.Control,
					UhvePresetManager.Control,
					DeviceCapacitanceSelectorPresetManager.Control
				}, config.GetExternalResourceControl().Cast<object>());
				Assert.DoesNotContain(SelectorPresetManager.SelectorSwitching, config.GetExternalResourceControl().Cast<object>());
				Assert.Same(PowerFixturePresetManager.Control, config.GetThermometerControl());

				// Slots are numbered from 1 in layout order, the empty slot 3 is dropped, and the
				// GNDU is 0. The list is grouped as SMUs, CMU, SPGUs, then GNDU, keeping slot
				// order within a kind: SMUs at 4 and 6, SPGUs at 1 and 5.
				var resources = ((IConfiguration)config).MatrixConfiguration.Resources.ToArray();
				Assert.Equal(new[] { "SMU 4", "SMU 6", "CMU 2", "SPGU 1", "SPGU 5", "GNDU 0" },
					resources.Select(d => d.Kind + " " + d.Slot));

				// Enabling null SMUs sets the layout flag UseNullSmus.
				config.EnableNullSmus(true);
				Assert.True(config.UnitConfigurationIO.UseNullSmus);
			}
		}

		[Fact]
		public void SubordinateProceduresRunTheElevenB1500AManagers()
		{
			using (var sandbox = new Sandbox())
			{
				MockUp("B1500A");
				// Restore logs nothing for this model. Each of the three calls that follow logs
				// all eleven managers in the order listed, operation by operation.
				ConfigurationManager.RestoreSubordinates();
				Assert.Equal(string.Empty, sandbox.Log);

				ConfigurationManager.TerminateSubordinates();
				ConfigurationManager.ResetSubordinates();
				ConfigurationManager.SyncSubordinates();

				var managers = new[] {
					"AsuPresetManager", "SelectorPresetManager", "CmuCalibrationManager", "StandbyChannelManager",
					"AgN1258ASelectorSetPresetManager", "PowerFixturePresetManager", "HvcePresetManager",
					"UhvePresetManager", "DeviceCapacitanceSelectorPresetManager", "GateChargeAdapterPresetManager",
					"DualSmuPresetManager"
				};
				var expected = new[] { "Terminate", "Reset", "Sync" }.SelectMany(operation =>
					managers.Select(m => typeof(AsuPresetManager).Namespace + "." + m + "." + operation));
				var lines = sandbox.Log.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
				Assert.Equal(expected, lines.Select(line => line.Substring(24)));
			}
		}
	}
}
