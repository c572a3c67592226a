using System;
using System.Threading;

using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Configuration.Example
{
	/// <summary>
	/// example &lt;model&gt;                : mocks up the model (a comma-separated list for B2900 expansion frames).
	/// example &lt;model&gt; &lt;device path&gt;  : configures the model over the path, e.g. GPIB0::17::INSTR.
	/// Prints the model, its SpaModel and the unit's resources, or the error the configuration gives.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1 || args.Length > 2)
			{
				Console.Error.WriteLine("usage: example <model>[,<model>...] [<device path>[;<device path>...]]");
				return 2;
			}

			try
			{
				if (args.Length == 1)
				{
					ConfigurationManager.MockUp(args[0]);
				}
				else
				{
					ConfigurationManager.ConfigureGpib(args[1], args[0]);
					while (ConfigurationManager.Querying) Thread.Sleep(100);
				}

				SpaConfiguration configuration = ConfigurationManager.Configuration;
				string model = args[0].Split(',')[0].Trim();
				if (!string.Equals(configuration.QuerySpaModelName(), model, StringComparison.OrdinalIgnoreCase))
				{
					Console.Error.WriteLine("Unknown model " + model + ": the configuration stays " + configuration.QuerySpaModelName() + ".");
					return 1;
				}

				Console.WriteLine("Model:    " + configuration.QuerySpaModelName());
				Console.WriteLine("SpaModel: " + configuration.QuerySpaModel());
				Console.WriteLine("Resources:");
				foreach (var resource in ((IConfiguration)configuration).MatrixConfiguration.Resources.ToArray())
				{
					Console.WriteLine("  " + resource);
				}
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.GetType().Name + ": " + e.Message);
				return 1;
			}
			finally
			{
				ConfigurationManager.Terminate();
			}
		}
	}
}
