/*
 * Abstract base for analyzer configurations: it holds the bus configuration and a matrix setup
 * context, writes log records, gives the common and user offline-configuration paths, and presets
 * the global setup context. Subclasses build the matrix context with CreateMatrixContext for live
 * use or MockupMatrixContext offline; both store it in matrix. They then pass a setup context
 * through PresetSpaGlobalContext. Reading IConfiguration.MatrixConfiguration before either call
 * builds a mock-up context on demand.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Configuration.Resources;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using DCPrimitives = Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Functions;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Logging;
using Agilent.B1500.Logging.ServiceInterface;
using Agilent.B1500.Nls;
using IO = System.IO;


namespace Agilent.B1500.Instrumentation.Configuration
{
    [Guid("F868DEF0-8219-4728-89C8-34070A1184B5"),
        FunctionModule(typeof(Library.CodeModule), typeof(Library.DataModule),
        typeof(PrivateProfile), ModificationControl = false),
        XmlRoot("SpaConfiguration", Namespace = @"Agilent.B1500.Instrumentation.Configuration")]
    public abstract class SpaConfiguration : FunctionModule, IConfiguration

    {
        #region Definitions


        /// <summary>
        /// Subfolder appended to both the common and the user service configuration directories.
        /// </summary>
        private static readonly string OfflineConfigurationDirectory = @"OfflineConfiguration";


        #endregion


        #region Class Methods


        protected static void
        Log(NlsMessage msg)
        {
            // Each call creates its own writer and closes it in finally, so the writer is closed
            // even when Write throws.
            ILogWriter writer = new LoggingServiceProvider().CreateLogWriter();
            try
            {
                writer.Write( new LogRecord(msg) );
            }
            finally
            {
                writer.Close();
            }
        }


        protected static void
        Log(string msg)
        {
            ILogWriter writer = new LoggingServiceProvider().CreateLogWriter();
            try
            {
                writer.Write( new LogRecord(msg) );
            }
            finally
            {
                writer.Close();
            }
        }


        protected static string
        GetCommonConfigDirectory()
        {
            return IO::Path.Combine(ServiceConfigurationDirectory.GetCommonConfigDirectory(),
                OfflineConfigurationDirectory);
        }


        protected static string
        GetUserConfigDirectory()
        {
            return IO::Path.Combine(ServiceConfigurationDirectory.GetUserConfigDirectory(),
                OfflineConfigurationDirectory);
        }


        #endregion


        #region Data Module Initializer


        [XmlIgnore]
        IBusConfiguration IConfiguration.Bus
        { get { return this.bus; } }


        /// <summary>
        /// Goes through SecureMatrixContext, so it never dereferences a null matrix field.
        /// </summary>
        [XmlIgnore]
        IMatrixConfiguration IConfiguration.MatrixConfiguration
        { get { return SecureMatrixContext().Configuration; } }


        protected BusConfiguration bus;


        private IMatrixSetupContext matrix;


        protected
        SpaConfiguration()
        {
            bus    = new BusConfiguration();
            matrix = null;
        }


        #endregion


        #region Public Method


        public BusConfiguration
        GetBus()
        {
            return bus;
        }


        public abstract ICalibration
        GetCalibration();


        public abstract IPortControl
        GetPortControl();


        public abstract ISmuZeroCancel
        GetSmuZeroCancel();


        public abstract IStandbyChannelControl
        GetStandbyChannelControl();


        public abstract IExternalResourceControlCollection
        GetExternalResourceControl();


        public abstract IThermometerControl
        GetThermometerControl();


        public abstract SpaModel
        QuerySpaModel();


        public abstract string
        QuerySpaModelName();


        public abstract void
        EnableNullSmus( bool state );


        #endregion


        #region Virtual Protected Method


        protected virtual IResourceDescriptorSet
        QueryMatrixPluggableResourceSet()
        {
            return new ResourceDescriptorSet();
        }


        #endregion


        #region Protected Method


        protected IMatrixSetupContext
        CreateMatrixContext()
        {
            // Both context builders take the shared configuration object from
            // MatrixConfigurationManager, set it up and store the new context in matrix, replacing
            // any earlier one.
            MatrixConfiguration config
                = MatrixConfigurationManager.Configuration;
            // A method group is passed, so the configuration calls the subclass override of
            // QueryMatrixPluggableResourceSet when it queries resources.
            config.SetQueryResourceSet( QueryMatrixPluggableResourceSet );

            config.Configure( this.bus,
                new ConfigDirectory( GetCommonConfigDirectory(),
                    GetUserConfigDirectory() ) );

            return (this.matrix = new MatrixSetupContext( config ));
        }


        protected IMatrixSetupContext
        MockupMatrixContext()
        {
            MatrixConfiguration config
                = MatrixConfigurationManager.Configuration;
            config.SetQueryResourceSet( QueryMatrixPluggableResourceSet );

            // Unlike Configure, Mockup is given no bus; only the common and user directories are
            // passed.
            config.Mockup( new ConfigDirectory( GetCommonConfigDirectory(),
                GetUserConfigDirectory() ) );

            return (this.matrix = new MatrixSetupContext( config ));
        }


        protected ISetupContext
        PresetSpaGlobalContext( ISetupContext context )
        {
            try
            {
                // For an offline unit AssertOnline throws OfflineOperationException, which is
                // handled below; other exceptions propagate to the caller.
                context.Cuio.AssertOnline();
            }
            catch (OfflineOperationException )
            {   // In offline mode, resets the writer that has the possibility
                // of overwriting an existing SICL alias.
                new SpaVisaResourceNameWriter().Clear();
            }

            // The context builds its procedures before it becomes the global one, and the value
            // from GlobalContext.PresetGlobal is what is returned.
            context.BuildProc();
            return GlobalContext.PresetGlobal( context );
        }


        #endregion


        #region Private Methods


        /// <summary>
        /// The mock-up context built here stays until a later CreateMatrixContext or
        /// MockupMatrixContext call replaces it.
        /// </summary>
        private IMatrixSetupContext
        SecureMatrixContext()
        {
            // Takes the default emulation mode for opened instruments that
            // are not configured by Configuration library.
            return this.matrix ??
                (this.matrix = MockupMatrixContext());
        }


        #endregion
    }
}
