/*
 * Drives the shared ConfigurationManager through mock-ups and through simulated GPIB, USB and LAN
 * instruments for one family of main frames. The tests check the configuration it yields, the I/O
 * each frame opens and the files it records. Each test runs inside a Sandbox, which points the
 * configuration folder and the simulated-instrument list at a fresh temporary folder and leaves
 * the manager idle when disposed. Instrument replies are written before ConfigureGpib starts the
 * background query. The query is then awaited before Configuration is read.
 */
using System;
using System.IO;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB2900A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Xunit;

namespace Agilent.B1500.Instrumentation.Configuration.Tests
{
	public class AgB2900ATests
	{
		private const string Idn = "*IDN?=Keysight Technologies,B2902A,MY51140001,3.4.2011.5100";

		/// <summary>
		/// Reading Configuration rethrows the failure of the last query, as the address and model
		/// tests show, so this helper suits only states that succeeded. The assertion makes a
		/// configuration of another family fail with a type message rather than a cast error.
		/// </summary>
		private static AgB2900AConfiguration Configured()
		{
			return Assert.IsType<AgB2900AConfiguration>(ConfigurationManager.Configuration);
		}

		/// <summary>
		/// Starts the background query and waits for it to end: reading Configuration while the
		/// query thread has not yet taken the configurator's mutex would wait on it forever.
		/// </summary>
		private static void ConfigureGpib(string gpib, string model)
		{
			ConfigurationManager.ConfigureGpib(gpib, model);
			Sandbox.WaitWhileQuerying();
		}

		/// <summary>The I/O of the main frame's control unit.</summary>
		private static IDeviceIO MainFrameIO()
		{
			// The cast throws if the control unit I/O is not a ControlUnitIO.
			return ((ControlUnitIO)Configured().Cuio).IO;
		}

		[Fact]
		public void MockUpAppendsExpansionFramesAndPadsToTheOfflineLayout()
		{
			using (var sandbox = new Sandbox())
			{
				// QuerySpaModel reports the B2902B member for this model string, while
				// QuerySpaModelName keeps the string as given. A single model yields one control
				// unit, and with no layout file the external-resource and thermometer controls are
				// the null kinds.
				ConfigurationManager.MockUp("B2902A");
				var config = Configured();
				Assert.Equal(SpaModel.B2902B, config.QuerySpaModel());
				Assert.Equal("B2902A", config.QuerySpaModelName());
				Assert.Equal(1, config.MainFrameDiagnosis.Cuios.Count);
				Assert.IsType<NullExternalResourceControl>(config.GetExternalResourceControl());
				Assert.IsType<NullThermometerControl>(config.GetThermometerControl());

				// Comma-separated models give one slot entry per frame, numbered from 0 in list
				// order.
				ConfigurationManager.MockUp("B2902A,B2902A");
				Assert.Equal(new[] { "0,B2902A", "1,B2902A" }, Configured().UnitConfigurationIO.SlotConfiguration);
				Assert.Equal(2, Setup.GlobalContext.Cuios.Count);

				// A user offline layout naming slots 0 and 2 replaces the mock-up's own layout.
				// The global context then holds 3 control units, enough for slots 0 to 2, though
				// only two frames are listed.
				sandbox.Write(sandbox.Offline("user", "UnitConfigOfflineB2902A.xml"), "<UnitConfiguration><Model>B2902A</Model>"
					+ "<SlotConfiguration><string>0,B2902A</string><string>2,B2902A</string></SlotConfiguration>"
					+ "<UseNullSmus>false</UseNullSmus></UnitConfiguration>");
				ConfigurationManager.MockUp("B2902A");
				Assert.Equal(3, Setup.GlobalContext.Cuios.Count);
				Assert.Equal(new[] { "0,B2902A", "2,B2902A" }, Configured().UnitConfigurationIO.SlotConfiguration);
			}
		}

		[Fact]
		public void ConfigureGpibWritesTheRecordsAppendsTheSecondFrameAndKeeps82357AddressesEven()
		{
			using (var sandbox = new Sandbox())
			{
				// Each bracketed line starts the reply list of one simulated address, and both
				// frames answer the identity and line-frequency queries.
				sandbox.Instruments("[GPIB0,23]", Idn, "LFR?=60", "[GPIB0,24]", Idn, "LFR?=60");
				ConfigureGpib("GPIB0::23", "B2902A");

				var config = Configured();
				Assert.Equal("B2902A", config.MainFrame.Model);
				Assert.Equal(SystLfr.Frequencies._60Hz, config.LineFrequencyIO);
				Assert.Equal("GPIB0,23", MainFrameIO().Address);
				// A successful query writes mainframe.txt as model plus firmware from the identity
				// reply, and visa.txt as the resource string with ::INSTR added. It also writes
				// the unit layout file and the configuration XML holding the GPIB address number.
				Assert.Equal("B2902A 3.4.2011.5100", File.ReadAllText(sandbox.Common("mainframe.txt")));
				Assert.Equal("GPIB0::23::INSTR", File.ReadAllText(sandbox.Common("visa.txt")));
				Assert.Contains("<string>0,B2902A</string>", File.ReadAllText(sandbox.Offline("common", "UnitConfigB2902A.xml")));
				Assert.Contains("<AgilentB1500Address>23</AgilentB1500Address>", File.ReadAllText(sandbox.Common(typeof(AgB2900AConfiguration).FullName + ".xml")));

				// Semicolon-separated addresses pair with the comma-separated models, and the
				// second frame becomes slot 1.
				ConfigureGpib("GPIB0::23;GPIB0::24", "B2902A,B2902A");
				Assert.Equal(2, Configured().MainFrameDiagnosis.Cuios.Count);
				Assert.Equal(new[] { "0,B2902A", "1,B2902A" }, Configured().UnitConfigurationIO.SlotConfiguration);

				// An 82357 USB/GPIB card takes even addresses only.
				sandbox.Instruments("card GPIB0 82357B", "[GPIB0,23]", Idn, "LFR?=60", "[GPIB0,24]", Idn, "LFR?=60");
				ConfigureGpib("GPIB0::23", "B2902A");
				Assert.Throws<InvalidUsbGpibAddressException>(() => ConfigurationManager.Configuration);
				ConfigureGpib("GPIB0::24", "B2902A");
				Assert.Equal("GPIB0,24", MainFrameIO().Address);
			}
		}

