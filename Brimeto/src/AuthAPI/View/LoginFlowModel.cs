using Brimeto.AuthAPI.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Brimeto.AuthAPI.View
{
    public class LoginFlowModel : INotifyPropertyChanged
    {
        public SimpleRelayCommand GoBackCommand { get; private set; }
        public SimpleRelayCommand GetTokenCommand { get; private set; }
        public SimpleRelayCommand VerifyTokenCommand { get; private set; }
        public string Email { get; set; }
        public string Token { get; set; }
        public bool FirstClick { get; set; } = true;
        public bool? ConsentSendData { get; set; }
        public bool? AcceptPrivacyPolicy { get; set; }
        /// <summary>
        /// Before the first send the button stays enabled, so consent errors only show once the
        /// user has tried to send.
        /// </summary>
        public bool AllowSending => FirstClick || (ConsentSendData == true && AcceptPrivacyPolicy == true);
        public string CompanyLogoUrl { get; set; }
        public LoginFlowState Status { get; set; } = LoginFlowState.Processing;
        public bool IsEnabled { get; private set; } = true;

        public LoginFlowModel()
        {
            this.GetTokenCommand = new((o) => DoGetToken());
            this.VerifyTokenCommand = new((o) => DoVerifyToken(o));
            this.GoBackCommand = new((o) => Status = LoginFlowState.Email);
        }

        /// <summary>
        /// Tries to get a token for the currently provided E-Mail
        /// </summary>
        private async void DoGetToken()
        {
            // Disables the inputs for the whole async run so repeated clicks cannot start a second
            // request; every exit path turns them back on.
            IsEnabled = false;
            LoginEmailAddressValidationRule email_validator = new();
            bool valid_email = !string.IsNullOrWhiteSpace(Email) && email_validator.Validate(Email, Texts.Culture).IsValid;
            // After this, AllowSending depends on both checkboxes, so the consent warnings become
            // visible.
            FirstClick = false;
            // in this state the email hasn't been judged for invalidness
            if (ConsentSendData != true || AcceptPrivacyPolicy != true)
            {
                // make sure we dont get NULL reference exceptions below!
                if (ConsentSendData != true)
                    ConsentSendData = false;
                // A null value (never ticked) becomes false, so the UI shows the consent boxes as
                // rejected and not as untouched.
                if (AcceptPrivacyPolicy != true)
                    AcceptPrivacyPolicy = false;
                IsEnabled = true;
                return;
            }
            // Query for email host address!
            if (valid_email)
            {
                try
                {
                    // An address with no '@' throws here and is caught below, which leaves
                    // valid_email set to true.
                    string domain = Email.Split('@')[1].Trim();
                    valid_email = await GenericEmailAddressValidationRule.CheckMX(domain);
                    // The MX result is cached per domain, and raising Email's change event makes
                    // the field validate again against that cached result.
                    GenericEmailAddressValidationRule.DomainCache[domain] = valid_email;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Email)));
                }
                catch
                {
                    // host name could either not be found or is unknown!
                }
            }

            // request token, wait until the request was sent and if successful, go to token step!
            if (valid_email)
            {
                Status = LoginFlowState.Processing;
                var res = await UserStatus.Status.RequestToken(Email);
                // At least 1.5 s pass before the flow moves on, even when the server answers at
                // once.
                await Task.Delay(1500); // wait for one and a half seconds to reassure that our service isnt overwhemled with unnecessary work, that wont be needed. We better match the human's new account formalities schedule here
                if (!(res["company_logo"].IsNullOrEmpty()))
                {
                    CompanyLogoUrl = (string)res["company_logo"];
                }
                // The flow moves to the token step only when the server says generated_token is
                // true; otherwise it stays on Processing.
                if (!(res["generated_token"].IsNullOrEmpty()) && (bool)res["generated_token"])
                    Status = LoginFlowState.Token;
            }
            IsEnabled = true;
        }

        /// <summary>
        /// Tries to login, if successful, close the dialog and finish the login
        /// </summary>
        private async void DoVerifyToken(object o)
        {
            IsEnabled = false;
            TokenValidationRule token_validator = new();
            // An empty or malformed token is never sent; the flow stays on the token step.
            bool valid_token = !string.IsNullOrWhiteSpace(Token) && token_validator.Validate(Token, Texts.Culture).IsValid;

            // from now on we send tokens always as syntactically valid (either no or yes)
            if (valid_token)
            {
                Status = LoginFlowState.Processing;
                JObject res = await UserStatus.Status.AttemptLogin(Email, Token);
                // check if the response is still existing and hasn't been wiped through login state change
                if (res is not null && res["invalid_token"].IsNullOrEmpty())
                {
                    // The token is cleared on success so it is not still filled in if the flow is
                    // shown again.
                    Token = "";
                    Status = LoginFlowState.Finished;
                    var dialog_host = UserStatus.Status.GetDialogHost(o);
                    if (dialog_host != null)
                        dialog_host.IsOpen = false;
                }
                else
                {
                    // A missing response or one with invalid_token returns the user to the token
                    // step so they can enter it again.
                    Status = LoginFlowState.Token;
                }
            }
            IsEnabled = true;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public void UpdateFromJson(JObject jo)
        {
            // A null, empty or whitespace logo value keeps the logo URL that is already set.
            if (!jo["company_logo"].IsNullOrEmpty() && !string.IsNullOrWhiteSpace((string)jo["company_logo"]))
                CompanyLogoUrl = (string)jo["company_logo"];
        }
    }
}
