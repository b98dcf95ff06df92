/*
 * Names the messages view models exchange through the Mediator; LanguageChanged drives
 * UpdateLanguage.
 */
namespace WelreNix.InstallerWizard.ViewModel
{
    public enum ViewModelMessages
    {
        CloseAll,
        DeviceDisconnected,
        DeviceConnected,
        UpdateIdentification,
        LanguageChanged
    }
}
