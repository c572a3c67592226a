/*
 * Holds the behavior configuration for a source/measure mainframe and any appended frames. It
 * keeps a list of control unit IOs, a unit configuration built over them, and function objects
 * such as calibration, port control, diagnosis and zero cancel. The configurator below decides the
 * order of calls. It first recalls or creates a configuration. It then either configures real IOs
 * from its creators, writes the common unit file and rebuilds the subordinates, or builds null
 * IOs, merges a stored unit file and presets the global setup context. Most function objects take
 * the shared static Setup.GlobalContext when they are created, so when they are built relative to
 * a preset matters. Many members lock the configuration instance while they change or read its
 * state.
 */
namespace Agilent.B1500.Instrumentation.Configuration
{
	/// <summary>Represents AgB2900A behavior configuration.</summary>
	[System.Runtime.InteropServices.Guid("6C136B6B-1B95-4209-B602-78AC06CAE1A8"),
	System.Xml.Serialization.XmlRoot("AgB2900AConfiguration", Namespace="Agilent.B1500.Instrumentation.Configuration"),
	Agilent.B1500.Library.FunctionModule(typeof(Agilent.B1500.Instrumentation.Configuration.CodeModule), typeof(Agilent.B1500.Instrumentation.Configuration.DataModule), typeof(Agilent.B1500.Library.ServiceInterface.MachineProfile), ModificationControl=false)]	
	public class AgB2900AConfiguration : Agilent.B1500.Instrumentation.Configuration.SpaConfiguration, Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB2900AConfiguration
	{
		/// <summary>
		/// IOs are kept in frame order. Entry 0 backs the mainframe and the Cuio property. The
		/// current count serves as the slot index of the next appended frame.
		/// </summary>
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ControlUnitIOCollection cuios;
		/// <summary>
		/// The value is copied from each real IO that CreateCuio builds and pushed into each null
		/// IO that CreateNullCuio builds. Null IOs therefore get the frequency last read from
		/// hardware, the value set through LineFrequencyIO, or this default.
		/// </summary>
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Intrinsics.SystLfr.Frequencies lineFrequency;
		/// <summary>
		/// The constructor, configure, mock-up and file merge each replace this object as a whole.
		/// UnitConfigurationIO hands out and stores clones instead of this instance.
		/// </summary>
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration unit;
		/// <summary>
		/// These stay null until their property is first read or ConfigureSubordinates builds them.
		/// </summary>
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.PortControl portControl;
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.MainFrameDiagnosis mainFrameDiagnosis;
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.UnitDiagnosis unitDiagnosis;
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.Calibration calibration;
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.SmuZeroCancel smuZeroCancel;
		private Agilent.B1500.Instrumentation.Models.Spa.Functions.IExternalResourceControlCollection externalResourceControl;
		private Agilent.B1500.Instrumentation.Models.Spa.Functions.IThermometerControl thermometerControl;

		/// <summary>Instantiates the AgB2900A behavior configuration.</summary>
		public AgB2900AConfiguration()
		{
			// Starting with one null IO gives Cuio an entry at index 0 before any configure or
			// mock-up call.
			this.cuios=new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ControlUnitIOCollection();
			this.cuios.Add(new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.NullControlUnitIO());
			this.lineFrequency=Agilent.B1500.Instrumentation.Models.AgB2900A.Intrinsics.SystLfr.Frequencies._50Hz;
			this.unit=new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration();
			this.portControl=null;
			this.unitDiagnosis=null;
			this.calibration=null;
			// External resource and thermometer controls are fixed null implementations. The
			// matching Get overrides return these same instances.
			this.externalResourceControl=new Agilent.B1500.Instrumentation.Models.Spa.Functions.NullExternalResourceControl();
			this.thermometerControl=new Agilent.B1500.Instrumentation.Models.Spa.Functions.NullThermometerControl();
		}

