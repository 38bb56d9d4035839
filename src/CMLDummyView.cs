using Brimeto.Controls;
using MaterialDesignExtensions.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    public class CMLDummyModalView<T> : ICMLView<T>
    {
        public T Model
        {
            get; set;
        }
        public void Show()
        {
        }
        /// <summary>
        /// Returns true without showing anything.
        /// </summary>
        public bool? ShowDialog()
        {
            return true;
        }
        public bool Focus()
        {
            return true;
        }
        public WindowState WindowState
        {
            get; set;
        }
        public object DataContext
        {
            get; set;
        }
        public virtual bool IsModal => true;
        public void ExecuteOnClick()
        {
        }
        public bool IsClosed
        {
            get; set;
        }
        public bool ContinueExecution
        {
            // ContinueExecution starts as true, while the other properties keep their type
            // defaults.
            get; set;
        } = true;
    }
    public class CMLDummyModelessView<T> : CMLDummyModalView<T>
    {
        public override bool IsModal => false;
    }
}
