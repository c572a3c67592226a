/*
 * Checks two ConfigurationManager entry points. Configure is refused without a licence and leaves
 * the current configuration and query state as they were. Terminate saves XML that a later read of
 * Configuration recalls from disk.
 */
using System.IO;
using System.Linq;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.XxLfq;
using Agilent.B1500.License.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Instrumentation.Configuration.Tests
{
	public class ConfigurationManagerTests
	{
		[Fact]
		public void ConfigureIsRefusedBehindTheLicenceAndKeepsTheConfiguration()
		{
			using (new Sandbox())
			{
				ConfigurationManager.MockUp("B1500A");
				var before = ConfigurationManager.Configuration;

				var e = Assert.Throws<FunctionNotLicensedException>(() => ConfigurationManager.Configure());

				// The refused features are joined with " / ". There must be 26 of them, from the
				// B1500A support feature to the B2912B update feature.
				string[] features = e.Feature.Split(new[] { " / " }, System.StringSplitOptions.None);
				Assert.Equal(26, features.Length);
				Assert.Equal("extensionSupportB1500A", features.First());
				Assert.Equal("extensionUpdateB1505A", features[3]);
				Assert.Equal("extensionUpdateB2912B", features.Last());
				Assert.False(ConfigurationManager.Querying);
				Assert.Same(before, ConfigurationManager.Configuration);
			}
		}

		[Fact]
		public void TerminateSavesTheConfigurationThatALaterRunRecalls()
		{
			using (var sandbox = new Sandbox())
			{
				ConfigurationManager.MockUp("B1500A");
				ConfigurationManager.Reset();
				ConfigurationManager.Sync();
				ConfigurationManager.Terminate();

				string file = sandbox.Common(typeof(Configuration).FullName + ".xml");
				string xml = File.ReadAllText(file);
				Assert.Contains("<AgilentB1500Address>17</AgilentB1500Address>", xml);
				Assert.Contains("<LineFrequencyIO>Freq50</LineFrequencyIO>", xml);

				// The edited values, address 5 and Freq60, come back on the next read, so the
				// recall takes them from the file.
				File.WriteAllText(file, xml.Replace(">17<", ">5<").Replace("Freq50", "Freq60"));

				var recalled = (Configuration)ConfigurationManager.Configuration;
				Assert.Equal(5, recalled.Bus.Gpib.AgilentB1500Address);
				Assert.Equal(Frequencies.Freq60, recalled.LineFrequencyIO);
			}
		}
	}
}