		/// <summary>Bus used to communicate with a group of instruments.</summary>
		public new Agilent.B1500.Instrumentation.Bus.BusConfiguration Bus
		{
			get { return this.bus; }
			// A null assignment becomes a fresh default bus configuration, so CreateCuio never
			// gets a null bus from this setter.
			set { this.bus=value==null ? new Agilent.B1500.Instrumentation.Bus.BusConfiguration() : value; }
		}
		/// <summary>Control unit IO instrument.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.IControlUnitIO Cuio
		{
			// The lock keeps this read out of the gap between Clear and Add in Configure_AgB2900A
			// and MockUp_AgB2900A.
			get { lock(this) { return this.cuios[0]; } }
		}
        /// <summary>Line frequency configuration.</summary>
        public Agilent.B1500.Instrumentation.Models.AgB2900A.Intrinsics.SystLfr.Frequencies LineFrequencyIO
		{
			get { return this.lineFrequency; }
			set { this.lineFrequency=value; }
		}
		/// <summary>Unit configuration.</summary>
		public Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration UnitConfigurationIO
		{
			// Changes to the returned clone have no effect until it is assigned back through the
			// setter.
			get { return (Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration)this.unit.Clone(); }
			// The setter stores a clone of the value, or a new empty configuration for null.
			set { this.unit=value==null ? new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration() : (Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration)value.Clone(); }
		}
		/// <summary>Mainframe configuration.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.IMainFrame MainFrame
		{
			// The value is read through the current unit, so it follows whichever unit a
			// configure, mock-up or file merge last installed.
			get { return this.unit.MainFrame; }
		}

		/// <summary>
		/// This explicit interface member forwards to the public property, so both paths share one
		/// lazily created instance.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.ServiceInterface.IMainFrameDiagnosis Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB2900AConfiguration.MainFrameDiagnosis
		{
			get { return this.MainFrameDiagnosis; }
		}
		/// <summary>Provides system diagnosis through panel and/or printer.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.MainFrameDiagnosis MainFrameDiagnosis
		{
			// The first read builds it from the IO list and caches it. Nothing in this class
			// replaces or disposes it afterwards.
			get { lock(this) { return this.mainFrameDiagnosis==null ? (this.mainFrameDiagnosis=this.CreateMainFrameDiagnosis()) : this.mainFrameDiagnosis; } }
		}
        
        [System.Xml.Serialization.XmlIgnore]
        Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.ICalibration Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB2900AConfiguration.Calibration
        {
            get { return this.Calibration; }
        }
        /// <summary>Controls calibration process and provides calibration data access methods.</summary>
        [System.Xml.Serialization.XmlIgnore]
		public Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.Calibration Calibration
		{
			// ConfigureSubordinates disposes the cached instance and installs a new one. A caller
			// that keeps an earlier reference is left holding the disposed object.
			get { lock(this) { return this.calibration==null ? (this.calibration=this.CreateCalibration()) : this.calibration; } }
		}

		[System.Xml.Serialization.XmlIgnore]
		Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.ServiceInterface.IUnitDiagnosis Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB2900AConfiguration.UnitDiagnosis
		{
			get { return this.UnitDiagnosis; }
		}
		/// <summary>Provides unit diagnosis through panel and/or printer.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.UnitDiagnosis UnitDiagnosis
		{
			// It is built lazily like Calibration, and ConfigureSubordinates disposes and replaces
			// it in the same way.
			get { lock(this) { return this.unitDiagnosis==null ? (this.unitDiagnosis=this.CreateUnitDiagnosis()) : this.unitDiagnosis; } }
		}

		/// <summary>Controls precharge and hold operations initiated by setup.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.PortControl PortControl
		{
			// It is built lazily from the global context at first read. ConfigureSubordinates
			// replaces it with a new instance and calls Idle on that instance.
			get { lock(this) { return this.portControl==null ? (this.portControl=this.CreatePortControl()) : this.portControl; } }
		}

