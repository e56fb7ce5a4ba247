using System;
using System.IO;
using System.Xml.Serialization;
using Agilent.B1500.Library.ServiceInterface;

namespace Agilent.B1500.Library
{
    /// <summary>
    /// A module kept as XML in the profile folder, one file per module type, named by the type's
    /// Guid. The folder is the TALROBEX_PROFILE environment variable, else TalroBex/Profile under
    /// the user's local application data.
    /// </summary>
    public abstract class FunctionModule : IDisposable
    {
        public const string ProfileVariable = "TALROBEX_PROFILE";

        private ModuleProperties properties;

        protected FunctionModule()
        {
        }

        public static string ProfileFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(ProfileVariable);
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalroBex", "Profile");
                }
                return folder;
            }
        }

        /// <summary>
        /// Loads the stored instance of the type; throws ModuleNotFoundException when none is stored.
        /// </summary>
        public static object CreateDefaultModuleInstance(Type type)
        {
            string path = PathOf(type);
            if (!File.Exists(path)) { throw new ModuleNotFoundException(type.FullName); }
            using (FileStream stream = File.OpenRead(path))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        public void Save()
        {
            OnSave();
            string path = PathOf(GetType());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(GetType()).Serialize(stream, this);
            }
        }

        /// <summary>
        /// Called before the module is written.
        /// </summary>
        protected virtual void OnSave()
        {
        }

        /// <summary>
        /// Adds to the properties the library keeps for the module.
        /// </summary>
        protected void SetProperty(ModuleProperties property)
        {
            properties |= property;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        private static string PathOf(Type type) => Path.Combine(ProfileFolder, type.GUID.ToString() + ".xml");
    }
}
