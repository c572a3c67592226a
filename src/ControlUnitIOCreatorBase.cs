/*
 * Builds a ControlUnitIO for a bus configuration. Create checks its argument and hands the work to
 * a subclass, which opens the device and calls AssertDeviceValidity before wrapping it. That check
 * reads the instrument identity, rejects a wrong model or firmware older than the minimum, and
 * stores the revision in a static field. FirmwareRevision returns that field to the subclass.
 */
using System;

using Agilent.B1500.Library;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Intrinsics;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;

namespace Agilent.B1500.Instrumentation.Configuration
{
	public abstract class ControlUnitIOCreatorBase : IControlUnitIOCreator
	{
		#region Internal Methods
		public ControlUnitIO Create(BusConfiguration bus)
		{
			// A null bus is rejected here, so subclass implementations can assume a non-null
			// argument.
			if (bus == null)
			{
				throw new ArgumentNullException();
			}

			return CreateControlUnitIO(bus);
		}
		#endregion


		#region Methods to be implemented by subclass
		protected abstract ControlUnitIO CreateControlUnitIO(BusConfiguration bus);
		#endregion


		#region Method to be used by subclass
		protected static void AssertDeviceValidity(IDeviceIO io)
		{
			// The caller's separator is saved so the finally block can put it back even if the
			// write, read or parse throws.
			string listSeparator = io.ListSeparator;

			IdnQR idn;
			try
			{
				io.Write(new IdnQ().ToCommandString());
				// The identity reply is split on commas while it is parsed.
				io.ListSeparator = ','.ToString();
				idn = IdnQR.Parse(io.ReadListAsStringArray());
			}
			finally
			{
				io.ListSeparator = listSeparator;
			}

			MainFrameModelName modelName = new MainFrameModelName(idn.Model);
			if (!modelName.Validate())
			{
				throw new InvalidB1500IdnException(modelName.ToString(), io.Address, "B1500A");
			}

			revision = new MainFrameFwRevision(idn.Rom);
			// A revision that compares below A.04.00 is rejected; an equal or newer one passes.
			if (revision.CompareTo(compatibleRevision) < 0)
			{
				throw new IncompatibleB1500FwException(revision.ToString(), compatibleRevision.ToString());
			}

			MainFrameProcWriter.Write(modelName.ToString(), revision.ToString());
		}

		protected MainFrameFwRevision FirmwareRevision
		{
			get
			{
				return revision;
			}
		}
		#endregion



		#region Local
		static readonly MainFrameFwRevision compatibleRevision;
		/// <summary>
		/// Because this is static, it holds the revision of the most recently validated device for
		/// all creators, and stays null until AssertDeviceValidity passes its model check.
		/// </summary>
		static MainFrameFwRevision revision = null;

		static ControlUnitIOCreatorBase()
		{
			compatibleRevision = new MainFrameFwRevision("A.04.00");
		}
		#endregion
	}
}
