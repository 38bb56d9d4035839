/*
 * Code-behind for the email step of the login flow, which loads shared resources and forwards
 * focus to its email text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaction logic for LoginFlowStep1Email.xaml
    /// </summary>
    public partial class LoginFlowStep1Email : UserControl
    {
        public LoginFlowStep1Email()
        {
            CMLResources.InitialiseResources(Resources);
            InitializeComponent();

            GotFocus += LoginFlowStep1Email_GotFocus;
        }

        private void LoginFlowStep1Email_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles up from children, so focus reaching the control or any child sets
            // the scope's focused element to the email box.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), LoginFlowStep1EmailTextBox);
        }
    }
}