        [System.Xml.Serialization.XmlIgnore]
        Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.IStandbyChannelControl Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB2900AConfiguration.StandbyChannelControl
        {
            get { return this.StandbyChannelControl; }
        }
		/// <summary>Provides standby resource switching.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.StandbyChannelControl StandbyChannelControl
		{
			// Each read gives the shared static control the current Calibration, creating it if
			// needed. The control therefore tracks whichever calibration is current when it is
			// read.
			get { Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.StandbyChannelManager.Control.SetCalibration(this.Calibration);  return Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.StandbyChannelManager.Control; }
		}

        [System.Xml.Serialization.XmlIgnore]
        Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.ISelectorSwitching Agilent.B1500.Instrumentation.Configuration.ServiceInterface.IAgB2900AConfiguration.SelectorSwitching
        {
            get { return this.SelectorSwitching; }
        }
		/// <summary>Provides selector switching for adapter accessory connections to RSU, GNDU, ACU etc.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public Agilent.B1500.Instrumentation.Models.Spa.Functions.SelectorSwitching SelectorSwitching
		{
			// The instance comes from a static member, so every configuration returns the same
			// object.
			get { return Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.SelectorPresetManager.SelectorSwitching; }
		}

		/// <summary>Provides ability to nullify SMU leakage current on zero volt.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.SmuZeroCancel SmuZeroCancel
		{
			// It is built lazily and passed through Associate, which returns it unchanged.
			// ConfigureSubordinates sets the field to null so the next read builds it from the
			// newly preset context.
			get { lock(this) { return this.smuZeroCancel==null ? this.Associate(this.smuZeroCancel=this.CreateSmuZeroCancel()) : this.smuZeroCancel; } }
		}

        /// <summary>Returns the calibration.</summary>
		public override Agilent.B1500.Instrumentation.Models.Spa.Functions.ICalibration GetCalibration()
		{
			// The Get overrides expose the same cached or lazily created objects through
			// base-class types. Reading through either the property or the Get method yields one
			// shared instance.
			return this.Calibration;
		}
		/// <summary>Returns the port control.</summary>
		public override Agilent.B1500.Instrumentation.Models.Spa.Functions.IPortControl GetPortControl()
		{
			return this.PortControl;
		}
		/// <summary>Returns the leakage current cancel.</summary>
		public override Agilent.B1500.Instrumentation.Models.Spa.Functions.ISmuZeroCancel GetSmuZeroCancel()
		{
			return this.SmuZeroCancel;
		}
		/// <summary>Returns the standby channel control.</summary>
		public override Agilent.B1500.Instrumentation.Models.Spa.Functions.IStandbyChannelControl GetStandbyChannelControl()
		{
			return this.StandbyChannelControl;
		}
		/// <summary>Returns the external resource control.</summary>
		public override Agilent.B1500.Instrumentation.Models.Spa.Functions.IExternalResourceControlCollection GetExternalResourceControl()
		{
			return this.externalResourceControl;
		}
		/// <summary>Returns the thermometer control.</summary>
		public override Agilent.B1500.Instrumentation.Models.Spa.Functions.IThermometerControl GetThermometerControl()
		{
			return this.thermometerControl;
		}

