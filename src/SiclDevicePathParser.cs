using System;

using Agilent.B1500.Library;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Bus;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Configuration
{
	public class SiclDevicePathParser
	{
		#region Methods for Converting to SICL Device Name
		/// <summary>
		/// For "GPIB0::17::INSTR" p points after "GPIB0" and q to the last "::", so the address is
		/// the text between them, 17. Parse errors return false instead of throwing.
		/// </summary>
		public static bool Parse(string devicepath, out string interfaceName, out int address)
		{
			interfaceName = null;
			address = 0;

			int p = devicepath.IndexOf("::");
            int q = -1;
            // The last "::" is treated as a session-type separator only when a known session
            // keyword appears anywhere in the path.
            if (isContainSessionType(devicepath))
            {
                q = devicepath.LastIndexOf("::");
            }
			// With a session keyword but a single "::", the address is missing: false.
			if (p != -1 && q != p)
			{
				try
				{
					interfaceName = devicepath.Substring(0, p);
                    if (q == -1)
                    {
                        address = int.Parse(devicepath.Substring(p + 2)); // runtime message is assumed to be appropriate because it is too hard to be localized
                    }
                    else
                    {
                        address = int.Parse(devicepath.Substring(p + 2, q - p - 2)); // runtime message is assumed to be appropriate because it is too hard to be localized
                    }
					return true;
				}
				catch (FormatException) // will be thrown by int.Parse
				{
					return false;
				}
				catch (OverflowException) // will be thrown by int.Parse
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Without a session type the session defaults to "INSTR"; for example "GPIB0::17" gives
		/// "GPIB0", "17", "INSTR". An empty parameter such as "GPIB0::" returns false.
		/// </summary>
		public static bool Parse(string devicepath, out string interfaceName, out string interfaceParam, out string sessionType)
		{
            interfaceName = null;
            interfaceParam = null;
            sessionType = null;

			int p = devicepath.IndexOf("::");
            int q = -1;
            if (isContainSessionType(devicepath))
            {
                q = devicepath.LastIndexOf("::");
            }
            // With a session keyword but a single "::", the parameter is missing: false.
            if (p != -1 && q != p)
            {
                interfaceName = devicepath.Substring(0, p);
                if (q == -1)
                {
                    interfaceParam = devicepath.Substring(p + 2);
                    sessionType = "INSTR";
                }
                else
                {
                    interfaceParam = devicepath.Substring(p + 2, q - p - 2);
                    sessionType = devicepath.Substring(q + 2);
                }
                if (interfaceParam.Length == 0)
                {
                    return false;
                }

                return true;
            }

            return false;
		}

        /// <summary>
        /// Plain substring checks, so a keyword inside the interface name or address also counts as
        /// a session type.
        /// </summary>
        private static bool isContainSessionType(string visaAdd)
        {
            return visaAdd.Contains("INSTR") || visaAdd.Contains("SOCKET") || visaAdd.Contains("RAW") || visaAdd.Contains("INTFC")
                || visaAdd.Contains("SERVANT") || visaAdd.Contains("MEMACC") || visaAdd.Contains("BACKPLANE");
        }

        #endregion
    }
}
