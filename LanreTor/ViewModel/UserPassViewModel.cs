/*
 * Exposes localized labels for the authentication dialog (title, administrator username,
 * password), read from shared string resources.
 */
using WelreNix.Util.Properties;

namespace LanreTor.ViewModel
{
    internal class UserPassViewModel: ControlViewModelBase
    {

        public string Title => Resources.Authentication;
        public string AdministratorUsername => Resources.Administrator_Username;
        public string Password => Resources.Password;

        public UserPassViewModel()
        {
        }
    }
}
