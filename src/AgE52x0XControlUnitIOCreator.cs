/*
 * Opens a GPIB connection to an instrument mainframe from a device path, checks what the
 * instrument reports about itself, and returns it wrapped in a ControlUnitIO. Create rejects a
 * null bus. CreateDeviceIO then builds and clears a GpibSiclWrapper from the parsed path, which
 * also updates the bus configuration and writes a VISA resource name. AssertDeviceValidity sends
 * an identification query, checks the model name, and records the firmware revision in a static
 * field that is handed to the new ControlUnitIO.
 */
using System;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgE5270B.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.InterOpModels;

namespace Agilent.B1500.Instrumentation.Configuration
{
    public class AgE52x0XControlUnitIOCreator
    {
        /// <summary>
        /// Shared by all instances and null until an identification check succeeds; each successful
        /// check overwrites it.
        /// </summary>
        private static MainFrameFwRevision revision;
        private static readonly MainFrameFwRevision supportedRevision;

        private string devicePath;

        static AgE52x0XControlUnitIOCreator()
        {
            AgE52x0XControlUnitIOCreator.revision = null;

            AgE52x0XControlUnitIOCreator.supportedRevision = new MainFrameFwRevision("B.01.10");
        }

        public AgE52x0XControlUnitIOCreator(string devicePath)
        {
            // Null is stored as an empty string, so later code always receives a string.
            this.devicePath = ((devicePath != null) ? devicePath : string.Empty);
        }

        public ControlUnitIO Create(BusConfiguration bus)
        {
            if (bus == null)
            {
                throw new ArgumentNullException();
            }
            return this.CreateControlUnitIO(bus);
        }

        private ControlUnitIO CreateControlUnitIO(BusConfiguration bus)
        {
            IDeviceIO deviceIO = this.CreateDeviceIO(bus);
            // Must run before the ControlUnitIO is built, because it sets the revision passed on
            // the next line.
            AgE52x0XControlUnitIOCreator.AssertDeviceValidity(deviceIO);
            return new ControlUnitIO(deviceIO, ControlUnitIO.ResponseWaiting.ByStatusByte, AgE52x0XControlUnitIOCreator.revision);
        }

        private IDeviceIO CreateDeviceIO(BusConfiguration bus)
        {
            IDeviceIO deviceIO = this.CreateGpibE52x0(bus);
            // The device is cleared before the identification query is written to it.
            deviceIO.Clear();
            return deviceIO;
        }

        private IDeviceIO CreateGpibE52x0(BusConfiguration bus)
        {
            string interfaceCardName;
            string address;
            string sessionType;
            // The path is split into card name, address and session type; if parsing fails,
            // InvalidGpibDeviceNameException is thrown.
            if (!SiclDevicePathParser.Parse(this.devicePath, out interfaceCardName, out address, out sessionType))
            {
                throw new InvalidGpibDeviceNameException(this.devicePath);
            }
            // SICL names are read from the currently configured interface before it is replaced by
            // one built from the parsed card name.
            string siclInterfaceName = bus.Gpib.GpibInterface.RetrieveSiclName();
            string siclAddress = bus.Gpib.GpibInterface.RetriveSiclAddress(interfaceCardName, address, sessionType);
            bus.Gpib.GpibInterface.InterfaceCardName();
            bus.Gpib.GpibInterface = new GpibInterface(interfaceCardName);
            // Falls back to the parsed card name when the configured interface yields no SICL
            // name.
            GpibSiclWrapper gpibSiclWrapper = new GpibSiclWrapper(siclInterfaceName ?? interfaceCardName, int.Parse(address), 
                siclAddress);
            // Throws FormatException if the address part of the path is not an integer.
            bus.Gpib.AgilentB1500Address = int.Parse(address);
            new SpaVisaResourceNameWriter().Write(interfaceCardName, address, sessionType);
            return gpibSiclWrapper;
        }

        private static void AssertDeviceValidity(IDeviceIO io)
        {
            IdnQR idnQR;
            string listSeparator = io.ListSeparator;
            try
            {
                io.Write(new IdnQ().ToCommandString());
                // The reply is read as a comma-separated list; the finally block restores the
                // caller's separator even if the write, read or parse throws.
                io.ListSeparator = ','.ToString();
                idnQR = IdnQR.Parse(io.ReadListAsStringArray());
            }
            finally
            {
                io.ListSeparator = listSeparator;
            }
            MainFrameModelName mainFrameModelName = new MainFrameModelName(idnQR.Model);
            if (!mainFrameModelName.Validate())
            {
                // The exception reports the model that was found, the device address and the
                // expected "E5270B"; the stored revision is left unchanged.
                throw new InvalidB1500IdnException(mainFrameModelName.ToString(), io.Address, "E5270B");
            }
            else
            {
                AgE52x0XControlUnitIOCreator.revision = new MainFrameFwRevision(idnQR.Rom);
                MainFrameProcWriter.Write(mainFrameModelName.ToString(), AgE52x0XControlUnitIOCreator.revision.ToString());
            }
        }
    }
}