		/// <summary>Creates the mainframe with the number of slots needed.</summary>
		/// <param name="model">Mainframe model number.</param>
		/// <param name="creator">A creator for control unit IO.</param>
		public void Configure_AgB2900A(string model, Agilent.B1500.Instrumentation.Configuration.AgB2900AControlUnitIOCreator creator)
		{
			lock(this)
			{
				// The IOs held until now, which the new one replaces, are closed.
				foreach (Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.IControlUnitIO cuio in this.cuios)
					cuio.Close();
				// If CreateCuio throws after this Clear, the exception leaves the list empty and
				// the unit unchanged.
				this.cuios.Clear();
				this.cuios.Add(this.CreateCuio(creator));
				// Both the mainframe and the unit configuration receive entry 0, and the given
				// model string is used as is. Later appends extend this unit.
				this.unit=new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration(new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.MainFrame(model, this.cuios[0]), this.cuios[0]);
			}
		}
		/// <summary>Appends expansion frame to the mainframe.</summary>
		/// <param name="creator">A creator for control unit IO.</param>
		public void Append_AgB2900A(Agilent.B1500.Instrumentation.Configuration.AgB2900AControlUnitIOCreator creator)
		{
			lock(this)
			{
				// The count before the add is the new slot index. After Configure the count is 1,
				// so the first append uses index 1 and ModelNames[1]. An index beyond ModelNames
				// throws after the IO has already been added.
				int index=this.cuios.Count;

				this.cuios.Add(this.CreateCuio(creator));
				this.unit.AppendConfiguration(index, Agilent.B1500.Instrumentation.Configuration.ConfigurationManager.ModelNames[index], this.cuios.Last);
			}
		}
		/// <summary>Sets global context.</summary>
		public void SetGlobalContext()
		{
			// Presets the shared context from the current unit, all IOs and MockupMatrixContext.
			// ConfigureSubordinates uses CreateMatrixContext instead. No function object is
			// rebuilt here.
			lock(this) {this.PresetSpaGlobalContext(Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.Setup.PresetGlobal(new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.SetupContext(this.unit, this.cuios, this.MockupMatrixContext()))); }
		}
		/// <summary>Creates the mainframe with the number of slots mock up.</summary>
		/// <param name="model">Mainframe model number.</param>
		public void MockUp_AgB2900A(string model)
		{
			lock(this)
			{
				// The IOs held until now, which the null one replaces, are closed.
				foreach (Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.IControlUnitIO cuio in this.cuios)
					cuio.Close();
				this.cuios.Clear();
				// No creator runs on this path, so lineFrequency keeps its current value and is
				// copied into the null IO.
				this.cuios.Add(this.CreateNullCuio());
				this.unit=Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration.CreateAgB2900AMockUp(model, this.cuios[0]);
			}
		}
		/// <summary>Appends expansion frame mock up to the mainframe.</summary>
		public void Append_MockUp_AgB2900A()
		{
			lock(this)
			{
				// As in Append_AgB2900A, the count taken before the add selects both the slot
				// index and the model name.
				int index=this.cuios.Count;

				this.cuios.Add(this.CreateNullCuio());
				this.unit.AppendConfiguration(index, Agilent.B1500.Instrumentation.Configuration.ConfigurationManager.ModelNames[index], this.cuios.Last);
			}
		}

		/// <summary>Queries model.</summary>
		public override Agilent.B1500.Instrumentation.Configuration.ServiceInterface.SpaModel QuerySpaModel()
		{
			// Each accepted model string, variants included, maps onto one of four model values.
			// Any other string falls through to the exception below.
			switch (this.unit.MainFrame.Model)
			{
				case "B2901A":
				case "B2901BL":
				case "B2901B": return Agilent.B1500.Instrumentation.Configuration.ServiceInterface.SpaModel.B2901B;
				case "B2902A":
				case "B2902B": return Agilent.B1500.Instrumentation.Configuration.ServiceInterface.SpaModel.B2902B;
				case "B2911A":
				case "B2910BL":
				case "B2911B": return Agilent.B1500.Instrumentation.Configuration.ServiceInterface.SpaModel.B2911B;
				case "B2912A":
				case "B2912B": return Agilent.B1500.Instrumentation.Configuration.ServiceInterface.SpaModel.B2912B;
			}

			throw new System.InvalidOperationException();
		}
		/// <summary>Returns model name.</summary>
		public override string QuerySpaModelName()
		{
			// The raw string is returned, so it can name a model that QuerySpaModel rejects.
			return this.unit.MainFrame.Model;
		}

		/// <summary>Release underlying resources.</summary>
		protected override void Dispose(bool disposing)
		{
			// Only calibration and unit diagnosis objects that were actually created are disposed.
			// IOs are closed but remain in the list.
			if (disposing)
			{
				if (this.calibration!=null) this.calibration.Dispose();
				if (this.unitDiagnosis!=null) this.unitDiagnosis.Dispose();

				foreach (Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.IControlUnitIO cuio in this.cuios)
					cuio.Close();
			}

			base.Dispose(disposing);
		}

