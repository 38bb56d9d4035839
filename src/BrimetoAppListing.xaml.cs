/*
 * Code-behind for a user control that merges the shared theme into its resources before
 * InitializeComponent loads its XAML.
 */
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaction logic for BrimetoAppListing.xaml
    /// </summary>
    public partial class BrimetoAppListing : UserControl
    {
        public BrimetoAppListing()
        {
            CMLResources.InitialiseResources(this.Resources);
            InitializeComponent();
        }
    }
}
