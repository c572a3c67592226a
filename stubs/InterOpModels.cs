// Replacement for the program's inter-process records: what other programs read to learn the
// connected unit (mainframe.txt) and its VISA resource (visa.txt), in the common folder.
using System.IO;
using Agilent.B1500.Library;

namespace Agilent.B1500.InterOpModels
{
    public static class MainFrameProcWriter
    {
        public static void Write(string model, string revision)
        {
            CommonFile.Write("mainframe.txt", model + " " + revision);
        }
    }

    internal static class CommonFile
    {
        public static string PathOf(string name)
        {
            return Path.Combine(ServiceConfigurationDirectory.GetCommonConfigDirectory(), name);
        }

        public static void Write(string name, string text)
        {
            Directory.CreateDirectory(ServiceConfigurationDirectory.GetCommonConfigDirectory());
            File.WriteAllText(PathOf(name), text);
        }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives
{
    using Agilent.B1500.InterOpModels;

    public class SpaVisaResourceNameWriter
    {
        public void Write(string interfaceName, string address, string sessionType)
        {
            Write(interfaceName + "::" + address + "::" + sessionType);
        }

        public void Write(string siclAddress)
        {
            CommonFile.Write("visa.txt", siclAddress);
        }

        public void Clear()
        {
            File.Delete(CommonFile.PathOf("visa.txt"));
        }
    }
}
