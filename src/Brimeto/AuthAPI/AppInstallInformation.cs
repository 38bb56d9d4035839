using System;
using System.IO;

namespace Brimeto.AuthAPI
{
    /// <summary>
    /// Where an app is installed: its plug-in bundle folder, keyed by the app's uuid and name.
    /// </summary>
    public class AppInstallInformation
    {
        public AppInstallInformation(string uuid, string name)
        {
            Uuid = uuid;
            Name = name;
        }

        public string Uuid { get; }
        public string Name { get; }

        /// <summary>
        /// The app's bundle folder, for example ApplicationPlugins/Foo.bundle for an app named Foo.
        /// </summary>
        public string BundleDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "ApplicationPlugins", $"{Name}.bundle");
    }
}