		/// <summary>Queries pluggable ResourceSet of matrix</summary>
		protected override Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.IResourceDescriptorSet QueryMatrixPluggableResourceSet()
		{
			// The descriptors come from the unit held at call time, so they change when the unit
			// is replaced.
			return this.unit.MasklessMap.GetResourceDescriptors();
		}

		/// <summary>Configures subordinates.</summary>
		public void ConfigureSubordinates()
		{
			// setup
			this.PresetSpaGlobalContext(Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.Setup.PresetGlobal(new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.SetupContext(this.unit, this.cuios, this.CreateMatrixContext())));

			// port control
			this.portControl=this.CreatePortControl();
			// A setup failure from Idle is logged by its message and does not stop the steps that
			// follow. The previous port control is replaced without being disposed.
			try {this.portControl.Idle();} catch (Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.SetupException e) {Agilent.B1500.Instrumentation.Configuration.SpaConfiguration.Log(e.NlsMessage);}

			// unit diagnosis
			if (this.unitDiagnosis!=null) this.unitDiagnosis.Dispose();
			// Diagnosis and calibration are created after the preset above because their
			// constructors read Setup.GlobalContext when called. Created earlier, they would take
			// whatever context was there before.
			this.unitDiagnosis=this.CreateUnitDiagnosis();

			// calibration
			if (this.calibration!=null) this.calibration.Dispose();
			// The old calibration is disposed before its replacement is built.
			// StandbyChannelControl hands the new one to the shared control on its next read.
			this.calibration=this.CreateCalibration();

			// zero cancel: created again on its next read, from the new context
			this.smuZeroCancel=null;
		}

		private Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ControlUnitIO CreateCuio(Agilent.B1500.Instrumentation.Configuration.AgB2900AControlUnitIOCreator creator)
		{
			// The creator receives the bus held now. Copying the IO's line frequency back means
			// the last real IO created sets the value that later null IOs receive.
			Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ControlUnitIO cuio=creator.Create(this.bus);

			this.lineFrequency=cuio.LineFrequency;

			return cuio;
		}
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.NullControlUnitIO CreateNullCuio()
		{
			// The null IO takes the stored line frequency: the constructor default, the last real
			// IO's value, or whatever LineFrequencyIO set.
			Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.NullControlUnitIO cuio=new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.NullControlUnitIO();

			cuio.LineFrequency=this.lineFrequency;

			return cuio;
		}
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.MainFrameDiagnosis CreateMainFrameDiagnosis()
		{
			// It receives the whole IO list, unlike the other Create helpers, which take the
			// global context.
			return new Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.MainFrameDiagnosis(this.cuios);
		}
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.UnitDiagnosis CreateUnitDiagnosis()
		{
			// The Create helpers for unit diagnosis, calibration, port control and zero cancel
			// read Setup.GlobalContext at call time. They depend on PresetSpaGlobalContext having
			// run beforehand.
			return new Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.UnitDiagnosis(Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.Setup.GlobalContext);
		}
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.Calibration CreateCalibration()
		{
			return new Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.Calibration(Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.Setup.GlobalContext);
		}
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.PortControl CreatePortControl()
		{
			return new Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.PortControl(Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.Setup.GlobalContext);
		}
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.SmuZeroCancel CreateSmuZeroCancel()
		{
			return new Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.SmuZeroCancel(Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.Setup.GlobalContext);
		}
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.SmuZeroCancel Associate(Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.SmuZeroCancel zero)
		{
			return zero;
		}

