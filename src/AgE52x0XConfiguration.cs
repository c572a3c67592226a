/*
 * Keeps the saved setup of an E52x0X-family unit and builds the function objects that act on it:
 * main frame diagnosis, port control, unit diagnosis, calibration and zero cancel. Configure opens
 * a new control unit IO through the given creator and builds a unit configuration from it. It
 * writes that configuration as XML to the common config directory, presets the global setup
 * context, and then recreates each function object against that context. The MockUp methods
 * instead pair a null IO with a mock unit configuration, overlaid from a saved XML file when one
 * exists. One lock object guards the IO, the lazily created members and all of these rebuilds.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

using Primitives=Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives;
using Primitives_ServiceInterface=Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface;
using Intrinsics=Agilent.B1500.Instrumentation.Models.AgE5270B.Intrinsics;
using Functions=Agilent.B1500.Instrumentation.Models.AgE5270B.Functions;
using Functions_ServiceInterface=Agilent.B1500.Instrumentation.Models.AgE5270B.Functions.ServiceInterface;


namespace Agilent.B1500.Instrumentation.Configuration
{
	/// <summary>
	/// モジュールの設定管理。
	/// </summary>
	[XmlRoot("AgE52x0XConfiguration", Namespace="Agilent.B1500.Instrumentation.Configuration")]
	[System.Runtime.InteropServices.Guid("DB8A365A-7666-4F1B-9659-38FC9A51AAD6")]
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(Library.ServiceInterface.MachineProfile), ModificationControl=false)]
	public class AgE52x0XConfiguration : SpaConfiguration, IAgE5270BConfiguration
	{
		/// <summary>
		/// Lock taken by Cuio, the lazy getters, Configure and the MockUp methods.
		/// ConfigureSubordinates and the Create helpers do not take it themselves, so they run
		/// under whichever caller holds it.
		/// </summary>
		private readonly object sync;

		/// <summary>
		/// Null until Configure, a MockUp method or the first MainFrameDiagnosis read creates one.
		/// Each replacement closes the previous IO.
		/// </summary>
		private Primitives.IControlUnitIO cuio;

		/// <summary>
		/// Starts at 50 Hz and is overwritten by each real IO that CreateCuio opens. It is copied
		/// into null IOs, so mock units keep the last known line frequency.
		/// </summary>
		private Intrinsics.XxLfq.Frequencies lineFrequency;

		/// <summary>
		/// Live unit configuration; the serializer and outside callers only ever see clones of it
		/// through UnitConfigurationIO.
		/// </summary>
		private Primitives.UnitConfiguration unit;

		/// <summary>
		/// This field and the three below it stay null until their property is first read or
		/// Configure builds them; Configure disposes any existing instance before replacing it.
		/// </summary>
		private Functions.MainFrameDiagnosis mainFrameDiagnosis;

		private Functions.PortControl portControl;

		private Functions.UnitDiagnosis unitDiagnosis;

		private Functions.Calibration calibration;

		/// <summary>
		/// Configure resets this to null instead of building it, so the next read creates it and
		/// links it to the current diagnosis and calibration.
		/// </summary>
		private Functions.SmuZeroCancel smuZeroCancel;


		/// <summary>
		/// Creator stored by Configure; while it is null, CreateCuio builds one from the bus's GPIB
		/// settings.
		/// </summary>
		private AgE52x0XControlUnitIOCreator cuioCreator;

		/// <summary>
		/// Set to a null-object implementation here and never reassigned in this class.
		/// </summary>
		private Models.Spa.Functions.IThermometerControl thermometerControl;

		private Models.Spa.Functions.IExternalResourceControlCollection externalResourceControl;


		/// <summary>
		/// Initializes a new instance of the <see cref="AgE52x0XConfiguration"/> class.
		/// </summary>
		public AgE52x0XConfiguration ()
		{
			this.sync = new object();
			this.cuio = null;
			this.lineFrequency = Intrinsics.XxLfq.Frequencies.Hz50;
			this.unit = new Primitives.UnitConfiguration();
			this.mainFrameDiagnosis = null;
			this.portControl = null;
			this.unitDiagnosis = null;
			this.calibration = null;
			this.smuZeroCancel = null;
			this.thermometerControl = new NullThermometerControl();
			this.externalResourceControl = new NullExternalResourceControl();
			this.cuioCreator = null;
		}


		public BusConfiguration Bus
		{
			// A null value becomes a default BusConfiguration, so CreateCuio can always read
			// bus.Gpib after deserialization.
			set { this.bus = (value != null) ? value : new BusConfiguration(); }
			get { return this.bus; }
		}

		/// <summary>
		/// Read under the lock, so a caller does not get an IO while Configure or a MockUp method
		/// is still swapping it.
		/// </summary>
		[XmlIgnore]
		public Primitives.IControlUnitIO Cuio
		{ get { lock (sync) { return this.cuio; }}}

		public Intrinsics.XxLfq.Frequencies LineFrequencyIO
		{
			set { this.lineFrequency = value; }
			get { return this.lineFrequency; }
		}

		public Primitives.UnitConfiguration UnitConfigurationIO
		{
			// Both accessors clone, so callers never share the live object. Setting null stores a
			// fresh default configuration.
			set { this.unit = (value != null) ? (Primitives.UnitConfiguration)value.Clone() : new Primitives.UnitConfiguration(); }
			get { return (Primitives.UnitConfiguration)this.unit.Clone(); }
		}

		[XmlIgnore]
		public Primitives_ServiceInterface.IMainFrame MainFrame
		{
			get
			{
				// Returns the live unit's main frame, not a clone, and reads it without taking the
				// lock.
				return this.unit.MainFrame;
			}
		}

		[XmlIgnore]
		Models.Spa.Functions.ServiceInterface.ICalibration IAgE5270BConfiguration.Calibration
		{ get { return this.Calibration; }}

		[XmlIgnore]
		public Functions.Calibration Calibration
		{
			get
			{
				lock (sync)
				{
					// Creates the calibration on the first read, from the global setup context
					// current at that moment.
					return this.calibration != null ? this.calibration : (this.calibration = this.CreateCalibration());
				}
			}
		}

		[XmlIgnore]
		Functions_ServiceInterface.IUnitDiagnosis IAgE5270BConfiguration.UnitDiagnosis
		{ get { return this.UnitDiagnosis; }}

		[XmlIgnore]
		public Functions.UnitDiagnosis UnitDiagnosis
		{
			get
			{
				lock (sync)
				{
					return this.unitDiagnosis != null ? this.unitDiagnosis : (this.unitDiagnosis = this.CreateUnitDiagnosis());
				}
			}
		}


		[XmlIgnore]
		public Functions.PortControl PortControl
		{
			get
			{
				lock (sync)
				{
					return this.portControl != null ? this.portControl : (this.portControl = this.CreatePortControl());
				}
			}
		}

		[XmlIgnore]
		Models.Spa.Functions.ServiceInterface.IStandbyChannelControl IAgE5270BConfiguration.StandbyChannelControl
		{ get { return this.StandbyChannelControl; }}

		[XmlIgnore]
		public Functions.StandbyChannelControl StandbyChannelControl
		{
			get
			{
				// The control is a shared static instance; each read reattaches it to this
				// configuration's Calibration, creating that calibration if needed.
				Functions.StandbyChannelManager.Control.SetCalibration(this.Calibration);
				return Functions.StandbyChannelManager.Control;
			}
		}

		[XmlIgnore]
		Models.Spa.Functions.ServiceInterface.ISelectorSwitching IAgE5270BConfiguration.SelectorSwitching
		{ get { return this.SelectorSwitching; }}

		[XmlIgnore]
		public Models.Spa.Functions.SelectorSwitching SelectorSwitching
		{	
			// Shared static instance from SelectorPresetManager, independent of this object's
			// state.
			get { return Functions.SelectorPresetManager.SelectorSwitching; }
		}

		[XmlIgnore]
		Models.Spa.Functions.ServiceInterface.ISmuZeroCancel IAgE5270BConfiguration.SmuZeroCancel
		{ get { return this.SmuZeroCancel; }}

		[XmlIgnore]
		public Functions.SmuZeroCancel SmuZeroCancel
		{
			get
			{
				// On the first read after construction or Configure, Associate links the new
				// object to UnitDiagnosis and Calibration, which may create those too. Their
				// getters take the same lock again, which Monitor allows on the thread that
				// already holds it.
				lock (sync) { return this.smuZeroCancel == null ? this.Associate(this.smuZeroCancel = this.CreateSmuZeroCancel()) : this.smuZeroCancel; }
			}
		}

		[XmlIgnore]
		public Primitives_ServiceInterface.IAccessory Accessory
		{
			get
			{
				return this.unit.Accessory;
			}
		}


		/// <summary>
		/// Gets the query main frame diagnosis.
		/// </summary>
		/// <value>The query main frame diagnosis.</value>
		[XmlIgnore]
		Functions_ServiceInterface.IMainFrameDiagnosis IAgE5270BConfiguration.MainFrameDiagnosis
		{ get { return this.MainFrameDiagnosis; }}

		/// <summary>
		/// Gets the query main frame diagnosis.
		/// </summary>
		/// <value>The query main frame diagnosis.</value>
		[XmlIgnore]
		public Functions.MainFrameDiagnosis MainFrameDiagnosis
		{
			get
			{
				lock (sync)
				{
					return this.mainFrameDiagnosis != null ? this.mainFrameDiagnosis : (this.mainFrameDiagnosis = this.CreateMainFrameDiagnosis());
				}
			}
		}

		/// <summary>
		/// Gets the asu mounting.
		/// </summary>
		/// <value>The asu mounting.</value>
		[XmlIgnore]
		Functions_ServiceInterface.IAsuMounting IAgE5270BConfiguration.AsuMounting
		{ get { return this.AsuMounting; }}

		/// <summary>
		/// Gets the asu mounting.
		/// </summary>
		/// <value>The asu mounting.</value>
		[XmlIgnore]
		public Functions.AsuMounting AsuMounting
		{
			get
			{
				// Shared static instance from AsuPresetManager.
				return Functions.AsuPresetManager.AsuMounting;
			}
		}

		/// <summary>
		/// The whole rebuild runs under the lock, so a lazy getter on another thread waits until
		/// every new object is in place.
		/// </summary>
		public void Configure (AgE52x0XControlUnitIOCreator creator)
		{
			lock (sync)
			{
				this.cuioCreator = creator;
				this.ConfigureSubordinates();
			}
		}

		public override Models.Spa.Functions.ICalibration GetCalibration ()
		{
			return this.Calibration;
		}

		public override Models.Spa.Functions.IPortControl GetPortControl ()
		{
			return this.PortControl;
		}

		public override Models.Spa.Functions.ISmuZeroCancel GetSmuZeroCancel ()
		{
			return this.SmuZeroCancel;
		}

		public override Models.Spa.Functions.IStandbyChannelControl GetStandbyChannelControl ()
		{
			return this.StandbyChannelControl;
		}

		/// <summary>
		/// This and GetThermometerControl return the null objects set in the constructor.
		/// </summary>
		public override Models.Spa.Functions.IExternalResourceControlCollection GetExternalResourceControl ()
		{
			return this.externalResourceControl;
		}

		public override Models.Spa.Functions.IThermometerControl GetThermometerControl ()
		{
			return this.thermometerControl;
		}


		/// <summary>
		/// Order matters: the IO comes before the unit configuration built from it. The global
		/// context must be preset before PortControl, UnitDiagnosis and Calibration are created,
		/// because their constructors read Primitives.Setup.GlobalContext. The result of
		/// CreateCommonFile is ignored, so a failed write is only logged.
		/// </summary>
		private void ConfigureSubordinates ()
		{
			// (1) CONTROL UNIT IO: a new one, through the creator given
			this.cuio = this.CreateCuio();

			// (2) UNIT CONFIGURATION
			this.CreateCommonFile(this.unit = new Primitives.UnitConfiguration(this.cuio));

			// (3) BASIC SETUP
			PresetSpaGlobalContext(Primitives.Setup.PresetGlobal(
				new Primitives.SetupContext(this.unit, this.cuio, CreateMatrixContext())
			));

			// (4) MAIN FRAME
			if (this.mainFrameDiagnosis != null) this.mainFrameDiagnosis.Dispose();
			this.mainFrameDiagnosis = this.CreateMainFrameDiagnosis();

			// (5) PORT CONTROL
			this.portControl = this.CreatePortControl();
			// A SetupException from Idle is logged and the rebuild continues; any other exception
			// leaves Configure with the later steps undone.
			try
			{
				this.portControl.Idle();
			}
			catch (SetupException exc)
			{
				SpaConfiguration.Log(exc.NlsMessage);
			}

			// (6) UNIT DIAGNOSIS
			if (this.unitDiagnosis != null) this.unitDiagnosis.Dispose();
			// CreateUnitDiagnosis tolerates an offline unit while it loads the last results.
			this.unitDiagnosis = this.CreateUnitDiagnosis();

			// (7) CALIBRATION
			if (this.calibration != null) this.calibration.Dispose();
			this.calibration = this.CreateCalibration();

			// (8) ZERO CANCEL: created again on its next read, from the new context and linked to
			// the new diagnosis and calibration
			this.smuZeroCancel = null;
		}


		/// <summary>
		/// Uses a null IO so no instrument is contacted. The mock configuration for "E5260A" is
		/// replaced by a saved file if AlterFromFile finds one. Unlike Configure, it writes no
		/// common file and leaves existing function objects as they are.
		/// </summary>
		public void MockUpE5260A ()
		{
			lock (this.sync)
			{
				this.cuio = this.CreateNullCuio();
				this.unit = this.AlterFromFile(Primitives.UnitConfiguration.MockUpE5260A(this.cuio, "E5260A"));

				PresetSpaGlobalContext(Primitives.Setup.PresetGlobal(
					new Primitives.SetupContext(this.unit, this.cuio, MockupMatrixContext())
				));
			}
		}

		/// <summary>
		/// Same steps as MockUpE5260A, for the "E5262A" model.
		/// </summary>
		public void MockUpE5262A ()
		{
			lock (this.sync)
			{
				this.cuio = this.CreateNullCuio();
				this.unit = this.AlterFromFile(Primitives.UnitConfiguration.MockUpE5262A(this.cuio, "E5262A"));

				PresetSpaGlobalContext(Primitives.Setup.PresetGlobal(
					new Primitives.SetupContext(this.unit, this.cuio, MockupMatrixContext())
				));
			}
		}

		/// <summary>
		/// Same steps as MockUpE5260A, for the "E5263A" model.
		/// </summary>
		public void MockUpE5263A ()
		{
			lock (this.sync)
			{
				this.cuio = this.CreateNullCuio();
				this.unit = this.AlterFromFile(Primitives.UnitConfiguration.MockUpE5263A(this.cuio, "E5263A"));

				PresetSpaGlobalContext(Primitives.Setup.PresetGlobal(
					new Primitives.SetupContext(this.unit, this.cuio, MockupMatrixContext())
				));
			}
		}

		/// <summary>
		/// Same steps as MockUpE5260A, for the "E5270B" model.
		/// </summary>
		public void MockUpE5270B ()
		{
			lock (this.sync)
			{
				this.cuio = this.CreateNullCuio();
				this.unit = this.AlterFromFile(Primitives.UnitConfiguration.MockUpE5270B(this.cuio, "E5270B"));

				PresetSpaGlobalContext(Primitives.Setup.PresetGlobal(
					new Primitives.SetupContext(this.unit, this.cuio, MockupMatrixContext())
				));
			}
		}

		/// <summary>
		/// Maps the main frame model string, for example "E5263A" to SpaModel.E5263A. Any other
		/// string throws InvalidOperationException.
		/// </summary>
		public override SpaModel QuerySpaModel ()
		{
			switch (this.unit.MainFrame.Model)
			{
				case "E5260A": return SpaModel.E5260A;
				case "E5262A": return SpaModel.E5262A;
				case "E5263A": return SpaModel.E5263A;
				case "E5270B": return SpaModel.E5270B;
			}

			throw new InvalidOperationException();
		}

		public override string QuerySpaModelName ()
		{
			return this.unit.MainFrame.Model;
		}


		/// <summary>
		/// Disposes the created function objects that have Dispose before closing the IO they were
		/// built on.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				if (this.calibration != null) this.calibration.Dispose();
				if (this.unitDiagnosis != null) this.unitDiagnosis.Dispose();
				if (this.mainFrameDiagnosis != null) this.mainFrameDiagnosis.Dispose();
				if (this.cuio != null) this.cuio.Close();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Concatenates SMU descriptors and then GNDU descriptors from the maskless map. With 4
		/// SMUs and 1 GNDU, the array has 5 entries and the GNDU is at index 4.
		/// </summary>
		protected override IResourceDescriptorSet QueryMatrixPluggableResourceSet ()
		{
			Primitives.ResourceMap map = this.unit.MasklessMap;
			Primitives_ServiceInterface.SmuDescriptorSet smus = map.GetSmuDescriptors();
			Primitives_ServiceInterface.SmuDescriptorSet gndus = map.GetGnduDescriptors();

			int count = 0;
			count += smus.Count;
			count += gndus.Count;
			ResourceDescriptor[] all = new ResourceDescriptor[count];

			int offset = 0;
			Array.Copy(smus.ToArray(), 0, all, offset, smus.Count); offset += smus.Count;
			Array.Copy(gndus.ToArray(), 0, all, offset, gndus.Count); offset += gndus.Count;

			return new ResourceDescriptorSet(all);
		}


		/// <summary>
		/// Before Configure has given a creator, connects to the GPIB address that the bus keeps from
		/// the last configuration. The IO held until now, which the new one replaces, is closed.
		/// </summary>
		private Primitives.ControlUnitIO CreateCuio ()
		{
			// The fallback address has the form "<interface name>::<address>", built from the bus
			// configuration.
			AgE52x0XControlUnitIOCreator creator = this.cuioCreator ?? new AgE52x0XControlUnitIOCreator(
				this.bus.Gpib.GpibInterface.Name + "::" + this.bus.Gpib.AgilentB1500Address);
			Primitives.ControlUnitIO cuio = creator.Create(this.bus);
			// The old IO is closed only after Create has returned, so a throwing Create leaves the
			// previous IO in place.
			if (this.cuio != null) this.cuio.Close();
			this.lineFrequency = cuio.LineFrequency; 
			return cuio;
		}

		/// <summary>
		/// The IO held until now, which the null IO replaces, is closed.
		/// </summary>
		private Primitives.NullControlUnitIO CreateNullCuio ()
		{
			// Closes the old IO before creating its replacement, unlike CreateCuio.
			if (this.cuio != null) this.cuio.Close();
			Primitives.NullControlUnitIO cuio = new Primitives.NullControlUnitIO();
			cuio.LineFrequency = this.lineFrequency; 
			return cuio;
		}

		private Functions.MainFrameDiagnosis CreateMainFrameDiagnosis ()
		{
			// Opens a real IO if none exists yet, so reading MainFrameDiagnosis before Configure
			// connects through the bus's stored GPIB address.
			return new Functions.MainFrameDiagnosis(this.cuio != null ? this.cuio : (this.cuio = this.CreateCuio()));
		}


		private Functions.PortControl CreatePortControl ()
		{
			return new Functions.PortControl(Primitives.Setup.GlobalContext);
		}


		private Functions.UnitDiagnosis CreateUnitDiagnosis ()
		{
			Functions.UnitDiagnosis unitDiagnosis = new Functions.UnitDiagnosis(Primitives.Setup.GlobalContext);

			try
			{
				// An OfflineOperationException is swallowed, so a diagnosis object is still
				// returned when the unit cannot be reached.
				unitDiagnosis.QueryLastResults();
			}
			catch (OfflineOperationException)
			{
			}

			return unitDiagnosis;
		}

		private Functions.Calibration CreateCalibration ()
		{
			return new Functions.Calibration(Primitives.Setup.GlobalContext);
		}


		private Functions.SmuZeroCancel CreateSmuZeroCancel ()
		{
			return new Functions.SmuZeroCancel(Primitives.Setup.GlobalContext);
		}


		/// <summary>
		/// Reading UnitDiagnosis and Calibration here creates them if they are still null.
		/// </summary>
		private Functions.SmuZeroCancel Associate (Functions.SmuZeroCancel zero)
		{
			this.UnitDiagnosis.Associate(zero);
			this.Calibration.Associate(zero);
			return zero;
		}


		#region XML Serialization/Deserialization

		/// <summary>
		/// The file goes to the common config directory as "UnitConfig" + model + ".xml", for
		/// example UnitConfigE5270B.xml.
		/// </summary>
		private bool CreateCommonFile (Primitives.UnitConfiguration config)
		{
			return this.CreateCommonFileBase(config, GetFileName(config));
		}

		private bool CreateCommonFileBase (Primitives.UnitConfiguration config, string file)
		{
			try
			{
				string path = SpaConfiguration.GetCommonConfigDirectory();
				Directory.CreateDirectory(path);

				path = Path.Combine(path, file);

				// FileMode.Create truncates any existing file, and FileShare.Read lets other
				// readers open it during the write. Serialization and I/O failures are both logged
				// and reported as false.
				using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
				{
					XmlSerializer serializer = new XmlSerializer(config.GetType());

					try
					{
					    serializer.Serialize(stream, config);
						return true;
					}
					catch (Exception exc)
					{
						SpaConfiguration.Log("Failed in XML serialization to "+path+" : "+exc);
						return false;
					}
				}
			}
			catch (Exception exc)
			{
				SpaConfiguration.Log(exc.ToString());
				return false;
			}
		}

		/// <summary>
		/// Search order is the offline file in the user directory, then the offline file in the
		/// common directory, then the regular file in the common directory. For E5262A that is
		/// UnitConfigOfflineE5262A.xml, then the same name, then UnitConfigE5262A.xml. The first
		/// file found is merged into config through Remodel; if none is found or anything fails,
		/// config comes back unchanged.
		/// </summary>
		private Primitives.UnitConfiguration AlterFromFile (Primitives.UnitConfiguration config)
		{
			try
			{
				string origin = GetFileName(config);
				string offline = GetOfflineFileName(config);

				string path = SpaConfiguration.GetUserConfigDirectory();
				// The user directory is created even though this method only reads from it.
				Directory.CreateDirectory(path);
				if (File.Exists(path = Path.Combine(SpaConfiguration.GetUserConfigDirectory(), offline)) == false)
					if (File.Exists(path = Path.Combine(SpaConfiguration.GetCommonConfigDirectory(), offline)) == false)
						if (File.Exists(path = Path.Combine(SpaConfiguration.GetCommonConfigDirectory(), origin)) == false)
							return config;

				using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					XmlSerializer serializer = new XmlSerializer(config.GetType());

					try
					{
						return config.Remodel((Primitives.UnitConfiguration)serializer.Deserialize(stream));
					}
					catch (Exception exc)
					{
						SpaConfiguration.Log("Failed in XML deserialization from "+path+" : "+exc);
						return config;
					}
				}
			}
			catch (Exception exc)
			{
				SpaConfiguration.Log(exc.ToString());
				return config;
			}
		}

		private static string GetFileName (Primitives.UnitConfiguration config)
		{
			return ComposeFileName(config.MainFrame.Model);
		}

		private static string ComposeFileName (string modelName)
		{
			return "UnitConfig" + modelName + ".xml";
		}

		/// <summary>
		/// Offline files differ from common files only by the "Offline" part of the name.
		/// </summary>
		private static string GetOfflineFileName (Primitives.UnitConfiguration config)
		{
			return "UnitConfigOffline"+config.MainFrame.Model+".xml";
		}

		#endregion


		/// <summary>
		/// Applies to the current unit object only; Configure and the MockUp methods replace that
		/// object.
		/// </summary>
		public override void EnableNullSmus (bool state)
		{
			this.unit.UseNullSmus = state;
		}
	}
}
