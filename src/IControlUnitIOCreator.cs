/*
 * Contract for turning a bus configuration into a ControlUnitIO.
 */
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

namespace Agilent.B1500.Instrumentation.Configuration
{
	public interface IControlUnitIOCreator
	{
		ControlUnitIO Create(BusConfiguration bus);
	}
}
