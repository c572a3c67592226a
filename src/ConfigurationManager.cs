/*
 * Keeps one shared instrument configurator for the whole process, chooses its concrete type from a
 * model string, and runs the support managers that go with the chosen instrument family.
 * ConfigureGpib and MockUp split the model text, and Target passes its first entry to every
 * allocator in targets. Each allocator that recognises the model replaces the configurator and
 * also rewrites the restoring, terminating, resetting and synchronizing lists. The lock on sync
 * guards the configurator and ModelNames. The *Subordinates methods run the current lists without
 * taking that lock, and they log each failure rather than stopping at it.
 */
using System;
using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Models.AgB1500A;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.License;
using Agilent.B1500.License.ServiceInterface;
using Agilent.B1500.Logging.ServiceInterface;
using Agilent.B1500.Nls;
using Ag415xcSelectorPresetManager = Agilent.B1500.Instrumentation.Models.Ag415xC.Functions.SelectorPresetManager;
using Ag415xcStandbyChannelManager = Agilent.B1500.Instrumentation.Models.Ag415xC.Functions.StandbyChannelManager;
using AgE5270BAsuPresetManager = Agilent.B1500.Instrumentation.Models.AgE5270B.Functions.AsuPresetManager;
using AgE5270BStandbyChannelManager = Agilent.B1500.Instrumentation.Models.AgE5270B.Functions.StandbyChannelManager;
using AgB1500ACmuCalibrationManager = Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.CmuCalibrationManager;

namespace Agilent.B1500.Instrumentation.Configuration
{
    public class ConfigurationManager
    {
        /// <summary>
        /// Reads the configuration of whichever configurator is current under the lock, so a read
        /// never overlaps a swap made in Target.
        /// </summary>
        public  static SpaConfiguration Configuration {get{lock(sync) return configurator.Configuration;}}
        /// <summary>
        /// Reports the current configurator's query state. After a ConfigureGpib or MockUp this may
        /// be a different object than before.
        /// </summary>
        public  static bool             Querying      {get{lock(sync) return configurator.Querying;     }}

        /// <summary>
        /// Terminate, Sync and Reset forward to the current configurator under the lock. They do
        /// not touch the subordinate managers; the matching *Subordinates methods do that.
        /// </summary>
        public  static void Terminate(){lock(sync) configurator.Terminate();}
        public  static void Sync     (){lock(sync) configurator.Sync     ();}
        public  static void Reset    (){lock(sync) configurator.Reset    ();}
        /// <summary>
        /// Succeeds as soon as any one feature in the list can be claimed. It throws only when
        /// every claim fails with FunctionNotLicensedException.
        /// </summary>
        private static void AuthenticateLicense()
        {

            string[] featureids =
                {
                    "extensionSupportB1500A",
                    "extensionUpdateB1500A",
                    "extensionSupportB1505A",
                    "extensionUpdateB1505A",

                    "extensionSupportE5270B",
                    "extensionUpdateE5270B",

                    "extensionSupportB2901A",
                    "extensionUpdateB2901A",
                    "extensionSupportB2902A",
                    "extensionUpdateB2902A",
                    "extensionSupportB2911A",
                    "extensionUpdateB2911A",
                    "extensionSupportB2912A",
                    "extensionUpdateB2912A",
                    "extensionSupportB2901BL",
                    "extensionUpdateB2901BL",
                    "extensionSupportB2901B",
                    "extensionUpdateB2901B",
                    "extensionSupportB2902B",
                    "extensionUpdateB2902B",
                    "extensionSupportB2910BL",
                    "extensionUpdateB2910BL",
                    "extensionSupportB2911B",
                    "extensionUpdateB2911B",
                    "extensionSupportB2912B",
                    "extensionUpdateB2912B"
                };
            // sep is empty for the first failure and " / " after it, so the failed features are
            // joined without a leading separator. For example, failures on A, then B, then C give
            // "A / B / C".
            string sep = string.Empty;
            string invalid = string.Empty;
            // The ids are tried in array order, so the first one that is licensed ends the search
            // and the later ones are never claimed.
            for (int i = 0; i < featureids.Length; ++i)
            {
                try
                {
                    // The claimed feature is disposed as soon as the using block exits through the
                    // return. The claim serves only as a check at this point and is not held open.
                    using (var feature = Feature.Claim(LicenseServiceProvider.CreateFeatureDescriptor(featureids[i])))
                    {
                        return;
                    }
                }
                catch (FunctionNotLicensedException e)
                {
                    // Only FunctionNotLicensedException is collected here. Any other exception
                    // from the claim leaves the loop at once and propagates to the caller.
                    invalid += sep + e.Feature;
                    sep = " / ";
                }
            }
            // This line is reached only after every id has failed, so invalid then holds all of
            // their reported features.
            throw new FunctionNotLicensedException(invalid, "Online Operation for B1500A/B1505A");
        }

