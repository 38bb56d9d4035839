/*
 * Finds the ZwCAD installations listed in the registry and registers plugin DLLs for them.
 * GetZwCADVersions goes through the subkeys under the ZwCAD root two levels deep, variant and then
 * locale, and returns each pair with its joined path. RegisterZwCADCommands takes the module's
 * JSON description and, for each valid plugin entry, writes load settings under
 * Applications/<name> for every variant and locale whose matching DLL exists in the bundle.
 */
using Brimeto.Utils;
using Microsoft.Win32;
using NLog;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace Brimeto.AuthAPI
{
    internal class ZwCADUpdater
    {
        /// <summary>
        /// Returns an empty list when the root key is not found. Each tuple is (variant, locale,
        /// path), so variant "V" with locale "L" gives ("V", "L", "Software/ZWSOFT/ZWCAD/V/L").
        /// </summary>
        internal static List<Tuple<string, string, string>> GetZwCADVersions()
        {
            List<Tuple<string, string, string>> returnVersions = new List<Tuple<string, string, string>>();

            const string regPathZwCAD = @"Software/ZWSOFT/ZWCAD";

            RegistryKey ZwCADKeys = RegistryHelper.GetRegistryKey(regPathZwCAD, false);
            if (ZwCADKeys != null)
            {
                var regPathZwcadVariants = ZwCADKeys.GetSubKeyNames();
                foreach (var regPathZwcadVariant in regPathZwcadVariants)
                {
                    var ZwCADVariantKeys = ZwCADKeys.OpenSubKey(regPathZwcadVariant);
                    if (ZwCADVariantKeys == null) { continue; }
                    var regPathZwcadLocales = ZwCADVariantKeys.GetSubKeyNames();
                    foreach (var regPathZwcadLocale in regPathZwcadLocales)
                    {
                        var ZwCADLocaleKeys = ZwCADVariantKeys.OpenSubKey(regPathZwcadLocale);
                        if (ZwCADLocaleKeys == null) { continue; }
                        // The locale key is opened only to check that it exists, so it is closed
                        // straight away.
                        ZwCADLocaleKeys.Close();

                        var version = new Tuple<string, string, string>(
                            regPathZwcadVariant,
                            regPathZwcadLocale,
                            $"{regPathZwCAD}/{regPathZwcadVariant}/{regPathZwcadLocale}"
                            );

                        returnVersions.Add(version);
                    }
                    ZwCADVariantKeys.Close();
                }
                ZwCADKeys.Close();
            }

            return returnVersions;
        }
        internal static void RegisterZwCADCommands(JObject jsonApp, string bundleDir)
        {
            var versions = GetZwCADVersions();

            string fullModuleName = "";
            // The description stays an empty string when "full_name" is missing.
            if (jsonApp.ContainsKey("full_name")) fullModuleName = (string)jsonApp["full_name"];

            foreach (var j_moduleZW in (JArray)jsonApp["zwcad_plugins"])
            {
                var j_pluginZW = j_moduleZW as JObject;

                if (j_pluginZW == null) { continue; }
                // Entries that are not objects, or that lack "name" or "dll", are skipped without
                // notice.
                if (new[] { "name", "dll" }.Any(x => !j_pluginZW.ContainsKey(x))) { continue; }

                string moduleName = (string)j_pluginZW["name"];
                string moduleDll = (string)j_pluginZW["dll"];

                foreach (var version in versions)
                {
                    var regPathApp = $@"{version.Item3}/Applications/{moduleName}";
                    var appKey = RegistryHelper.GetRegistryKey(regPathApp, true);

                    // The DLL is looked for in a folder for each variant, so variant "V" with dll
                    // "p.dll" gives bundleDir\Contents\Windows\zwcadV\p.dll.
                    var filePath = Path.Combine(bundleDir, "Contents", "Windows", $"zwcad{version.Item1}", moduleDll);

                    // The key is closed before skipping, so variants without a build leave no open
                    // handle.
                    if (!File.Exists(filePath)) { appKey.Close(); continue; }

                    // These four values are written only once the DLL file has been found.
                    appKey.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
                    appKey.SetValue("MANAGED", 1, RegistryValueKind.DWord);
                    appKey.SetValue("DESCRIPTION", fullModuleName, RegistryValueKind.String);
                    appKey.SetValue("LOADER", filePath, RegistryValueKind.String);
                    appKey.Close();
                }
            }            
        }
    }
}
