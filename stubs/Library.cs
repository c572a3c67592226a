// Replacement for the program's module library (Agilent.B1500.Library): the configuration folders
// and the persistence of function modules as XML files in them.
using System;
using System.IO;
using System.Xml.Serialization;
using Agilent.B1500.Library.ServiceInterface;

namespace Agilent.B1500.Library
{
    /// <summary>
    /// A module persisted with XmlSerializer as "FullName.xml" in the folder its profile names:
    /// MachineProfile in the common folder, PrivateProfile in the user folder.
    /// </summary>
    public class FunctionModule : IDisposable
    {
        protected FunctionModule() { }

        public static object CreateDefaultModuleInstance(Type type)
        {
            string path = GetModuleFile(type);
            if (!File.Exists(path)) throw new ModuleNotFoundException(type.FullName);
            using (var stream = File.OpenRead(path))
                return new XmlSerializer(type).Deserialize(stream);
        }

        public void Save()
        {
            string path = GetModuleFile(GetType());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
                new XmlSerializer(GetType()).Serialize(stream, this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        private static string GetModuleFile(Type type)
        {
            var module = (FunctionModuleAttribute)Attribute.GetCustomAttribute(type, typeof(FunctionModuleAttribute), true);
            string directory = module != null && module.Profile == typeof(PrivateProfile)
                ? ServiceConfigurationDirectory.GetUserConfigDirectory()
                : ServiceConfigurationDirectory.GetCommonConfigDirectory();
            return Path.Combine(directory, type.FullName + ".xml");
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class FunctionModuleAttribute : Attribute
    {
        public FunctionModuleAttribute(Type codeModule, Type dataModule, Type profile)
        {
            CodeModule = codeModule;
            DataModule = dataModule;
            Profile = profile;
        }

        public Type CodeModule { get; private set; }
        public Type DataModule { get; private set; }
        public Type Profile { get; private set; }
        public bool ModificationControl { get; set; }
    }

    public class CodeModule { }

    public class DataModule { }

    [AttributeUsage(AttributeTargets.Class)]
    public class DataModuleAttribute : Attribute { }

    public class AutoMarshalByRefObject : MarshalByRefObject { }

    /// <summary>
    /// The folders of the configuration files: common and user under $B1500_CONFIG_HOME, or under
    /// B1500 in the local application data folder when the variable is unset. Read on every call.
    /// </summary>
    public static class ServiceConfigurationDirectory
    {
        public static string GetCommonConfigDirectory()
        {
            return Path.Combine(GetRoot(), "common");
        }

        public static string GetUserConfigDirectory()
        {
            return Path.Combine(GetRoot(), "user");
        }

        private static string GetRoot()
        {
            string root = Environment.GetEnvironmentVariable("B1500_CONFIG_HOME");
            return string.IsNullOrEmpty(root)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "B1500")
                : root;
        }
    }
}

namespace Agilent.B1500.Library.ServiceInterface
{
    public class CodeModule { }

    public class DataModule { }

    public class MachineProfile { }

    public class PrivateProfile { }

    public class ModuleNotFoundException : Exception
    {
        public ModuleNotFoundException(string module) : base("No stored module: " + module) { }
    }
}
