/*
 * Code-behind for the reporter flow's email step, which loads the shared CML resources before
 * building its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaction logic for ReporterFlowStep1Email.xaml
    /// </summary>
    public partial class ReporterFlowStep1Email : UserControl
    {
        public ReporterFlowStep1Email()
        {
            CMLResources.InitialiseResources(Resources);
            InitializeComponent();
        }
    }
}
