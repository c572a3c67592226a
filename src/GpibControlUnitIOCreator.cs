/*
 * Opens a GPIB connection to the instrument from a device path string and returns a validated
 * ControlUnitIO. The constructor stores the path and reads an environment flag.
 * CreateControlUnitIO then opens the device, clears it, checks its identity in the base class and
 * picks the response-waiting mode from that flag. While opening, the parsed interface name and
 * address are written back into the bus configuration, and the resource name is recorded.
 */
using System;

using Agilent.B1500.Library;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Configuration
{
	public class GpibControlUnitIOCreator : ControlUnitIOCreatorBase
	{
		#region Local Fields
		private string devicePath;
		private bool waitSrqOnSampling;
		#endregion

		#region Constructors
		public GpibControlUnitIOCreator(string devicePath)
		{
			// A null path becomes empty; the parser finds no "::" in it, so CreateGpibB1500 throws
			// InvalidGpibDeviceNameException.
			this.devicePath = devicePath == null ? string.Empty : devicePath;

			string value = Environment.GetEnvironmentVariable("EE_WAIT_SRQ_ON_SAMPLING");
			int ret = 0;

			// TryParse leaves ret at 0 when the variable is unset or not an integer, so for
			// example "1" enables SRQ waiting while "abc" or an unset variable disables it.
			int.TryParse(value, out ret);

			this.waitSrqOnSampling = ret != 0;
		}
		#endregion

		#region Method Implementation
		protected override ControlUnitIO CreateControlUnitIO(BusConfiguration bus)
		{
			IDeviceIO deviceIO = CreateDeviceIO(bus);
			AssertDeviceValidity(deviceIO);
			// The flag both chooses BySRQ over ByEventService and is passed on as its own
			// argument.
			return new ControlUnitIO(deviceIO, waitSrqOnSampling ? ControlUnitIO.ResponseWaiting.BySRQ : ControlUnitIO.ResponseWaiting.ByEventService, base.FirmwareRevision, waitSrqOnSampling);
		}

		private IDeviceIO CreateDeviceIO(BusConfiguration bus)
		{
			IDeviceIO deviceIO = CreateGpibB1500(bus);

			// The device is cleared before AssertDeviceValidity sends its identity query.
			deviceIO.Clear();
			return deviceIO;
		}

		private IDeviceIO CreateGpibB1500(BusConfiguration bus)
		{
			string interfaceName, address, sessionType;
			// For example, "GPIB0::17::INSTR" yields interface "GPIB0", address "17" and session
			// "INSTR"; "GPIB0::17" defaults the session to "INSTR".
			if (!SiclDevicePathParser.Parse(this.devicePath, out interfaceName, out address, out sessionType))
			{
				throw new InvalidGpibDeviceNameException(this.devicePath);
			}
			string siclInterfaceName = bus.Gpib.GpibInterface.RetrieveSiclName();
			string siclAddress = bus.Gpib.GpibInterface.RetriveSiclAddress(interfaceName, address, sessionType);
			bus.Gpib.GpibInterface.InterfaceCardName();
			bus.Gpib.GpibInterface = new GpibInterface(interfaceName);
			// Falls back to the parsed interface name when the SICL lookup returns null; int.Parse
			// throws if the address part is not numeric.
			IDeviceIO deviceIO = new GpibSiclWrapper(siclInterfaceName != null ? siclInterfaceName : interfaceName, int.Parse(address), siclAddress);
			bus.Gpib.AgilentB1500Address = int.Parse(address);
			new SpaVisaResourceNameWriter().Write(interfaceName, address, sessionType);
			return deviceIO;
		}

		private static bool ParseDevicePath(string devicepath, out string interfaceName, out int address)
		{
			interfaceName = null;
			address = 0;

			int p = devicepath.IndexOf("::");
			if (p != -1)
			{
				try
				{
					interfaceName = devicepath.Substring(0, p);
					address = int.Parse(devicepath.Substring(p + 2)); // runtime message is assumed to be appropriate because it is too hard to be localized
					return true;
				}
				catch (FormatException) // will be thrown by int.Parse
				{
					return false;
				}
				catch (OverflowException) // will be thrown by int.Parse
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		#endregion
	}
}
