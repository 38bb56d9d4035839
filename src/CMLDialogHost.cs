using MaterialDesignThemes.Wpf;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// The dialog host that encloses the login flow; a finished login closes it through IsOpen.
    /// </summary>
    public class CMLDialogHost : DialogHost
    {
    }
}
