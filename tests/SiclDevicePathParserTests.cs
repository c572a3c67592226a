/*
 * Checks SiclDevicePathParser.Parse, which yields interface name, address and session from a
 * "::"-separated resource string. The session defaults to INSTR when absent, and a missing or
 * empty address makes it return false. The int overload also returns false when the address is not
 * a number.
 */
using Xunit;

namespace Agilent.B1500.Instrumentation.Configuration.Tests
{
	public class SiclDevicePathParserTests
	{
		[Fact]
		public void ParsesInterfaceAddressAndSession()
		{
			string name, address, session;
			Assert.True(SiclDevicePathParser.Parse("GPIB0::17::INSTR", out name, out address, out session));
			Assert.Equal(new[] { "GPIB0", "17", "INSTR" }, new[] { name, address, session });

			Assert.True(SiclDevicePathParser.Parse("GPIB0::17", out name, out address, out session));
			Assert.Equal(new[] { "GPIB0", "17", "INSTR" }, new[] { name, address, session });

			Assert.False(SiclDevicePathParser.Parse("GPIB0::", out name, out address, out session));
			Assert.False(SiclDevicePathParser.Parse("GPIB0", out name, out address, out session));
		}

		[Fact]
		public void IntOverloadRejectsNonNumericAddress()
		{
			string name;
			int address;
			Assert.True(SiclDevicePathParser.Parse("GPIB0::17::INSTR", out name, out address));
			Assert.Equal(17, address);
			Assert.False(SiclDevicePathParser.Parse("GPIB0::x", out name, out address));
		}
	}
}
