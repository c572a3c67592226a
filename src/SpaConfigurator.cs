/*
 * Serializes every access to an instrument configuration object behind one mutex, and fills that
 * object by polling the hardware until it answers, the timeout passes or an abort is asked.
 * Configure and ConfigureGpib run the poll on a background thread that holds the mutex for the
 * whole query, while Query runs it on the caller's thread and gives up at once if the mutex is
 * busy. A successful poll saves the configuration and logs completion; a failure is stored and
 * rethrown by later Configuration reads. Derived classes own the configuration field and the
 * creator that opens the instrument connection, with one family using a GPIB creator that checks
 * firmware through an identification query.
 */
using System;
using System.Threading;
using Agilent.B1500.Nls;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Logging;
using Agilent.B1500.Logging.ServiceInterface;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives;
using Agilent.B1500.Instrumentation.Models.Ag415xC.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

#pragma warning disable 1591

namespace Agilent.B1500.Instrumentation.Configuration {
    /// <summary>
    /// Base skeleton: every derived hook (Get, Recall, Nullify, Allocate, Poll, MockUp) is called
    /// only with the mutex held, so derived fields need no locking of their own.
    /// </summary>
    public abstract class SpaConfigurator : IDisposable {
        /// <summary>
        /// Delay between failed poll attempts.
        /// </summary>
        private static readonly TimeSpan pollingSpan = TimeSpan.FromSeconds(2.0);
        /// <summary>
        /// Used only by the background query; Query(TimeSpan) takes its timeout from the caller.
        /// </summary>
        private static readonly TimeSpan queryTimeout = TimeSpan.FromMinutes(5.0);

        /// <summary>
        /// Mutex is owned by a thread, so each acquire is released on the same thread through the
        /// try/finally blocks below.
        /// </summary>
        private Mutex mutex;
        /// <summary>
        /// Last background thread started; stays null until the first Configure or ConfigureGpib.
        /// </summary>
        private Thread query;
        /// <summary>
        /// Set by the poll loop and the background thread, cleared at the start of each query; the
        /// Configuration getter rethrows it.
        /// </summary>
        private Exception queryException;
        /// <summary>
        /// Volatile because AbortQuery and Terminate set it on one thread while the poll loop reads
        /// it on another.
        /// </summary>
        private volatile bool aborting;

        // To be implemented in the derived classes.

        protected abstract SpaConfiguration GetConfiguration();
        /// <summary>
        /// Implementations must store the recalled object where GetConfiguration and
        /// PollConfiguration see it, because QueryConfiguration ignores the return value.
        /// </summary>
        protected abstract SpaConfiguration RecallConfiguration();
        /// <summary>
        /// Both implementations clear the field even when Dispose throws.
        /// </summary>
        protected abstract void NullifyConfiguration();
        protected abstract void AllocateGpibControlUnitIOCreator(string gpib);
        /// <summary>
        /// A GenericException thrown here is retried; any other exception ends the query.
        /// </summary>
        protected abstract void PollConfiguration();
        protected abstract void MockUpConfiguration();

        protected SpaConfigurator() {
            mutex          = new Mutex();
            query          = null;
            queryException = null;
            aborting       = false;
        }

        // To implement IDisposable.

