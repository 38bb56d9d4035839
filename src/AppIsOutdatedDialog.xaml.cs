/*
 * Code-behind for the outdated-app dialog, which loads the shared CML resources into its own
 * dictionary before building its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaction logic for AppIsOutdatedDialog.xaml
    /// </summary>
    public partial class AppIsOutdatedDialog : UserControl
    {
        public AppIsOutdatedDialog()
        {
            CMLResources.InitialiseResources(Resources);
            InitializeComponent();
        }
    }
}