		[Fact]
		public void ConfigureOverUsbOpensTheSiclAddress()
		{
			using (var sandbox = new Sandbox())
			{
				// The VISA-form USB resource is opened through the USB wrapper under the bracketed
				// form shown. The LFR?=50 reply becomes the 50 Hz setting.
				sandbox.Instruments("[USB0[2391::35608::MY51140001::0]]", Idn, "LFR?=50");
				ConfigureGpib("USB0::2391::35608::MY51140001::0::INSTR", "B2902A");

				Assert.IsType<Usb488SiclWrapper>(MainFrameIO());
				Assert.Equal("USB0[2391::35608::MY51140001::0]", MainFrameIO().Address);
				Assert.Equal(SystLfr.Frequencies._50Hz, Configured().LineFrequencyIO);
				Assert.Equal("USB0::2391::35608::MY51140001::0::INSTR", File.ReadAllText(sandbox.Common("visa.txt")));
			}
		}

		[Fact]
		public void ConfigureOverLanOpensInstrumentAndSocketAndRefusesBadHislip()
		{
			using (var sandbox = new Sandbox())
			{
				// An inst0 resource opens a non-socket session, and a ::SOCKET resource opens a
				// socket one. Both are addressed as lan[host]:name.
				sandbox.Instruments("[lan[localhost]:inst0]", Idn, "LFR?=60", "[lan[localhost]:5025]", Idn, "LFR?=60");
				ConfigureGpib("TCPIP0::localhost::inst0::INSTR", "B2902A");
				var io = Assert.IsType<LanSiclWrapper>(MainFrameIO());
				Assert.Equal("lan[localhost]:inst0", io.Address);
				Assert.False(io.Socket);

				ConfigureGpib("TCPIP0::localhost::5025::SOCKET", "B2902A");
				io = Assert.IsType<LanSiclWrapper>(MainFrameIO());
				Assert.Equal("lan[localhost]:5025", io.Address);
				Assert.True(io.Socket);

				// HiSLIP resources are refused with the reason in the message: first a port out of
				// range (99999), then a name with no number.
				AssertHislipRefused("TCPIP0::localhost::hislip0,99999::INSTR", "HiSLIP port number is invalid.");
				AssertHislipRefused("TCPIP0::localhost::hislipx::INSTR", "HiSLIP parameter is invalid.");
			}
		}

		/// <summary>
		/// The background query for the bad path is aborted rather than awaited. A direct Query
		/// with a zero timeout then fails on the caller's thread with the parse error.
		/// </summary>
		private static void AssertHislipRefused(string path, string reason)
		{
			ConfigurationManager.ConfigureGpib(path, "B2902A");
			ConfigurationManager.AbortQuery();
			Sandbox.WaitWhileQuerying();
			var e = Assert.Throws<LanGenericException>(() => ConfigurationManager.Query(TimeSpan.Zero));
			Assert.Contains(reason, e.Message);
		}

		[Fact]
		public void AModelOutsideTheFamilyIsRefusedAndOnlyTheStandbyManagerIsSubordinate()
		{
			using (var sandbox = new Sandbox())
			{
				// A frame of another family fails with InvalidB1500IdnException. Its message ends
				// with the model found, the address and the valid model names, and mainframe.txt
				// is not written.
				sandbox.Instruments("[GPIB0,23]", "*IDN?=Agilent Technologies,B1500A,0,A.05.50.2013.0828", "LFR?=60");
				ConfigureGpib("GPIB0::23", "B2902A");
				var e = Assert.Throws<InvalidB1500IdnException>(() => ConfigurationManager.Configuration);
				Assert.EndsWith(": B1500A, GPIB0,23, " + new MainFrameModelName("B2902A").ValidModelNameString, e.Message);
				Assert.False(File.Exists(sandbox.Common("mainframe.txt")));

				// Only log lines added after this point are compared, each with its first 24
				// characters dropped. Each of the three calls logs exactly one line, all from the
				// standby channel manager.
				string before = sandbox.Log;
				ConfigurationManager.TerminateSubordinates();
				ConfigurationManager.ResetSubordinates();
				ConfigurationManager.SyncSubordinates();
				string manager = typeof(Models.AgB2900A.Functions.StandbyChannelManager).FullName + ".";
				string[] lines = sandbox.Log.Substring(before.Length).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
				Assert.Equal(new[] { manager + "Terminate", manager + "Reset", manager + "Sync" }, Array.ConvertAll(lines, l => l.Substring(24).Trim()));
			}
		}
	}
}
