// Plain stand-in for the B2901A..B2912B driver layer: identity, the control units over the
// simulated bus (a main frame and its expansion frames), the frame layout, the setup context, the
// functions that hold it, and the standby manager, which logs its calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Models.AgB2900A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using SpaF = Agilent.B1500.Instrumentation.Models.Spa.Functions;
using SpaSI = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB2900A.Intrinsics
{
    public class SystLfr
    {
        public enum Frequencies { _50Hz = 50, _60Hz = 60 }
    }

    public class IdnQ : SpaIdnQuery { }

    public class IdnQR : SpaIdn
    {
        private IdnQR(string[] response) : base(response) { }

        public static IdnQR Parse(string[] response)
        {
            return new IdnQR(response);
        }

        public string Revision
        {
            get { return Firmware; }
        }
    }

    public class MainFrameModelName : SpaModelName
    {
        public MainFrameModelName(string model)
            : base(model, "B2901A", "B2901B", "B2901BL", "B2902A", "B2902B", "B2911A", "B2911B", "B2910BL", "B2912A", "B2912B") { }
    }
}

namespace Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives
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

    /// <summary>The control units of a main frame (index 0) and its expansion frames.</summary>
    public class ControlUnitIOCollection : IEnumerable
    {
        private readonly List<IControlUnitIO> cuios = new List<IControlUnitIO>();

        public int Count
        {
            get { return cuios.Count; }
        }

        public IControlUnitIO this[int index]
        {
            get { return cuios[index]; }
        }

        public IControlUnitIO Last
        {
            get { return cuios[cuios.Count - 1]; }
        }

        public void Add(IControlUnitIO cuio)
        {
            cuios.Add(cuio);
        }

        public void Clear()
        {
            cuios.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return cuios.GetEnumerator();
        }
    }

    public class MainFrame : IMainFrame
    {
        public MainFrame(string model, IControlUnitIO cuio)
        {
            Model = model;
        }

        public string Model { get; private set; }
    }

    /// <summary>
    /// The frame layout: one "index,model" entry a frame, the main frame at 0. A B29x1 frame has one
    /// SMU channel, a B29x2 frame two.
    /// </summary>
    public class UnitConfiguration : IMainFrame
    {
        public UnitConfiguration()
        {
            Model = string.Empty;
            SlotConfiguration = new string[0];
        }

        public UnitConfiguration(MainFrame mainFrame, IControlUnitIO cuio)
        {
            Model = mainFrame.Model;
            SlotConfiguration = new[] { "0," + Model };
        }

        public string Model { get; set; }
        public string[] SlotConfiguration { get; set; }
        public bool UseNullSmus { get; set; }

        public IMainFrame MainFrame
        {
            get { return this; }
        }

        public ResourceMap MasklessMap
        {
            get { return new ResourceMap(this); }
        }

        public object Clone()
        {
            var clone = (UnitConfiguration)MemberwiseClone();
            clone.SlotConfiguration = (string[])SlotConfiguration.Clone();
            return clone;
        }

        public void AppendConfiguration(int index, string model, IControlUnitIO cuio)
        {
            SlotConfiguration = SlotConfiguration.Concat(new[] { index + "," + model }).ToArray();
        }

        /// <summary>These frames under another main frame.</summary>
        public UnitConfiguration Update(IMainFrame mainFrame)
        {
            var clone = (UnitConfiguration)Clone();
            clone.Model = mainFrame.Model;
            return clone;
        }

        public static UnitConfiguration CreateAgB2900AMockUp(string model, IControlUnitIO cuio)
        {
            return new UnitConfiguration(new MainFrame(model, cuio), cuio);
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
            var smus = new List<ResourceDescriptor>();
            foreach (string frame in unit.SlotConfiguration)
            {
                string model = frame.Split(',').ElementAtOrDefault(1) ?? string.Empty;
                int channels = model.Length > 4 && model[4] == '2' ? 2 : 1;
                for (int channel = 0; channel < channels; ++channel)
                    smus.Add(new ResourceDescriptor("SMU", model, smus.Count + 1));
            }
            return new ResourceDescriptorSet(smus.ToArray());
        }
    }

    public class SetupContext : SpaSetupContext<UnitConfiguration>
    {
        public SetupContext(UnitConfiguration unit, ControlUnitIOCollection cuios, IMatrixSetupContext matrix)
            : base(unit, (ISpaControlUnitIO)cuios[0], matrix)
        {
            Cuios = cuios;
        }

        public ControlUnitIOCollection Cuios { get; private set; }
    }

    public class Setup : SpaSetup<SetupContext> { }
}

namespace Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface
{
    public interface IMainFrame
    {
        string Model { get; }
    }
}

namespace Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.ServiceInterface
{
    public interface IMainFrameDiagnosis { }
    public interface IUnitDiagnosis { }
}

namespace Agilent.B1500.Instrumentation.Models.AgB2900A.Functions
{
    public class MainFrameDiagnosis : IMainFrameDiagnosis
    {
        public MainFrameDiagnosis(ControlUnitIOCollection cuios)
        {
            Cuios = cuios;
        }

        public ControlUnitIOCollection Cuios { get; private set; }
    }

    public class UnitDiagnosis : SpaF.SpaFunction, IUnitDiagnosis
    {
        public UnitDiagnosis(SetupContext context) : base(context) { }
    }

    public class Calibration : SpaF.SpaFunction, SpaF.ICalibration, SpaSI.ICalibration
    {
        public Calibration(SetupContext context) : base(context) { }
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
    }
}
