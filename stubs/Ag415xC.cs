// Plain stand-in for the 4155B/4156B/4155C/4156C driver layer: identity and firmware (host and SMU
// revisions), the control unit over the simulated bus, the main frames, the unit layout (UNT?), the
// setup context, the functions that hold it, and the two preset managers, which log their calls.
using System;
using System.Linq;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Models.Ag415xC.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives;
using Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Ag415xC.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using SpaF = Agilent.B1500.Instrumentation.Models.Spa.Functions;
using SpaSI = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.Ag415xC.Intrinsics
{
    public class SystLfr
    {
        public enum Frequencies { FreqAC50Hz = 50, FreqAC60Hz = 60 }
    }

    public class IdnQ : SpaIdnQuery { }

    /// <summary>The firmware field is "host:smu:...".</summary>
    public class IdnQR : SpaIdn
    {
        private IdnQR(string[] response) : base(response) { }

        public static IdnQR Parse(string[] response)
        {
            return new IdnQR(response);
        }

        public string Host
        {
            get { return Firmware.Split(':')[0]; }
        }

        public string SmuC
        {
            get { return Firmware.Split(':').ElementAtOrDefault(1) ?? string.Empty; }
        }
    }

    public class MainFrameModelName : SpaModelName
    {
        public MainFrameModelName(string model) : base(model, "4155B", "4156B", "4155C", "4156C") { }
    }

    /// <summary>Compared by host revision, then SMU revision.</summary>
    public class MainFrameFwRevision : SpaFwRevision
    {
        public MainFrameFwRevision(string hostRevision, string smuRevision)
            : base(hostRevision + ":" + smuRevision, hostRevision, smuRevision) { }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives
{
    public interface IControlUnitIO
    {
        void Close();
    }

    public class ControlUnitIO : SpaControlUnitIO, IControlUnitIO
    {
        public ControlUnitIO(IDeviceIO io) : base(io) { }

        public SystLfr.Frequencies LineFrequency
        {
            get { return (SystLfr.Frequencies)LineFrequencyHz; }
        }
    }

    public class NullControlUnitIO : SpaNullControlUnitIO, IControlUnitIO
    {
        public SystLfr.Frequencies LineFrequency { get; set; }
    }

    public class Ag4155CMainFrame : IMainFrame
    {
        public Ag4155CMainFrame(IControlUnitIO cuio) { }

        public string Model { get { return "4155C"; } }
    }

    public class Ag4156CMainFrame : IMainFrame
    {
        public Ag4156CMainFrame(IControlUnitIO cuio) { }

        public string Model { get { return "4156C"; } }
    }

    public class Ag4155BMainFrame : IMainFrame
    {
        public Ag4155BMainFrame(IControlUnitIO cuio) { }

        public string Model { get { return "4155B"; } }
    }

    public class Ag4156BMainFrame : IMainFrame
    {
        public Ag4156BMainFrame(IControlUnitIO cuio) { }

        public string Model { get { return "4156B"; } }
    }

    /// <summary>The unit layout: every module is an SMU.</summary>
    public class UnitConfiguration : SpaUnitConfiguration, IMainFrame
    {
        public UnitConfiguration() { }

        public UnitConfiguration(IMainFrame mainFrame, IControlUnitIO cuio)
        {
            Model = mainFrame.Model;
            ReadUnit((ISpaControlUnitIO)cuio, false);
        }

        public IMainFrame MainFrame
        {
            get { return this; }
        }

        public ResourceMap MasklessMap
        {
            get { return new ResourceMap(this); }
        }

        public UnitConfiguration SetMainFrame(IMainFrame mainFrame)
        {
            return (UnitConfiguration)Rehome(mainFrame.Model);
        }

        public static UnitConfiguration CreateAg4155CMockUp(IControlUnitIO cuio)
        {
            return MockUp<UnitConfiguration>(new Ag4155CMainFrame(cuio).Model, "MPSMU", "MPSMU", "MPSMU", "MPSMU");
        }

        public static UnitConfiguration CreateAg4156CMockUp(IControlUnitIO cuio)
        {
            return MockUp<UnitConfiguration>(new Ag4156CMainFrame(cuio).Model, "HRSMU", "HRSMU", "HRSMU", "HRSMU");
        }

        public static UnitConfiguration CreateAg4155BMockUp(IControlUnitIO cuio)
        {
            return MockUp<UnitConfiguration>(new Ag4155BMainFrame(cuio).Model, "MPSMU", "MPSMU", "MPSMU", "MPSMU");
        }

        public static UnitConfiguration CreateAg4156BMockUp(IControlUnitIO cuio)
        {
            return MockUp<UnitConfiguration>(new Ag4156BMainFrame(cuio).Model, "HRSMU", "HRSMU", "HRSMU", "HRSMU");
        }
    }

    public class ResourceMap
    {
        private readonly UnitConfiguration unit;

        public ResourceMap(UnitConfiguration unit)
        {
            this.unit = unit;
        }

        public IResourceDescriptorSet GetResourceDescriptors()
        {
            return new ResourceDescriptorSet(unit.Descriptors("SMU", m => true));
        }
    }

    public class SetupContext : SpaSetupContext<UnitConfiguration>
    {
        public SetupContext(UnitConfiguration unit, IControlUnitIO cuio, IMatrixSetupContext matrix)
            : base(unit, (ISpaControlUnitIO)cuio, matrix) { }
    }

    public class Setup : SpaSetup<SetupContext> { }
}

namespace Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface
{
    public interface IMainFrame
    {
        string Model { get; }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Ag415xC.Functions.ServiceInterface
{
    public interface IUnitDiagnosis { }
}

namespace Agilent.B1500.Instrumentation.Models.Ag415xC.Functions
{
    public class Calibration : SpaF.SpaZeroCancelUser<SmuZeroCancel>, SpaF.ICalibration, SpaSI.ICalibration
    {
        public Calibration(SetupContext context) : base(context) { }
    }

    public class UnitDiagnosis : SpaF.SpaFunction, IUnitDiagnosis
    {
        public UnitDiagnosis(SetupContext context) : base(context) { }
    }

    public class PortControl : SpaF.SpaPortControl
    {
        public PortControl(SetupContext context) : base(context) { }
    }

    public class SmuZeroCancel : SpaF.SpaFunction, SpaF.ISmuZeroCancel
    {
        public SmuZeroCancel(SetupContext context) : base(context) { }
    }

    public class StandbyChannelControl : SpaF.SpaStandbyChannelControl<Calibration> { }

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
        public static void RestoreSelectorPreset() { Subordinates.AssertOnline(Setup.GlobalContext); }
        public static void Terminate() { Subordinates.Log(typeof(SelectorPresetManager), "Terminate"); }
        public static void Reset() { Subordinates.Log(typeof(SelectorPresetManager), "Reset"); }
        public static void Sync() { Subordinates.Log(typeof(SelectorPresetManager), "Sync"); }
    }
}
