/*
 * Holds the instrument configuration (bus settings, line frequency, interlock threshold and unit
 * layout) and hands out function objects built on one shared control-unit IO and the global setup
 * context, together with controls held by static preset managers. Configure uses real IO: it
 * rebuilds the unit layout from the hardware, writes it to the common directory as XML, presets
 * the global context, and then rebuilds the owned diagnosis, port and calibration functions. The
 * MockUp methods swap in a null IO, load a stored XML layout over a built-in one, and preset the
 * context, but do not rebuild functions that already exist. One lock object guards the lazy
 * creation in the getters and the swaps done by Configure and the MockUp methods. Functions
 * created from Setup.GlobalContext take whatever context is current at that moment, so a context
 * should be preset before they are first read.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;

using Agilent.B1500.Logging;
using Agilent.B1500.Nls;

using Agilent.B1500.Instrumentation.Bus;

using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics.XxLfq;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;

using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Configuration
{
	/// <summary>
	/// Among the members declared here, only Bus, LineFrequencyIO and UnitConfigurationIO are
	/// public read/write and not marked XmlIgnore, so they are the ones XmlSerializer writes from
	/// this class; every runtime function is excluded.
	/// </summary>
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(MachineProfile), ModificationControl=false),
	Guid("A6F03085-38B6-4306-A08E-FD07D82611F5"),
	XmlRoot("Configuration", Namespace="Agilent.B1500.Instrumentation.Configuration")]
	public class Configuration
	: SpaConfiguration, IAgB1500AConfiguration, IConfiguration
	{
		/// <summary>
		/// Monitor locks are reentrant, so a getter that calls another locked getter on the same
		/// thread does not deadlock, as happens when SmuZeroCancel calls Associate.
		/// </summary>
		private readonly object sync;
		/// <summary>
		/// Null until first needed, then built by CreateCuio, or replaced by a null IO in mock-up
		/// mode; closed on Dispose and whenever a null IO replaces it.
		/// </summary>
		private IControlUnitIO cuio;

		/// <summary>
		/// Starts at 50 Hz and is overwritten from each real IO that CreateCuio makes;
		/// CreateNullCuio copies it into the null IO.
		/// </summary>
		private Frequencies lineFrequency;
		/// <summary>
		/// Starts at 42.0 and is overwritten from the IO in CreateCuio.
		/// </summary>
		private double interlockVth;
		/// <summary>
		/// UnitConfigurationIO copies this in both directions, so that property never exposes this
		/// instance.
		/// </summary>
		private UnitConfiguration unit;
		/// <summary>
		/// Lazily created functions; a null field means the next read builds a new one. The main
		/// frame diagnosis, unit diagnosis and calibration are disposed when ConfigureSubordinates
		/// replaces them and again on Dispose.
		/// </summary>
		private SmuOutputSettingLimitsControl smuOutputSettingLimits;
		private MainFrameDiagnosis mainFrameDiagnosis;
		private PortControl portControl;
		private UnitDiagnosis unitDiagnosis;
		private Calibration calibration;
		private SmuZeroCancel smuZeroCancel;

		/// <summary>
		/// Set only by Configure. When it is null, CreateCuio opens the USB488 device IO named in
		/// the bus settings.
		/// </summary>
		private IControlUnitIOCreator cuioCreator;

		#region Construction
		/// <summary>
		/// Every function starts null, so no hardware is touched until a lazy getter or Configure
		/// runs.
		/// </summary>
		public Configuration()
		{
			this.sync = new object();
			this.cuio = null;

			this.lineFrequency = Frequencies.Freq50;
			this.interlockVth = 42.0;
			this.unit = new UnitConfiguration();
			this.smuOutputSettingLimits = null;
			this.mainFrameDiagnosis = null;
			this.portControl = null;
			this.unitDiagnosis = null;
			this.calibration = null;
			this.smuZeroCancel = null;

			this.cuioCreator = null;
		}
		#endregion

		#region Original Interface
		/// <summary>
		/// Gets or sets the bus configuration.
		/// </summary>
		/// <value>The bus configuration.</value>
		public BusConfiguration
		Bus
		{
			get { return this.bus; }
			// Setting null stores a default BusConfiguration, so setting this property can never
			// leave the bus unset.
			set { this.bus = (value == null ? new BusConfiguration() : value); }
		}

		/// <summary>
		/// Gets the control unit IO instance.
		/// </summary>
		[XmlIgnore]
		public IControlUnitIO
		Cuio
		{
			get
			{
				lock (this.sync)
				{
					// The first read creates the IO inside the lock; creating it also copies the
					// line frequency and interlock threshold from it. Later reads return the same
					// instance.
					return (this.cuio != null ? this.cuio : (this.cuio = this.CreateCuio()));
				}
			}
		}

		/// <summary>
		/// Gets or sets the line frequency (50Hz/60Hz).
		/// </summary>
		public Frequencies
		LineFrequencyIO
		{
			get { return this.lineFrequency; }
			set { this.lineFrequency = value; }
		}

		/// <summary>
		/// Gets or sets the unit configuration.
		/// </summary>
		/// <value>The unit configuration.</value>
		public UnitConfiguration
		UnitConfigurationIO
		{
			// Clones on both get and set, so neither the returned object nor the one passed in
			// stays linked to the held unit; setting null resets the unit to a default one.
			get { return (UnitConfiguration)this.unit.Clone(); }
			set { this.unit = (value == null ? new UnitConfiguration() : (UnitConfiguration)value.Clone()); }
		}

		/// <summary>
		/// Gets the main frame (mounter) configuration.
		/// </summary>
		[XmlIgnore]
		public IMainFrame
		MainFrame
		{
			// Reads straight from the held unit, without the clone that UnitConfigurationIO makes.
			get { return this.unit.MainFrame; }
		}

		/// <summary>
		/// Gets the accessory configuration.
		/// </summary>
		[XmlIgnore]
		public IAccessory
		Accessory
		{
			get { return this.unit.Accessory; }
		}

		/// <summary>
		/// Each explicit interface member forwards to the public property of the same name, so both
		/// routes share one lazily created instance.
		/// </summary>
		[XmlIgnore]
		IMainFrameDiagnosis IAgB1500AConfiguration.MainFrameDiagnosis
		{
			get { return this.MainFrameDiagnosis; }
		}

		/// <summary>
		/// Gets the instance of <see cref="MainFrameDiagnosis"/> function, for spot diagnosis.
		/// </summary>
		[XmlIgnore]
		public MainFrameDiagnosis
		MainFrameDiagnosis
		{
			get
			{
				lock (this.sync)
				{
					return (this.mainFrameDiagnosis != null ? this.mainFrameDiagnosis : (this.mainFrameDiagnosis = this.CreateMainFrameDiagnosis()));
				}
			}
		}

		/// <summary>
		/// Gets the instance of <see cref="PortControl"/> function, for IV port control.
		/// </summary>
		[XmlIgnore]
		public PortControl
		PortControl
		{
			get
			{
				lock (this.sync)
				{
					// Building the port control calls QuerySpaModel, so the first read throws
					// InvalidOperationException if the held unit's model string is not one of the
					// recognized names.
					return (this.portControl != null ? this.portControl : (this.portControl = this.CreatePortControl()));
				}
			}
		}

		[XmlIgnore]
		IUnitDiagnosis IAgB1500AConfiguration.UnitDiagnosis
		{
			get { return this.UnitDiagnosis; }
		}

		/// <summary>
		/// Gets the instance of <see cref="UnitDiagnosis"/> function, for full unit diagnosis.
		/// </summary>
		[XmlIgnore]
		public UnitDiagnosis
		UnitDiagnosis
		{
			get
			{
				lock (this.sync)
				{
					// Creating the unit diagnosis also tries to load its last stored results (see
					// CreateUnitDiagnosis).
					return (this.unitDiagnosis != null ? this.unitDiagnosis : (this.unitDiagnosis = this.CreateUnitDiagnosis()));
				}
			}
		}

		[XmlIgnore]
		Models.Spa.Functions.ServiceInterface.ICalibration IAgB1500AConfiguration.Calibration
		{
			get { return this.Calibration; }
		}

		/// <summary>
		/// Gets the instance of <see cref="Calibration"/> function, for factory use.
		/// </summary>
		[XmlIgnore]
		public Calibration
		Calibration
		{
			get
			{
				lock (this.sync)
				{
					return (this.calibration != null ? this.calibration : (this.calibration = this.CreateCalibration()));
				}
			}
		}

		[XmlIgnore]
		Models.Spa.Functions.ServiceInterface.ISmuZeroCancel IAgB1500AConfiguration.SmuZeroCancel
		{
			get { return this.SmuZeroCancel; }
		}

		/// <summary>
		/// Gets the instance of <see cref="SmuZeroCancel"/> fuction, for SMU zero current cancel.
		/// </summary>
		[XmlIgnore]
		public SmuZeroCancel
		SmuZeroCancel
		{
			get
			{
				lock (this.sync)
				{
					// Associate runs only on a newly created instance. It may itself create the
					// unit diagnosis and calibration while this lock is still held.
					return this.smuZeroCancel == null ? this.Associate(this.smuZeroCancel = this.CreateSmuZeroCancel()) : this.smuZeroCancel;
				}
			}
		}

		[XmlIgnore]
		ICmuCalibration IAgB1500AConfiguration.CmuCalibration
		{
			// Comes from a shared manager; this object neither caches nor disposes it.
			get { return CmuCalibrationManager.CmuCalibration; }
		}

		[XmlIgnore]
		IAsuMounting IAgB1500AConfiguration.AsuMounting
		{
			get { return this.AsuMounting; }
		}

		[XmlIgnore]
		public AsuMounting
		AsuMounting
		{
			get { return AsuPresetManager.AsuMounting; }
		}

		[XmlIgnore]
		Models.Spa.Functions.ServiceInterface.IStandbyChannelControl IAgB1500AConfiguration.StandbyChannelControl
		{
			get { return this.StandbyChannelControl; }
		}

		[XmlIgnore]
		public StandbyChannelControl
		StandbyChannelControl
		{
			get
			{
				// Each read hands the current calibration to the shared standby control before
				// returning it, creating the calibration first if needed.
				StandbyChannelManager.Control.SetCalibration(this.Calibration);
				return StandbyChannelManager.Control;
			}
		}

		[XmlIgnore]
		ISelectorSwitching IAgB1500AConfiguration.SelectorSwitching
		{
			get { return this.SelectorSwitching; }
		}

		[XmlIgnore]
		public SelectorSwitching
		SelectorSwitching
		{
			get { return SelectorPresetManager.SelectorSwitching; }
		}

		/// <summary>
		/// The explicit and public forms of these properties return the same manager-held control;
		/// nothing here creates or disposes it.
		/// </summary>
		[XmlIgnore]
		IAgN1258ASelectorSetControl IAgB1500AConfiguration.AgN1258ASelectorSetControl
		{
			get { return AgN1258ASelectorSetPresetManager.Control; }
		}

		[XmlIgnore]
		public AgN1258ASelectorSetControl
		AgN1258ASelectorSetControl
		{
			get { return AgN1258ASelectorSetPresetManager.Control; }
		}

		[XmlIgnore]
		IPowerFixtureControl IAgB1500AConfiguration.PowerFixtureControl
		{
			get { return PowerFixturePresetManager.Control; }
		}

		[XmlIgnore]
		public PowerFixtureControl
		PowerFixtureControl
		{
			get { return PowerFixturePresetManager.Control; }
		}

		[XmlIgnore]
		IHvceControl IAgB1500AConfiguration.HvceControl
		{
			get { return HvcePresetManager.Control; }
		}

		[XmlIgnore]
		public HvceControl
		HvceControl
		{
			get { return HvcePresetManager.Control; }
		}

		[XmlIgnore]
		IUhveControl IAgB1500AConfiguration.UhveControl
		{
			get { return UhvePresetManager.Control; }
		}

		[XmlIgnore]
		public UhveControl
		UhveControl
		{
			get { return UhvePresetManager.Control; }
		}

		[XmlIgnore]
		IDeviceCapacitanceSelectorControl IAgB1500AConfiguration.DeviceCapacitanceSelectorControl
		{
			get { return DeviceCapacitanceSelectorPresetManager.Control; }
		}

		[XmlIgnore]
		public IDeviceCapacitanceSelectorControl
		DeviceCapacitanceSelectorControl
		{
			get { return DeviceCapacitanceSelectorPresetManager.Control; }
		}

		[XmlIgnore]
		IGateChargeAdapterControl IAgB1500AConfiguration.GateChargeAdapterControl
		{
			get { return GateChargeAdapterPresetManager.Control; }
		}
		[XmlIgnore]
		public IGateChargeAdapterControl
		GateChargeAdapterControl
		{
			get { return GateChargeAdapterPresetManager.Control; }
		}

		[XmlIgnore]
		IDualSmuConfigurationControl IAgB1500AConfiguration.DualSmuConfiguration
		{
			get { return DualSmuPresetManager.Control; }
		}
		[XmlIgnore]
		public IDualSmuConfigurationControl
		DualSmuConfiguration
		{
			get { return DualSmuPresetManager.Control; }
		}

		[XmlIgnore]
		ISmuOutputSettingLimitsControl IAgB1500AConfiguration.SmuOutputSettingLimits
		{
			get
			{
				// Created on first read from the global context current at that time; unlike the
				// other functions, ConfigureSubordinates never replaces it.
				return (this.smuOutputSettingLimits == null ? (this.smuOutputSettingLimits = this.CreateSmuOutputSettingLimitsControl()) : this.smuOutputSettingLimits);
			}
		}

		/// <summary>
		/// Configure those modules each of which creates connection to instruments in B1500A, except for Instrument.
		/// </summary>
		/// <param name="creator"><see cref="IControlUnitIOCreator"/> IO instance creator.</param>
		public void
		Configure(IControlUnitIOCreator creator)
		{
			// The lock is held for the whole reconfiguration, so no lazy getter on another thread
			// can build a function while the context is half updated.
			lock (this.sync)
			{
				// The creator is used only when a new IO must be made; if an IO already exists,
				// including a null IO from a MockUp call, ConfigureSubordinates keeps it.
				this.cuioCreator = creator;
				this.ConfigureSubordinates();
			}
		}

		/// <summary>
		/// Configure those modules each of which creates connection to instruments in B1500A, except for Instrument.
		/// </summary>
		public void
		Configure()
		{
			// A null creator means the default USB488 device IO.
			this.Configure(null);
		}
		#endregion

		#region Implementaion of SpaConfiguration
		/// <summary>
		/// Provides the instance of <see cref="Calibration"/> function.
		/// </summary>
		/// <returns>the <see cref="Models.Spa.Functions.ICalibration"/> instance.</returns>
		public override Models.Spa.Functions.ICalibration
		GetCalibration()
		{
			return this.Calibration;
		}

		/// <summary>
		/// Provides the instance of <see cref="PortControl"/> function.
		/// </summary>
		/// <returns>the <see cref="IPortControl"/> instance.</returns>
		public override IPortControl
		GetPortControl()
		{
			return this.PortControl;
		}

		/// <summary>
		/// Provides the instance of <see cref="SmuZeroCancel"/> function.
		/// </summary>
		/// <returns>the <see cref="Models.Spa.Functions.ISmuZeroCancel"/> instance.</returns>
		public override Models.Spa.Functions.ISmuZeroCancel
		GetSmuZeroCancel()
		{
			return this.SmuZeroCancel;
		}

		/// <summary>
		/// Provides the instance of <see cref="StandbyChannelControl"/> function.
		/// </summary>
		/// <returns>the <see cref="Models.Spa.Functions.IStandbyChannelControl"/> instance.</returns>
		public override Models.Spa.Functions.IStandbyChannelControl
		GetStandbyChannelControl()
		{
			return this.StandbyChannelControl;
		}

		/// <summary>
		/// Provides the instance of <see cref="IExternalResourceControl" />s. <see cref="SelectorSwitching"/> is not included.
		/// </summary>
		/// <returns>the instance of <see cref="IExternalResourceControlCollection" />.</returns>
		public override IExternalResourceControlCollection
		GetExternalResourceControl()
		{
			// Builds a new collection on each call over the shared manager controls; the gate
			// charge adapter and dual SMU controls are not in it either.
			return new ExternalResourceControlCollection<IExternalResourceControl>(new IExternalResourceControl[] {
				AgN1258ASelectorSetPresetManager.Control,
				PowerFixturePresetManager.Control,
				HvcePresetManager.Control,
				UhvePresetManager.Control,
				DeviceCapacitanceSelectorPresetManager.Control
			});
		}

		/// <summary>
		/// Provides the instance of <see cref="IThermometerControl" />.
		/// </summary>
		/// <returns>the <see cref="IThermometerControl"/> instance.</returns>
		public override IThermometerControl
		GetThermometerControl()
		{
			// The power fixture control also serves as the thermometer control.
			return PowerFixturePresetManager.Control;
		}
		#endregion
		
		#region Implementation Detail

		private void
		ConfigureSubordinates()
		{
			var cuio = this.cuio != null ? this.cuio : (this.cuio = this.CreateCuio());

			// The layout is rebuilt from the IO and written at once to the common directory;
			// CreateCommonFile's result is not checked, so a failed write is only logged.
			this.CreateCommonFile(this.unit = new UnitConfiguration(cuio));
			// The context is preset before any function below is created, because their creators
			// read Setup.GlobalContext.
			PresetSpaGlobalContext(Setup.PresetGlobal(new SetupContext(this.unit, this.cuio, this.CreateMatrixContext())));

			// Each owned function is disposed before its replacement is built on the new context.
			if (this.mainFrameDiagnosis != null) this.mainFrameDiagnosis.Dispose();
			this.mainFrameDiagnosis = this.CreateMainFrameDiagnosis();

			this.portControl = this.CreatePortControl();
			// Idle is tried once on the new port control; a setup failure is logged and does not
			// stop the remaining rebuilds.
			try
			{
				this.portControl.Idle();
			}
			catch (Models.Spa.Primitives.ServiceInterface.SetupException e)
			{
				Log(e.NlsMessage);
			}

			if (this.unitDiagnosis != null) this.unitDiagnosis.Dispose();
			this.unitDiagnosis = this.CreateUnitDiagnosis();

			if (this.calibration != null) this.calibration.Dispose();
			this.calibration = this.CreateCalibration();

			// SmuZeroCancel is created again on its next read, from the new context and linked to
			// the new diagnosis and calibration.
			this.smuZeroCancel = null;
		}
		#endregion

		#region Specific MockUp Method
		/// <summary>
		/// Switch the mockup mode of configuration to B1500A.
		/// </summary>
		[Obsolete("Use MockUpB1500A instead of this.")]
		public void
		MockUp()
		{
			this.MockUpB1500A();
		}

		/// <summary>
		/// Switch the mockup mode of configuration to B1500A.
		/// </summary>
		public void
		MockUpB1500A()
		{
			lock (this.sync)
			{
				// Closes any real IO and carries the last line frequency into the null IO.
				this.cuio = this.CreateNullCuio();
				// Starts from the built-in mock layout for the model and lets a stored XML layout,
				// if one is found, reshape it.
				this.unit = this.AlterFromFile(UnitConfiguration.MockUpB1500A(this.cuio, "B1500A"), "B1500A");
				// Only the context is preset here; functions created earlier keep the context they
				// were built with.
				PresetSpaGlobalContext(Setup.PresetGlobal(new SetupContext(this.unit, this.cuio, this.MockupMatrixContext())));
			}
		}

		/// <summary>
		/// Switch the mockup mode of configuration to B1505A.
		/// </summary>
		public void
		MockUpB1505A()
		{
			lock (this.sync)
			{
				this.cuio = this.CreateNullCuio();
				this.unit = this.AlterFromFile(UnitConfiguration.MockUpB1505A(this.cuio, "B1505A"), "B1505A");
				PresetSpaGlobalContext(Setup.PresetGlobal(new SetupContext(this.unit, this.cuio, this.MockupMatrixContext())));
			}
		}

		/// <summary>
		/// Switch the mockup mode of configuration to B1506A.
		/// </summary>
		public void
		MockUpB1506A(string model)
		{
			lock (this.sync)
			{
				this.cuio = this.CreateNullCuio();
				// The caller's model string selects both the built-in layout and the file names;
				// for a model M, AlterFromFile looks for UnitConfigOfflineM.xml and
				// UnitConfigM.xml.
				this.unit = this.AlterFromFile(UnitConfiguration.MockUpB1506A(this.cuio, model), model);
				PresetSpaGlobalContext(Setup.PresetGlobal(new SetupContext(this.unit, this.cuio, this.MockupMatrixContext())));
			}
		}

		/// <summary>
		/// Switch the mockup mode of configuration to B1507A.
		/// </summary>
		public void
		MockUpB1507A()
		{
			lock (this.sync)
			{
				this.cuio = this.CreateNullCuio();
				this.unit = this.AlterFromFile(UnitConfiguration.MockUpB1507A(this.cuio, "B1507A"), "B1507A");
				PresetSpaGlobalContext(Setup.PresetGlobal(new SetupContext(this.unit, this.cuio, this.MockupMatrixContext())));
			}
		}
		#endregion

		public override SpaModel
		QuerySpaModel()
		{
			// Maps the main frame model string to its family; several model strings share one
			// family value. Any other string, including null, matches no case and falls through to
			// the throw.
			switch (this.unit.MainFrame.Model)
			{
			case "B1500A":
			case "B1500X":
				return SpaModel.B1500;
			case "B1505A":
			case "B1505X":
				return SpaModel.B1505;
			case "B1506A":
			case "B1506A-HC":
			case "B1506A-UHC":
			case "B1506X":
				return SpaModel.B1506;
			case "B1507A":
			case "B1507X":
				return SpaModel.B1507;
			}
			throw new System.InvalidOperationException();
		}

		public override string
		QuerySpaModelName()
		{
			// Returns the raw model string, not the family that QuerySpaModel maps it to.
			return this.unit.MainFrame.Model;
		}

		protected override void
		Dispose(bool disposing)
		{
			// Managed parts are released only on explicit disposal, and the functions go first;
			// the IO they were built on is closed last.
			if (disposing)
			{
				if (this.calibration != null) this.calibration.Dispose();
				if (this.unitDiagnosis != null) this.unitDiagnosis.Dispose();
				if (this.mainFrameDiagnosis != null) this.mainFrameDiagnosis.Dispose();
				if (this.cuio != null) this.cuio.Close();
			}
			base.Dispose(disposing);
		}

		protected override IResourceDescriptorSet
		QueryMatrixPluggableResourceSet()
		{
			// Joins the descriptors in a fixed order: SMU, CMU, SPGU, GNDU. With 4 SMUs, 1 CMU, no
			// SPGU and 1 GNDU, the array has 6 entries: the SMUs at 0 to 3, the CMU at 4 and the
			// GNDU at 5.
			var maskless = this.unit.MasklessMap;
			var smus = maskless.GetSmuDescriptors();
			var cmus = maskless.GetCmuDescriptors();
			var spgus = maskless.GetSpguDescriptors();
			var gndus = maskless.GetGnduDescriptors();

			// The four counts are added up first so the array is allocated once at its final size.
			int count = 0;
			count += smus.Count;
			count += cmus.Count;
			count += spgus.Count;
			count += gndus.Count;

			var array = new ResourceDescriptor[count];

			int index = 0;
			Array.Copy(smus.ToArray(), 0, array, index, smus.Count);
			index += smus.Count;
			Array.Copy(cmus.ToArray(), 0, array, index, cmus.Count);
			index += cmus.Count;
			Array.Copy(spgus.ToArray(), 0, array, index, spgus.Count);
			index += spgus.Count;
			Array.Copy(gndus.ToArray(), 0, array, index, gndus.Count);
			index += gndus.Count;

			return new ResourceDescriptorSet(array);
		}

		#region Creation Methods
		private ControlUnitIO
		CreateCuio()
		{
			// Without a creator, the IO is opened on the bus's USB488 device IO; a creator
			// receives the whole bus configuration.
			ControlUnitIO cuio = (this.cuioCreator == null
				? new ControlUnitIO(this.bus.Usb488.AgilentB1500.DeviceIO)
				: this.cuioCreator.Create(this.bus)
			);
			// Each new IO overwrites the stored line frequency and interlock threshold with the
			// values it reports.
			this.lineFrequency = cuio.LineFrequency;
			this.interlockVth = cuio.InterlockVth;
			return cuio;
		}

		/// <summary>
		/// The mock IO reuses the line frequency last read from hardware, or the 50 Hz default, so
		/// mock-up timing matches the last real unit. The IO held until now, which the null IO
		/// replaces, is closed.
		/// </summary>
		private NullControlUnitIO
		CreateNullCuio()
		{
			if (this.cuio != null) this.cuio.Close();
			// 保持しているライン周波数情報を復帰させる
			NullControlUnitIO cuio = new NullControlUnitIO();
			cuio.LineFrequency = this.lineFrequency;
			return cuio;
		}

		private MainFrameDiagnosis
		CreateMainFrameDiagnosis()
		{
			// Creates the real IO if none exists, so reading MainFrameDiagnosis before Configure
			// can open the hardware connection.
			IControlUnitIO cuio = (this.cuio != null ? this.cuio : (this.cuio = this.CreateCuio()));
			return new MainFrameDiagnosis(cuio);
		}

		private SmuOutputSettingLimitsControl
		CreateSmuOutputSettingLimitsControl()
		{
			return new SmuOutputSettingLimitsControl(Setup.GlobalContext);
		}

		private PortControl
		CreatePortControl()
		{
			var func = new PortControl(Setup.GlobalContext);
			// Each family gets its own idle behaviour. The default branch catches every family
			// that is not named in a case, not only the one its comment mentions.
			switch (this.QuerySpaModel())
			{
			case SpaModel.B1505:
				DeviceCapacitanceSelectorPresetManager.Control.SetDefaultPathEnabled(true);
				// Each handler is removed before it is added, so building the port control again
				// on a later Configure does not subscribe the same handler twice.
				PortControl.Idled -= DeviceCapacitanceSelectorPresetManager.Control.SetDefaultPath;
				PortControl.Idled += DeviceCapacitanceSelectorPresetManager.Control.SetDefaultPath;
				PortControl.Idled -= GateChargeAdapterPresetManager.Control.SetDefaultPath;
				PortControl.Idled += GateChargeAdapterPresetManager.Control.SetDefaultPath;
				break;
			case SpaModel.B1507:
				DeviceCapacitanceSelectorPresetManager.Control.SetDefaultPathEnabled(true);
				PortControl.Idled -= DeviceCapacitanceSelectorPresetManager.Control.SetDefaultPath;
				PortControl.Idled += DeviceCapacitanceSelectorPresetManager.Control.SetDefaultPath;
				break;
			default:	// B1506
				// This branch only disables the selector's default path; it does not touch Idled.
				DeviceCapacitanceSelectorPresetManager.Control.SetDefaultPathEnabled(false);
				break;
			}
			return func;
		}

		private UnitDiagnosis
		CreateUnitDiagnosis()
		{
			var func = new UnitDiagnosis(Setup.GlobalContext);
			try
			{
				// Loads the last stored diagnosis results; when offline, the exception is
				// swallowed and the function is returned without them.
				func.QueryLastResults();
			}
			catch (OfflineOperationException) {}
			return func; 
		}

		private Calibration
		CreateCalibration()
		{
			return new Calibration(Setup.GlobalContext);
		}

		private SmuZeroCancel
		CreateSmuZeroCancel()
		{
			return new SmuZeroCancel(Setup.GlobalContext);
		}

		private SmuZeroCancel
		Associate(SmuZeroCancel zero)
		{
			// Goes through the lazy properties, so associating may create the unit diagnosis and
			// calibration first.
			this.UnitDiagnosis.Associate(zero);
			this.Calibration.Associate(zero);
			return zero;
		}
		#endregion

		#region File Management

		private bool
		CreateCommonFile(UnitConfiguration config)
		{
			// The file name comes from the unit's model, so a model M is written to
			// UnitConfigM.xml.
			return this.CreateCommonFileBase(config, GetFileName(config));
		}

		private bool
		CreateCommonFileBase(UnitConfiguration config, string file)
		{
			try
			{
				string path = GetCommonConfigDirectory();
				Directory.CreateDirectory(path);	// Not only Windows but also should not care in unix !!!
				
				path = Path.Combine(path, file);
				// FileMode.Create truncates an existing file, and FileShare.Read lets readers open
				// it during the write. Both a serialization failure and an IO failure are logged
				// and return false.
				using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
				{
					XmlSerializer serializer = new XmlSerializer(config.GetType());
					try
					{
						serializer.Serialize(stream, config);
					}
					catch (Exception e)
					{
						Log("Failed in XML serialization to " + path + " : " + e.ToString());
						return false;
					}
				}
				return true;
			}
			catch (Exception e)
			{
				Log(e.ToString());
			}
			return false;
		}

		private UnitConfiguration
		AlterFromFile(UnitConfiguration config, string modelName)
		{
			try
			{
				// Lookup order: the offline file in the user directory, then the offline file in
				// the common directory, then the plain unit file in the common directory. The
				// first file found wins; if none exists, the built-in config is returned
				// unchanged.
				string fileName = ComposeFileName(modelName);
				string offlineFileName = ComposeOfflineFileName(modelName);

				string path = GetUserConfigDirectory();
				Directory.CreateDirectory(path);	// Not only Windows but also should not care in unix !!!
				string dirCommon = GetCommonConfigDirectory();

				//> cascade "Founctions Unit Offline (w/o null smu library)" .xml
				if (!File.Exists(path = Path.Combine(path, offlineFileName)))
				{
					if (!File.Exists(path = Path.Combine(dirCommon, offlineFileName)))
					//> cascade "Founctions Unit (w/o null smu library) " .xml
					{
						if (!File.Exists(path = Path.Combine(dirCommon, fileName)))
						//> tied to "UnitConfiguration" .xml
						{
							return config;
						}
					}
				}
				using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					XmlSerializer serializer = new XmlSerializer(config.GetType());
					try
					{
						// The deserialized layout is passed to Remodel on the built-in config, and
						// its result is returned; a file that fails to deserialize is logged and
						// leaves the built-in config in use.
						return config.Remodel((UnitConfiguration)serializer.Deserialize(stream));
					}
					catch (Exception e)
					{
						Log("Failed in XML deserialization from " + path + " : " + e.ToString());
						return config;
					}
				}
			}
			catch (Exception e)
			{
				Log(e.ToString());
			}
			return config;
		}

		private static string
		GetFileName(UnitConfiguration config)
		{
			return ComposeFileName(config.MainFrame.Model);
		}

		private static string
		ComposeFileName(string modelName)
		{
			// For a model M this gives UnitConfigM.xml; ComposeOfflineFileName gives
			// UnitConfigOfflineM.xml.
			return "UnitConfig" + modelName + ".xml";
		}

		private static string
		ComposeOfflineFileName(string modelName)
		{
			return "UnitConfigOffline" + modelName + ".xml";
		}
		#endregion

		public override void
		EnableNullSmus(bool state)
		{
			// Only sets the flag on the held unit; no function or context is rebuilt here.
			this.unit.UseNullSmus = state;
		}
	}
}
