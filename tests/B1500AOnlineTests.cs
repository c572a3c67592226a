/*
 * Exercises the online path of the main configuration family against simulated GPIB and USB
 * instruments. The tests cover the background query started by ConfigureGpib and the synchronous
 * Query on the caller's thread. They also cover rejection of a wrong identity, an old firmware or
 * a resource string with no address, and a query that reuses the saved USB address. Idn and Unt
 * describe one instrument, Slots is the list its unit reply should yield, and Current casts the
 * manager's configuration.
 */
using System;
using System.IO;
using System.Threading;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.XxLfq;
using Xunit;

namespace Agilent.B1500.Instrumentation.Configuration.Tests
{
	public class B1500AOnlineTests
	{
		private const string Idn = "*IDN?=Agilent Technologies,B1500A,0,A.05.50.2013.0828";
		private const string Unt = "UNT?=B1517A,0;B1520A,0;B1525A,0;0,0";
		private static readonly string[] Slots = { "B1517A,0", "B1520A,0", "B1525A,0", "0,0" };

		private static Configuration Current
		{
			get { return (Configuration)ConfigurationManager.Configuration; }
		}

		[Fact]
		public void ConfigureGpibQueriesTheInstrumentInTheBackground()
		{
			using (var sandbox = new Sandbox())
			{
				sandbox.Instruments("[GPIB0,17]", Idn, Unt, "LFR?=60");

				ConfigurationManager.ConfigureGpib("GPIB0::17", "B1500A");
				Sandbox.WaitWhileQuerying();

				// The unit reply becomes Slots in order, and address number 17 lands in the bus
				// settings. The layout, mainframe, VISA and configuration files are written as for
				// the other families.
				Assert.Equal(Slots, Current.UnitConfigurationIO.Slots);
				Assert.Equal(Frequencies.Freq60, Current.LineFrequencyIO);
				Assert.Equal(17, Current.Bus.Gpib.AgilentB1500Address);
				Assert.Contains("<string>B1525A,0</string>", File.ReadAllText(sandbox.Offline("common", "UnitConfigB1500A.xml")));
				Assert.Equal("B1500A A.05.50.2013.0828", File.ReadAllText(sandbox.Common("mainframe.txt")));
				Assert.Equal("GPIB0::17::INSTR", File.ReadAllText(sandbox.Common("visa.txt")));
				Assert.Contains("Freq60", File.ReadAllText(sandbox.Common(typeof(Configuration).FullName + ".xml")));
				Assert.Contains(QueryCompletion.NlsMessage.Key, sandbox.Log);

				// A mock-up after the query reads the layout file that the query saved, so it
				// shows the instrument's slots, not the built-in ones.
				ConfigurationManager.MockUp("B1500A");
				Assert.Equal(Slots, Current.UnitConfigurationIO.Slots);

				// Read at once, the configuration waits for the query instead of for ever (the first
				// read of a run seldom wins the race to the configurator, later ones mostly do).
				for (int i = 0; i < 3; ++i)
				{
					// Each pass uses a fresh configurator outside the manager. It reads
					// Configuration on the same thread right after ConfigureGpib, and the 10 s
					// Join turns a hang into a failure.
					using (var configurator = new AgB1500AConfigurator())
					{
						SpaConfiguration read = null;
						var reader = new Thread(() => { configurator.ConfigureGpib("GPIB0::17"); read = configurator.Configuration; }) { IsBackground = true };
						reader.Start();
						Assert.True(reader.Join(TimeSpan.FromSeconds(10)), "deadlock");
						Assert.Equal(Slots, ((Configuration)read).UnitConfigurationIO.Slots);
					}
				}
			}
		}

