/*
 * Owns one AgE52x0XConfiguration for the base SpaConfigurator. Recall loads the saved module
 * instance, or falls back to a new default one. Polling passes the stored IO creator to Configure,
 * and AllocateGpibControlUnitIOCreator replaces that creator for the next poll. Each model
 * subclass mocks up by recalling and then calling its own MockUp method.
 */
using System;

using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Nls;


namespace Agilent.B1500.Instrumentation.Configuration
{
	public abstract class AgE52x0XConfigurator : SpaConfigurator
	{
		/// <summary>
		/// Null until RecallConfiguration or MockUpConfiguration sets it; NullifyConfiguration
		/// disposes it and clears it again.
		/// </summary>
		protected AgE52x0XConfiguration configuration;

		protected AgE52x0XControlUnitIOCreator cuioCreator;


		protected AgE52x0XConfigurator ()
		{
			this.configuration = null;
			// Holds an empty address until AllocateGpibControlUnitIOCreator supplies one.
			this.cuioCreator = new AgE52x0XControlUnitIOCreator(string.Empty);
		}


		protected override void Dispose (bool disposing)
		{
			if (disposing && this.configuration != null)
				this.configuration.Dispose();

			base.Dispose(disposing);
		}

		protected override SpaConfiguration GetConfiguration ()
		{
			return this.configuration;
		}


		protected override SpaConfiguration RecallConfiguration ()
		{
			return this.configuration = Recall();
		}

		protected override void NullifyConfiguration ()
		{
			try
			{
				if (this.configuration != null)
					this.configuration.Dispose();
			}
			finally
			{
				// Runs in finally, so the field is cleared even when Dispose throws.
				this.configuration = null;
			}
		}

		protected override void PollConfiguration ()
		{
			// Requires configuration to have been set by a recall or mock-up first.
			this.configuration.Configure(this.cuioCreator);
		}

		
		protected override void AllocateGpibControlUnitIOCreator (string gpib)
		{
			this.cuioCreator = new AgE52x0XControlUnitIOCreator(gpib);
		}


		/// <summary>
		/// A missing module silently gives a new default configuration; any other failure is logged
		/// and gives the same default.
		/// </summary>
		protected static AgE52x0XConfiguration Recall ()
		{
			try
			{
				return (AgE52x0XConfiguration)FunctionModule.CreateDefaultModuleInstance(typeof(AgE52x0XConfiguration));
			}
			catch (ModuleNotFoundException)
			{
			}
			catch (NlsException nls)
			{
				Log(nls);
			}
			catch (Exception exc)
			{
				Log(exc);
			}

			return new AgE52x0XConfiguration();
		}
	}


	public class AgE5260AConfigurator : AgE52x0XConfigurator
	{
		public AgE5260AConfigurator ()
		{
		}

		protected override void MockUpConfiguration ()
		{
			(this.configuration = Recall()).MockUpE5260A();
		}
	}


	public class AgE5262AConfigurator : AgE52x0XConfigurator
	{
		public AgE5262AConfigurator ()
		{
		}

		protected override void MockUpConfiguration ()
		{
			(this.configuration = Recall()).MockUpE5262A();
		}
	}


	public class AgE5263AConfigurator : AgE52x0XConfigurator
	{
		public AgE5263AConfigurator ()
		{
		}

		protected override void MockUpConfiguration ()
		{
			(this.configuration = Recall()).MockUpE5263A();
		}
	}


	public class AgE5270BConfigurator : AgE52x0XConfigurator
	{
		public AgE5270BConfigurator ()
		{
		}

		protected override void MockUpConfiguration ()
		{
			(this.configuration = Recall()).MockUpE5270B();
		}
	}
}
