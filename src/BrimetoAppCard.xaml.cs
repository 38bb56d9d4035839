using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaction logic for BrimetoAppCard.xaml
    /// </summary>
    public partial class BrimetoAppCard : UserControl
    {
        /// <summary>
        /// Resources are merged before InitializeComponent so the XAML can resolve the shared theme
        /// while it loads.
        /// </summary>
        public BrimetoAppCard()
        {
            CMLResources.InitialiseResources(this.Resources);
            InitializeComponent();
        }

        /// <summary>
        /// Accessors for the ShownFromApp attached property. It defaults to false when never set on
        /// an element.
        /// </summary>
        public static void SetShownFromApp(UIElement element, bool value)
            => element.SetValue(ShownFromAppProperty, value);
        public static bool GetShownFromApp(UIElement element)
            => (bool)element.GetValue(ShownFromAppProperty);
        /// <summary>
        /// If value is true, all Direct Procesess and Tasks should not show 'Run' button.
        /// </summary>
        public static readonly DependencyProperty ShownFromAppProperty =
            DependencyProperty.RegisterAttached("ShownFromApp", typeof(bool),
                typeof(BrimetoAppCard), new PropertyMetadata(false));
    }
}
