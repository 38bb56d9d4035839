// Stand-in for the MaterialDesignThemes and MaterialDesignExtensions packages, which no registry
// here serves. It holds only the members that the library's code and XAML use.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// The icon names the library picks from.
    /// </summary>
    public enum PackIconKind
    {
        Number0Circle, Number1Circle, Number2Circle, Number3Circle, Number4Circle,
        Number5Circle, Number6Circle, Number7Circle, Number8Circle, Number9Circle,
        Bell, CodeError, HelpCircle, Circle,
        CircleSlice1, CircleSlice2, CircleSlice3, CircleSlice4, CircleSlice5, CircleSlice6, CircleSlice7
    }

    /// <summary>
    /// Shows its content while open and hides it while closed.
    /// </summary>
    public class DialogHost : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogHost),
                new PropertyMetadata(false, (d, e) => ((DialogHost)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public DialogHost() => Visibility = Visibility.Collapsed;

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
    }
}

namespace MaterialDesignExtensions.Controls
{
    /// <summary>
    /// A plain window.
    /// </summary>
    public class MaterialWindow : Window
    {
    }
}
