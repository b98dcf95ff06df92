/*
 * A dialog view model for choosing a browser. The constructor asks a Utility instance for the
 * compatible browsers and the id of the default one, and both properties raise PropertyChanged for
 * their bindings. OK passes the chosen value back through the same Utility instance before asking
 * to close, while Cancel closes without saving.
 */
using System.Collections.Generic;
using NLog;
using WelreNix.Util;
using WelreNix.Util.Properties;

namespace LanreTor.ViewModel
{
    public class BrowserViewModel : ControlViewModelBase
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private Dictionary<string, string> availableBrowsers;

        private string selectedBrowser;

        /// <summary>
        /// One instance is used for the lookups in the constructor and for SetBrowser in OkClick.
        /// </summary>
        private Utility utility;

        public BrowserViewModel()
        {
            this.utility = new Utility();
            this.AvailableBrowsers = this.utility.ObtainCompatibleBrowsers();
            // Runs after AvailableBrowsers is set, because the default id is looked up in that
            // dictionary.
            this.SelectedBrowser = this.utility.ObtainDefaultBrowserId(this.AvailableBrowsers, logger);
        }

        public string Title => Resources.Browser_Configuration;

        public string Browser => Resources.Browser + ":";

        public Dictionary<string, string> AvailableBrowsers
        {
            get
            {
                return this.availableBrowsers;
            }

            set
            {
                // A null dictionary is ignored, so the previous list and its bindings stay in
                // place.
                if (value != null)
                {
                    this.availableBrowsers = value;
                    OnPropertyChanged("AvailableBrowsers");
                }
            }
        }

        public string SelectedBrowser
        {
            get
            {
                return this.selectedBrowser;
            }

            set
            {
                this.selectedBrowser = value;
                OnPropertyChanged("SelectedBrowser");
            }
        }

        protected override void OkClick()
        {
            // The selection is applied before the close request, and Cancel differs only by
            // leaving this call out.
            this.utility.SetBrowser(this.SelectedBrowser);
            this.RaiseCloseRequested(false);
        }

        protected override void CancelClick()
        {
            this.RaiseCloseRequested(false);
        }
    }
}
