using System.Windows;

namespace Brimeto.Controls
{
    /// <summary>
    /// A view that shows a model, modal or modeless.
    /// </summary>
    public interface ICMLView<T>
    {
        T Model { get; set; }
        object DataContext { get; set; }
        WindowState WindowState { get; set; }
        bool IsModal { get; }
        bool IsClosed { get; set; }
        bool ContinueExecution { get; set; }
        void Show();
        bool? ShowDialog();
        bool Focus();
        void ExecuteOnClick();
    }
}
