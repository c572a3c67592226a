// Bus layer. BusConfiguration, GpibInterface and TreatSiclAddress are small replacements; the SICL
// wrappers are a device stand-in: there is no GPIB, USB or LAN instrument here, so they talk to the
// simulated instruments described in the file named by B1500_SIMULATED_INSTRUMENTS (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Bus
{
    public class BusConfiguration : IBusConfiguration
    {
        public BusConfiguration()
        {
            Gpib = new GpibBusConfiguration();
            Usb488 = new Usb488BusConfiguration();
            LanTcpip = new LanTcpipBusConfiguration();
        }

        public GpibBusConfiguration Gpib { get; set; }
        public Usb488BusConfiguration Usb488 { get; set; }
        public LanTcpipBusConfiguration LanTcpip { get; set; }
    }

    public class GpibBusConfiguration
    {
        public GpibBusConfiguration()
        {
            GpibInterface = new GpibInterface("GPIB0");
            AgilentB1500Address = 17;
        }

        public GpibInterface GpibInterface { get; set; }
        public int AgilentB1500Address { get; set; }
    }

    public class Usb488BusConfiguration
    {
        public Usb488BusConfiguration()
        {
            AgilentB1500 = new Usb488Device();
            Usb488Interface = new GpibInterface("USB0");
        }

        public Usb488Device AgilentB1500 { get; set; }
        public GpibInterface Usb488Interface { get; set; }
    }

    public class LanTcpipBusConfiguration
    {
        public LanTcpipBusConfiguration()
        {
            LanInterface = new GpibInterface("TCPIP0");
        }

        public GpibInterface LanInterface { get; set; }
    }

    /// <summary>An I/O interface by name. Here no SICL alias table exists: none is configured.</summary>
    public class GpibInterface
    {
        public GpibInterface() : this(string.Empty) { }

        public GpibInterface(string interfaceName)
        {
            Name = interfaceName;
        }

        public string Name { get; set; }

        public string RetrieveSiclName()
        {
            return null;
        }

        public string RetriveSiclAddress(string interfaceName, string address, string sessionType)
        {
            return string.Empty;
        }

        public string InterfaceCardName()
        {
            return InterfaceCardName(Name);
        }

        public string InterfaceCardName(string interfaceName)
        {
            return SimulatedInstruments.Load().CardOf(interfaceName);
        }
    }

    public class Usb488Device
    {
        private IDeviceIO deviceIO;

        public Usb488Device()
        {
            SiclAddress = string.Empty;
        }

        public string SiclAddress { get; set; }

        [XmlIgnore]
        public IDeviceIO DeviceIO
        {
            get
            {
                if (deviceIO == null || deviceIO.Address != SiclAddress) deviceIO = new Usb488SiclWrapper(SiclAddress);
                return deviceIO;
            }
        }
    }

    public interface IDeviceIO
    {
        string ListSeparator { get; set; }
        string Address { get; }
        int Timeout { get; set; }
        void Write(string command);
        string[] ReadListAsStringArray();
        void Clear();
        int ReadStatusByte();
    }

    /// <summary>
    /// I/O with the simulated instrument at an address: a command it has a reply for queues that
    /// reply; reading with nothing queued, or any I/O with no instrument there, fails as a bus
    /// time-out does.
    /// </summary>
    public abstract class SimulatedDeviceIO : IDeviceIO
    {
        private string reply;

        protected SimulatedDeviceIO(string address)
        {
            Address = address;
            ListSeparator = ",";
            Timeout = 10000;
        }

        public string ListSeparator { get; set; }
        public string Address { get; private set; }
        public int Timeout { get; set; }

        public void Write(string command)
        {
            Instrument().TryGetValue(command.Trim(), out reply);
        }

        public string[] ReadListAsStringArray()
        {
            Instrument();
            if (reply == null) throw Failure("No response before the time-out.");
            string[] list = reply.Split(new[] { ListSeparator }, StringSplitOptions.None);
            reply = null;
            return list;
        }

        public void Clear()
        {
            Instrument();
            reply = null;
        }

        public int ReadStatusByte()
        {
            string value;
            // With no STB entry this gives 0 and no instrument is polled; a real GPIB or USB488
            // serial poll returns the status byte the device reports.
            return Instrument().TryGetValue("STB", out value) ? int.Parse(value, CultureInfo.InvariantCulture) : 0;
        }

        protected abstract GenericException Failure(string message);

        private IDictionary<string, string> Instrument()
        {
            IDictionary<string, string> instrument = SimulatedInstruments.Load().At(Address);
            if (instrument == null) throw Failure("No instrument answers.");
            return instrument;
        }
    }

    public class GpibSiclWrapper : SimulatedDeviceIO
    {
        public GpibSiclWrapper(string interfaceName, int address, string siclAddress)
            : base(string.IsNullOrEmpty(siclAddress) ? interfaceName + "," + address.ToString(CultureInfo.InvariantCulture) : siclAddress) { }

        protected override GenericException Failure(string message)
        {
            return new GpibGenericException(Address, message);
        }
    }

    public class Usb488SiclWrapper : SimulatedDeviceIO
    {
        public Usb488SiclWrapper(string siclAddress) : base(siclAddress) { }

        protected override GenericException Failure(string message)
        {
            return new Usb488GenericException(Address, message);
        }
    }

    public class LanSiclWrapper : SimulatedDeviceIO
    {
        public LanSiclWrapper(string siclAddress, bool socket) : base(siclAddress)
        {
            Socket = socket;
        }

        public bool Socket { get; private set; }

        protected override GenericException Failure(string message)
        {
            return new LanGenericException(Address, message);
        }
    }

    /// <summary>The simulated instruments file, read anew on each use (format in the README).</summary>
    internal class SimulatedInstruments
    {
        private readonly Dictionary<string, string> cards = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Dictionary<string, string>> instruments = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public static SimulatedInstruments Load()
        {
            var result = new SimulatedInstruments();
            string file = Environment.GetEnvironmentVariable("B1500_SIMULATED_INSTRUMENTS");
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return result;

            Dictionary<string, string> current = null;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    result.instruments[line.Substring(1, line.Length - 2).Trim()] = current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }
                else if (line.StartsWith("card ", StringComparison.OrdinalIgnoreCase))
                {
                    string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length >= 3) result.cards[words[1]] = words[2];
                }
                else if (current != null && line.Contains("="))
                {
                    int equals = line.IndexOf('=');
                    current[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            return result;
        }

        public string CardOf(string interfaceName)
        {
            string card;
            return interfaceName != null && cards.TryGetValue(interfaceName, out card) ? card : string.Empty;
        }

        public IDictionary<string, string> At(string address)
        {
            Dictionary<string, string> instrument;
            return address != null && instruments.TryGetValue(address, out instrument) ? instrument : null;
        }
    }

    /// <summary>Turns the parts of a VISA path into SICL addresses.</summary>
    public class TreatSiclAddress
    {
        private static readonly string[] Separator = { "::" };

        /// <summary>"2391::35608::MY1" gives "0x0957::0x8B18::MY1"; hex ids are kept.</summary>
        public string usbSerialDec2Hex(string serial)
        {
            return ConvertIds(serial, id => id.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? id
                : "0x" + int.Parse(id, CultureInfo.InvariantCulture).ToString("X4", CultureInfo.InvariantCulture));
        }

        /// <summary>"name[vendor::product::serial::n]" with decimal vendor and product ids.</summary>
        public void CreateUsbSiclAddress(string siclName, string interfaceNo, out string siclAddress)
        {
            siclAddress = siclName + "[" + ConvertIds(interfaceNo, id => id.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(id.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)
                : id) + "]";
        }

        /// <summary>
        /// "name[host]:device", device inst0 when only a host is given. Returns -1 for a HiSLIP port
        /// that is not 1 to 65535, -2 for a HiSLIP device that is not "hislip" and digits, else 0.
        /// </summary>
        public int CreateLanSiclAddress(string siclName, string interfaceNo, string finalPortion, out string siclAddress)
        {
            string[] parts = interfaceNo.Split(Separator, StringSplitOptions.None);
            string device = parts.Length > 1 ? parts[1] : "inst0";
            siclAddress = string.Empty;

            if (device.StartsWith("hislip", StringComparison.OrdinalIgnoreCase))
            {
                string[] hislip = device.Split(',');
                int port;
                if (hislip.Length > 1 && !(int.TryParse(hislip[1], NumberStyles.None, CultureInfo.InvariantCulture, out port) && port >= 1 && port <= 65535))
                    return -1;
                string number = hislip[0].Substring("hislip".Length);
                if (number.Length == 0 || !number.All(char.IsDigit))
                    return -2;
            }
            siclAddress = siclName + "[" + parts[0] + "]:" + device;
            return 0;
        }

        private static string ConvertIds(string path, Func<string, string> convert)
        {
            string[] parts = path.Split(Separator, StringSplitOptions.None);
            for (int i = 0; i < parts.Length && i < 2; ++i) parts[i] = convert(parts[i]);
            return string.Join("::", parts);
        }
    }
}

namespace Agilent.B1500.Instrumentation.Bus.ServiceInterface
{
    using Agilent.B1500.Nls;

    public interface IBusConfiguration { }

    /// <summary>A bus failure, such as a time-out, at an address; the configurator retries these.</summary>
    public class GenericException : NlsException
    {
        protected GenericException(string address, string message) : base(KeyOf(typeof(GenericException)), address, message) { }
    }

    public class GpibGenericException : GenericException
    {
        public GpibGenericException(string address, string message) : base(address, message) { }
    }

    public class Usb488GenericException : GenericException
    {
        public Usb488GenericException(string address, string message) : base(address, message) { }
    }

    public class LanGenericException : GenericException
    {
        public LanGenericException(string address, string message) : base(address, message) { }
    }
}
