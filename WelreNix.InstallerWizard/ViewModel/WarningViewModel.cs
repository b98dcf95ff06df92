/*
 * Exposes the warning dialog's title and Yes/No button texts, each read from Resources on every
 * get; with no change notification, bindings keep the text they first read.
 */
using WelreNix.Util.Properties;

namespace WelreNix.InstallerWizard.ViewModel
{
    public class WarningViewModel
    {
        #region Constructor

        public WarningViewModel()
        {            
        }

        #endregion

        #region WindowsPropierties

        public string Warning { get { return Resources.Warning; } }
        public string Yes { get { return Resources.Yes; } }
        public string No { get { return Resources.No; } }

        #endregion
    }
}
