/*
 * Code-behind for the trial-available view, which loads the shared CML resources into its
 * dictionary before building its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaction logic for TrialFlowAvailable.xaml
    /// </summary>
    public partial class TrialFlowAvailable : UserControl
    {
        public TrialFlowAvailable()
        {
            CMLResources.InitialiseResources(Resources);
            InitializeComponent();
        }
    }
}
