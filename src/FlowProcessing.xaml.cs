/*
 * Code-behind for the processing view, which loads the shared CML resources into its own
 * dictionary before building its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaction logic for FlowProcessing.xaml
    /// </summary>
    public partial class FlowProcessing : UserControl
    {
        public FlowProcessing()
        {
            CMLResources.InitialiseResources(Resources);
            InitializeComponent();
        }
    }
}
