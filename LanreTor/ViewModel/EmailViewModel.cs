/*
 * Supplies localized label text for an e-mail settings view and holds one bindable flag for
 * whether SMTP authentication is enabled.
 */
using WelreNix.Util.Properties;

namespace LanreTor.ViewModel
{
    internal class EmailViewModel
        :ControlViewModelBase
    {
        public string Title => Resources.E_mail_Configuration;

        public string Enable => Resources.Enable;

        public string From => Resources.From;

        public string SMTPAddress => Resources.SMTPAddress;

        public string SMTPPort => Resources.SMTPPort;

        public string SSL => Resources.SSL;

        public string Authentication => Resources.Authentication;

        public string Username => Resources.Username;

        public string Password => Resources.Password;



        /// <summary>
        /// Notification name for AuthenticationEnabled; it must equal the property name exactly, or
        /// bound controls will not see the change.
        /// </summary>
        private const string AUTHENTICATION_ENABLED_EVENT = "AuthenticationEnabled";

        private bool authenticationEnabled;
        public bool AuthenticationEnabled
        {
            get { return authenticationEnabled; }
            // Raises notification on every set, even when the value is unchanged.
            set
            {
                authenticationEnabled = value;
                OnPropertyChanged(AUTHENTICATION_ENABLED_EVENT);
            }
        }

    }
}
