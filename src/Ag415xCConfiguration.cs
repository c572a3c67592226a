/*
 * Builds and holds the live or offline setup for four 415x main-frame models and hands out the
 * function modules built from it. A Configure_ method opens a control unit through the given
 * creator, wraps it in a UnitConfiguration, writes that configuration as XML to the shared offline
 * directory, then presets the global setup context and rebuilds the port-control, diagnosis and
 * calibration modules from it. A MockUp_ method instead uses a null control unit and a mock-up
 * configuration, overlaid by any saved XML file. The module properties create their objects lazily
 * from Setup.GlobalContext under a lock on this instance, so each object reflects the context
 * current at its first read. The line frequency read from each live unit is carried into later
 * mock-ups.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Configuration.Resources;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Ag415xC.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Ag415xC.Functions;
using Agilent.B1500.Instrumentation.Models.Ag415xC.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives;
using Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using SpaFunctions = Agilent.B1500.Instrumentation.Models.Spa.Functions;
using SpaServices = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using IO = System.IO;


namespace Agilent.B1500.Instrumentation.Configuration
{
    [Guid("311C9859-5A71-424d-924C-F86EDFD18BAE"),
        FunctionModule(typeof(Library.CodeModule), typeof(Library.DataModule),
        typeof(MachineProfile), ModificationControl = false),
        XmlRoot("Ag415xCConfiguration", Namespace = "Agilent.B1500.Instrumentation.Configuration")]
    public class Ag415xCConfiguration : SpaConfiguration, IAg415xConfiguration

    {
        /// <summary>
        /// Starts offline: a null control unit, 50 Hz line frequency and an empty unit
        /// configuration, with the module fields left null so they are built on first read or by a
        /// Configure_ call.
        /// </summary>
        public
        Ag415xCConfiguration()
        {
            this.cuio
                = new NullControlUnitIO();
            this.lineFrequency = SystLfr.Frequencies.FreqAC50Hz;
            this.unit      = new UnitConfiguration();

            this.portControl   = null;
            this.unitDiagnosis = null;
            this.calibration   = null;

            this.smuZeroCancel = null;

            // Empty set is set to these items.
            this.externalResourceControl = new NullExternalResourceControl();
            this.thermometerControl = new NullThermometerControl();
        }


        /// <summary>
        /// A null value is replaced by a fresh BusConfiguration, so this setter never leaves
        /// base.bus null; CreateCuio passes this bus to the creator.
        /// </summary>
        public BusConfiguration
        Bus
        {
            get { return base.bus; }
            set { base.bus = value ?? new BusConfiguration(); }
        }


        /// <summary>
        /// Gets control unit which identifies an instrument.
        /// </summary>
        [XmlIgnore]
        public IControlUnitIO
        Cuio
        {
            // Takes the same lock that the Configure_ and MockUp_ methods hold while they replace
            // cuio, so a reader waits until a reconfiguration has finished.
            get
            {   lock (this) { return this.cuio; } }
        }


        /// <summary>
        /// Gets/sets the frequency of the power line.
        /// </summary>
        public SystLfr.Frequencies
        LineFrequencyIO
        {
            get { return this.lineFrequency;  }
            set { this.lineFrequency = value; }
        }


        /// <summary>
        /// Gets/sets a copy of the instrument-specific configuration.
        /// </summary>
        public UnitConfiguration
        UnitConfigurationIO
        {
            // Returns a clone, so changes made to the returned object do not reach the held
            // configuration.
            get
            {
                return (UnitConfiguration) this.unit.Clone();
            }
            set
            {
                // A null value yields a new empty configuration; any other value is cloned, so the
                // caller keeps no reference into the held object.
                this.unit =  (null == value ? new UnitConfiguration()
                    : (UnitConfiguration) value.Clone());
            }
        }


        /// <summary>
        /// Gets main-frame that a part of installed instruments.
        /// </summary>
        [XmlIgnore]
        public IMainFrame
        MainFrame
        {
            // Read from the held configuration itself, not a clone, so it is the main frame
            // wrapping the current control unit.
            get
            {
                return this.unit.MainFrame;
            }
        }


        #region Calibration Wrapper


        [XmlIgnore]
        SpaServices.ICalibration IAg415xConfiguration.Calibration
        {
            get
            {
                return Calibration;
            }
        }


        /// <summary>
        /// Gets functional module to process calibration.
        /// </summary>
        [XmlIgnore]
        public Calibration
        Calibration
        {
            get
            {
                lock (this)
                {
                    // Created at most once per instance while the field is non-null, because the
                    // check and the assignment run inside the lock; ConfigureSubordinates disposes
                    // and replaces it.
                    return (null != this.calibration) ? this.calibration
                        : (this.calibration = CreateCalibration());
                }
            }
        }


        #endregion


        /// <summary>
        /// Gets error diagnosis module.
        /// </summary>
        [XmlIgnore]
        IUnitDiagnosis IAg415xConfiguration.UnitDiagnosis
        {
            get
            {
                return UnitDiagnosis;
            }
        }


        /// <summary>
        /// Gets error diagnosis module.
        /// </summary>
        [XmlIgnore]
        public UnitDiagnosis
        UnitDiagnosis
        {
            get
            {
                lock (this)
                {
                    // Same lazy pattern as Calibration; ConfigureSubordinates disposes the old
                    // object and creates a new one from the new context.
                    return (null != this.unitDiagnosis) ? this.unitDiagnosis
                        : (this.unitDiagnosis = CreateUnitDiagnosis());
                }
            }
        }


        [XmlIgnore]
        public PortControl
        PortControl
        {
            get
            {
                lock (this)
                {
                    // Usually already set by ConfigureSubordinates; only read before any
                    // Configure_ call does this create it.
                    return (null != portControl) ? this.portControl
                        : (this.portControl = CreatePortControl());
                }
            }
        }


        #region IAg415xConfiguration where executable


        [XmlIgnore]
        SpaServices.IStandbyChannelControl IAg415xConfiguration.StandbyChannelControl
        {
            get { return StandbyChannelControl; }
        }


        [XmlIgnore]
        public StandbyChannelControl
        StandbyChannelControl
        {
            get
            {
                // Each read hands the shared standby-channel control this instance's calibration
                // before returning it, which also creates the calibration if it does not exist
                // yet.
                StandbyChannelManager.Control.SetCalibration(this.Calibration);
                return StandbyChannelManager.Control;
            }
        }


        #endregion


        #region IAg415xConfiguration where executable


        [XmlIgnore]
        ISelectorSwitching IAg415xConfiguration.SelectorSwitching
        {
            get { return SelectorSwitching; }
        }


        [XmlIgnore]
        public SelectorSwitching
        SelectorSwitching
        {
            get
            {
                // Comes from a shared manager, not from this instance's context, so it is
                // unaffected by the Configure_ and MockUp_ methods.
                return SelectorPresetManager.SelectorSwitching;
            }
        }


        #endregion


        [XmlIgnore]
        public SmuZeroCancel
        SmuZeroCancel
        {
            get
            {
                lock (this)
                {
                    // Associate runs only when a new module is created, so a cached one is
                    // returned without re-association. Associate reads Calibration, which takes
                    // lock(this) again; C# locks are reentrant, so this does not block.
                    return (null != this.smuZeroCancel)
                        ? this.smuZeroCancel
                        : Associate(this.smuZeroCancel = CreateSmuZeroCancel());
                }
            }
        }


        /// <summary>
        /// Each Get override returns the matching lazy property, so base-class callers share the
        /// same cached instances.
        /// </summary>
        public override SpaFunctions.ICalibration
        GetCalibration()
        {
            return Calibration;
        }


        public override IPortControl
        GetPortControl()
        {
            return PortControl;
        }


        public override SpaFunctions.ISmuZeroCancel
        GetSmuZeroCancel()
        {
            return SmuZeroCancel;
        }


        public override SpaFunctions.IStandbyChannelControl
        GetStandbyChannelControl()
        {
            return StandbyChannelControl;
        }


        /// <summary>
        /// Both this and the thermometer control return the null objects set in the constructor;
        /// nothing shown here replaces them.
        /// </summary>
        public override IExternalResourceControlCollection
        GetExternalResourceControl()
        {
            return this.externalResourceControl;
        }


        public override IThermometerControl
        GetThermometerControl()
        {
            return this.thermometerControl;
        }


        /// <summary>
        /// The order matters: the control unit must exist before the main frame that wraps it, and
        /// the global context must be preset before ConfigureSubordinates builds modules from it.
        /// The result of CreateCommonFile is ignored, so a failed write is only logged.
        /// </summary>
        public void
        Configure_Ag4155C( Ag415xCControlUnitIOCreator creator )
        {
            lock (this)
            {
                this.cuio          = CreateCuio( creator );
                this.unit = new UnitConfiguration(
                    new Ag4155CMainFrame(this.cuio), this.cuio);

                CreateCommonFile( this.unit );

                ConfigureSubordinates();
            }
        }


        /// <summary>
        /// Same sequence as Configure_Ag4155C, with a 4156C main frame.
        /// </summary>
        public void
        Configure_Ag4156C( Ag415xCControlUnitIOCreator creator )
        {
            lock (this)
            {
                this.cuio          = CreateCuio( creator );
                this.unit = new UnitConfiguration(
                    new Ag4156CMainFrame(this.cuio), this.cuio);

                CreateCommonFile( this.unit );

                ConfigureSubordinates();
            }
        }


        /// <summary>
        /// Same sequence as Configure_Ag4155C, with a 4155B main frame.
        /// </summary>
        public void
        Configure_Ag4155B( Ag415xCControlUnitIOCreator creator )
        {
            lock (this)
            {
                this.cuio          = CreateCuio( creator );
                this.unit = new UnitConfiguration(
                    new Ag4155BMainFrame(this.cuio), this.cuio);

                CreateCommonFile( this.unit );

                ConfigureSubordinates();
            }
        }


        /// <summary>
        /// Same sequence as Configure_Ag4155C, with a 4156B main frame.
        /// </summary>
        public void
        Configure_Ag4156B( Ag415xCControlUnitIOCreator creator )
        {
            lock (this)
            {
                this.cuio          = CreateCuio( creator );
                this.unit = new UnitConfiguration(
                    new Ag4156BMainFrame(this.cuio), this.cuio);

                CreateCommonFile( this.unit );

                ConfigureSubordinates();
            }
        }


        /// <summary>
        /// Replaces the control unit with a null one, lets a saved XML file override the mock-up
        /// unit configuration, and presets the global context with a mock-up matrix context. Unlike
        /// the Configure_ methods, it leaves the cached modules as they are.
        /// </summary>
        public void
        MockUp_Ag4155C()
        {
            lock (this)
            {
                this.cuio = CreateNullCuio();
                this.unit = AlterFromFile(
                    UnitConfiguration.CreateAg4155CMockUp( this.cuio ));

                PresetSpaGlobalContext( Setup.PresetGlobal
                    (new SetupContext( this.unit, this.cuio, MockupMatrixContext() )));
            }
        }


        /// <summary>
        /// Same sequence as MockUp_Ag4155C, with the 4156C mock-up.
        /// </summary>
        public void
        MockUp_Ag4156C()
        {
            lock (this)
            {
                this.cuio = CreateNullCuio();
                this.unit = AlterFromFile(
                    UnitConfiguration.CreateAg4156CMockUp( this.cuio ));

                PresetSpaGlobalContext( Setup.PresetGlobal
                    (new SetupContext( this.unit, this.cuio, MockupMatrixContext() )));
            }
        }


        /// <summary>
        /// Same sequence as MockUp_Ag4155C, with the 4155B mock-up.
        /// </summary>
        public void
        MockUp_Ag4155B()
        {
            lock (this)
            {
                this.cuio = CreateNullCuio();
                this.unit = AlterFromFile(
                    UnitConfiguration.CreateAg4155BMockUp( this.cuio ));

                PresetSpaGlobalContext( Setup.PresetGlobal
                    (new SetupContext( this.unit, this.cuio, MockupMatrixContext() )));
            }
        }


        /// <summary>
        /// Same sequence as MockUp_Ag4155C, with the 4156B mock-up.
        /// </summary>
        public void
        MockUp_Ag4156B()
        {
            lock (this)
            {
                this.cuio = CreateNullCuio();
                this.unit = AlterFromFile(
                    UnitConfiguration.CreateAg4156BMockUp( this.cuio ));

                PresetSpaGlobalContext( Setup.PresetGlobal
                    (new SetupContext( this.unit, this.cuio, MockupMatrixContext() )));
            }
        }


        public override SpaModel
        QuerySpaModel()
        {
            // The main frame's model string selects the enum value; any other string, including an
            // empty one, throws InvalidOperationException.
            switch (this.unit.MainFrame.Model)
            {
            case "4155B": return SpaModel.Ag4155B;
            case "4156B": return SpaModel.Ag4156B;
            case "4155C": return SpaModel.Ag4155C;
            case "4156C": return SpaModel.Ag4156C;
            }
            throw new InvalidOperationException();
        }


        public override string
        QuerySpaModelName()
        {
            return this.unit.MainFrame.Model;
        }


        /// <summary>
        /// Disposes only the calibration and diagnosis modules that exist, closes the current
        /// control unit, then lets the base class release its own resources.
        /// </summary>
        protected override void
        Dispose( bool disposing )
        {
            // Frees the managed resources
            if (disposing)
            {   // This class object holds unique instance of IDisposable(s).
                if (null != this.calibration) { this.calibration.Dispose(); }

                if (null != this.unitDiagnosis) { this.unitDiagnosis.Dispose(); }

                // Close all interfaces those connect to instruments.
                if (null != this.cuio) { this.cuio.Close(); }
            }

            base.Dispose( disposing );
        }


        protected override IResourceDescriptorSet
        QueryMatrixPluggableResourceSet()
        {
            // Supplies the matrix configuration with the descriptors from the unit's MasklessMap;
            // CreateMatrixContext and MockupMatrixContext hand this method to the configuration as
            // its resource query.
            return this.unit.MasklessMap.GetResourceDescriptors();
        }


        private void
        ConfigureSubordinates()
        {
            // Must run first: each Create method below reads Setup.GlobalContext, so it picks up
            // the context preset here.
            PresetSpaGlobalContext( Setup.PresetGlobal
                (new SetupContext( this.unit, this.cuio, CreateMatrixContext() )) );

            this.portControl = CreatePortControl();
            try
            {
                // A SetupException from Idle is only logged and configuration goes on; any other
                // exception leaves this method and the calling Configure_ method.
                this.portControl.Idle();    // Safety first.
            }
            catch (SetupException setupException)
            {
                Log( setupException.NlsMessage );
            }

            if (null != this.unitDiagnosis)
            {
                // The old modules were built from the previous context, so they are disposed
                // before being replaced.
                this.unitDiagnosis.Dispose();
            }

            this.unitDiagnosis = CreateUnitDiagnosis();

            if (null != this.calibration)
            {
                this.calibration.Dispose();
            }

            this.calibration = CreateCalibration();

            // The zero-cancel module is created again on its next read, from the new context and
            // associated with the new calibration.
            this.smuZeroCancel = null;
        }


        private ControlUnitIO
        CreateCuio( Ag415xCControlUnitIOCreator creator )
        {
            // Takes the line frequency from the instrument, so a later mock-up starts from the
            // last live value. The cuio held until now, which the new one replaces, is closed.
            ControlUnitIO cuio = creator.Create( this.bus );
            // The new unit is created before the old one is closed, so if creator.Create throws,
            // the old control unit stays open and held.
            if (null != this.cuio) { this.cuio.Close(); }

            // Substitutes line frequency configuration to the previous state.
            this.lineFrequency = cuio.LineFrequency;
            return cuio;
        }


        private NullControlUnitIO
        CreateNullCuio()
        {
            // Carries the stored line frequency into the offline unit. The cuio held until now,
            // which the null one replaces, is closed.
            if (null != this.cuio) { this.cuio.Close(); }
            var cuio = new NullControlUnitIO();
            cuio.LineFrequency = this.lineFrequency;
            return cuio;
        }


        private UnitDiagnosis
        CreateUnitDiagnosis()
        {
            // All four factories pass Setup.GlobalContext as it is at call time, that is, the
            // context last preset by a Configure_ or MockUp_ method.
            return new UnitDiagnosis( Setup.GlobalContext );
        }


        private Calibration
        CreateCalibration()
        {
            return new Calibration( Setup.GlobalContext );
        }


        private PortControl
        CreatePortControl()
        {
            return new PortControl( Setup.GlobalContext );
        }


        private SmuZeroCancel
        CreateSmuZeroCancel()
        {
            return new SmuZeroCancel( Setup.GlobalContext );
        }


        private SmuZeroCancel
        Associate( SmuZeroCancel zero )
        {
            // Reading Calibration here may create the calibration module first, so the zero-cancel
            // module is always tied to an existing one.
            Calibration.Associate( zero );
            return zero;
        }


        #region Common Configuration Access


        /// <summary>
        /// Creates a file that shared among users.
        /// </summary>
        private static bool
        CreateCommonFile( UnitConfiguration config )
        {
            // Any failure, whether creating the directory, opening the file or serializing, is
            // logged and gives false. For a 4156C main frame the file is <common
            // dir>\OfflineConfiguration\UnitConfigAg4156C.xml.
            try
            {
                string fileName   = GetFileName( config );
                string commonFile = GetCommonConfigDirectory();

                IO::Directory.CreateDirectory( commonFile );

                commonFile = IO::Path.Combine( commonFile, fileName );
                // FileMode.Create truncates an existing file; FileShare.Read lets other readers
                // open it while it is being written.
                using (var stream = new IO::FileStream( commonFile,
                    IO::FileMode.Create, IO::FileAccess.ReadWrite,
                    IO::FileShare.Read ))
                {
                    var serializer = new XmlSerializer( config.GetType() );
                    try
                    {
                        serializer.Serialize( stream, config );
                    }
                    catch(Exception exception)
                    {
                        Log( "Failed in XML serialization to " + commonFile +
                            " : " + exception.ToString() );
                        return false;
                    }
                }

                return true;
            }
            catch(Exception exception)
            {
                Log( exception.ToString() );
                return false;
            }
        }


        /// <summary>
        /// Looks in the user directory first, then in the common one; if neither holds the file, or
        /// reading fails, the given mock-up configuration is returned unchanged. The user directory
        /// is created as a side effect.
        /// </summary>
        private static UnitConfiguration
        AlterFromFile( UnitConfiguration config )
        {
            try
            {
                string fileName = GetFileName( config );
                string userFile = GetUserConfigDirectory();

                IO::Directory.CreateDirectory( userFile );

                userFile = IO::Path.Combine( userFile, fileName );

                if (false == IO::File.Exists( userFile ))
                {   //  Searches from common directory.
                    string commonFile = GetCommonConfigDirectory();
                    commonFile = IO::Path.Combine( commonFile, fileName );
                    if (false == IO::File.Exists( commonFile )) { return config; }
                    userFile = commonFile;
                }
                
                using (var stream = new IO::FileStream( userFile,
                    IO::FileMode.Open, IO::FileAccess.Read, IO::FileShare.Read ))
                {
                    var serializer = new XmlSerializer( config.GetType() );
                    try
                    {
                        // DTD processing is prohibited and no resolver is set, so the file cannot
                        // pull in external entities or definitions.
                        var settings = new XmlReaderSettings
                        {
                            DtdProcessing = DtdProcessing.Prohibit,
                            XmlResolver   = null
                        };
                        using (var reader = XmlReader.Create( stream, settings ))
                        {
                            // SetMainFrame attaches the mock-up's main frame, which wraps the null
                            // control unit, to the loaded configuration, and its result is
                            // returned.
                            return ((UnitConfiguration) serializer.Deserialize(
                                reader )).SetMainFrame( config.MainFrame );
                        }
                    }
                    catch(Exception exception)
                    {
                        Log( "Failed in XML deserialization from " + userFile +
                            " : " + exception.ToString() );
                        return config;
                    }
                }
            }
            catch(Exception exception)
            {
                Log( exception.ToString() );
                return config;
            }
        }


        private static string
        GetFileName( UnitConfiguration config )
        {
            // The name depends only on the model string, so "4155B" gives "UnitConfigAg4155B.xml"
            // in both the common and the user directory.
            return "UnitConfigAg" + config.MainFrame.Model + ".xml";
        }


        #endregion


        /// <summary>
        /// The state argument is ignored; for these models the call does nothing.
        /// </summary>
        public override void
        EnableNullSmus( bool state )
        {
            return;
        }


        private IControlUnitIO cuio;


        /// <summary>
        /// Last known power-line frequency: updated from each live control unit and copied into
        /// each null one.
        /// </summary>
        private SystLfr.Frequencies lineFrequency;


        private UnitConfiguration unit;


        private PortControl portControl;


        private UnitDiagnosis unitDiagnosis;


        private Calibration calibration;


        private SmuZeroCancel smuZeroCancel;


        private IExternalResourceControlCollection externalResourceControl;


        private IThermometerControl thermometerControl;
    }
}
