/*
 * Exposes the trial state of one CMLApplication to the view. Status is computed on every read from
 * the shared UserStatus busy flag and the application's trial flags. The text properties format
 * localized messages with the application's name. StartTrialCommand requests a trial, refreshes
 * the user status, swaps in the updated application object and announces the changes.
 */
using Newtonsoft.Json.Linq;
using PropertyChanged;
using System;
using System.ComponentModel;

namespace Brimeto.AuthAPI.View
{
    public class TrialFlowModel : INotifyPropertyChanged
    {
        /// <summary>
        /// This is a shared instance. Application must be set before Status or any text property is
        /// read, because they all dereference it.
        /// </summary>
        public static TrialFlowModel Model { get; private set; } = new TrialFlowModel();

        public TrialFlowModel()
        {
            StartTrialCommand = new SimpleRelayCommand(async (o) =>
            {
                await UserStatus.Status.UseTrialForApp(Application);
                await UserStatus.Status.Update();
                // The application is looked up again by Uuid after Update, so its trial flags
                // reflect the refreshed data.
                Application = UserStatus.Status.AppFromUUID(Application.Uuid, false);
                // Notifications are raised by hand for Application and for Status, because Status
                // is computed rather than stored.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Application)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            });
        }

        public TrialFlowState Status
        {
            get
            {
                // The checks run in order, and being busy comes first; for example, busy with
                // IsTrial true still gives Processing.
                if (UserStatus.Status.IsBusy)
                    return TrialFlowState.Processing;
                else if (Application.IsTrial)
                    return TrialFlowState.Active;
                else if (Application.IsTrialAvailable)
                    return TrialFlowState.Available;
                else return TrialFlowState.NotAvailable;
            }
        }

        public CMLApplication Application { get; set; }
        public String TrialActive => String.Format(Texts.TrialActiveForApp, Application.Name);
        public String TrialAvailable => String.Format(Texts.TrialAvailableForApp, Application.Name);
        public String TrialNotAvailable => String.Format(Texts.TrialNotAvailableForApp, Application.Name);
        public String StartAppTest => String.Format(Texts.StartTrialForApp, Application.Name);

        public SimpleRelayCommand StartTrialCommand { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
