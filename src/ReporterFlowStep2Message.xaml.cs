/*
 * Code-behind for the reporter flow's message step, which loads the shared CML resources before
 * building its own markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaction logic for ReporterFlowStep2Message.xaml
    /// </summary>
    public partial class ReporterFlowStep2Message : UserControl
    {
        public ReporterFlowStep2Message()
        {
            CMLResources.InitialiseResources(Resources);
            InitializeComponent();
        }
    }
}
