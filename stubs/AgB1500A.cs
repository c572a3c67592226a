// Plain stand-in for the B1500A family driver layer (B1500A, B1505A, B1506A, B1507A): identity and
// firmware checks, the control unit over the simulated bus, the unit layout (UNT?), the setup
// context, the functions that hold it, and the accessory preset managers, which log their calls.
using System;
using System.Linq;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.XxLfq;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using SpaF = Agilent.B1500.Instrumentation.Models.Spa.Functions;
using SpaSI = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics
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
        public MainFrameModelName(string model)
            : base(model, "B1500A", "B1505A", "B1506A", "B1506A-HC", "B1506A-UHC", "B1507A", "B1500X", "B1505X", "B1506X", "B1507X") { }
    }

    public class MainFrameFwRevision : SpaFwRevision
    {
        public MainFrameFwRevision(string revision) : base(revision, revision) { }
    }

    public class FlexSrv
    {
        private readonly Generic.Intrinsics.Switch state;

        public FlexSrv(Generic.Intrinsics.Switch state)
        {
            this.state = state;
        }

        public string ToCommandString()
        {
            return "FLEX " + (state == Generic.Intrinsics.Switch.On ? "1" : "0");
        }
    }
}

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.XxLfq
{
    public enum Frequencies { Freq50 = 50, Freq60 = 60 }
}

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
    public interface IControlUnitIO
    {
        void Close();
    }

    /// <summary>An online unit: reads its line frequency (LFR?) and interlock threshold (ILK?, NaN when unanswered).</summary>
    public class ControlUnitIO : SpaControlUnitIO, IControlUnitIO
    {
        public enum ResponseWaiting { BySRQ, ByEventService }

        public ControlUnitIO(IDeviceIO io) : base(io)
        {
            try
            {
                InterlockVth = QueryNumber("ILK?");
            }
            catch (Bus.ServiceInterface.GenericException)
            {
                InterlockVth = double.NaN;
            }
        }

        public ControlUnitIO(IDeviceIO io, ResponseWaiting waiting, MainFrameFwRevision revision) : this(io) { }

        public ControlUnitIO(IDeviceIO io, ResponseWaiting waiting, MainFrameFwRevision revision, bool waitSrqOnSampling) : this(io) { }

        public Frequencies LineFrequency
        {
            get { return (Frequencies)LineFrequencyHz; }
        }

        public double InterlockVth { get; private set; }
    }

    public class NullControlUnitIO : SpaNullControlUnitIO, IControlUnitIO
    {
        public Frequencies LineFrequency { get; set; }
    }

    /// <summary>The unit layout: SMUs B151x, CMU B1520A, SPGU B1525A, one GNDU.</summary>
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

        public static UnitConfiguration MockUpB1500A(IControlUnitIO cuio, string model)
        {
            return MockUp<UnitConfiguration>(model, "B1511B", "B1511B", "B1517A", "B1520A", "B1525A");
        }

        public static UnitConfiguration MockUpB1505A(IControlUnitIO cuio, string model)
        {
            return MockUp<UnitConfiguration>(model, "B1510A", "B1512A", "B1513B", "B1511B");
        }

        public static UnitConfiguration MockUpB1506A(IControlUnitIO cuio, string model)
        {
            return MockUp<UnitConfiguration>(model, "B1512A", "B1513C", "B1514A", "B1520A");
        }

        public static UnitConfiguration MockUpB1507A(IControlUnitIO cuio, string model)
        {
            return MockUp<UnitConfiguration>(model, "B1513C", "B1514A", "B1514A");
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
            return new SmuDescriptorSet(unit.Descriptors("SMU", m => m.StartsWith("B151")));
        }

        public CmuDescriptorSet GetCmuDescriptors()
        {
            return new CmuDescriptorSet(unit.Descriptors("CMU", m => m == "B1520A"));
        }

        public SpguDescriptorSet GetSpguDescriptors()
        {
            return new SpguDescriptorSet(unit.Descriptors("SPGU", m => m == "B1525A"));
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

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface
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

    public class CmuDescriptorSet : ResourceDescriptorSet
    {
        public CmuDescriptorSet(ResourceDescriptor[] descriptors) : base(descriptors) { }
    }

    public class SpguDescriptorSet : ResourceDescriptorSet
    {
        public SpguDescriptorSet(ResourceDescriptor[] descriptors) : base(descriptors) { }
    }
}

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface
{
    public interface IMainFrameDiagnosis { }
    public interface IUnitDiagnosis { }

    public interface ICmuCalibration
    {
        void Restore();
    }

    public interface IAsuMounting { }
    public interface IAgN1258ASelectorSetControl { }
    public interface IPowerFixtureControl { }
    public interface IHvceControl { }
    public interface IUhveControl { }

    public interface IDeviceCapacitanceSelectorControl : SpaF.IExternalResourceControl
    {
        void SetDefaultPathEnabled(bool enabled);
        void SetDefaultPath(object sender, EventArgs e);
    }

    public interface IGateChargeAdapterControl
    {
        void SetDefaultPath(object sender, EventArgs e);
    }

    public interface IDualSmuConfigurationControl { }
    public interface ISmuOutputSettingLimitsControl { }
}

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Functions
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

    /// <summary>Idle() writes CL to an online unit, then raises the static Idled event.</summary>
    public class PortControl : SpaF.SpaPortControl
    {
        public PortControl(SetupContext context) : base(context) { }

        public static event EventHandler Idled;

        protected override void OnIdled()
        {
            var idled = Idled;
            if (idled != null) idled(this, EventArgs.Empty);
        }
    }

    public class SmuOutputSettingLimitsControl : SpaF.SpaFunction, ISmuOutputSettingLimitsControl
    {
        public SmuOutputSettingLimitsControl(SetupContext context) : base(context) { }
    }

    public class StandbyChannelControl : SpaF.SpaStandbyChannelControl<Calibration> { }

    public class AsuMounting : IAsuMounting { }

    public class AgN1258ASelectorSetControl : IAgN1258ASelectorSetControl, SpaF.IExternalResourceControl { }

    public class PowerFixtureControl : IPowerFixtureControl, SpaF.IExternalResourceControl, SpaF.IThermometerControl { }

    public class HvceControl : IHvceControl, SpaF.IExternalResourceControl { }

    public class UhveControl : IUhveControl, SpaF.IExternalResourceControl { }

    public static class AsuPresetManager
    {
        private static readonly AsuMounting asuMounting = new AsuMounting();

        public static AsuMounting AsuMounting { get { return asuMounting; } }
        public static void RestoreAsuPreset() { Subordinates.AssertOnline(Setup.GlobalContext); }
        public static void Terminate() { Subordinates.Log(typeof(AsuPresetManager), "Terminate"); }
        public static void Reset() { Subordinates.Log(typeof(AsuPresetManager), "Reset"); }
        public static void Sync() { Subordinates.Log(typeof(AsuPresetManager), "Sync"); }
    }

    public static class SelectorPresetManager
    {
        private static readonly SpaF.SelectorSwitching selectorSwitching = new SpaF.SelectorSwitching();

        public static SpaF.SelectorSwitching SelectorSwitching { get { return selectorSwitching; } }
        public static void RestoreSelectorPreset() { Subordinates.AssertOnline(Setup.GlobalContext); }
        public static void Terminate() { Subordinates.Log(typeof(SelectorPresetManager), "Terminate"); }
        public static void Reset() { Subordinates.Log(typeof(SelectorPresetManager), "Reset"); }
        public static void Sync() { Subordinates.Log(typeof(SelectorPresetManager), "Sync"); }
    }

    public static class CmuCalibrationManager
    {
        private static readonly ICmuCalibration cmuCalibration = new CmuCalibrationPreset();

        public static ICmuCalibration CmuCalibration { get { return cmuCalibration; } }
        public static void Terminate() { Subordinates.Log(typeof(CmuCalibrationManager), "Terminate"); }
        public static void Reset() { Subordinates.Log(typeof(CmuCalibrationManager), "Reset"); }
        public static void Sync() { Subordinates.Log(typeof(CmuCalibrationManager), "Sync"); }

        private class CmuCalibrationPreset : ICmuCalibration
        {
            public void Restore() { Subordinates.AssertOnline(Setup.GlobalContext); }
        }
    }

    public static class StandbyChannelManager
    {
        private static readonly StandbyChannelControl control = new StandbyChannelControl();

        public static StandbyChannelControl Control { get { return control; } }
        public static void Terminate() { Subordinates.Log(typeof(StandbyChannelManager), "Terminate"); }
        public static void Reset() { Subordinates.Log(typeof(StandbyChannelManager), "Reset"); }
        public static void Sync() { Subordinates.Log(typeof(StandbyChannelManager), "Sync"); }
    }

    public static class AgN1258ASelectorSetPresetManager
    {
        private static readonly AgN1258ASelectorSetControl control = new AgN1258ASelectorSetControl();

        public static AgN1258ASelectorSetControl Control { get { return control; } }
        public static void RestoreSelectorPreset() { Subordinates.AssertOnline(Setup.GlobalContext); }
        public static void Terminate() { Subordinates.Log(typeof(AgN1258ASelectorSetPresetManager), "Terminate"); }
        public static void Reset() { Subordinates.Log(typeof(AgN1258ASelectorSetPresetManager), "Reset"); }
        public static void Sync() { Subordinates.Log(typeof(AgN1258ASelectorSetPresetManager), "Sync"); }
    }

    public static class PowerFixturePresetManager
    {
        private static readonly PowerFixtureControl control = new PowerFixtureControl();

        public static PowerFixtureControl Control { get { return control; } }
        public static void RestorePreset() { Subordinates.AssertOnline(Setup.GlobalContext); }
        public static void Terminate() { Subordinates.Log(typeof(PowerFixturePresetManager), "Terminate"); }
        public static void Reset() { Subordinates.Log(typeof(PowerFixturePresetManager), "Reset"); }
        public static void Sync() { Subordinates.Log(typeof(PowerFixturePresetManager), "Sync"); }
    }

    public static class HvcePresetManager
    {
        private static readonly HvceControl control = new HvceControl();

        public static HvceControl Control { get { return control; } }
        public static void RestorePreset() { Subordinates.AssertOnline(Setup.GlobalContext); }
        public static void Terminate() { Subordinates.Log(typeof(HvcePresetManager), "Terminate"); }
        public static void Reset() { Subordinates.Log(typeof(HvcePresetManager), "Reset"); }
        public static void Sync() { Subordinates.Log(typeof(HvcePresetManager), "Sync"); }
    }

    public static class UhvePresetManager
    {
        private static readonly UhveControl control = new UhveControl();

        public static UhveControl Control { get { return control; } }
        public static void RestorePreset() { Subordinates.AssertOnline(Setup.GlobalContext); }
        public static void Terminate() { Subordinates.Log(typeof(UhvePresetManager), "Terminate"); }
        public static void Reset() { Subordinates.Log(typeof(UhvePresetManager), "Reset"); }
        public static void Sync() { Subordinates.Log(typeof(UhvePresetManager), "Sync"); }
    }

    public static class DeviceCapacitanceSelectorPresetManager
    {
        private static readonly IDeviceCapacitanceSelectorControl control = new DeviceCapacitanceSelectorControl();

        public static IDeviceCapacitanceSelectorControl Control { get { return control; } }
        public static void RestorePreset() { Subordinates.AssertOnline(Setup.GlobalContext); }
        public static void Terminate() { Subordinates.Log(typeof(DeviceCapacitanceSelectorPresetManager), "Terminate"); }
        public static void Reset() { Subordinates.Log(typeof(DeviceCapacitanceSelectorPresetManager), "Reset"); }
        public static void Sync() { Subordinates.Log(typeof(DeviceCapacitanceSelectorPresetManager), "Sync"); }

        private class DeviceCapacitanceSelectorControl : IDeviceCapacitanceSelectorControl
        {
            public bool DefaultPathEnabled { get; private set; }

            public void SetDefaultPathEnabled(bool enabled) { DefaultPathEnabled = enabled; }
            public void SetDefaultPath(object sender, EventArgs e) { }
        }
    }

    public static class GateChargeAdapterPresetManager
    {
        private static readonly IGateChargeAdapterControl control = new GateChargeAdapterControl();

        public static IGateChargeAdapterControl Control { get { return control; } }
        public static void RestorePreset() { Subordinates.AssertOnline(Setup.GlobalContext); }
        public static void Terminate() { Subordinates.Log(typeof(GateChargeAdapterPresetManager), "Terminate"); }
        public static void Reset() { Subordinates.Log(typeof(GateChargeAdapterPresetManager), "Reset"); }
        public static void Sync() { Subordinates.Log(typeof(GateChargeAdapterPresetManager), "Sync"); }

        private class GateChargeAdapterControl : IGateChargeAdapterControl
        {
            public void SetDefaultPath(object sender, EventArgs e) { }
        }
    }

    public static class DualSmuPresetManager
    {
        private static readonly IDualSmuConfigurationControl control = new DualSmuConfigurationControl();

        public static IDualSmuConfigurationControl Control { get { return control; } }
        public static void Restore() { Subordinates.AssertOnline(Setup.GlobalContext); }
        public static void Terminate() { Subordinates.Log(typeof(DualSmuPresetManager), "Terminate"); }
        public static void Reset() { Subordinates.Log(typeof(DualSmuPresetManager), "Reset"); }
        public static void Sync() { Subordinates.Log(typeof(DualSmuPresetManager), "Sync"); }

        private class DualSmuConfigurationControl : IDualSmuConfigurationControl { }
    }
}
