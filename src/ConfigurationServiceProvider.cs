/*
 * Exposes the static ConfigurationManager's query state, current configuration, timed query and
 * query abort through an instance type deriving from AutoMarshalByRefObject; each member forwards
 * straight to the manager and keeps no state of its own.
 */
using System;

using Agilent.B1500.Library;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;




namespace Agilent.B1500.Instrumentation.Configuration
{
	public class ConfigurationServiceProvider : AutoMarshalByRefObject, IConfigurationServiceProvider
	{
		public bool Querying
		{
			get
			{
				return ConfigurationManager.Querying;
			}
		}

		public IConfiguration Configuration
		{
			get
			{
				return ConfigurationManager.Configuration;
			}
		}

		public bool Query(TimeSpan timeout)
		{
			return ConfigurationManager.Query(timeout);
		}

		public void AbortQuery()
		{
			ConfigurationManager.AbortQuery();
		}
	}
}
