/*
 * View models and window for a progress dialog. ProgressProcessModel holds the text, range and
 * state of one progress bar. ProgressModel groups a window title, a main process, a subprocess and
 * an optional LeaseManager. ProgressDialog creates a ProgressModel as its DataContext and exposes
 * it as Model. Every setter compares the new value with the stored one and raises PropertyChanged
 * only when it differs, so bindings are told once for each real change.
 */
using Brimeto.AuthAPI.View;
using Brimeto.Controls;
using MaterialDesignExtensions.Controls;
using MaterialDesignThemes.Wpf;
using System.ComponentModel;
using System.Windows;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// By default the range is 0 to 100, the value is 0, and the bar is indeterminate and visible.
    /// Nothing here forces Value to stay inside the range.
    /// </summary>
    public class ProgressProcessModel : INotifyPropertyChanged
    {
        private string description;
        public string Description
        {
            get => description;
            set
            {
                // The comparison is ordinal, so a change of case alone still counts as a change
                // and raises the event, while setting null over null does not.
                if (string.Equals(description, value, System.StringComparison.Ordinal)) return;

                description = value;
                this.OnPropertyChanged(nameof(Description));
            }
        }

        private string detail;
        public string Detail
        {
            get => detail;
            set
            {
                if (string.Equals(detail, value, System.StringComparison.Ordinal)) return;

                detail = value;
                this.OnPropertyChanged(nameof(Detail));
            }
        }

        private long value = 0;
        public long Value
        {
            // A getter has no implicit value parameter, so the bare name here refers to the field.
            get => value;
            set
            {
                // Inside the setter, "value" is the incoming parameter, so the field has to be
                // reached as this.value.
                if (this.value == value) return;

                this.value = value;
                this.OnPropertyChanged(nameof(Value));
            }
        }

        private long minimum = 0;

        public long Minimum
        {
            get => minimum;
            set
            {
                if (minimum == value) return;

                minimum = value;
                this.OnPropertyChanged(nameof(Minimum));
            }
        }

        private long maximum = 100;

        public long Maximum
        {
            get => maximum;
            set
            {
                if (maximum == value) return;

                maximum = value;
                this.OnPropertyChanged(nameof(Maximum));
            }
        }

        private bool isIndeterminate = true;
        public bool IsIndeterminate
        {
            get => isIndeterminate;
            set
            {
                if (isIndeterminate == value) return;

                isIndeterminate = value;
                this.OnPropertyChanged(nameof(IsIndeterminate));
            }
        }

        private bool isVisible = true;
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                if (isVisible == value) return;

                isVisible = value;
                this.OnPropertyChanged(nameof(IsVisible));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    public class ProgressModel : INotifyPropertyChanged
    {
        private string windowTitle;
        public string WindowTitle
        {
            get => windowTitle;
            set
            {
                if (string.Equals(windowTitle, value, System.StringComparison.Ordinal)) return;

                windowTitle = value;
                this.OnPropertyChanged(nameof(WindowTitle));
            }
        }


        private ProgressProcessModel mainProcess = new ProgressProcessModel();
        public ProgressProcessModel MainProcess
        {
            get => mainProcess;
            // The setter is private, and nothing in this class replaces the object after it is set
            // up, so progress is reported by changing its properties.
            private set
            {
                // ProgressProcessModel does not override Equals, so this check compares
                // references.
                if (Equals(mainProcess, value)) return;

                mainProcess = value;
                this.OnPropertyChanged(nameof(MainProcess));
            }
        }

        /// <summary>
        /// The subprocess starts hidden, unlike the main process.
        /// </summary>
        private ProgressProcessModel subprocess = new ProgressProcessModel() { IsVisible = false };
        public ProgressProcessModel Subprocess
        {
            get => subprocess;
            private set
            {
                if (Equals(subprocess, value)) return;

                subprocess = value;
                this.OnPropertyChanged(nameof(Subprocess));
            }
        }

        private LeaseManager appLeaseManager;
        public LeaseManager AppLeaseManager
        {
            get => appLeaseManager;
            private set
            {
                if (Equals(appLeaseManager, value)) return;

                appLeaseManager = value;
                this.OnPropertyChanged(nameof(AppLeaseManager));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event System.EventHandler FlowEnding;
        /// <summary>
        /// Passes a null lease manager. Setting null over the null field returns early, so no event
        /// is raised.
        /// </summary>
        public ProgressModel() : this(null) { }
        public ProgressModel(LeaseManager leaseManager)
        {
            // The event raised here reaches no one, because nothing can have subscribed while the
            // constructor runs.
            this.WindowTitle = Texts.LongProcess;
            this.AppLeaseManager = leaseManager;
        }

        protected void OnPropertyChanged(string propertyName)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : MaterialWindow
    {
        public ProgressDialog()
        {
            CMLResources.InitialiseResources(this.Resources);
            InitializeComponent();
            // The model is set after the XAML loads. Model casts with "as", so it returns null if
            // DataContext is later replaced with an object of another type.
            this.DataContext = new ProgressModel();
        }
        public ProgressModel Model
        {
            get => this.DataContext as ProgressModel;
        }
    }
}