		/// <summary>Writes the unit configuration to the common configuration file.</summary>
		public bool CreateCommonFile()
		{
			// The current unit is written under the lock. The file name comes from its mainframe
			// model, so a model string M gives UnitConfigM.xml.
			lock(this) {return this.CreateCommonFile(this.unit);}
		}
		private bool CreateCommonFile(Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration config)
		{
			return this.CreateCommonFileBase(config, GetFileName(config));
		}
		private bool CreateCommonFileBase(Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration config, string file)
		{
			try
			{
				// The result is true only when the directory, the file and serialization all
				// succeed. Every failure is logged and returns false instead of throwing.
				string path=Agilent.B1500.Instrumentation.Configuration.SpaConfiguration.GetCommonConfigDirectory();
				
				// ディレクトリ作成
				System.IO.Directory.CreateDirectory(path);
				path=System.IO.Path.Combine(path, file);

				// FileMode.Create truncates an existing file. FileShare.Read lets other readers
				// open it while it is being written.
				using (System.IO.FileStream stream=new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read))
				{
					// The serializer is built for the runtime type, so a subclass of the unit
					// configuration is written with its own members.
					System.Xml.Serialization.XmlSerializer serializer=new System.Xml.Serialization.XmlSerializer(config.GetType());

					try
					{
						serializer.Serialize(stream, config);
					}
					catch (System.Exception e)
					{
						Agilent.B1500.Instrumentation.Configuration.SpaConfiguration.Log("Failed in XML serialization to "+path+" : "+e.ToString());
						return false;
					}
				}

				return true;
			}
			catch (System.Exception e) {Agilent.B1500.Instrumentation.Configuration.SpaConfiguration.Log(e.ToString()); return false;}
		}
		/// <summary>Alters the unit configuration from the stored configuration file.</summary>
		public void AlterFromFile()
		{
			lock(this)
			{
				// The unit is replaced by the merged result. Null IOs are then appended until
				// every slot named in the result has an IO.
				this.unit=this.AlterFromFile(this.unit);

				// numSlot starts at 1 for the mainframe. In each SlotConfiguration entry, the text
				// before the first comma is parsed as a slot number s, and s+1 raises numSlot when
				// larger. Entries '0,...' and '2,...' give numSlot 3, so a list holding one IO
				// gains two null IOs. Entries that fail to parse are skipped.
				int numSlot=1;

				for (int i=0; i<this.unit.SlotConfiguration.Length; i++)
				{
					int slot=0;
					if (int.TryParse(this.unit.SlotConfiguration[i].Split(',')[0], out slot)) if ((++slot)>numSlot) numSlot=slot;
				}

				// The loop only ever adds. Existing IOs, real ones included, are kept even when
				// the file names fewer slots.
				for (int i=this.cuios.Count; i<numSlot; i++)
					this.cuios.Add(this.CreateNullCuio());
			}
		}
		private Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration AlterFromFile(Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration config)
		{
			try
			{
				// Lookup order is the offline file in the user directory, then the offline file in
				// the common directory, then the common file in the common directory, and the
				// first that exists is read. With none present the caller's config comes back
				// unchanged. The user directory is created either way.
				string common=GetFileName(config), offline=GetOfflineFileName(config), file=Agilent.B1500.Instrumentation.Configuration.SpaConfiguration.GetUserConfigDirectory();

				// ディレクトリ作成
				System.IO.Directory.CreateDirectory(file);

				// 個別ファイル読み込み
				if (!System.IO.File.Exists(file=System.IO.Path.Combine(Agilent.B1500.Instrumentation.Configuration.SpaConfiguration.GetUserConfigDirectory(), offline)))
				{
					if (!System.IO.File.Exists(file=System.IO.Path.Combine(Agilent.B1500.Instrumentation.Configuration.SpaConfiguration.GetCommonConfigDirectory(), offline)))
					{
						// 共通ファイル読み込み
						if (!System.IO.File.Exists(file=System.IO.Path.Combine(Agilent.B1500.Instrumentation.Configuration.SpaConfiguration.GetCommonConfigDirectory(), common))) return config;
					}
				}

				// Any exception outside the inner try, such as an I/O or directory failure, is
				// logged by the outer catch, which returns the caller's config.
				using (System.IO.FileStream stream=new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
				{
					System.Xml.Serialization.XmlSerializer serializer=new System.Xml.Serialization.XmlSerializer(config.GetType());

					try
					{
						// DTD processing is prohibited and no resolver is set, so reading the
						// stored XML cannot pull in external entities or documents.
						System.Xml.XmlReaderSettings settings=new System.Xml.XmlReaderSettings();
						settings.DtdProcessing=System.Xml.DtdProcessing.Prohibit;
						settings.XmlResolver=null;

						// The deserialized unit is combined with the caller's current MainFrame
						// through Update, and Update's result becomes the return value.
						using (System.Xml.XmlReader reader=System.Xml.XmlReader.Create(stream, settings))
							return ((Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration)serializer.Deserialize(reader)).Update(config.MainFrame);
					}
					catch (System.Exception e)
					{
						// A parse or cast failure is logged with the file path, and the
						// configuration held so far is kept.
						Agilent.B1500.Instrumentation.Configuration.SpaConfiguration.Log("Failed in XML deserialization from "+file+" : "+e.ToString());

						return config;
					}
				}
			}
			catch (System.Exception e) {Agilent.B1500.Instrumentation.Configuration.SpaConfiguration.Log(e.ToString()); return config;}
		}
		private static string GetFileName(Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration config)
		{
			return ComposeFileName(config.MainFrame.Model);
		}
		private static string ComposeFileName(string modelName)
		{
			// A model string M gives UnitConfigM.xml. The offline name below inserts Offline after
			// UnitConfig, giving UnitConfigOfflineM.xml.
			return "UnitConfig"+modelName+".xml";
		}
		private static string GetOfflineFileName(Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.UnitConfiguration config)
		{
			return "UnitConfigOffline"+config.MainFrame.Model+".xml";
		}

        /// <summary>Enable or disable to use null SMU.</summary>
		public override void EnableNullSmus(bool state)
		{
			// The flag applies to the unit held at this moment. The call takes no lock.
			this.unit.UseNullSmus=state;
		}
    }