        /// <summary>
        /// Sets up licensing in Dedicate mode and requires a licence before configuring. The
        /// licence check runs outside the lock, so a missing licence throws before the configurator
        /// is touched.
        /// </summary>
        public  static void Configure()
        {
            // The mode must be set before AuthenticateLicense, because that method claims features
            // through the same provider.
            LicenseServiceProvider.Initialize(LicenseServiceMode.Dedicate);
            AuthenticateLicense();
            lock(sync) configurator.Configure();
        }
        /// <summary>
        /// Selects and builds a configurator for the named model, then points it at the given GPIB
        /// address. This path uses Majority licensing mode and does not call AuthenticateLicense.
        /// </summary>
        public static void ConfigureGpib(string gpib, string model)
        {
            LicenseServiceProvider.Initialize(LicenseServiceMode.Majority);
            lock(sync)
            {
                // model must not be null. Split always yields at least one entry, so ModelNames[0]
                // exists; for example, "E5270B,x" gives ["E5270B","x"] and Target receives
                // "E5270B". All entries stay visible in ModelNames.
                ModelNames = model.Split(',');
                // Target may dispose the previous configurator and replace it before ConfigureGpib
                // runs. An unrecognised model leaves the earlier configurator in place, and that
                // one is configured instead.
                Target(ModelNames == null ? string.Empty : ModelNames[0]).ConfigureGpib(gpib);
            }
        }
        /// <summary>
        /// Holds the lock for the whole query, so other locked members of this class wait until it
        /// returns or the timeout passes.
        /// </summary>
        public  static bool Query(TimeSpan timeout)
        {
            lock(sync) return configurator.Query(timeout);
        }
        /// <summary>
        /// Takes the same lock as Query, so it runs only when no other locked call is in progress.
        /// </summary>
        public static void AbortQuery()
        {
            lock(sync) configurator.AbortQuery();
        }

