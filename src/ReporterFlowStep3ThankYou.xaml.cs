/*
 * Code-behind for the reporter flow's thank-you step, which loads the shared CML resources before
 * building its own markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaction logic for ReporterFlowStep3ThankYou.xaml
    /// </summary>
    public partial class ReporterFlowStep3ThankYou : UserControl
    {
        public ReporterFlowStep3ThankYou()
        {
            CMLResources.InitialiseResources(Resources);
            InitializeComponent();
        }
    }
}
