/*
 * User control that merges the shared theme before loading its XAML and defines an attached
 * boolean, ShowLicenseStatus, which is read and written through the static Get/Set pair.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaction logic for BrimetoWindowDecorators.xaml
    /// </summary>
    public partial class BrimetoWindowDecorators : UserControl
    {
        public BrimetoWindowDecorators()
        {
            CMLResources.InitialiseResources(this.Resources);
            InitializeComponent();
        }
        public static void SetShowLicenseStatus(UIElement element, bool value)
            => element.SetValue(ShowLicenseStatusProperty, value);
        public static bool GetShowLicenseStatus(UIElement element)
            => (bool)element.GetValue(ShowLicenseStatusProperty);
        /// <summary>
        /// The default is true, so an element that never sets the property reports true from
        /// GetShowLicenseStatus.
        /// </summary>
        public static readonly DependencyProperty ShowLicenseStatusProperty =
            DependencyProperty.RegisterAttached("ShowLicenseStatus", typeof(bool),
                typeof(BrimetoWindowDecorators), new PropertyMetadata(true));
    }
}
