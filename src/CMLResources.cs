/*
 * Loads this assembly's WPF resource dictionaries through pack URIs and caches them.
 * GetResourceDictionary keeps one instance per relative name in a static cache, so repeated
 * requests share the same object. GetTheme builds the theme once from BrimetoTheme.xaml plus three
 * merged dictionaries and then reuses it. Controls call InitialiseResources in their constructors
 * before InitializeComponent, so the theme keys exist when the XAML looks them up.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;

namespace Brimeto.AuthAPI.View
{
    public static class CMLResources
    {
        private static ResourceDictionary _theme = null;
        private static string _assemblyName = null;

        public static string Assembly
        {
            // The name is worked out on first use and then kept. It comes from the assembly that
            // contains this class.
            get { if (string.IsNullOrWhiteSpace(_assemblyName)) _assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name; return _assemblyName; }
        }

        public static void InitialiseResources(ResourceDictionary resources)
            => resources.MergedDictionaries.Add(GetTheme());

        public static void AddResourceDictionaries(ResourceDictionary resources, string resourceDictionary)
            => resources.MergedDictionaries.Add(GetResourceDictionary(resourceDictionary));

        public static void AddResourceDictionaries(ResourceDictionary resources, string[] resourceDictionaries)
        {
            foreach (string item in resourceDictionaries)
                resources.MergedDictionaries.Add(GetResourceDictionary(item));
        }

        public static ResourceDictionary GetTheme()
        {
            if (_theme is null)
            {
                // The theme object is also the cache entry for BrimetoTheme.xaml, so the
                // dictionaries merged into it below also appear in any later GetResourceDictionary
                // call for that name.
                _theme = GetResourceDictionary("View/BrimetoTheme.xaml");
                string[] otherDicts = new string[] { "View/WPFConverters.xaml", "View/BrimetoThemeColours.xaml", "View/BrimetoThemeStyles.xaml" };
                foreach (string item in otherDicts)
                    _theme.MergedDictionaries.Add(GetResourceDictionary(item));
            }
            return _theme;
        }

        private static Dictionary<string, ResourceDictionary> _cache = new Dictionary<string, ResourceDictionary>();

        public static ResourceDictionary GetResourceDictionary(string name)
        {
            if (!_cache.ContainsKey(name))
                _cache[name] = new ResourceDictionary { Source = new Uri("pack://application:,,,/" + Assembly + ";component/" + name, UriKind.Absolute) };
            return _cache[name];
        }
    }
}
