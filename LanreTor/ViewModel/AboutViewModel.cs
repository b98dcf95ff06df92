using System.Diagnostics;
using System.Windows.Input;
using Commands;
using WelreNix.Util;

namespace LanreTor.ViewModel
{
    internal class AboutViewModel : ControlViewModelBase
    {
        private readonly Process process = Process.GetCurrentProcess();

        private const string urlGE = "https://www.vendor.example/";

        private ICommand command;

        internal AboutViewModel()
        {
            this.process.Refresh();
        }

        public string Title => WelreNix.Util.Properties.Resources.About_Reason_DR_Manager;

        public string CopyrightGE => WelreNix.Util.Properties.Resources.Copyright_GE;

        /// <summary>
        /// The localized "Version" label with the released software version string appended.
        /// </summary>
        public string Version => WelreNix.Util.Properties.Resources.Version + Utility.GetReleasedSoftwareVersion();

        public string SiteGE => urlGE;

        public ICommand OpenSiteGECommand
        {
            get
            {
                // The RelayCommand is created on first access and then reused. Process.Start given
                // the address string lets the shell open it with its default handler.
                return this.command ?? (this.command =
                           new RelayCommand(param => { Process.Start(urlGE); }));
            }
        }
    }
}