    /// <summary>A list of AgB2900AControlUnitIOCreator objects.</summary>
	public class AgB2900AControlUnitIOCreatorCollection
	{
		/// <summary>Control unit IO creators.</summary>
		protected System.Collections.ArrayList cuioCreators;
		/// <summary>Initializes a new instance of the collection.</summary>
		public AgB2900AControlUnitIOCreatorCollection()
		{
			// The list is backed by an untyped ArrayList. Add accepts only creators, and the
			// indexer casts back, so an index outside 0 to Count-1 throws.
			this.cuioCreators=new System.Collections.ArrayList();
		}
		/// <summary>A creator of control unit driver.</summary>
		/// <param name="index">The index for a creator of control unit driver in the collection.</param>
		public AgB2900AControlUnitIOCreator this[int index]
		{
			get {return (AgB2900AControlUnitIOCreator)this.cuioCreators[index];}
		}
		/// <summary>Adds the new element.</summary>
		/// <param name="creator">A control unit IO creator to be added.</param>
		public void Add(AgB2900AControlUnitIOCreator creator)
		{
			this.cuioCreators.Add(creator);
		}
		/// <summary>Returns the total number of control unit IO creator.</summary>
		public int Count
		{
			get {return this.cuioCreators.Count;}
		}
	}

	/// <summary>Operates the AgB2900A behavior configurator.</summary>
	public class AgB2900AConfigurator : Agilent.B1500.Instrumentation.Configuration.SpaConfigurator
	{
		/// <summary>Mainframe model</summary>
		protected string model;
		/// <summary>Configuration that this class configures.</summary>
		protected Agilent.B1500.Instrumentation.Configuration.AgB2900AConfiguration configuration;
		/// <summary>Control unit IO creators default.</summary>
		protected Agilent.B1500.Instrumentation.Configuration.AgB2900AControlUnitIOCreatorCollection cuioCreators;
		/// <summary>Instantiates the behavior configurator of AgB2900A.</summary>
		public AgB2900AConfigurator(string model)
		{
			this.model=model;
			this.configuration=null;
			this.cuioCreators=new Agilent.B1500.Instrumentation.Configuration.AgB2900AControlUnitIOCreatorCollection();
			// One default creator is present from the start, so PollConfiguration has an entry 0
			// even if AllocateGpibControlUnitIOCreator is never called.
			this.cuioCreators.Add(new Agilent.B1500.Instrumentation.Configuration.AgB2900AControlUnitIOCreator(string.Empty));
		}

