// Plain stand-in for the E5260A/E5262A/E5263A/E5270B driver layer: identity, the control unit over
// the simulated bus, the unit layout (UNT?), the setup context, the functions that hold it, and the
// ASU preset, selector and standby managers, which log their calls.
using System;
using System.Linq;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Models.AgE5270B.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgE5270B.Intrinsics.XxLfq;
using Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives;
using Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgE5270B.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using SpaF = Agilent.B1500.Instrumentation.Models.Spa.Functions;
using SpaSI = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgE5270B.Intrinsics
{
    public class IdnQ : SpaIdnQuery { }

    public class IdnQR : SpaIdn
    {
        private IdnQR(string[] response) : base(response) { }

        public static IdnQR Parse(string[] response)
        {
            return new IdnQR(response);
        }

        public string Rom
        {
            get { return Firmware; }
        }
    }

    public class MainFrameModelName : SpaModelName
    {
        public MainFrameModelName(string model) : base(model, "E5260A", "E5262A", "E5263A", "E5270B") { }
    }

    public class MainFrameFwRevision : SpaFwRevision
    {
        public MainFrameFwRevision(string revision) : base(revision, revision) { }
    }
}

namespace Agilent.B1500.Instrumentation.Models.AgE5270B.Intrinsics.XxLfq
{
    public enum Frequencies { Hz50 = 50, Hz60 = 60 }
}

namespace Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives
{
    public interface IControlUnitIO
    {
        void Close();
    }

    public class ControlUnitIO : SpaControlUnitIO, IControlUnitIO
    {
        public enum ResponseWaiting { ByStatusByte }

        public ControlUnitIO(IDeviceIO io, ResponseWaiting waiting, MainFrameFwRevision revision) : base(io) { }

        public Frequencies LineFrequency
        {
            get { return (Frequencies)LineFrequencyHz; }
        }
    }

    public class NullControlUnitIO : SpaNullControlUnitIO, IControlUnitIO
    {
        public Frequencies LineFrequency { get; set; }
    }

    /// <summary>The unit layout: every module is an SMU, and there is one GNDU.</summary>
    public class UnitConfiguration : SpaUnitConfiguration, IMainFrame, IAccessory
    {
        public UnitConfiguration() { }

        public UnitConfiguration(IControlUnitIO cuio)
        {
            ReadUnit((ISpaControlUnitIO)cuio, true);
        }

        public IMainFrame MainFrame
        {
            get { return this; }
        }

        public IAccessory Accessory
        {
            get { return this; }
        }

        public ResourceMap MasklessMap
        {
            get { return new ResourceMap(this); }
        }

        public UnitConfiguration Remodel(UnitConfiguration loaded)
        {
            return (UnitConfiguration)loaded.Rehome(Model);
        }

        public static UnitConfiguration MockUpE5260A(IControlUnitIO cuio, string model)
        {
            return MockUp<UnitConfiguration>(model, "E5290A", "E5291A", "E5291A");
        }

        public static UnitConfiguration MockUpE5262A(IControlUnitIO cuio, string model)
        {
            return MockUp<UnitConfiguration>(model, "E5291A", "E5291A");
        }

        public static UnitConfiguration MockUpE5263A(IControlUnitIO cuio, string model)
        {
            return MockUp<UnitConfiguration>(model, "E5290A", "E5291A");
        }

        public static UnitConfiguration MockUpE5270B(IControlUnitIO cuio, string model)
        {
            return MockUp<UnitConfiguration>(model, "E5287A", "E5281B", "E5281B", "E5280B");
        }
    }

    public class ResourceMap
    {
        private readonly UnitConfiguration unit;

        public ResourceMap(UnitConfiguration unit)
        {
            this.unit = unit;
        }

        public SmuDescriptorSet GetSmuDescriptors()
        {
            return new SmuDescriptorSet(unit.Descriptors("SMU", m => true));
        }

        public SmuDescriptorSet GetGnduDescriptors()
        {
            return new SmuDescriptorSet(unit.Descriptors("GNDU", m => true));
        }
    }

    public class SetupContext : SpaSetupContext<UnitConfiguration>
    {
        public SetupContext(UnitConfiguration unit, IControlUnitIO cuio, IMatrixSetupContext matrix)
            : base(unit, (ISpaControlUnitIO)cuio, matrix) { }
    }

    public class Setup : SpaSetup<SetupContext> { }
}

namespace Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface
{
    public interface IMainFrame
    {
        string Model { get; }
    }

    public interface IAccessory { }

    public class SmuDescriptorSet : ResourceDescriptorSet
    {
        public SmuDescriptorSet(ResourceDescriptor[] descriptors) : base(descriptors) { }
    }
}

namespace Agilent.B1500.Instrumentation.Models.AgE5270B.Functions.ServiceInterface
{
    public interface IUnitDiagnosis { }
    public interface IMainFrameDiagnosis { }
    public interface IAsuMounting { }
}

namespace Agilent.B1500.Instrumentation.Models.AgE5270B.Functions
{
    public class MainFrameDiagnosis : SpaF.SpaMainFrameDiagnosis<IControlUnitIO>, IMainFrameDiagnosis
    {
        public MainFrameDiagnosis(IControlUnitIO cuio) : base(cuio) { }
    }

    public class UnitDiagnosis : SpaF.SpaZeroCancelUser<SmuZeroCancel>, IUnitDiagnosis
    {
        public UnitDiagnosis(SetupContext context) : base(context) { }

        public void QueryLastResults()
        {
            AssertOnline();
        }
    }

    public class Calibration : SpaF.SpaZeroCancelUser<SmuZeroCancel>, SpaF.ICalibration, SpaSI.ICalibration
    {
        public Calibration(SetupContext context) : base(context) { }
    }

    public class SmuZeroCancel : SpaF.SpaFunction, SpaF.ISmuZeroCancel, SpaSI.ISmuZeroCancel
    {
        public SmuZeroCancel(SetupContext context) : base(context) { }
    }

    public class PortControl : SpaF.SpaPortControl
    {
        public PortControl(SetupContext context) : base(context) { }
    }

    public class StandbyChannelControl : SpaF.SpaStandbyChannelControl<Calibration> { }

    public class AsuMounting : IAsuMounting { }

    public static class StandbyChannelManager
    {
        private static readonly StandbyChannelControl control = new StandbyChannelControl();

        public static StandbyChannelControl Control { get { return control; } }
        public static void Terminate() { Subordinates.Log(typeof(StandbyChannelManager), "Terminate"); }
        public static void Reset() { Subordinates.Log(typeof(StandbyChannelManager), "Reset"); }
        public static void Sync() { Subordinates.Log(typeof(StandbyChannelManager), "Sync"); }
    }

    public static class SelectorPresetManager
    {
        private static readonly SpaF.SelectorSwitching selectorSwitching = new SpaF.SelectorSwitching();

        public static SpaF.SelectorSwitching SelectorSwitching { get { return selectorSwitching; } }
    }

    public static class AsuPresetManager
    {
        private static readonly AsuMounting asuMounting = new AsuMounting();

        public static AsuMounting AsuMounting { get { return asuMounting; } }
        public static void RestoreAsuPreset() { Subordinates.AssertOnline(Setup.GlobalContext); }
        public static void Terminate() { Subordinates.Log(typeof(AsuPresetManager), "Terminate"); }
        public static void Reset() { Subordinates.Log(typeof(AsuPresetManager), "Reset"); }
        public static void Sync() { Subordinates.Log(typeof(AsuPresetManager), "Sync"); }
    }
}
