/*
 * Checks how ZwCAD versions are read from the current user's registry and how plug-ins listed in
 * an app's JSON get load keys under each version's locale key. The test builds its own registry
 * keys and a temporary bundle folder, and deletes the folder at the end.
 */
using System.IO;
using Brimeto.Utils;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brimeto.AuthAPI.Tests
{
    /// <summary>
    /// Plug-in registration against registry keys and a bundle folder the test makes.
    /// </summary>
    public class ZwCADUpdaterTests
    {
        /// <summary>
        /// Replaces the ZwCAD registry tree with one locale key for each variant given (in lower
        /// case: Mono's registry folds key names).
        /// </summary>
        internal static void MakeZwCADKeys(params string[] variants)
        {
            // Passing false means no error is raised when the ZWSOFT tree does not exist yet.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\ZWSOFT", false);
            // Each key is created and disposed at once, since only its existence matters.
            foreach (string variant in variants)
                RegistryHelper.GetRegistryKey($"Software/ZWSOFT/ZWCAD/{variant}/en-us", true).Dispose();
        }

        [Fact]
        public void RegistersEachPluginForTheVariantsItsBundleHolds()
        {
            MakeZwCADKeys();
            Assert.Empty(ZwCADUpdater.GetZwCADVersions());
            MakeZwCADKeys("2024", "2025");
            // Each version found is a triple of variant, locale and the key path it was read from.
            Assert.Contains(ZwCADUpdater.GetZwCADVersions(), v => v.Item1 == "2024" && v.Item2 == "en-us" && v.Item3 == "Software/ZWSOFT/ZWCAD/2024/en-us");

            string bundle = Path.Combine(Path.GetTempPath(), "ZwCADUpdaterTests.bundle");
            // The DLL is placed only under zwcad2024, so only the 2024 version should get a loader
            // for it.
            string dll = Path.Combine(bundle, "Contents", "Windows", "zwcad2024", "Tool.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(dll));
            File.WriteAllText(dll, "");
            // The plug-in named NoDll has no dll field.
            var app = JObject.Parse("{full_name:'Brimeto Tool',zwcad_plugins:[{name:'Tool',dll:'Tool.dll'},{name:'NoDll'}]}");
            ZwCADUpdater.RegisterZwCADCommands(app, bundle);

            using (var key = RegistryHelper.GetRegistryKey("Software/ZWSOFT/ZWCAD/2024/en-us/Applications/Tool", false))
            {
                Assert.Equal(dll, key.GetValue("LOADER"));
                Assert.Equal("Brimeto Tool", key.GetValue("DESCRIPTION"));
                Assert.Equal(2, key.GetValue("LOADCTRLS"));
                Assert.Equal(1, key.GetValue("MANAGED"));
            }
            // The bundle has no zwcad2025 folder, so the 2025 Tool key holds no LOADER value.
            using (var key = RegistryHelper.GetRegistryKey("Software/ZWSOFT/ZWCAD/2025/en-us/Applications/Tool", false))
                Assert.Null(key.GetValue("LOADER"));
            // The plug-in without a DLL gets no key at all.
            Assert.Null(RegistryHelper.GetRegistryKey("Software/ZWSOFT/ZWCAD/2024/en-us/Applications/NoDll", false));
            // Deletes the temporary bundle; the registry keys are left in place.
            Directory.Delete(bundle, true);
        }
    }
}