		/// <summary>Release underlying resources.</summary>
		protected override void Dispose(bool disposing)
		{
			// The configuration is disposed only on explicit disposal and only when one is held.
			if (disposing && this.configuration!=null) this.configuration.Dispose();

			base.Dispose(disposing);
		}
		
		/// <summary>Returns the behavior configurator.</summary>
		protected override Agilent.B1500.Instrumentation.Configuration.SpaConfiguration GetConfiguration()
		{
			return this.configuration;
		}
		/// <summary>Recalls the behavior configurator.</summary>
		protected override Agilent.B1500.Instrumentation.Configuration.SpaConfiguration RecallConfiguration()
		{
			// The recalled configuration is stored in the field as well as returned.
			return this.configuration=Recall();
		}
		/// <summary>Nullifies the behavior configurator.</summary>
		protected override void NullifyConfiguration()
		{
			// The finally block clears the field even if Dispose throws.
			try {if (this.configuration!=null) this.configuration.Dispose();} finally {this.configuration=null;}
		}


		/// <summary>Allocates GPIB board for USBGPIB IF</summary>
		protected override void AllocateGpibControlUnitIOCreator(string gpibs)
		{
			// The creator list is rebuilt with one creator per ';'-separated piece, in order. For
			// example, 'a;b' gives two creators: entry 0 for the mainframe and entry 1 for one
			// appended frame. A null string throws on Split.
			string[] gpibSplit=gpibs.Split(';');
			this.cuioCreators=new Agilent.B1500.Instrumentation.Configuration.AgB2900AControlUnitIOCreatorCollection();
            foreach (string s in gpibSplit)
			    this.cuioCreators.Add(new Agilent.B1500.Instrumentation.Configuration.AgB2900AControlUnitIOCreator(s));
		}

		/// <summary>Polls the configuration.</summary>
		protected override void PollConfiguration()
		{
			// create AgB2900A 
			this.configuration.Configure_AgB2900A(this.model, this.cuioCreators[0]);

			// append additional slot
			for (int i=1; i<this.cuioCreators.Count; i++)
				this.configuration.Append_AgB2900A(this.cuioCreators[i]);

			// All frames are configured before the common file is written. ConfigureSubordinates
			// runs last, so the preset context and the function objects see the full unit and IO
			// list.
			this.configuration.CreateCommonFile();
			this.configuration.ConfigureSubordinates();
		}
		/// <summary>Mocks up the configuration.</summary>
		protected override void MockUpConfiguration()
		{
			// recalling AgB2900A 
			(this.configuration=Recall()).MockUp_AgB2900A(this.model);

			// appending defined slots
			for (int i=1; i<Agilent.B1500.Instrumentation.Configuration.ConfigurationManager.ModelNames.Length; i++)
				this.configuration.Append_MockUp_AgB2900A();

			// The mock-up runs in a fixed order: a null mainframe, one null frame per remaining
			// model name, then the stored file merge, which may add more null IOs, then the
			// context preset. Function objects are not built here; their properties create them on
			// first read.
			this.configuration.AlterFromFile();

			// setup
			this.configuration.SetGlobalContext();
		}

		/// <summary>Recalls the behavior configurator.</summary>
		protected static Agilent.B1500.Instrumentation.Configuration.AgB2900AConfiguration Recall()
		{
			// When the module system supplies no default instance, a plain constructed
			// configuration is used instead. Other exceptions propagate to the caller.
			try {return (Agilent.B1500.Instrumentation.Configuration.AgB2900AConfiguration)Agilent.B1500.Library.FunctionModule.CreateDefaultModuleInstance(typeof(Agilent.B1500.Instrumentation.Configuration.AgB2900AConfiguration));}
			catch (Agilent.B1500.Library.ServiceInterface.ModuleNotFoundException) {return new Agilent.B1500.Instrumentation.Configuration.AgB2900AConfiguration();}
		}
	}
}
