/*
 * View model for the two-step login. GetTokenCommand checks the email address and the two
 * consents, then requests a token. VerifyTokenCommand submits the token and closes the hosting
 * dialog on success. GoBackCommand returns to the email step. Status selects which step panel is
 * shown, and IsEnabled is false while a command is running.
 */
using Brimeto.Utils;
using Newtonsoft.Json.Linq;
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Brimeto.AuthAPI.View
{
    public class LoginFlowModel : INotifyPropertyChanged
    {
        public LoginFlowModel()
        {
            // Command parameters are ignored here except in VerifyTokenCommand, which passes its
            // parameter on to locate the dialog host.
            GetTokenCommand = new SimpleRelayCommand((o) => DoGetToken());
            VerifyTokenCommand = new SimpleRelayCommand((o) => DoVerifyToken(o));
            GoBackCommand = new SimpleRelayCommand((o) => Status = LoginFlowState.Email);
        }

        public SimpleRelayCommand GoBackCommand { get; private set; }
        public SimpleRelayCommand GetTokenCommand { get; private set; }
        public SimpleRelayCommand VerifyTokenCommand { get; private set; }

        public String Email { get; set; }
        public String Token { get; set; }

        /// <summary>
        /// This is true until the first send attempt, which lets AllowSending stay true before the
        /// user has touched the consent boxes.
        /// </summary>
        public bool FirstClick { get; set; } = true;

        /// <summary>
        /// Null means not yet answered; a failed send attempt turns an unset or unchecked value
        /// into an explicit false.
        /// </summary>
        public bool? ConsentSendData { get; set; } = null;
        public bool? AcceptPrivacyPolicy { get; set; } = null;

        /// <summary>
        /// Before the first attempt this is always true. Afterwards both consents must be true; for
        /// example, FirstClick false, ConsentSendData true and AcceptPrivacyPolicy null gives
        /// false.
        /// </summary>
        public bool AllowSending { get { return FirstClick || (ConsentSendData ?? false) && (AcceptPrivacyPolicy ?? false); } }

        public String CompanyLogoUrl { get; set; }

        public LoginFlowState Status { get; set; } = LoginFlowState.Processing;
        /// <summary>
        /// Set to false at the start of each command and restored on every exit path of both
        /// methods.
        /// </summary>
        public bool IsEnabled { get; private set; } = true;

        public event PropertyChangedEventHandler PropertyChanged;

        private async void DoGetToken()
        {
            IsEnabled = false;

            LoginEmailAddressValidationRule email_validator = new LoginEmailAddressValidationRule();

            bool valid_email = !string.IsNullOrWhiteSpace(Email) && email_validator.Validate(Email, Texts.Culture).IsValid;

            FirstClick = false;

            // Any consent that is not true is stored as false, and the method returns before any
            // network call, re-enabled.
            if ((ConsentSendData ?? false) == false || (AcceptPrivacyPolicy ?? false) == false)
            {
                if ((ConsentSendData ?? false) == false) ConsentSendData = false;
                if ((AcceptPrivacyPolicy ?? false) == false) AcceptPrivacyPolicy = false;

                IsEnabled = true;
                return;
            }

            if (valid_email)
            {
                try
                {
                    // The domain is the text after the first '@'. If there is no '@' or the MX
                    // check throws, the empty catch keeps the rule's result.
                    String domain = Email.Split('@')[1].Trim();
                    valid_email = await GenericEmailAddressValidationRule.CheckMX(domain);
                    // The MX result is cached by domain, then a change for Email is raised so that
                    // bindings on Email are read again.
                    GenericEmailAddressValidationRule.DomainCache[domain] = valid_email;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Email)));
                }
                catch { }
            }

            if (valid_email)
            {
                Status = LoginFlowState.Processing;

                // The delay keeps the Processing state up for at least 1.5 seconds after the
                // reply. Status moves to Token only if generated_token is true; otherwise it
                // remains Processing.
                JObject res = await UserStatus.Status.RequestToken(Email);
                await Task.Delay(1500);
                if (!res["company_logo"].IsNullOrEmpty())
                {
                    CompanyLogoUrl = (string)res["company_logo"];
                }
                if(!res["generated_token"].IsNullOrEmpty() && (bool)res["generated_token"]) Status = LoginFlowState.Token;

            }

            IsEnabled = true;
        }

        /// <summary>
        /// The parameter o is the command parameter, used only to find the dialog host to close.
        /// </summary>
        private async void DoVerifyToken(object o)
        {
            IsEnabled = false;

            TokenValidationRule token_validator = new TokenValidationRule();

            bool valid_token = !string.IsNullOrWhiteSpace(Token) && token_validator.Validate(Token, Texts.Culture).IsValid;

            if (valid_token)
            {
                Status = LoginFlowState.Processing;

                JObject res = await UserStatus.Status.AttemptLogin(Email, Token);

                // Success means a non-null reply with no invalid_token. Success clears the token
                // and closes the host; any other reply returns to the token step.
                if (res != null && res["invalid_token"].IsNullOrEmpty())
                {
                    Token = "";
                    Status = LoginFlowState.Finished;
                    CMLDialogHost dh = UserStatus.Status.GetDialogHost(o);

                    if (dh != null)
                        dh.IsOpen = false;
                }
                else
                {
                    Status = LoginFlowState.Token;
                }
            }

            IsEnabled = true;
        }

        public void UpdateFromJson(JObject jo)
        {
            // The logo is updated only when the value is present and not blank, so an empty value
            // keeps the previous URL.
            if (!jo["company_logo"].IsNullOrEmpty() && !string.IsNullOrWhiteSpace((String)jo["company_logo"])) CompanyLogoUrl = (String)jo["company_logo"];
        }
    }
}
