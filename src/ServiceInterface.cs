using System;

using Agilent.B1500.Nls;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface;
using SpaServices = Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using AgB1500AServices = Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Configuration.ServiceInterface
{
	/// <summary>
	/// The analyzer families and models a configuration reports. The B2900 A, B and BL models
	/// report the B value of their kind.
	/// </summary>
	public enum SpaModel
	{
		B1500, B1505, B1506, B1507,
		Ag4155B, Ag4156B, Ag4155C, Ag4156C,
		E5260A, E5262A, E5263A, E5270B,
		B2901B, B2902B, B2911B, B2912B
	}

	/// <summary>
	/// Public view of a configuration: its bus and its switching-matrix configuration.
	/// </summary>
	public interface IConfiguration
	{
		IBusConfiguration Bus { get; }
		IMatrixConfiguration MatrixConfiguration { get; }
	}

	/// <summary>
	/// The configuration service as other programs reach it: the shared query state and
	/// configuration.
	/// </summary>
	public interface IConfigurationServiceProvider
	{
		bool Querying { get; }
		IConfiguration Configuration { get; }
		bool Query(TimeSpan timeout);
		void AbortQuery();
	}

	public interface IAgB1500AConfiguration
	{
		AgB1500AServices.IMainFrameDiagnosis MainFrameDiagnosis { get; }
		AgB1500AServices.IUnitDiagnosis UnitDiagnosis { get; }
		SpaServices.ICalibration Calibration { get; }
		SpaServices.ISmuZeroCancel SmuZeroCancel { get; }
		AgB1500AServices.ICmuCalibration CmuCalibration { get; }
		AgB1500AServices.IAsuMounting AsuMounting { get; }
		SpaServices.IStandbyChannelControl StandbyChannelControl { get; }
		SpaServices.ISelectorSwitching SelectorSwitching { get; }
		AgB1500AServices.IAgN1258ASelectorSetControl AgN1258ASelectorSetControl { get; }
		AgB1500AServices.IPowerFixtureControl PowerFixtureControl { get; }
		AgB1500AServices.IHvceControl HvceControl { get; }
		AgB1500AServices.IUhveControl UhveControl { get; }
		AgB1500AServices.IDeviceCapacitanceSelectorControl DeviceCapacitanceSelectorControl { get; }
		AgB1500AServices.IGateChargeAdapterControl GateChargeAdapterControl { get; }
		AgB1500AServices.IDualSmuConfigurationControl DualSmuConfiguration { get; }
		AgB1500AServices.ISmuOutputSettingLimitsControl SmuOutputSettingLimits { get; }
	}

	public interface IAg415xConfiguration
	{
		SpaServices.ICalibration Calibration { get; }
		Models.Ag415xC.Functions.ServiceInterface.IUnitDiagnosis UnitDiagnosis { get; }
		SpaServices.IStandbyChannelControl StandbyChannelControl { get; }
		SpaServices.ISelectorSwitching SelectorSwitching { get; }
	}

	public interface IAgE5270BConfiguration
	{
		SpaServices.ICalibration Calibration { get; }
		Models.AgE5270B.Functions.ServiceInterface.IUnitDiagnosis UnitDiagnosis { get; }
		SpaServices.IStandbyChannelControl StandbyChannelControl { get; }
		SpaServices.ISelectorSwitching SelectorSwitching { get; }
		SpaServices.ISmuZeroCancel SmuZeroCancel { get; }
		Models.AgE5270B.Functions.ServiceInterface.IMainFrameDiagnosis MainFrameDiagnosis { get; }
		Models.AgE5270B.Functions.ServiceInterface.IAsuMounting AsuMounting { get; }
	}

	public interface IAgB2900AConfiguration
	{
		Models.AgB2900A.Functions.ServiceInterface.IMainFrameDiagnosis MainFrameDiagnosis { get; }
		SpaServices.ICalibration Calibration { get; }
		Models.AgB2900A.Functions.ServiceInterface.IUnitDiagnosis UnitDiagnosis { get; }
		SpaServices.IStandbyChannelControl StandbyChannelControl { get; }
		SpaServices.ISelectorSwitching SelectorSwitching { get; }
	}

	/// <summary>
	/// The instrument at an address answered with a model outside the expected family.
	/// </summary>
	public class InvalidB1500IdnException : NlsException
	{
		public InvalidB1500IdnException(string model, string address, string expectedModel)
			: base(KeyOf(typeof(InvalidB1500IdnException)), model, address, expectedModel)
		{
		}
	}

	/// <summary>
	/// The B1500 family firmware is older than the oldest revision supported.
	/// </summary>
	public class IncompatibleB1500FwException : NlsException
	{
		public IncompatibleB1500FwException(string revision, string requiredRevision)
			: base(KeyOf(typeof(IncompatibleB1500FwException)), revision, requiredRevision)
		{
		}
	}

	/// <summary>
	/// The 415x host or SMU firmware is older than the oldest revisions supported.
	/// </summary>
	public class Incompatible415xFwException : NlsException
	{
		public Incompatible415xFwException(string revision, string requiredRevision)
			: base(KeyOf(typeof(Incompatible415xFwException)), revision, requiredRevision)
		{
		}
	}

	/// <summary>
	/// A device path that does not split into an interface, an address and a session type.
	/// </summary>
	public class InvalidGpibDeviceNameException : NlsException
	{
		public InvalidGpibDeviceNameException(string devicePath)
			: base(KeyOf(typeof(InvalidGpibDeviceNameException)), devicePath)
		{
		}
	}

	/// <summary>
	/// An odd GPIB address on a USB/GPIB interface card, which takes even addresses only.
	/// </summary>
	public class InvalidUsbGpibAddressException : NlsException
	{
		public InvalidUsbGpibAddressException()
			: base(KeyOf(typeof(InvalidUsbGpibAddressException)))
		{
		}
	}
}

namespace Agilent.B1500.Instrumentation.Configuration.Resources
{
}
