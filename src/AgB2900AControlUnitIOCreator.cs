/*
 * Turns a SICL-style device path into an I/O channel for a mainframe, and checks that the
 * instrument on that channel is an accepted model. Create parses the path stored by the
 * constructor and picks a USB, LAN or GPIB wrapper by the interface card name. It writes the
 * chosen interface back into the passed bus configuration. It then sends an identification query
 * over the new channel, validates the reported model and records the model and revision. If
 * parsing, addressing or identification fails, an exception is thrown and no ControlUnitIO is
 * returned.
 */
using System;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB2900A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Configuration
{
    public class AgB2900AControlUnitIOCreator
    {
        /// <summary>
        /// Set only by the constructor and never null; it is parsed again on every Create call.
        /// </summary>
        private string devicePath;

        public AgB2900AControlUnitIOCreator(string devicePath)
        {
            if (devicePath == null)
                throw new ArgumentNullException();

            this.devicePath = devicePath;
        }

        public ControlUnitIO Create(BusConfiguration bus)
        {
            if (bus == null)
                throw new ArgumentNullException();

            // The bus configuration is already updated when the identity check runs, so a rejected
            // instrument still leaves those changes in place.
            IDeviceIO deviceIO = CreateDeviceIO(bus);
            AssertDeviceValidity(deviceIO);
            return CreateControlUnitIO(deviceIO);
        }

        private ControlUnitIO CreateControlUnitIO(IDeviceIO io)
        {
            return new ControlUnitIO(io);
        }

        private IDeviceIO CreateDeviceIO(BusConfiguration bus)
        {
            String interface_card_name;
            String interface_no;
            String final_portion;
            // A path that does not parse is reported as an invalid GPIB device name, whatever bus
            // it names.
            if (!SiclDevicePathParser.Parse(devicePath, out interface_card_name, out interface_no, out final_portion))
                throw new InvalidGpibDeviceNameException(devicePath);

            TreatSiclAddress treatSiclAddress = new TreatSiclAddress();
            IDeviceIO deviceIO;
            // Card names are matched by substring: USB is checked first, then TCPIP, and anything
            // else is treated as GPIB.
            if (interface_card_name.Contains("USB"))
            {
                String sicl_name = bus.Usb488.Usb488Interface.RetrieveSiclName();
                String sicl_address = bus.Usb488.Usb488Interface.RetriveSiclAddress(interface_card_name, treatSiclAddress.usbSerialDec2Hex(interface_no), final_portion);
                bus.Usb488.Usb488Interface.InterfaceCardName();
                // An empty address from the bus lookup leads to one being built from the interface
                // number and the SICL name, or from the card name when the bus has no SICL name.
                if (sicl_address.Equals(String.Empty))
                {
                    treatSiclAddress.CreateUsbSiclAddress(sicl_name == null ? interface_card_name : sicl_name, interface_no, out sicl_address);
                }
                deviceIO = new Usb488SiclWrapper(sicl_address);
                bus.Usb488.Usb488Interface = new GpibInterface(interface_card_name);
            }
            else if (interface_card_name.Contains("TCPIP"))
            {
                String sicl_address = "";
                String sicl_name = bus.LanTcpip.LanInterface.RetrieveSiclName();
                if (sicl_name == null)
                {
                    sicl_name = "lan";
                }

                // HiSLIP numbers are matched case-insensitively and skip the bus lookup, so the
                // address stays empty and is always built below.
                if (!interface_no.ToUpper().Contains("::HISLIP"))
                {
                    sicl_address = bus.LanTcpip.LanInterface.RetriveSiclAddress(interface_card_name, interface_no, final_portion);
                }
                bus.LanTcpip.LanInterface.InterfaceCardName();
                if (sicl_address.Equals(String.Empty))
                {
                    // A result of -1 or -2 reports a bad HiSLIP port or parameter; any other
                    // result keeps the built address.
                    int createstate = treatSiclAddress.CreateLanSiclAddress(sicl_name == null ? interface_card_name : sicl_name, interface_no, final_portion, out sicl_address);
                    if (createstate == -1)
                    {
                        throw new LanGenericException(interface_card_name + "::" + interface_no + "::" + final_portion, "HiSLIP port number is invalid.");
                    }
                    if (createstate == -2)
                    {
                        throw new LanGenericException(interface_card_name + "::" + interface_no + "::" + final_portion, "HiSLIP parameter is invalid.");
                    }
                }

                // Socket mode is chosen only when the final portion is exactly "SOCKET", with
                // matching case.
                deviceIO = new LanSiclWrapper(sicl_address, final_portion.Equals("SOCKET"));
                bus.LanTcpip.LanInterface = new GpibInterface(interface_card_name);
            }
            else
            {
                String sicl_name = bus.Gpib.GpibInterface.RetrieveSiclName();
                String sicl_address = bus.Gpib.GpibInterface.RetriveSiclAddress(interface_card_name, interface_no, final_portion);
                String interface_name = bus.Gpib.GpibInterface.InterfaceCardName(interface_card_name);
                // An odd address is rejected on such an interface: "17" gives 17 & 1 = 1 and
                // throws, while "18" passes.
                if (interface_name.Contains("357") && ((int.Parse(interface_no) & 1) != 0))
                {
                    throw new InvalidUsbGpibAddressException();
                }

                deviceIO = new GpibSiclWrapper((sicl_name == null ? interface_card_name : sicl_name), int.Parse(interface_no), sicl_address);
                bus.Gpib.GpibInterface = new GpibInterface(interface_card_name);
                // A non-numeric interface number makes int.Parse throw before this point, at the
                // wrapper creation.
                bus.Gpib.AgilentB1500Address = int.Parse(interface_no);
            }

            new SpaVisaResourceNameWriter().Write(interface_card_name, interface_no, final_portion);
            return deviceIO;
        }

        private static void AssertDeviceValidity(IDeviceIO io)
        {
            // The separator is switched to a comma only while the identification reply is read,
            // and the finally block restores it even when the write, read or parse throws.
            String separatorBackup = io.ListSeparator;
            IdnQR idn;
            try
            {
                io.Write(new IdnQ().ToCommandString());
                io.ListSeparator = ','.ToString();
                idn = IdnQR.Parse(io.ReadListAsStringArray());
            }
            finally
            {
                io.ListSeparator = separatorBackup;
            }

            MainFrameModelName name = new MainFrameModelName(idn.Model);
            // A model that fails validation throws with the reported name, the device address and
            // the accepted names, before anything is recorded.
            if (!name.Validate())
                throw new InvalidB1500IdnException(name.ToString(), io.Address, name.ValidModelNameString);

            MainFrameProcWriter.Write(name.ToString(), idn.Revision);
        }
    }
}
