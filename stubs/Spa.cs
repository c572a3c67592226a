// Plain stand-ins of the shared instrument-model layer (Generic, Spa, and the AgB220xA switching
// matrix): setup contexts, function markers, resource descriptors and the matrix configuration that
// keeps the resource set the configuration hands it. The base classes at the end are what the four
// model families' stand-ins share.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Functions;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Logging;
using Agilent.B1500.Logging.ServiceInterface;
using Agilent.B1500.Nls;

namespace Agilent.B1500.Instrumentation.Models.Generic.Intrinsics
{
    public enum Switch { Off, On }

    public class StatusByte
    {
        private readonly int statusByte;

        public StatusByte(int statusByte)
        {
            this.statusByte = statusByte;
        }

        /// <summary>Bit 4 (16): the unit is ready for a command.</summary>
        public bool SetReady
        {
            get { return (statusByte & 16) != 0; }
        }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface
{
    public interface IResourceDescriptorSet
    {
        int Count { get; }
        ResourceDescriptor[] ToArray();
    }

    /// <summary>One pluggable resource of a unit: its kind (SMU, CMU, SPGU, GNDU), module model and slot.</summary>
    public class ResourceDescriptor
    {
        public ResourceDescriptor(string kind, string model, int slot)
        {
            Kind = kind;
            Model = model;
            Slot = slot;
        }

        public string Kind { get; private set; }
        public string Model { get; private set; }
        public int Slot { get; private set; }

        public override string ToString()
        {
            return Kind + " " + Model + " (slot " + Slot.ToString(CultureInfo.InvariantCulture) + ")";
        }
    }

    public class ResourceDescriptorSet : IResourceDescriptorSet
    {
        private readonly ResourceDescriptor[] descriptors;

        public ResourceDescriptorSet() : this(new ResourceDescriptor[0]) { }

        public ResourceDescriptorSet(ResourceDescriptor[] descriptors)
        {
            this.descriptors = (ResourceDescriptor[])descriptors.Clone();
        }

        public int Count
        {
            get { return descriptors.Length; }
        }

        public ResourceDescriptor[] ToArray()
        {
            return (ResourceDescriptor[])descriptors.Clone();
        }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives
{
    public static class GlobalContext
    {
        public static ISetupContext Current { get; private set; }

        public static ISetupContext PresetGlobal(ISetupContext context)
        {
            return Current = context;
        }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
    public interface ISetupContext
    {
        ISpaControlUnitIO Cuio { get; }
        void BuildProc();
    }

    public interface ISpaControlUnitIO
    {
        void AssertOnline();
    }

    public class SetupException : NlsException
    {
        public SetupException() : base(KeyOf(typeof(SetupException))) { }
    }

    public class OfflineOperationException : NlsException
    {
        public OfflineOperationException() : base(KeyOf(typeof(OfflineOperationException))) { }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    public interface ICalibration { }
    public interface IPortControl { }
    public interface ISmuZeroCancel { }
    public interface IStandbyChannelControl { }
    public interface IThermometerControl { }
    public interface IExternalResourceControl { }
    public interface IExternalResourceControlCollection : IEnumerable { }

    public class ExternalResourceControlCollection<T> : IExternalResourceControlCollection, IEnumerable<T>
    {
        private readonly T[] controls;

        public ExternalResourceControlCollection(T[] controls)
        {
            this.controls = (T[])controls.Clone();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)controls).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return controls.GetEnumerator();
        }
    }

    /// <summary>No external resource controls.</summary>
    public class NullExternalResourceControl : ExternalResourceControlCollection<IExternalResourceControl>
    {
        public NullExternalResourceControl() : base(new IExternalResourceControl[0]) { }
    }

    public class NullThermometerControl : IThermometerControl { }

    public class SelectorSwitching : ServiceInterface.ISelectorSwitching { }
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    public interface ICalibration { }
    public interface ISmuZeroCancel { }
    public interface IStandbyChannelControl { }
    public interface ISelectorSwitching { }
}

namespace Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives
{
    public class ConfigDirectory
    {
        public ConfigDirectory(string commonDirectory, string userDirectory)
        {
            CommonDirectory = commonDirectory;
            UserDirectory = userDirectory;
        }

        public string CommonDirectory { get; private set; }
        public string UserDirectory { get; private set; }
    }

    public class MatrixSetupContext : IMatrixSetupContext
    {
        public MatrixSetupContext(MatrixConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IMatrixConfiguration Configuration { get; private set; }
    }
}

namespace Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface
{
    public interface IMatrixConfiguration
    {
        IResourceDescriptorSet Resources { get; }
    }

    public interface IMatrixSetupContext
    {
        IMatrixConfiguration Configuration { get; }
    }
}

namespace Agilent.B1500.Instrumentation.Models.AgB220xA.Functions
{
    using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;

    /// <summary>The switching matrix: it asks the configuration for the resources it can route.</summary>
    public class MatrixConfiguration : IMatrixConfiguration
    {
        private Func<IResourceDescriptorSet> query;

        public IResourceDescriptorSet Resources { get; private set; }

        public void SetQueryResourceSet(Func<IResourceDescriptorSet> query)
        {
            this.query = query;
        }

        public void Configure(IBusConfiguration bus, ConfigDirectory directory)
        {
            Mockup(directory);
        }

        public void Mockup(ConfigDirectory directory)
        {
            Resources = query == null ? new ResourceDescriptorSet() : query();
        }
    }

    public static class MatrixConfigurationManager
    {
        private static readonly MatrixConfiguration configuration = new MatrixConfiguration();

        public static MatrixConfiguration Configuration
        {
            get { return configuration; }
        }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives
{
    /// <summary>Shared by the families' ControlUnitIO: an online unit; reads its line frequency (LFR?).</summary>
    public abstract class SpaControlUnitIO : ISpaControlUnitIO
    {
        protected SpaControlUnitIO(IDeviceIO io)
        {
            IO = io;
            LineFrequencyHz = (int)QueryNumber("LFR?");
        }

        public IDeviceIO IO { get; private set; }

        protected int LineFrequencyHz { get; private set; }

        public void AssertOnline() { }

        public void Close() { }

        public double QueryNumber(string command)
        {
            return double.Parse(QueryList(command, ",")[0], CultureInfo.InvariantCulture);
        }

        public string[] QueryList(string command, string separator)
        {
            string previous = IO.ListSeparator;
            IO.Write(command);
            IO.ListSeparator = separator;
            try
            {
                return IO.ReadListAsStringArray();
            }
            finally
            {
                IO.ListSeparator = previous;
            }
        }
    }

    /// <summary>Shared by the families' NullControlUnitIO: an offline unit.</summary>
    public abstract class SpaNullControlUnitIO : ISpaControlUnitIO
    {
        public void AssertOnline()
        {
            throw new OfflineOperationException();
        }

        public void Close() { }
    }

    /// <summary>Shared by the families' Setup: each family's global setup context, kept apart per context type.</summary>
    public abstract class SpaSetup<TContext>
    {
        public static TContext GlobalContext { get; private set; }

        public static TContext PresetGlobal(TContext context)
        {
            return GlobalContext = context;
        }
    }

    /// <summary>Shared by the families' SetupContext: the unit, its control unit and the matrix.</summary>
    public abstract class SpaSetupContext<TUnit> : ISetupContext
    {
        protected SpaSetupContext(TUnit unit, ISpaControlUnitIO cuio, IMatrixSetupContext matrix)
        {
            Unit = unit;
            Cuio = cuio;
            Matrix = matrix;
        }

        public TUnit Unit { get; private set; }
        public ISpaControlUnitIO Cuio { get; private set; }
        public IMatrixSetupContext Matrix { get; private set; }

        public void BuildProc() { }
    }

    /// <summary>
    /// Shared by the families' unit layouts: the main frame model and one "model,revision" entry a
    /// slot ("0,0" for an empty slot), as UNT? reports them.
    /// </summary>
    public abstract class SpaUnitConfiguration
    {
        protected SpaUnitConfiguration()
        {
            Model = string.Empty;
            Slots = new string[0];
        }

        public string Model { get; set; }
        public string[] Slots { get; set; }
        public bool UseNullSmus { get; set; }

        /// <summary>The module model of each slot, empty for an empty slot.</summary>
        protected IEnumerable<string> SlotModels
        {
            get { return Slots.Select(s => s.Split(',')[0].Trim()).Select(m => m == "0" ? string.Empty : m); }
        }

        public object Clone()
        {
            var clone = (SpaUnitConfiguration)MemberwiseClone();
            clone.Slots = (string[])Slots.Clone();
            return clone;
        }

        /// <summary>Reads the slots (UNT?) of an online unit, and its model (*IDN? field 1) when asked.</summary>
        protected void ReadUnit(ISpaControlUnitIO cuio, bool withModel)
        {
            var online = cuio as SpaControlUnitIO;
            if (online == null) return;
            if (withModel) Model = online.QueryList("*IDN?", ",")[1].Trim();
            Slots = online.QueryList("UNT?", ";").Select(s => s.Trim()).ToArray();
        }

        /// <summary>A built-in layout: the main frame model and one module a slot.</summary>
        protected static T MockUp<T>(string model, params string[] modules) where T : SpaUnitConfiguration, new()
        {
            return new T { Model = model, Slots = modules.Select(m => m + ",0").ToArray() };
        }

        /// <summary>A copy of these slots under another main frame model.</summary>
        protected SpaUnitConfiguration Rehome(string model)
        {
            var clone = (SpaUnitConfiguration)Clone();
            clone.Model = model;
            return clone;
        }

        /// <summary>Descriptors of the slots whose module model matches; one "GNDU" descriptor for kind GNDU.</summary>
        public ResourceDescriptor[] Descriptors(string kind, Func<string, bool> match)
        {
            if (kind == "GNDU") return new[] { new ResourceDescriptor(kind, kind, 0) };
            return SlotModels.Select((model, slot) => new ResourceDescriptor(kind, model, slot + 1))
                .Where(d => d.Model.Length > 0 && match(d.Model)).ToArray();
        }
    }

    /// <summary>Shared by the preset managers of the families.</summary>
    public static class Subordinates
    {
        /// <summary>The managers' stand-in job: one log line "Namespace.Manager.operation".</summary>
        public static void Log(Type manager, string operation)
        {
            ILogWriter writer = new LoggingServiceProvider().CreateLogWriter();
            try
            {
                writer.Write(new LogRecord(manager.FullName + "." + operation));
            }
            finally
            {
                writer.Close();
            }
        }

        public static void AssertOnline(ISetupContext context)
        {
            if (context == null) throw new OfflineOperationException();
            context.Cuio.AssertOnline();
        }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

    /// <summary>Shared by the families' functions: each holds its setup context.</summary>
    public abstract class SpaFunction : IDisposable
    {
        protected SpaFunction(ISetupContext context)
        {
            Context = context;
        }

        public ISetupContext Context { get; private set; }

        public void Dispose() { }

        /// <summary>Writes a command to the unit when it is online; offline there is nothing to do.</summary>
        protected void WriteOnline(string command)
        {
            var online = Context == null ? null : Context.Cuio as SpaControlUnitIO;
            if (online != null) online.IO.Write(command);
        }

        protected void AssertOnline()
        {
            Subordinates.AssertOnline(Context);
        }
    }

    /// <summary>Shared by the families' Calibration and UnitDiagnosis: the zero-cancel function associated with them.</summary>
    public abstract class SpaZeroCancelUser<TZeroCancel> : SpaFunction
    {
        protected SpaZeroCancelUser(ISetupContext context) : base(context) { }

        public TZeroCancel SmuZeroCancel { get; private set; }

        public void Associate(TZeroCancel zero)
        {
            SmuZeroCancel = zero;
        }
    }

    /// <summary>Shared by the families' PortControl: Idle() writes CL to an online unit.</summary>
    public abstract class SpaPortControl : SpaFunction, IPortControl
    {
        protected SpaPortControl(ISetupContext context) : base(context) { }

        public void Idle()
        {
            WriteOnline("CL");
            OnIdled();
        }

        protected virtual void OnIdled() { }
    }

    /// <summary>Shared by the families' StandbyChannelControl: the calibration it is given.</summary>
    public abstract class SpaStandbyChannelControl<TCalibration> : IStandbyChannelControl, ServiceInterface.IStandbyChannelControl
    {
        public TCalibration Calibration { get; private set; }

        public void SetCalibration(TCalibration calibration)
        {
            Calibration = calibration;
        }
    }

    /// <summary>Shared by the families' MainFrameDiagnosis: the control unit it diagnoses.</summary>
    public abstract class SpaMainFrameDiagnosis<TCuio> : IDisposable
    {
        protected SpaMainFrameDiagnosis(TCuio cuio)
        {
            Cuio = cuio;
        }

        public TCuio Cuio { get; private set; }

        public void Dispose() { }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Intrinsics
{
    /// <summary>Shared by the families' MainFrameModelName: the trimmed upper-case name and the family's models.</summary>
    public abstract class SpaModelName
    {
        private readonly string name;
        private readonly string[] validNames;

        protected SpaModelName(string model, params string[] validNames)
        {
            name = (model ?? string.Empty).Trim().ToUpperInvariant();
            this.validNames = validNames;
        }

        public string ValidModelNameString
        {
            get { return string.Join(", ", validNames); }
        }

        public bool Validate()
        {
            return validNames.Contains(name);
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>Shared by the families' MainFrameFwRevision: compared part by part, each field by field.</summary>
    public abstract class SpaFwRevision
    {
        private readonly string text;
        private readonly string[] parts;

        protected SpaFwRevision(string text, params string[] parts)
        {
            this.text = text;
            this.parts = parts;
        }

        public int CompareTo(SpaFwRevision other)
        {
            for (int i = 0; i < parts.Length; ++i)
            {
                int result = CompareFields(parts[i].Split('.'), other.parts[i].Split('.'));
                if (result != 0) return result;
            }
            return 0;
        }

        public override string ToString()
        {
            return text;
        }

        private static int CompareFields(string[] left, string[] right)
        {
            for (int i = 0; i < Math.Min(left.Length, right.Length); ++i)
            {
                int l, r;
                int result = int.TryParse(left[i], out l) && int.TryParse(right[i], out r)
                    ? l.CompareTo(r)
                    : string.CompareOrdinal(left[i].Trim(), right[i].Trim());
                if (result != 0) return result;
            }
            return left.Length.CompareTo(right.Length);
        }
    }

    /// <summary>Shared by the families' IdnQ: the identity query.</summary>
    public abstract class SpaIdnQuery
    {
        public string ToCommandString()
        {
            return "*IDN?";
        }
    }

    /// <summary>Shared by the families' IdnQR: the fields of an *IDN? reply (maker, model, serial, firmware).</summary>
    public abstract class SpaIdn
    {
        protected SpaIdn(string[] response)
        {
            if (response.Length < 4) throw new FormatException("An *IDN? reply has four fields: " + string.Join(",", response));
            Model = response[1].Trim();
            Firmware = response[3].Trim();
        }

        public string Model { get; private set; }

        protected string Firmware { get; private set; }
    }
}
