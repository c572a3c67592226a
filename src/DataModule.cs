/*
 * Adds no members to the library's DataModule base class.
 */
namespace Agilent.B1500.Instrumentation.Configuration
{
	public class DataModule : Library.ServiceInterface.DataModule
	{
	}
}
