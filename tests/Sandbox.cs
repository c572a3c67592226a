using System;
using System.IO;
using System.Threading;
using Agilent.B1500.Instrumentation.Configuration;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.B1500.Instrumentation.Configuration.Tests
{
	/// <summary>
	/// A fresh configuration folder (B1500_CONFIG_HOME) and simulated-instruments file
	/// (B1500_SIMULATED_INSTRUMENTS) for one test; the shared ConfigurationManager is left idle.
	/// </summary>
	public sealed class Sandbox : IDisposable
	{
		public Sandbox()
		{
			Root = Path.Combine(Path.GetTempPath(), "b1500-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Root);
			Environment.SetEnvironmentVariable("B1500_CONFIG_HOME", Root);
			Environment.SetEnvironmentVariable("B1500_SIMULATED_INSTRUMENTS", Path.Combine(Root, "instruments.txt"));
		}

		public string Root { get; private set; }

		/// <summary>The folder of the unit layout files.</summary>
		public string Offline(string folder, string file)
		{
			return Path.Combine(Root, folder, "OfflineConfiguration", file);
		}

		public string Common(string file)
		{
			return Path.Combine(Root, "common", file);
		}

		public string Log
		{
			get { return File.Exists(Common("log.txt")) ? File.ReadAllText(Common("log.txt")) : string.Empty; }
		}

		public void Instruments(params string[] lines)
		{
			File.WriteAllLines(Path.Combine(Root, "instruments.txt"), lines);
		}

		public void Write(string path, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		/// <summary>Waits for the background query to end (it retries bus failures every 2 s).</summary>
		public static void WaitWhileQuerying()
		{
			var deadline = DateTime.Now.AddSeconds(60);
			while (ConfigurationManager.Querying && DateTime.Now < deadline) Thread.Sleep(50);
		}

		public void Dispose()
		{
			if (ConfigurationManager.Querying) ConfigurationManager.AbortQuery();
			WaitWhileQuerying();
			try { ConfigurationManager.Reset(); } catch (Exception) { }
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}
}
