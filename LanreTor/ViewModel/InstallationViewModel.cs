/*
 * Supplies localized title and name labels for an installation view.
 */
using WelreNix.Util.Properties;

namespace LanreTor.ViewModel
{
    internal class InstallationViewModel
        :ControlViewModelBase
    {
        public string Title => Resources.Installation;

        public string Name => Resources.Name;
    }
}