        /// <summary>
        /// Follows the same selection path as ConfigureGpib but calls MockUp on the selected
        /// configurator. No GPIB address is involved.
        /// </summary>
        public  static void MockUp(string model)
        {
            LicenseServiceProvider.Initialize(LicenseServiceMode.Majority);
            lock(sync)
            {
                ModelNames = model.Split(',');
                Target(ModelNames == null ? string.Empty : ModelNames[0]).MockUp();
            }
        }
        /// <summary>
        /// Runs the restore procedures of the family chosen last. The array reference is read once
        /// here, so a concurrent Target that replaces the list does not change a run that is
        /// already going.
        /// </summary>
        public static void RestoreSubordinates()
        {
            InvokeAndLogIfAny(restoring);
        }
        /// <summary>
        /// TerminateSubordinates, ResetSubordinates and SyncSubordinates work like
        /// RestoreSubordinates, each over its own list. None of them holds the sync lock.
        /// </summary>
        public static void TerminateSubordinates()
        {
            InvokeAndLogIfAny(terminating);
        }
        public static void ResetSubordinates()
        {
            InvokeAndLogIfAny(resetting);
        }
        public static void SyncSubordinates()
        {
            InvokeAndLogIfAny(synchronizing);
        }
        /// <summary>
        /// Every allocator in this list is called for each selection, in this order. Each returns
        /// null unless its own model parser recognises the text.
        /// </summary>
        private static Targeting[] targets = new Targeting[]
        {
            AllocateAgB1500AConfigurator,
            AllocateAgB1505AConfigurator,
            AllocateAgB1506AConfigurator,
            AllocateAgB1507AConfigurator,

            AllocateAg4155CConfigurator,
            AllocateAg4156CConfigurator,
            AllocateAg4155BConfigurator,
            AllocateAg4156BConfigurator,

            AllocateAgE5260AConfigurator,
            AllocateAgE5262AConfigurator,
            AllocateAgE5263AConfigurator,
            AllocateAgE5270BConfigurator,

            AllocateAgB2901AConfigurator,
            AllocateAgB2902AConfigurator,
            AllocateAgB2911AConfigurator,
            AllocateAgB2912AConfigurator
        };
        /// <summary>
        /// These starting lists match the B1500A family, because the starting configurator is an
        /// AgB1500AConfigurator. AllocateAgB1500AProcedures rebuilds the same contents.
        /// </summary>
        private static Procedure[] restoring = new Procedure[]
        {
            RestoreAgB1500ACmuCalibration,

            RestoreAgB1505ADualSmuPreset,
            RestoreAgB1505AUhvePreset,
            RestoreAgB1505ADeviceCapacitanceSelectorPreset,
            RestoreAgB1505AHvcePreset,
            RestoreAgB1505AAgN1258ASelectorPreset,
            RestoreAgB1505APowerFixturePreset,
            RestoreAgB1505AGateChargeAdapterPreset,

            RestoreAgB1500AAsuPreset,

            RestoreAgB1500ASelectorPreset
        };
        private static Procedure[] terminating = new Procedure[]
        {
            AsuPresetManager.Terminate,
            SelectorPresetManager.Terminate,

            CmuCalibrationManager.Terminate,

            StandbyChannelManager.Terminate,

            AgN1258ASelectorSetPresetManager.Terminate,
            PowerFixturePresetManager.Terminate,
            HvcePresetManager.Terminate,
            UhvePresetManager.Terminate,
            DeviceCapacitanceSelectorPresetManager.Terminate,
            GateChargeAdapterPresetManager.Terminate,
            DualSmuPresetManager.Terminate
        };
        private static Procedure[] resetting = new Procedure[]
        {
            AsuPresetManager.Reset,
            SelectorPresetManager.Reset,
            CmuCalibrationManager.Reset,
            StandbyChannelManager.Reset,
            AgN1258ASelectorSetPresetManager.Reset,
            PowerFixturePresetManager.Reset,
            HvcePresetManager.Reset,
            UhvePresetManager.Reset,
            DeviceCapacitanceSelectorPresetManager.Reset,
            GateChargeAdapterPresetManager.Reset,
            DualSmuPresetManager.Reset
        };
        private static Procedure[] synchronizing = new Procedure[]
        {
            AsuPresetManager.Sync,
            SelectorPresetManager.Sync,

            CmuCalibrationManager.Sync,

            StandbyChannelManager.Sync,

            AgN1258ASelectorSetPresetManager.Sync,
            PowerFixturePresetManager.Sync,
            HvcePresetManager.Sync,
            UhvePresetManager.Sync,
            DeviceCapacitanceSelectorPresetManager.Sync,
            GateChargeAdapterPresetManager.Sync,
            DualSmuPresetManager.Sync
        };
        /// <summary>
        /// Targeting returns a configurator for a recognised model and null otherwise. Procedure is
        /// a step with no arguments that the *Subordinates methods run.
        /// </summary>
        private delegate SpaConfigurator Targeting(string model);
        private delegate void Procedure();

        /// <summary>
        /// Does not stop at the first match. Every matching allocator disposes the current
        /// configurator and takes its place, so if two allocators matched, the last one in targets
        /// would win. With no match, both the configurator and the procedure lists stay unchanged.
        /// </summary>
        private static SpaConfigurator Target(string model)
        {
            for (int i = 0; i < targets.Length; ++i)
            {
                // Invoking an allocator that matches also replaces the four procedure lists,
                // before the configurator itself is swapped.
                SpaConfigurator target = targets[i].Invoke(model);
                if (target != null)
                {
                    try
                    {
                        // If Dispose throws, the finally block still installs the new
                        // configurator. The exception then leaves Target, and the allocators after
                        // this one are not tried.
                        configurator.Dispose();
                    }
                    finally
                    {
                        configurator = target;
                    }
                }
            }
            return configurator;
        }
        
