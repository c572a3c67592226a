using System;

using Agilent.B1500.Nls;
using Agilent.B1500.Library;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Configuration
{
	[DataModule]
	public class QueryCompletion
	{
		/// <summary>
		/// Returns a new NlsMessage keyed by the full type name plus ".NlsMessage", for example
		/// "Agilent.B1500.Instrumentation.Configuration.QueryCompletion.NlsMessage".
		/// </summary>
		public static NlsMessage NlsMessage
		{
			get
			{
				return new NlsMessage(typeof(QueryCompletion).FullName + Type.Delimiter + typeof(NlsMessage).Name);
			}
		}
	}
}
