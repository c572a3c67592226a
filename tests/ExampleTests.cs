/*
 * Runs the example program's Main in process, with standard output and error both redirected to
 * one writer, and checks its exit code and text.
 */
using System;
using System.IO;
using Agilent.B1500.Instrumentation.Configuration.Example;
using Xunit;

namespace Agilent.B1500.Instrumentation.Configuration.Tests
{
	public class ExampleTests
	{
		private static int Run(out string output, params string[] args)
		{
			var writer = new StringWriter();
			// The console writers are restored in finally, so a throwing Main cannot leave later
			// tests writing into this buffer. The output is captured either way.
			TextWriter stdout = Console.Out, stderr = Console.Error;
			Console.SetOut(writer);
			Console.SetError(writer);
			try
			{
				return Program.Main(args);
			}
			finally
			{
				Console.SetOut(stdout);
				Console.SetError(stderr);
				output = writer.ToString();
			}
		}

		[Fact]
		public void PrintsTheMockUpAndSavesIt()
		{
			using (var sandbox = new Sandbox())
			{
				string output;
				Assert.Equal(0, Run(out output, "B2902A,B2902A"));
				Assert.Contains("SpaModel: B2902B", output);
				// Splitting on "SMU B2902A" gives one more piece than there are matches, so the
				// text holds four such lines for the two frames.
				Assert.Equal(4, output.Split(new[] { "SMU B2902A" }, StringSplitOptions.None).Length - 1);
				Assert.True(File.Exists(sandbox.Common(typeof(AgB2900AConfiguration).FullName + ".xml")));
			}
		}

		[Fact]
		public void PrintsTheErrorOfAConfiguration()
		{
			using (new Sandbox())
			{
				string output;
				Assert.Equal(1, Run(out output, "XYZ"));
				Assert.StartsWith("Unknown model XYZ", output);
				Assert.Equal(1, Run(out output, "B1500A", "GPIB0"));
				Assert.StartsWith("InvalidGpibDeviceNameException", output);
			}
		}
	}
}