        /// <summary>
        /// This single lock object serialises access to configurator and guards the writes to
        /// ModelNames.
        /// </summary>
        private static object sync = new object();
        /// <summary>
        /// This is the default before any ConfigureGpib or MockUp call, so Configure, Query and the
        /// properties work against a B1500A configurator until a model is chosen.
        /// </summary>
        private  static SpaConfigurator configurator = new AgB1500AConfigurator();
        private static SpaConfigurator AllocateAgB1500AConfigurator(string model)
        {
            // The model text is normalised by the B1500A family's MainFrameModelName before it is
            // compared. Each family below parses the text with its own MainFrameModelName type.
            switch (new MainFrameModelName(model).ToString())
            {
                case "B1500A":
                case "B1500X":
                    AllocateAgB1500AProcedures();
                    return new AgB1500AConfigurator();
                default:
                    return null;
            }
        }
        private static SpaConfigurator AllocateAgB1505AConfigurator(string model)
        {
            switch (new MainFrameModelName(model).ToString())
            {

                case "B1505A":
                case "B1505X":
                    AllocateAgB1500AProcedures();
                    return new AgB1505AConfigurator();
                default:
                    return null;
            }
        }
        private static SpaConfigurator AllocateAgB1506AConfigurator(string model)
        {
            switch (new MainFrameModelName(model).ToString())
            {
                case "B1506A":
                case "B1506A-HC":
                case "B1506A-UHC":
                case "B1506X":
                    AllocateAgB1500AProcedures();
                    // Only this B1500A-family configurator receives the raw model string, which
                    // lets the constructor tell apart the -HC and -UHC variants that share this
                    // case.
                    return new AgB1506AConfigurator(model);
                default:
                    return null;
            }
        }
        private static SpaConfigurator AllocateAgB1507AConfigurator(string model)
        {
            switch (new MainFrameModelName(model).ToString())
            {
                case "B1507A":
                case "B1507X":
                    AllocateAgB1500AProcedures();
                    return new AgB1507AConfigurator();
                default:
                    return null;
            }
        }
        private static SpaConfigurator AllocateAg4155CConfigurator(string model)
        {
            // The 415xC-family parser must return exactly "4155C" for this allocator to match;
            // anything else returns null and leaves the lists untouched.
            if (new Agilent.B1500.Instrumentation.Models.Ag415xC.Intrinsics.MainFrameModelName(model).ToString() != "4155C") return null;
            AllocateAg415xCProcedures();
            return new Ag4155CConfigurator();
        }
        private static SpaConfigurator AllocateAg4156CConfigurator(string model)
        {
            if (new Agilent.B1500.Instrumentation.Models.Ag415xC.Intrinsics.MainFrameModelName(model).ToString() != "4156C") return null;
            AllocateAg415xCProcedures();
            return new Ag4156CConfigurator();
        }
        private static SpaConfigurator AllocateAg4155BConfigurator(string model)
        {
            if (new Agilent.B1500.Instrumentation.Models.Ag415xC.Intrinsics.MainFrameModelName(model).ToString() != "4155B") return null;
            AllocateAg415xCProcedures();
            return new Ag4155BConfigurator();
        }
        private static SpaConfigurator AllocateAg4156BConfigurator(string model)
        {
            if (new Agilent.B1500.Instrumentation.Models.Ag415xC.Intrinsics.MainFrameModelName(model).ToString() != "4156B") return null;
            AllocateAg415xCProcedures();
            return new Ag4156BConfigurator();
        }

