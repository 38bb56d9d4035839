/*
 * Code-behind for the token step of the login flow, which loads the shared CML resources before
 * building its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaction logic for LoginFlowStep2Token.xaml
    /// </summary>
    public partial class LoginFlowStep2Token : UserControl
    {
        public LoginFlowStep2Token()
        {
            CMLResources.InitialiseResources(Resources);
            InitializeComponent();
        }
    }
}