		[Fact]
		public void QueryRunsOnTheCallersThreadUnlessTheConfiguratorIsBusy()
		{
			using (var sandbox = new Sandbox())
			{
				var provider = new ConfigurationServiceProvider();
				// No instrument file exists yet, so the background query keeps retrying the bus
				// while it holds the configurator.
				ConfigurationManager.ConfigureGpib("GPIB0::5", "B1500A");
				// The background query holds the configurator once it has reached the bus.
				Assert.True(SpinWait.SpinUntil(() => File.Exists(sandbox.Common("visa.txt")), 5000));

				Assert.True(provider.Querying);
				// While the background query runs, Query with a zero timeout returns false instead
				// of waiting.
				Assert.False(provider.Query(TimeSpan.Zero));
				provider.AbortQuery();
				Sandbox.WaitWhileQuerying();
				Assert.False(provider.Querying);
				// After the abort a configuration is still present. Once Query runs here and
				// fails, however, both Query and Configuration throw the GPIB error.
				Assert.NotNull(provider.Configuration);

				Assert.Throws<GpibGenericException>(() => provider.Query(TimeSpan.Zero));
				Assert.Throws<GpibGenericException>(() => provider.Configuration);

				sandbox.Instruments("[GPIB0,5]", Idn, Unt, "LFR?=60");
				// With the instrument present, Query succeeds within 1 s, and the provider and the
				// manager hold the same instance.
				Assert.True(provider.Query(TimeSpan.FromSeconds(1)));
				Assert.Equal(5, ((Configuration)provider.Configuration).Bus.Gpib.AgilentB1500Address);
				Assert.Same(Current, provider.Configuration);
			}
		}

		[Fact]
		public void TheWrongInstrumentIsRejectedAtOnce()
		{
			using (var sandbox = new Sandbox())
			{
				// The three rejections together must take under 2 s, so none is retried: another
				// model's identity, a firmware the family refuses, and a resource string with no
				// address.
				DateTime begin = DateTime.Now;
				Reject<InvalidB1500IdnException>(sandbox, "GPIB0::17", "Agilent Technologies,E5270B,0,B.01.10");
				Reject<IncompatibleB1500FwException>(sandbox, "GPIB0::17", "Agilent Technologies,B1500A,0,A.03.99.2008.0101");
				Reject<InvalidGpibDeviceNameException>(sandbox, "GPIB0", "Agilent Technologies,B1500A,0,A.05.50");
				Assert.True(DateTime.Now - begin < TimeSpan.FromSeconds(2));
			}
		}

		/// <summary>
		/// Writes an instrument with the given identity at address 17, starts a query on the given
		/// path, and expects the stored failure when Configuration is read.
		/// </summary>
		private static void Reject<T>(Sandbox sandbox, string gpib, string idn) where T : Exception
		{
			sandbox.Instruments("[GPIB0,17]", "*IDN?=" + idn, Unt, "LFR?=60");
			ConfigurationManager.ConfigureGpib(gpib, "B1500A");
			Sandbox.WaitWhileQuerying();
			Assert.Throws<T>(() => ConfigurationManager.Configuration);
		}

		[Fact]
		public void QueryWithoutConfigureGpibUsesTheSavedUsbDevice()
		{
			using (var sandbox = new Sandbox())
			{
				const string usb = "USB0[2391::35608::MY1::0]";
				// The USB address set on the mock-up is saved by Sync, so Query finds it without
				// ConfigureGpib.
				ConfigurationManager.MockUp("B1500A");
				Current.Bus.Usb488.AgilentB1500.SiclAddress = usb;
				ConfigurationManager.Sync();

				// With STB=0 the query fails with the USB error. With STB=16 it succeeds and
				// records the USB address in visa.txt.
				sandbox.Instruments("[" + usb + "]", Idn, Unt, "LFR?=60", "STB=0");
				Assert.Throws<Usb488GenericException>(() => ConfigurationManager.Query(TimeSpan.Zero));

				sandbox.Instruments("[" + usb + "]", Idn, Unt, "LFR?=60", "STB=16");
				Assert.True(ConfigurationManager.Query(TimeSpan.FromSeconds(1)));
				Assert.Equal(Slots, Current.UnitConfigurationIO.Slots);
				Assert.Equal(usb, File.ReadAllText(sandbox.Common("visa.txt")));
			}
		}
	}
}