        private static SpaConfigurator AllocateAgE5260AConfigurator(string model)
        {
            // The E5260A, E5262A and E5263A allocators each install their own procedure lists,
            // although the contents of those lists are the same.
            if (new Agilent.B1500.Instrumentation.Models.AgE5270B.Intrinsics.MainFrameModelName(model).ToString() != "E5260A") return null;
            AllocateAgE5260AProcedures();
            return new AgE5260AConfigurator();
        }
        private static SpaConfigurator AllocateAgE5262AConfigurator(string model)
        {
            if (new Agilent.B1500.Instrumentation.Models.AgE5270B.Intrinsics.MainFrameModelName(model).ToString() != "E5262A") return null;
            AllocateAgE5262AProcedures();
            return new AgE5262AConfigurator();
        }
        private static SpaConfigurator AllocateAgE5263AConfigurator(string model)
        {
            if (new Agilent.B1500.Instrumentation.Models.AgE5270B.Intrinsics.MainFrameModelName(model).ToString() != "E5263A") return null;
            AllocateAgE5263AProcedures();
            return new AgE5263AConfigurator();
        }
        private static SpaConfigurator AllocateAgE5270BConfigurator(string model)
        {
            if (new Agilent.B1500.Instrumentation.Models.AgE5270B.Intrinsics.MainFrameModelName(model).ToString() != "E5270B") return null;
            AllocateAgE5270BProcedures();
            return new AgE5270BConfigurator();
        }
        private static SpaConfigurator AllocateAgB2901AConfigurator(string model)
        {
            // The B2900A-family allocators all build AgB2900AConfigurator and pass the full model
            // string. This one groups B2901A, B2901BL and B2901B.
            switch (new Agilent.B1500.Instrumentation.Models.AgB2900A.Intrinsics.MainFrameModelName(model).ToString())
            {
                case "B2901A":
                case "B2901BL":
                case "B2901B":
                    AllocateAgB2900AProcedures();
                    return new AgB2900AConfigurator(model);
                default:
                    return null;
            }
        }
        private static SpaConfigurator AllocateAgB2902AConfigurator(string model)
        {
            switch (new Agilent.B1500.Instrumentation.Models.AgB2900A.Intrinsics.MainFrameModelName(model).ToString())
            {
                case "B2902A":
                case "B2902B":
                    AllocateAgB2900AProcedures();
                    return new AgB2900AConfigurator(model);
                default:
                    return null;
            }
        }
        private static SpaConfigurator AllocateAgB2911AConfigurator(string model)
        {
            switch (new Agilent.B1500.Instrumentation.Models.AgB2900A.Intrinsics.MainFrameModelName(model).ToString())
            {
                case "B2911A":
                // B2910BL is grouped with the B2911 models here, not with the B2901 models.
                case "B2910BL":
                case "B2911B":
                    AllocateAgB2900AProcedures();
                    return new AgB2900AConfigurator(model);
                default:
                    return null;
            }
        }
        private static SpaConfigurator AllocateAgB2912AConfigurator(string model)
        {
            switch (new Agilent.B1500.Instrumentation.Models.AgB2900A.Intrinsics.MainFrameModelName(model).ToString())
            {
                case "B2912A":
                case "B2912B":
                    AllocateAgB2900AProcedures();
                    return new AgB2900AConfigurator(model);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Replaces all four lists with the B1500A-family managers. These are the same contents as
        /// the field initialisers, so switching back from another family restores the starting
        /// behaviour.
        /// </summary>
        private static void AllocateAgB1500AProcedures()
        {
            restoring = new Procedure[]
            {
                RestoreAgB1500ACmuCalibration,

                RestoreAgB1505ADualSmuPreset,
                RestoreAgB1505AUhvePreset,
                RestoreAgB1505ADeviceCapacitanceSelectorPreset,
                RestoreAgB1505AHvcePreset,
                RestoreAgB1505AAgN1258ASelectorPreset,
                RestoreAgB1505APowerFixturePreset,
                RestoreAgB1505AGateChargeAdapterPreset,

                RestoreAgB1500AAsuPreset,

                RestoreAgB1500ASelectorPreset
            };
            // Terminating, resetting and synchronizing name the same eleven managers in the same
            // order, starting with the ASU and selector managers and ending with the B1505A
            // presets.
            terminating = new Procedure[]
            {
                AsuPresetManager.Terminate,
                SelectorPresetManager.Terminate,

                CmuCalibrationManager.Terminate,

                StandbyChannelManager.Terminate,

                AgN1258ASelectorSetPresetManager.Terminate,
                PowerFixturePresetManager.Terminate,
                HvcePresetManager.Terminate,
                UhvePresetManager.Terminate,
                DeviceCapacitanceSelectorPresetManager.Terminate,
                GateChargeAdapterPresetManager.Terminate,
                DualSmuPresetManager.Terminate
            };
            resetting = new Procedure[]
            {
                AsuPresetManager.Reset,
                SelectorPresetManager.Reset,
                CmuCalibrationManager.Reset,
                StandbyChannelManager.Reset,
                AgN1258ASelectorSetPresetManager.Reset,
                PowerFixturePresetManager.Reset,
                HvcePresetManager.Reset,
                UhvePresetManager.Reset,
                DeviceCapacitanceSelectorPresetManager.Reset,
                GateChargeAdapterPresetManager.Reset,
                DualSmuPresetManager.Reset
            };
            synchronizing = new Procedure[]
            {
                AsuPresetManager.Sync,
                SelectorPresetManager.Sync,

                CmuCalibrationManager.Sync,

                StandbyChannelManager.Sync,

                AgN1258ASelectorSetPresetManager.Sync,
                PowerFixturePresetManager.Sync,
                HvcePresetManager.Sync,
                UhvePresetManager.Sync,
                DeviceCapacitanceSelectorPresetManager.Sync,
                GateChargeAdapterPresetManager.Sync,
                DualSmuPresetManager.Sync
            };
        }
        /// <summary>
        /// The 415xC family has only a selector preset to restore, and it terminates, resets and
        /// synchronises two managers.
        /// </summary>
        private static void AllocateAg415xCProcedures()
        {
            restoring = new Procedure[]
            {
                RestoreAg415xCSelectorPreset
            };
            terminating = new Procedure[]
            {
                Ag415xcSelectorPresetManager.Terminate,
                Ag415xcStandbyChannelManager.Terminate
            };
            resetting = new Procedure[]
            {
                Ag415xcSelectorPresetManager.Reset,
                Ag415xcStandbyChannelManager.Reset
            };
            synchronizing = new Procedure[]
            {
                Ag415xcSelectorPresetManager.Sync,
                Ag415xcStandbyChannelManager.Sync
            };
        }
        private static void AllocateAgE5260AProcedures()
        {
            // The list is empty, so RestoreSubordinates does nothing for this family while the
            // other three operations still reach the standby channel manager.
            restoring = new Procedure[0];
            terminating = new Procedure[]
            {
                AgE5270BStandbyChannelManager.Terminate
            };
            resetting = new Procedure[]
            {
                AgE5270BStandbyChannelManager.Reset
            };
            synchronizing = new Procedure[]
            {
                AgE5270BStandbyChannelManager.Sync
            };
        }
        private static void AllocateAgE5262AProcedures()
        {
            restoring = new Procedure[0];
            terminating = new Procedure[]
            {
                AgE5270BStandbyChannelManager.Terminate
            };
            resetting = new Procedure[]
            {
                AgE5270BStandbyChannelManager.Reset
            };
            synchronizing = new Procedure[]
            {
                AgE5270BStandbyChannelManager.Sync
            };
        }
        private static void AllocateAgE5263AProcedures()
        {
            restoring = new Procedure[0];
            terminating = new Procedure[]
            {
                AgE5270BStandbyChannelManager.Terminate
            };
            resetting = new Procedure[]
            {
                AgE5270BStandbyChannelManager.Reset
            };
            synchronizing = new Procedure[]
            {
                AgE5270BStandbyChannelManager.Sync
            };
        }
        /// <summary>
        /// Builds the same lists as the E5260A, E5262A and E5263A methods. None of the allocators
        /// in targets calls it.
        /// </summary>
        private static void AllocateAgE5270AProcedures()
        {
            restoring = new Procedure[0];
            terminating = new Procedure[]
            {
                AgE5270BStandbyChannelManager.Terminate
            };
            resetting = new Procedure[]
            {
                AgE5270BStandbyChannelManager.Reset
            };
            synchronizing = new Procedure[]
            {
                AgE5270BStandbyChannelManager.Sync
            };
        }
        private static void AllocateAgE5270BProcedures()
        {
            // The E5270B adds an ASU preset manager to the standby channel manager used by the
            // other E52xx models.
            restoring = new Procedure[]
            {
                RestoreAgE5270BAsuPreset
            };
            terminating = new Procedure[]
            {
                AgE5270BAsuPresetManager.Terminate,
                AgE5270BStandbyChannelManager.Terminate
            };
            resetting = new Procedure[]
            {
                AgE5270BAsuPresetManager.Reset,
                AgE5270BStandbyChannelManager.Reset
            };
            synchronizing = new Procedure[]
            {
                AgE5270BAsuPresetManager.Sync,
                AgE5270BStandbyChannelManager.Sync
            };
        }
        /// <summary>
        /// The B2900A family restores nothing and has only its own standby channel manager for
        /// terminate, reset and sync.
        /// </summary>
        private static void AllocateAgB2900AProcedures()
        {
            restoring = new Procedure[0];
            terminating = new Procedure[]
            {
                Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.StandbyChannelManager.Terminate
            };
            resetting = new Procedure[]
            {
                Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.StandbyChannelManager.Reset
            };
            synchronizing = new Procedure[]
            {
                Agilent.B1500.Instrumentation.Models.AgB2900A.Functions.StandbyChannelManager.Sync
            };
        }
        /// <summary>
        /// Each Restore* wrapper ignores OfflineOperationException, so an offline manager counts as
        /// a quiet no-op. Any other exception is passed on to InvokeAndLogIfAny, which logs it.
        /// </summary>
        private static void RestoreAgB1500AAsuPreset()
        {
            try
            {
                AsuPresetManager.RestoreAsuPreset();
            }
            catch (OfflineOperationException)
            {
            }
        }
        private static void RestoreAgB1500ASelectorPreset()
        {
            try
            {
                SelectorPresetManager.RestoreSelectorPreset();
            }
            catch (OfflineOperationException)
            {
            }
        }
        private static void RestoreAgB1500ACmuCalibration()
        {
            try
            {
                // The calibration is restored through the CmuCalibration object of the B1500A CMU
                // calibration manager, not through a static restore method like the other
                // wrappers.
                AgB1500ACmuCalibrationManager.CmuCalibration.Restore();
            }
            catch (OfflineOperationException)
            {
            }
        }
        private static void RestoreAg415xCSelectorPreset()
        {
            try
            {
                Ag415xcSelectorPresetManager.RestoreSelectorPreset();
            }
            catch (OfflineOperationException)
            {
            }
        }
        private static void RestoreAgB1505ADualSmuPreset()
        {
            try
            {
                DualSmuPresetManager.Restore();
            }
            catch (OfflineOperationException)
            {
            }
        }
        private static void RestoreAgB1505AAgN1258ASelectorPreset()
        {
            try
            {
                AgN1258ASelectorSetPresetManager.RestoreSelectorPreset();
            }
            catch (OfflineOperationException)
            {
            }
        }
        private static void RestoreAgB1505APowerFixturePreset()
        {
            try
            {
                PowerFixturePresetManager.RestorePreset();
            }
            catch (OfflineOperationException)
            {
            }
        }
        private static void RestoreAgB1505AHvcePreset()
        {
            try
            {
                HvcePresetManager.RestorePreset();
            }
            catch (OfflineOperationException)
            {
            }
        }
        private static void RestoreAgB1505AUhvePreset()
        {
            try
            {
                UhvePresetManager.RestorePreset();
            }
            catch (OfflineOperationException)
            {
            }
        }
        private static void RestoreAgB1505ADeviceCapacitanceSelectorPreset()
        {
            try
            {
                DeviceCapacitanceSelectorPresetManager.RestorePreset();
            }
            catch (OfflineOperationException)
            {
            }
        }
        private static void RestoreAgB1505AGateChargeAdapterPreset()
        {
            try
            {
                GateChargeAdapterPresetManager.RestorePreset();
            }
            catch (OfflineOperationException)
            {
            }
        }

        private static void RestoreAgE5270BAsuPreset()
        {
            try
            {
                AgE5270BAsuPresetManager.RestoreAsuPreset();
            }
            catch (OfflineOperationException)
            {
            }
        }
        /// <summary>
        /// Keeps going after a failure: every entry runs once in array order even when earlier ones
        /// throw, so one failing manager does not keep the rest from being restored, terminated,
        /// reset or synchronised.
        /// </summary>
        private static void InvokeAndLogIfAny(Procedure[] procedures)
        {
            for (int i = 0; i < procedures.Length; ++i)
            {
                try
                {
                    procedures[i]();
                }
                catch (NlsException e)
                {
                    // If the log writer itself throws, that exception leaves this catch block and
                    // ends the loop, so the remaining procedures do not run.
                    Log(e);
                }
                catch (Exception e)
                {
                    Log(e);
                }
            }
        }
        /// <summary>
        /// Writes a single record that pairs the localised message with the stack trace.
        /// </summary>
        private static void Log(NlsException e)
        {
            // A new writer is created for each logged exception, and the finally block closes it
            // even when Write throws.
            ILogWriter writer = new Logging.LoggingServiceProvider().CreateLogWriter();
            try
            {
                writer.Write(new LogRecord(e.NlsMessage, e.StackTrace));
            }
            finally
            {
                writer.Close();
            }
        }
        private static void Log(Exception e)
        {
            ILogWriter writer = new Logging.LoggingServiceProvider().CreateLogWriter();
            try
            {
                // The plain message and the stack trace go into two separate records, unlike the
                // single record written for an NlsException.
                writer.Write(new LogRecord(e.Message));
                writer.Write(new LogRecord(e.StackTrace));
            }
            finally
            {
                writer.Close();
            }
        }
        /// <summary>
        /// Holds every comma-separated entry of the last model string given to ConfigureGpib or
        /// MockUp, and stays null until one of them runs. It is a public field, so code outside
        /// this class can overwrite it without taking the lock.
        /// </summary>
        public static string[] ModelNames = null;

    }

}