        ~SpaConfigurator() {
            // With false, the mutex is not closed from the finalizer thread.
            Dispose(false /* finalizer */);
        }
        public void Dispose() {
            Dispose(true /* non-finalizer */);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Example: right after Configure, a read blocks until the thread ends, then returns the
        /// polled object; after Reset it recalls the stored one and keeps it for later reads.
        /// </summary>
        public SpaConfiguration Configuration {
            get {
                // Waits for a running background query before taking the mutex: the query thread
                // holds it while polling, so waiting with the mutex held would block both threads.
                if (query != null && query.IsAlive) {
                    try { 
                        query.Join();
                    } catch (ThreadStateException) { }
                }

                mutex.WaitOne();

                try {
                    // Rethrows the stored failure on every read until the next query clears it.
                    if (queryException != null) {
                        throw queryException;
                    }
                    // RecallConfiguration assigns the field, so the next read returns the same
                    // object instead of recalling again.
                    return GetConfiguration() == null ? RecallConfiguration() : GetConfiguration();
                } finally {
                    mutex.ReleaseMutex();
                }
            }
        }
     
        /// <summary>
        /// Read without the mutex, so the answer can change as soon as it is returned.
        /// </summary>
        public bool Querying {
            get {
                return query != null && query.IsAlive;
            }
        }

        // Public interface.

        public void Terminate() {
            // Set before waiting so a background query holding the mutex stops at its next failed
            // poll instead of running to the full timeout.
            aborting = true;
            mutex.WaitOne();

            try {
                if (GetConfiguration() == null) return;

                // Saved before it is disposed, so the stored copy matches the last polled state.
                GetConfiguration().Save();
  
                NullifyConfiguration();
            } finally {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Unlike the getter, it does not join the thread; it simply waits for the mutex, which the
        /// thread holds until the query ends.
        /// </summary>
        public void Sync() {
            mutex.WaitOne();

            try {
                if (GetConfiguration() == null) {
                    RecallConfiguration();
                } else {
                    GetConfiguration().Save();
                }
            } finally {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Discards without saving; the next Configuration read recalls the stored copy.
        /// </summary>
        public void Reset() {
            mutex.WaitOne();

            try {
                if (GetConfiguration() == null) return;

                NullifyConfiguration();
            } finally {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Returns as soon as the thread is started; the thread's first step blocks on the mutex
        /// until this method releases it.
        /// </summary>
        public void Configure() {
            mutex.WaitOne();

            try {
                StartConfigurationQuery();
            } finally {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Null becomes an empty string because the GPIB creator's constructor throws on null. The
        /// creator is replaced under the mutex, so a query already holding it finishes with the old
        /// one.
        /// </summary>
        public void ConfigureGpib(string gpib) {
            mutex.WaitOne();

            try {
                AllocateGpibControlUnitIOCreator(gpib == null ? string.Empty : gpib);
                StartConfigurationQuery();
            } finally {
                mutex.ReleaseMutex();
            }
        }
        
        public void MockUp() {
            mutex.WaitOne();

            try {
                // The configuration that the mock-up replaces is disposed first.
                NullifyConfiguration();
                MockUpConfiguration();
            } finally {
                mutex.ReleaseMutex();
            }
        }
        
        /// <summary>
        /// Runs a query on the caller's thread with the given timeout. It does not wait: if another
        /// operation holds the mutex, it returns false right away. An aborted query returns false.
        /// </summary>
        public bool Query(TimeSpan timeout) {
            // A zero wait only tests the mutex.
            if (mutex.WaitOne(0, false)) {
                try {
                    // Cleared so the getter stops rethrowing a failure from an earlier query.
                    queryException = null;
                    // An abort asked while no query ran is not carried into this one.
                    aborting = false;
                    // If the query was aborted, QueryConfiguration returns null. The configuration
                    // is then discarded as it would be for any other failure, without an error.
                    if (QueryConfiguration(timeout) == null) {
                        NullifyConfiguration();
                        return false;
                    }
                    GetConfiguration().Save();
                    Log(QueryCompletion.NlsMessage);

                    return true;
                } catch {
                    NullifyConfiguration();
                    throw;
                } finally {
                    mutex.ReleaseMutex();
                }
            } else {
                return false;
            }
        }

        public void AbortQuery() {
            // Only a failed poll checks the flag, so the loop stops after the next
            // GenericException, not during a poll that is still running.
            aborting = true;
        }

        // PROTECTED

        protected virtual void Dispose(bool disposing) {
            // The mutex is closed only on an explicit Dispose, not from the finalizer.
            if (disposing) {
                mutex.Close();
            }
        }

        // Private interface.

        private void QueryConfiguration() {
            // Blocks until Configure or ConfigureGpib has released the mutex.
            mutex.WaitOne();

            try {
                queryException = null;

                // After an abort the recalled configuration stays in place, unsaved, and the
                // getter returns it.
                if (QueryConfiguration(queryTimeout) == null) return;

                GetConfiguration().Save();
                Log(QueryCompletion.NlsMessage);
            } catch (Exception e) {
                // A failure to recall or save is stored too, so the getter reports it.
                queryException = e;
            } finally {
                mutex.ReleaseMutex();
            }
        }

        private void StartConfigurationQuery() {
            // One background query at a time; a second Configure while one runs does nothing.
            if (query != null && query.IsAlive) return;

            // An abort asked while no query ran is not carried into this one.
            aborting = false;
            query = new Thread(QueryConfiguration);
            // A background thread does not keep the process alive if the query is still polling at
            // exit.
            query.SetApartmentState(ApartmentState.MTA);
            query.IsBackground = true;
            query.Start();
        }

        /// <summary>
        /// Disposes the current configuration, then recalls the stored one so PollConfiguration has
        /// a non-null object to fill in. Polls every 2 s until it succeeds, the timeout passes or
        /// AbortQuery is called. With the 5-minute background timeout that is up to about 150
        /// attempts.
        /// </summary>
        private SpaConfiguration QueryConfiguration(TimeSpan timeout) {
            // Disposing first keeps the recall from dropping an undisposed object.
            NullifyConfiguration();
            RecallConfiguration();

            DateTime begin = DateTime.Now;
            do {
                try {
                    PollConfiguration();
                    return GetConfiguration();
                } catch(GenericException e) {
                    // The timeout is checked before the abort flag, so a failure past the deadline
                    // throws even when an abort was also asked.
                    if (DateTime.Now - begin > timeout) {
                        // Cleared so the next query does not start aborted.
                        aborting  = false;
                        // Stores and throws the same exception, so both the caller and later
                        // getter reads see it.
                        throw queryException = e;
                    } else if (aborting) {
                        aborting = false;
                        break; // do not throw
                    }
                } catch(NlsException e) {
                    // NlsException and any other non-GenericException is logged and never retried.
                    Log(e);
                    throw queryException = e;
                } catch(Exception e) {
                    Log(e);
                    throw queryException = e;
                }
                Thread.Sleep(pollingSpan);
            } while (true);
            // Reached only through the abort break.
            return null;
        }

        /// <summary>
        /// Each call opens its own writer and closes it even if Write throws.
        /// </summary>
        protected static void Log(NlsMessage message) {
            var writer = new LoggingServiceProvider().CreateLogWriter();
            try {
                writer.Write(new LogRecord(message));
            } finally {
                writer.Close();
            }
        }

        protected static void Log(NlsException e) {
            var writer = new LoggingServiceProvider().CreateLogWriter();
            try {
                writer.Write(new LogRecord(e.NlsMessage, e.StackTrace));
            } finally {
                writer.Close();
            }
        }

        /// <summary>
        /// Writes the message and the stack trace as two separate records.
        /// </summary>
        protected static void Log(Exception e) {
            var writer = new LoggingServiceProvider().CreateLogWriter();
            try {
                writer.Write(new LogRecord(e.Message));
                writer.Write(new LogRecord(e.StackTrace));
            } finally {
                writer.Close();
            }
        }
    }

    /// <summary>
    /// Holds the configuration and a GPIB creator for the older analyzer family; subclasses choose
    /// which model-specific Configure and MockUp calls run on the shared configuration type.
    /// </summary>
    public abstract class Ag415xCConfigurator : SpaConfigurator {
        protected Ag415xCConfiguration configuration;
        protected Ag415xCControlUnitIOCreator cuioCreator;

        protected Ag415xCConfigurator() {
            configuration = null;
            // Until ConfigureGpib supplies a path, the creator holds an empty device path.
            cuioCreator   = new Ag415xCControlUnitIOCreator(string.Empty);
        }

        // PROTECTED

        protected override void Dispose(bool disposing) {
            // The configuration is disposed before the base closes the mutex.
            if (disposing && configuration != null) {
                configuration.Dispose();  
            }

            base.Dispose(disposing);
        }

        protected override SpaConfiguration GetConfiguration() {
            return configuration;
        }

        protected override SpaConfiguration RecallConfiguration() {
            return configuration = Recall();
        }

        protected override void NullifyConfiguration() {
            try {
                if (configuration != null) {
                    configuration.Dispose();
                }
            } finally {
                configuration = null;
            }
        }

        protected override void AllocateGpibControlUnitIOCreator(string gpib) {
            cuioCreator = new Ag415xCControlUnitIOCreator(gpib);
        }

        // STATIC

        protected static Ag415xCConfiguration Recall() {
            try {
                // Falls back to a fresh default object: ModuleNotFoundException silently, any
                // other failure after logging it.
                return (Ag415xCConfiguration)FunctionModule.CreateDefaultModuleInstance(typeof(Ag415xCConfiguration));
            } catch(ModuleNotFoundException) {
            } catch(NlsException e) { 
                SpaConfigurator.Log(e);
            } catch(Exception e) {
                SpaConfigurator.Log(e);
            }
            return new Ag415xCConfiguration();
        }
    }

    public class Ag4155CConfigurator : Ag415xCConfigurator {
        public Ag4155CConfigurator() {}

        protected override void PollConfiguration() {
            configuration.Configure_Ag4155C(cuioCreator);
        }

        /// <summary>
        /// The previous object is not disposed here; MockUp calls NullifyConfiguration first.
        /// </summary>
        protected override void MockUpConfiguration() {
            (configuration = Recall()).MockUp_Ag4155C();
        }
    }

    public class Ag4156CConfigurator : Ag415xCConfigurator {
        public Ag4156CConfigurator() {}

        protected override void PollConfiguration() {
            configuration.Configure_Ag4156C(cuioCreator);
        }

        protected override void MockUpConfiguration() {
            (configuration = Recall()).MockUp_Ag4156C();
        }
    }

    public class Ag4155BConfigurator : Ag415xCConfigurator {
        public Ag4155BConfigurator() {}

        protected override void PollConfiguration() {
            configuration.Configure_Ag4155B(cuioCreator);
        }

        protected override void MockUpConfiguration() {
            (configuration = Recall()).MockUp_Ag4155B();
        }
    }

    public class Ag4156BConfigurator : Ag415xCConfigurator {
        public Ag4156BConfigurator() {}

        protected override void PollConfiguration() {
            configuration.Configure_Ag4156B(cuioCreator);
        }

        protected override void MockUpConfiguration() {
            (configuration = Recall()).MockUp_Ag4156B();
        }
    }

    /// <summary>
    /// Turns a device path into a verified connection: opens a SICL GPIB device, checks its
    /// firmware and only then wraps it in a ControlUnitIO.
    /// </summary>
    public class Ag415xCControlUnitIOCreator {
        /// <summary>
        /// Minimum host and SMU firmware pair the instrument must report.
        /// </summary>
        private static readonly MainFrameFwRevision supportedRevision = new MainFrameFwRevision("03.08", "04.08");

        /// <summary>
        /// Never null; the constructor rejects null.
        /// </summary>
        private string devicePath;

        // Constructor

        public Ag415xCControlUnitIOCreator(string devicePath) {
            if (devicePath == null) {
                throw new ArgumentNullException();
            }
            this.devicePath = devicePath;
        }

        public ControlUnitIO Create(BusConfiguration bus) {
            if (bus == null) throw new ArgumentNullException();

            var io = CreateDeviceIO(bus);
            // Checked before wrapping, so an incompatible instrument throws before any
            // ControlUnitIO exists.
            AssertDeviceValidity(io);

            return CreateControlUnitIO(io);
        }

        private ControlUnitIO CreateControlUnitIO(IDeviceIO io) {
            return new ControlUnitIO(io);
        }

        private IDeviceIO CreateDeviceIO(BusConfiguration bus) {
            string name;
            string pad;
            string sessionType;

            // The device path must split into interface name, primary address and session type.
            // The primary address is parsed as an int below, so a non-numeric value
            // throws FormatException.
            if (!SiclDevicePathParser.Parse(devicePath, out name, out pad, out sessionType))
                throw new InvalidGpibDeviceNameException(devicePath);

			// If this returns null, the interface name parsed from the path is used instead.
			var realname = bus.Gpib.GpibInterface.RetrieveSiclName();
            var siclad = bus.Gpib.GpibInterface.RetriveSiclAddress(name, pad, sessionType);

            bus.Gpib.GpibInterface.InterfaceCardName();

            // Replaces the bus interface with one named after the parsed interface.
            bus.Gpib.GpibInterface = new GpibInterface(name);

            var io = new GpibSiclWrapper(
                realname == null ? name : realname,
                int.Parse(pad),
                siclad);

            // The same primary address given to the device is written to the bus.
            bus.Gpib.AgilentB1500Address = int.Parse(pad);

            // Records the interface name, primary address and session type of the device just
            // opened.
            new SpaVisaResourceNameWriter().Write(name, pad, sessionType);

            return io;
        }

        private static void AssertDeviceValidity(IDeviceIO io) {
            // The separator is saved because the identification reply is read with a comma
            // separator, and the finally block restores it even when the read or parse throws.
            var separator = io.ListSeparator;
            IdnQR idn;
            try {
                io.Write(new IdnQ().ToCommandString());
                io.ListSeparator = ','.ToString();
                idn = IdnQR.Parse(io.ReadListAsStringArray());
            } finally {
                io.ListSeparator = separator;
            }

            var firmware = new MainFrameFwRevision(idn.Host, idn.SmuC);
            // Only an older revision is rejected; one equal to the minimum is accepted.
            if (firmware.CompareTo(supportedRevision) < 0) {
                throw new Incompatible415xFwException(firmware.ToString(), supportedRevision.ToString());
            }

            // The model and firmware string are recorded only after the check passes.
            InterOpModels.MainFrameProcWriter.Write(idn.Model, firmware.ToString());
        }
    }

    /// <summary>
    /// Starts with a USB488 creator; after ConfigureGpib the GPIB creator stays for every later
    /// query.
    /// </summary>
    public class AgB1500AConfigurator : SpaConfigurator {
        private Configuration configuration;
        private IControlUnitIOCreator cuioCreator;

        public AgB1500AConfigurator() {
            configuration = null;
            cuioCreator   = new Usb488ControlUnitIOCreator();
        }

        // PROTECTED

        protected override void Dispose(bool disposing) {
            if (disposing && configuration != null) {
                configuration.Dispose();  
            }

            base.Dispose(disposing);
        }

        protected override SpaConfiguration GetConfiguration() {
            return configuration;
        }

        protected override SpaConfiguration RecallConfiguration() {
            return configuration = Recall();
        }

        protected override void NullifyConfiguration() {
            try {
                if (configuration != null) {
                    configuration.Dispose();
                }
            } finally {
                configuration = null;
            }
        }

        protected override void AllocateGpibControlUnitIOCreator(string gpib) {
            cuioCreator = new GpibControlUnitIOCreator(gpib);
        }

        protected override void PollConfiguration() {
            configuration.Configure(cuioCreator);
        }

        protected override void MockUpConfiguration() {
            MockUp(configuration = Recall());
        }

        /// <summary>
        /// Model-specific hook: subclasses choose the mock-up without touching the private
        /// configuration field.
        /// </summary>
        protected virtual void MockUp(Configuration config) {
            config.MockUpB1500A();
        }

        // STATIC

        private static Configuration Recall() {
            try {
                // Same fallback as the other Recall: a fresh object after a missing module or a
                // logged failure.
                return (Configuration)FunctionModule.CreateDefaultModuleInstance(typeof(Configuration));
            } catch(ModuleNotFoundException) {
            } catch(NlsException e) { 
                SpaConfigurator.Log(e);
            } catch(Exception e) {
                SpaConfigurator.Log(e);
            }
            return new Configuration();
        }
    }

    /// <summary>
    /// Differs from its base only in the mock-up it builds.
    /// </summary>
    internal class AgB1505AConfigurator : AgB1500AConfigurator {
        public AgB1505AConfigurator() : base() {}

        protected override void MockUp(Configuration config) {
            config.MockUpB1505A();
        }
    }

    internal class AgB1506AConfigurator : AgB1500AConfigurator {
        /// <summary>
        /// Passed unchanged to MockUpB1506A.
        /// </summary>
        private string model;

        public AgB1506AConfigurator(string model) : base() {
            this.model = model;
        }

        protected override void MockUp(Configuration config) {
            config.MockUpB1506A(model);
        }
    }

    /// <summary>
    /// Differs from its base only in the mock-up it builds.
    /// </summary>
    internal class AgB1507AConfigurator : AgB1500AConfigurator {
        public AgB1507AConfigurator() : base() {}

        protected override void MockUp(Configuration config) {
            config.MockUpB1507A();
        }
    }
}
