/*
 * Builds a ControlUnitIO for a USB488 instrument taken from the bus configuration. The device
 * first has to report ready in its status byte. It is then cleared and sent a command that
 * switches FLEX service mode off, and its resource name is recorded. The base class then checks
 * its identity. The result always waits for responses by SRQ.
 */
using Agilent.B1500.Library;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Nls;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;



namespace Agilent.B1500.Instrumentation.Configuration
{
	public class Usb488ControlUnitIOCreator : ControlUnitIOCreatorBase
	{
		protected override ControlUnitIO CreateControlUnitIO(BusConfiguration bus)
		{
			IDeviceIO deviceIO = CreateDeviceIO(bus);
			AssertDeviceValidity(deviceIO);
			return new ControlUnitIO(deviceIO, ControlUnitIO.ResponseWaiting.BySRQ, base.FirmwareRevision);
		}

		private IDeviceIO CreateDeviceIO(BusConfiguration bus)
		{
			Usb488Device device = bus.Usb488.AgilentB1500;

			ConfirmFlexServiceMode(device);

			new SpaVisaResourceNameWriter().Write(device.SiclAddress);

			return device.DeviceIO;
		}

		private static void ConfirmFlexServiceMode(Usb488Device device)
		{
			// The order matters: readiness is checked before the clear, and the mode command is
			// sent only after the clear.
			SecureSetReady(device, 2000);
			device.DeviceIO.Clear();
			SecureCommunicationMode(device, 2000);
		}

		private static void SecureSetReady(Usb488Device device, int timeout)
		{
			IDeviceIO deviceIO = device.DeviceIO;
			// The device's own timeout is saved and restored in finally, so the shorter limit
			// applies only to this status read.
			int etimeout = deviceIO.Timeout;
			deviceIO.Timeout = timeout;
			try
			{
				StatusByte statusByte = new StatusByte(deviceIO.ReadStatusByte());
				// A device not reporting ready fails immediately with "Control Unit is busy."
				// instead of being retried.
				if (!statusByte.SetReady)
				{
					throw new Usb488GenericException(device.SiclAddress, "Control Unit is busy."); 
				}
			}
			finally
			{
				deviceIO.Timeout = etimeout;
			}
		}

		private static void SecureCommunicationMode(Usb488Device device, int timeout)
		{
			IDeviceIO deviceIO = device.DeviceIO;
			int etimeout = deviceIO.Timeout;
			deviceIO.Timeout = timeout;
			try
			{
				deviceIO.Write(new FlexSrv(Switch.Off).ToCommandString());
			}
			finally
			{
				deviceIO.Timeout = etimeout;
			}
		}
	}
}
