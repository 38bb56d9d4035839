/*
 * Builds the login dialog around a new LoginFlowModel, which becomes its data context. Before the
 * markup loads, the dialog registers a StackPanel style under the key "LoginFlowStateStyle" that
 * keeps each step panel collapsed unless the model's Status matches that panel's Tag. Once the
 * markup has loaded, the model is switched to the email step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaction logic for LoginFlowDialog.xaml
    /// </summary>
    public partial class LoginFlowDialog : UserControl
    {
        public LoginFlowDialog()
        {
            // The data context is set first, so the bindings in the style and in the markup
            // resolve against this model.
            DataContext = new LoginFlowModel();

            CMLResources.InitialiseResources(Resources);

            // Panels with this style are centred and collapsed by default, so only a panel that
            // satisfies the trigger below ever shows.
            Style defaultStyle = new Style(typeof(StackPanel));
            defaultStyle.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Center));
            defaultStyle.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));
            defaultStyle.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));

            // Passes the model's Status and the panel's own Tag to EqualityConverter; when the
            // converter yields true, the trigger makes that panel visible.
            MultiBinding mb = new MultiBinding();
            mb.Converter = new EqualityConverter();
            mb.Bindings.Add(new Binding("Status") { Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            mb.Bindings.Add(new Binding("Tag") { RelativeSource = RelativeSource.Self });

            DataTrigger dataTrigger = new DataTrigger();
            dataTrigger.Value = true;
            dataTrigger.Binding = mb;
            dataTrigger.Setters.Add(new Setter(VisibilityProperty, Visibility.Visible));
            defaultStyle.Triggers.Add(dataTrigger);

            // While the element named LoginFlowStep1Container is visible, this sets the focused
            // element to that same container.
            DataTrigger focusTrigger = new DataTrigger();
            focusTrigger.Value = true;
            focusTrigger.Binding = new Binding("IsVisible") { ElementName = "LoginFlowStep1Container" };
            focusTrigger.Setters.Add(new Setter(FocusManager.FocusedElementProperty, new Binding() { ElementName = "LoginFlowStep1Container" }));
            defaultStyle.Triggers.Add(focusTrigger);

            // The style is added before InitializeComponent, so markup that refers to this key can
            // find it while it loads.
            Resources.Add("LoginFlowStateStyle", defaultStyle);

            InitializeComponent();

            // The model starts in Processing, and this moves it to the email step once the panels
            // exist.
            Model.Status = LoginFlowState.Email;
        }

        /// <summary>
        /// Returns null if DataContext has been replaced by anything other than a LoginFlowModel.
        /// </summary>
        private LoginFlowModel Model
        {
            get { return DataContext as LoginFlowModel; }
        }
    }
}
